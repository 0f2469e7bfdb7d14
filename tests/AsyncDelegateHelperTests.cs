/*
 * Checks AsyncDelegateHelper only through what it writes to the Application event log under the
 * "IxmeZo AppService" source. Each message is matched by a function name that is unique to the
 * test instance, so entries left in the shared log by earlier runs are ignored. One test drives
 * GotException until it rethrows, one calls TimeoutError, and a theory lets Dispose judge how long
 * the helper was alive.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using IxmeZo.Utility.ServerUtil;
using Xunit;

namespace IxmeZo.Utility.ServerUtil.Tests
{
	/// <summary>
	/// Job 7: retries, rethrow, timeout and the slow-call warning, read back from the event log.
	/// </summary>
	public class AsyncDelegateHelperTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own GUID-based name to
		/// look for in the log.
		/// </summary>
		private string functionName = "Call" + Guid.NewGuid().ToString("N");

		private string[] Entries(EventLogEntryType type)
		{
			// This is a substring match, so it picks up every message that names this call,
			// whatever its wording.
			return ChannelSettingsTests.Entries("IxmeZo AppService", type).Where(m => m.Contains(functionName)).ToArray();
		}

		[Fact]
		public void RetriesTwiceThenRethrows()
		{
			InvalidOperationException ex = new InvalidOperationException();
			int retries = 0;
			using (AsyncDelegateHelper helper = new AsyncDelegateHelper(functionName, 5))
			{
				// The loop ends only by a throw; Assert.Same requires the rethrown object to be ex
				// itself, not a wrapper.
				Assert.Same(ex, Assert.Throws<InvalidOperationException>((Action)(() =>
				{
					while (true)
					{
						helper.GotException(ex);
						retries++;
					}
				})));
			}

			// retries counts only the calls that returned: the first two returned and the third
			// threw.
			Assert.Equal(2, retries);
			Assert.Equal(2, Entries(EventLogEntryType.Warning).Count(m => m.EndsWith("exception. Retrying...")));
			Assert.Equal(new[] { "Exception error: " + functionName + " function caught System.InvalidOperationException exception." },
				Entries(EventLogEntryType.Error));
		}

		[Fact]
		public void TimeoutErrorLogsAndThrows()
		{
			string expected = functionName + " function did not complete in 2 seconds";
			using (AsyncDelegateHelper helper = new AsyncDelegateHelper(functionName, 2))
				Assert.Equal(expected, Assert.Throws<RemotingTimeoutException>(() => helper.TimeoutError()).Message);

			Assert.Equal(new[] { "Timeout error: " + expected }, Entries(EventLogEntryType.Error));
			Assert.Empty(Entries(EventLogEntryType.Warning));
		}

		/// <summary>
		/// timeout is the helper's limit in seconds and milliseconds is how long it lives. A
		/// 1-second limit with 900 ms is expected to warn, 0 ms with the same limit is not, and a
		/// limit of 0 gives no warning even at 900 ms.
		/// </summary>
		[Theory]
		[InlineData(1, 900, true)]
		[InlineData(1, 0, false)]
		[InlineData(0, 900, false)]
		public void DisposeWarnsOfACallSlowerThanItsLimit(int timeout, int milliseconds, bool warns)
		{
			// Elapsed time is judged when the using block disposes the helper, so the sleep is the
			// whole measured span.
			using (new AsyncDelegateHelper(functionName, timeout))
				Thread.Sleep(milliseconds);

			string[] warnings = Entries(EventLogEntryType.Warning);
			Assert.Equal(warns ? 1 : 0, warnings.Length);
			if (warns)
				Assert.Matches("^Timeout warning: " + functionName + @" function took \.9\d* seconds to complete\.$", warnings[0]);
		}
	}
}
