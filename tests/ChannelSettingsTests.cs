/*
 * Tests the five channel settings readers against small XML files in a new temporary folder. A
 * theory's kind string is mapped by FileOf, ElementsOf and DefaultsOf to its file, element names
 * and default values, and Read calls the matching reader. Each test writes a file, reads it, then
 * compares the returned numbers, the file as rewritten and the warnings logged under appName.
 * Every test shares the static settings folder and the event log, so the assembly attribute turns
 * off parallel runs, and the constructor sets the folder for each new instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using IxmeZo.Utility.ServerUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxmeZo.Utility.ServerUtil.Tests
{
	/// <summary>
	/// Jobs 1 to 5 and the rules they share. Each test points the settings folder at a new
	/// temporary folder and logs under its own appName.
	/// </summary>
	public class ChannelSettingsTests : IDisposable
	{
		/// <summary>
		/// A new root and appName for each instance keep tests from seeing each other's files and
		/// log entries.
		/// </summary>
		private string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private string appName = "Test" + Guid.NewGuid().ToString("N");

		public ChannelSettingsTests()
		{
			Constants.STR_SETTING_FILES_DIR = root;
			Directory.CreateDirectory(root);
		}

		/// <summary>
		/// Deletes recursively, which also removes the "new" subfolder made by the missing-folder
		/// test.
		/// </summary>
		public void Dispose()
		{
			if (Directory.Exists(root))
				Directory.Delete(root, true);
		}

		/// <summary>
		/// The five strings match the switch cases below; any other string falls to the default
		/// branch and is treated as CatchServerMonitor.
		/// </summary>
		public static TheoryData<string> Kinds = new TheoryData<string>
		{
			"StorageUtility", "TransferQueue", "AppService", "SANConfig", "CatchServerMonitor"
		};

		// The file, its elements and their defaults for each of the five settings methods.
		private static string FileOf(string kind)
		{
			switch (kind)
			{
				case "StorageUtility": return Constants.STR_STORAGE_UTILITY_FILE;
				case "TransferQueue": return Constants.STR_TRANSFER_QUEUE_FILE;
				case "AppService": return Constants.STR_APP_SERVICE_FILE;
				case "SANConfig": return Constants.STR_K2CONFIG_FILE;
				default: return Constants.STR_CATCH_SERVER_MON_FILE;
			}
		}

		/// <summary>
		/// The order here matches DefaultsOf and the out order in Read, so index i pairs an
		/// element, its default and a returned value; Timeout is always last, which
		/// TimeoutIsKeptWithinItsRange relies on.
		/// </summary>
		private static string[] ElementsOf(string kind)
		{
			switch (kind)
			{
				case "TransferQueue":
				case "AppService": return new[] { "Port", "Timeout" };
				case "SANConfig": return new[] { "Port1", "Port2", "Timeout" };
				default: return new[] { "Port" };
			}
		}

		private static int[] DefaultsOf(string kind)
		{
			switch (kind)
			{
				case "StorageUtility": return new[] { Constants.STORAGE_UTILITY_SERVICE_PORT };
				case "TransferQueue": return new[] { Constants.TRANSFER_QUEUE_SERVICE_PORT, Constants.TRANSFER_QUEUE_TIMEOUT };
				case "AppService": return new[] { Constants.APP_SERVICE_PORT, Constants.APP_SERVICE_TIMEOUT };
				case "SANConfig": return new[] { Constants.SAN_SERVER_HTTP_PORT, Constants.SAN_SERVER_TCP_PORT, Constants.SAN_SERVER_TIMEOUT };
				default: return new[] { Constants.CATCH_SERVER_MONITOR_PORT };
			}
		}

		private int[] Read(string kind)
		{
			int a, b, c;
			switch (kind)
			{
				case "StorageUtility":
					ChannelSettings.GetStorageUtilityChannelSettings(appName, out a);
					return new[] { a };
				case "TransferQueue":
					ChannelSettings.GetTransferQueueChannelSettings(appName, out a, out b);
					return new[] { a, b };
				case "AppService":
					ChannelSettings.GetAppServiceChannelSettings(appName, out a, out b);
					return new[] { a, b };
				case "SANConfig":
					ChannelSettings.GetSANConfigChannelSettings(appName, out a, out b, out c);
					return new[] { a, b, c };
				default:
					ChannelSettings.GetCatchServerMonitorChannelSettings(appName, out a);
					return new[] { a };
			}
		}

		private string PathOf(string kind)
		{
			return Path.Combine(Constants.STR_SETTING_FILES_DIR, FileOf(kind));
		}

		/// <summary>
		/// values[i] fills elements[i]; with fewer values than elements, values[i] throws. For
		/// TransferQueue with "1001" and "7", the file becomes
		/// &lt;Settings&gt;&lt;Port&gt;1001&lt;/Port&gt;&lt;Timeout&gt;7&lt;/Timeout&gt;&lt;/Settings&gt;.
		/// </summary>
		private void WriteFile(string kind, params string[] values)
		{
			string[] elements = ElementsOf(kind);
			File.WriteAllText(PathOf(kind), "<Settings>" +
				string.Concat(elements.Select((e, i) => "<" + e + ">" + values[i] + "</" + e + ">")) + "</Settings>");
		}

		// The texts of the kind's elements as the file now holds them.
		private string[] FileValues(string kind)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(PathOf(kind));
			// SelectSingleNode returns null when the element is missing, so InnerText then throws
			// and fails any test whose reader left an element out.
			return ElementsOf(kind).Select(e => doc.DocumentElement.SelectSingleNode(e).InnerText).ToArray();
		}

		private static string[] Texts(int[] values)
		{
			return values.Select(v => v.ToString()).ToArray();
		}

		/// <summary>
		/// Reads the whole Application log, keeps entries of this source and type, and trims each
		/// message; the other test classes use it too.
		/// </summary>
		internal static string[] Entries(string source, EventLogEntryType type)
		{
			using (EventLog log = new EventLog("Application"))
				return log.Entries.Cast<EventLogEntry>()
					.Where(e => e.Source == source && e.EntryType == type)
					.Select(e => e.Message.Trim()).ToArray();
		}

		[Theory]
		[MemberData(nameof(Kinds))]
		public void ReadsTheValuesInTheFile(string kind)
		{
			// Ports get 1001, 1002 and so on by index, and Timeout gets 7; SANConfig, for example,
			// gets Port1 1001, Port2 1002, Timeout 7.
			string[] values = ElementsOf(kind).Select((e, i) => "Timeout" == e ? "7" : (1001 + i).ToString()).ToArray();
			WriteFile(kind, values);
			string before = File.ReadAllText(PathOf(kind));

			Assert.Equal(values, Texts(Read(kind)));
			// A valid file must be read without being rewritten and without logging a warning.
			Assert.Equal(before, File.ReadAllText(PathOf(kind)));
			Assert.Empty(Entries(appName, EventLogEntryType.Warning));
		}

		[Theory]
		[MemberData(nameof(Kinds))]
		public void MissingFileAndFolderAreCreatedWithDefaultsThatReadBackUnchanged(string kind)
		{
			// The subfolder does not exist, so the first read has to create both the folder and
			// the file.
			Constants.STR_SETTING_FILES_DIR = Path.Combine(root, "new");

			Assert.Equal(DefaultsOf(kind), Read(kind));
			Assert.Equal(Texts(DefaultsOf(kind)), FileValues(kind));
			string created = File.ReadAllText(PathOf(kind));

			// Reading the created file again must return the same defaults and leave its text
			// untouched, so what is written counts as valid.
			Assert.Equal(DefaultsOf(kind), Read(kind));
			Assert.Equal(created, File.ReadAllText(PathOf(kind)));
			Assert.Empty(Entries(appName, EventLogEntryType.Warning));
		}

		[Theory]
		[InlineData("StorageUtility", "99999")]
		[InlineData("TransferQueue", "0")]
		[InlineData("AppService", "port")]
		[InlineData("SANConfig", "99999")]
		[InlineData("CatchServerMonitor", "-5")]
		public void BadPortIsSetBackToItsDefault(string kind, string port)
		{
			// Starts from the defaults and puts the bad text in every non-Timeout element, so only
			// the port check can cause the warning. The cases cover too high, zero, negative and
			// not a number; SANConfig puts 99999 in both ports.
			string[] values = Texts(DefaultsOf(kind));
			for (int i = 0; i < values.Length; i++)
				if ("Timeout" != ElementsOf(kind)[i])
					values[i] = port;
			WriteFile(kind, values);

			Assert.Equal(DefaultsOf(kind), Read(kind));
			Assert.Equal(Texts(DefaultsOf(kind)), FileValues(kind));
			Assert.Contains(Entries(appName, EventLogEntryType.Warning), m => m.Contains("invalid port value which has been corrected"));
		}

		[Theory]
		[MemberData(nameof(Kinds))]
		public void MissingElementsAreAppended(string kind)
		{
			// The root is right but holds none of the expected elements; the Other element must
			// survive, so the defaults are expected to be added to the document rather than
			// replace it.
			File.WriteAllText(PathOf(kind), "<Settings><Other>1</Other></Settings>");

			Assert.Equal(DefaultsOf(kind), Read(kind));
			Assert.Equal(Texts(DefaultsOf(kind)), FileValues(kind));
			Assert.Contains("<Other>1</Other>", File.ReadAllText(PathOf(kind)));
			Assert.Contains(Entries(appName, EventLogEntryType.Warning), m => m.Contains("invalid format which has been corrected"));
		}

		/// <summary>
		/// Each kind gets an unclosed root, which is not valid XML, and a well-formed file with the
		/// wrong root; both must be replaced by defaults with exactly one warning.
		/// </summary>
		[Theory]
		[InlineData("StorageUtility", "<Settings><Port>1001</Port>")]
		[InlineData("StorageUtility", "<Config><Port>1001</Port></Config>")]
		[InlineData("TransferQueue", "<Settings><Port>1001</Port>")]
		[InlineData("TransferQueue", "<Config><Port>1001</Port></Config>")]
		[InlineData("AppService", "<Settings><Port>1001</Port>")]
		[InlineData("AppService", "<Config><Port>1001</Port></Config>")]
		[InlineData("SANConfig", "<Settings><Port1>1001</Port1>")]
		[InlineData("SANConfig", "<Config><Port1>1001</Port1></Config>")]
		[InlineData("CatchServerMonitor", "<Settings><Port>1001</Port>")]
		[InlineData("CatchServerMonitor", "<Config><Port>1001</Port></Config>")]
		public void BrokenFileOrWrongRootIsWrittenAnewWithDefaults(string kind, string content)
		{
			File.WriteAllText(PathOf(kind), content);

			Assert.Equal(DefaultsOf(kind), Read(kind));
			Assert.Equal(Texts(DefaultsOf(kind)), FileValues(kind));
			Assert.Single(Entries(appName, EventLogEntryType.Warning));
		}

		/// <summary>
		/// Columns are the text written, the value expected back and the text expected in the file
		/// afterwards. TransferQueue and AppService keep 2147483 and turn 2147484, 0 and
		/// non-numbers into 60. SANConfig keeps 180 and turns 181 and non-numbers into 60, while 0
		/// comes back and is written as -1.
		/// </summary>
		[Theory]
		[InlineData("TransferQueue", "2147483", 2147483, "2147483")]
		[InlineData("TransferQueue", "2147484", 60, "60")]
		[InlineData("TransferQueue", "0", 60, "60")]
		[InlineData("TransferQueue", "soon", 60, "60")]
		[InlineData("AppService", "2147483", 2147483, "2147483")]
		[InlineData("AppService", "2147484", 60, "60")]
		[InlineData("AppService", "0", 60, "60")]
		[InlineData("AppService", "soon", 60, "60")]
		[InlineData("SANConfig", "180", 180, "180")]
		[InlineData("SANConfig", "181", 60, "60")]
		[InlineData("SANConfig", "0", -1, "-1")]
		[InlineData("SANConfig", "soon", 60, "60")]
		public void TimeoutIsKeptWithinItsRange(string kind, string timeout, int expected, string written)
		{
			string[] values = Texts(DefaultsOf(kind));
			// Only Timeout, the last element, gets the test text; the ports keep valid defaults.
			values[values.Length - 1] = timeout;
			WriteFile(kind, values);

			Assert.Equal(expected, Read(kind).Last());
			Assert.Equal(written, FileValues(kind).Last());
		}
	}
}
