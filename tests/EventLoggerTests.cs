/*
 * Writes through EventLogger under a source unique to each test instance and reads the result back
 * from the Application log. The tests cover the entry type for each severity, the single-argument
 * Write, and writes made before CreateLog. The last test has no assertion: it passes if neither
 * Write throws.
 */
using System;
using System.Diagnostics;
using IxmeZo.Utility.ServerUtil;
using Xunit;

namespace IxmeZo.Utility.ServerUtil.Tests
{
	/// <summary>
	/// Job 9: entries written through EventLogger, read back from Mono's local event log.
	/// </summary>
	public class EventLoggerTests
	{
		/// <summary>
		/// A new source per instance means the log reads only this test's entries, even though the
		/// log keeps entries from earlier runs.
		/// </summary>
		private string source = "Logger" + Guid.NewGuid().ToString("N");

		[Theory]
		[InlineData(EventLogger.EventSeverity.EventError, EventLogEntryType.Error)]
		[InlineData(EventLogger.EventSeverity.EventWarning, EventLogEntryType.Warning)]
		[InlineData(EventLogger.EventSeverity.EventInformation, EventLogEntryType.Information)]
		[InlineData((EventLogger.EventSeverity)7, EventLogEntryType.Information)]
		public void WritesAtItsSeverity(EventLogger.EventSeverity severity, EventLogEntryType type)
		{
			EventLogger logger = new EventLogger();
			logger.CreateLog(source);
			logger.Write("Logged.", severity);
			logger.Close();

			Assert.Equal(new[] { "Logged." }, ChannelSettingsTests.Entries(source, type));
		}

		[Fact]
		public void WriteWithoutSeverityIsAnError()
		{
			EventLogger logger = new EventLogger();
			logger.CreateLog(source);
			// Without Close, the entry is still expected to be in the log when it is read.
			logger.Write("Failed.");

			Assert.Equal(new[] { "Failed." }, ChannelSettingsTests.Entries(source, EventLogEntryType.Error));
		}

		[Fact]
		public void WriteThatFailsIsSwallowed()
		{
			// With no CreateLog the source is unset, so the entry is refused.
			EventLogger logger = new EventLogger();
			// If either Write let an exception out, the test would fail.
			logger.Write("Lost.", EventLogger.EventSeverity.EventWarning);
			logger.Write("Lost.");
		}
	}
}
