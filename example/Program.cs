/*
 * Runs each library job once against the settings folder named by the first argument and prints
 * what it gets. The folder must be set first, because every settings call after it reads and may
 * rewrite its file there. The rest runs in order: it reads five channel settings, formats property
 * flags, drives one AsyncDelegateHelper through retries and another through a timeout, lets a
 * remoting lease end under a DisposingSponsor, and writes an event log entry.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Utility.ServerUtil.Example
{
	/// <summary>
	/// Calls each job of the library once on the settings folder given as the first argument.
	/// </summary>
	class Program
	{
		/// <summary>
		/// Deriving from MarshalByRefObject lets the object be marshaled and given a lease; Dispose
		/// only signals Disposed, so Main can wait on the sponsor's call.
		/// </summary>
		class Remoted : MarshalByRefObject, IDisposable
		{
			public ManualResetEvent Disposed = new ManualResetEvent(false);

			public void Dispose()
			{
				Disposed.Set();
			}
		}

		static void Main(string[] args)
		{
			// With no argument, args[0] throws IndexOutOfRangeException before anything else runs.
			Constants.STR_SETTING_FILES_DIR = args[0];

			// port, port2 and timeout are reused: each settings call overwrites them just before
			// they are printed.
			int port, port2, timeout;
			ChannelSettings.GetStorageUtilityChannelSettings("Example", out port);
			Console.WriteLine("Storage utility: port " + port);
			ChannelSettings.GetTransferQueueChannelSettings("Example", out port, out timeout);
			Console.WriteLine("Transfer queue: port " + port + ", timeout " + timeout);
			ChannelSettings.GetAppServiceChannelSettings("Example", out port, out timeout);
			Console.WriteLine("App service: port " + port + ", timeout " + timeout);
			ChannelSettings.GetSANConfigChannelSettings("Example", out port, out port2, out timeout);
			Console.WriteLine("SAN config: http port " + port + ", tcp port " + port2 + ", timeout " + timeout);
			ChannelSettings.GetCatchServerMonitorChannelSettings("Example", out port);
			Console.WriteLine("Catch server monitor: port " + port);

			// The tests expect Name and Format together to print as "Name+Format".
			Console.WriteLine("Properties: " + Constants.GetPropertyString(AssetProperty.Name | AssetProperty.Format));

			// The first two exceptions are retried, the third is rethrown.
			using (AsyncDelegateHelper helper = new AsyncDelegateHelper("Example", 5))
			{
				// The loop has no exit test; it ends only through the break once GotException
				// throws, so attempt counts the calls made on this one helper.
				for (int attempt = 1; ; attempt++)
				{
					try
					{
						helper.GotException(new InvalidOperationException());
						Console.WriteLine("Attempt " + attempt + ": retried");
					}
					catch (InvalidOperationException)
					{
						Console.WriteLine("Attempt " + attempt + ": rethrown");
						break;
					}
				}
			}
			// The catch sits outside the using, so the helper is already disposed when the message
			// is printed; the tests expect it to read "Example function did not complete in 2
			// seconds".
			try
			{
				using (AsyncDelegateHelper helper = new AsyncDelegateHelper("Example", 2))
					helper.TimeoutError();
			}
			catch (RemotingTimeoutException ex)
			{
				Console.WriteLine("Timeout: " + ex.Message);
			}

			// These process-wide times must be set before Marshal, since a lease takes its times
			// when it is created; 400 ms of lease polled every 100 ms ends well within the
			// 5-second wait below.
			LifetimeServices.LeaseManagerPollTime = TimeSpan.FromMilliseconds(100);
			LifetimeServices.LeaseTime = TimeSpan.FromMilliseconds(400);
			Remoted remoted = new Remoted();
			RemotingServices.Marshal(remoted);
			((ILease)RemotingServices.GetLifetimeService(remoted)).Register(new DisposingSponsor(remoted));
			// WaitOne returns false if Dispose was not called within 5000 ms, so a lease that
			// never ends prints False instead of hanging.
			Console.WriteLine("Disposed at lease end: " + remoted.Disposed.WaitOne(5000));

			// CreateLog must come before Write, because it sets the source that Write logs under;
			// the tests show writes made without it are lost.
			EventLogger logger = new EventLogger();
			logger.CreateLog("Example");
			logger.Write("Example done.", EventLogger.EventSeverity.EventInformation);
			logger.Close();
			Console.WriteLine("Event log written");
		}
	}
}
