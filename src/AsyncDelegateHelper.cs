using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.ExceptionServices;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// Times one remote call and decides whether a caught exception is retried or rethrown. The
	/// timeout is held in milliseconds, and -1 means no limit.
	/// </summary>
	public class AsyncDelegateHelper : IDisposable
	{
		// Member variables
        private string	eventSourceName	= "IxmeZo AppService";
		private int		timeout;
		private string	functionName;
		private int		exceptions;
		private Stopwatch	stopwatch;
		private System.Diagnostics.EventLog eventLog;
		private bool	exceptionThrown;
        private bool    disposed;

		// Constructor
		public AsyncDelegateHelper(string functionName, int timeout)
		{
			// Both 0 and -1 seconds become -1 ms, the infinite wait value. Any other value is
			// scaled, e.g. 5 becomes 5000.
			if (-1 == timeout || 0 == timeout)
				this.timeout = -1;		// infinite timeout
			else
				this.timeout = timeout * 1000;		// convert to milliseconds

			this.functionName = functionName;
			// start timing
			stopwatch = Stopwatch.StartNew();
		}

		// Constructor
        public AsyncDelegateHelper(int timeout)
        {
            // functionName stays null until the property is set, so messages then start directly
            // with " function".
            if (-1 == timeout || 0 == timeout)
                this.timeout = -1;      // infinite timeout
            else
                this.timeout = timeout * 1000;      // convert to milliseconds

            // start timing
            stopwatch = Stopwatch.StartNew();
        }

        ~AsyncDelegateHelper()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

		// Properties
		public int Timeout
		{
			get { return timeout; }
		}

		public string FunctionName
		{
			get { return functionName; }
			set { functionName = value; }
		}

		// Public methods
		// Called periodically while processing - always returns true (continue processing)
		public bool Continue()
		{
				return true;
		}

		// Called when we detect a timeout
		public void TimeoutError()
		{
			double dSec = (double)timeout /1000;
			string timeoutMsg = functionName + " function did not complete in " + dSec.ToString(".###") + " seconds";
			string msg = "Timeout error: " + timeoutMsg;

			if (null == eventLog)
				SetupEventLog();
			
			// The log is closed and released before throwing, so Dispose later finds nothing to
			// close.
			eventLog.WriteEntry(msg, EventLogEntryType.Error);
			eventLog.Close();
			eventLog.Dispose();
			eventLog = null;
			stopwatch = null;

			// This flag makes Dispose skip the duration check. The stopwatch was just set to null,
			// and reading it there would throw.
			exceptionThrown = true;

            throw new RemotingTimeoutException(timeoutMsg);
		}

		// Called when we detect another exception in the middle of our function
		public void GotException(Exception ex)
		{
			if (null == eventLog)
				SetupEventLog();
			// The first two exceptions log a warning and pause 100 ms so the caller can retry. The
			// third and later ones log an error and rethrow.
			exceptions++;
			if (exceptions > 2)
			{
				string msg = "Exception error: " + functionName + " function caught " + ex.GetType() + " exception.";
				eventLog.WriteEntry(msg, EventLogEntryType.Error);
				eventLog.Close();
				eventLog.Dispose();
				eventLog = null;
				stopwatch = null;

				exceptionThrown = true;

				ExceptionDispatchInfo.Capture(ex).Throw();
			}
			else
			{
				string msg = "Exception warning: " + functionName + " function caught " + ex.GetType() + " exception. Retrying...";
				eventLog.WriteEntry(msg, EventLogEntryType.Warning);

				//Sleep for 100 milliseconds
				Thread.Sleep(100);
			}
		}

		/// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Everything has been released, so the finalizer must not run Dispose(false) again.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposeManagedResources">
        ///     True if managed resources should be  explicitly disposed;false if only unmanaged resources should be released
        /// </param>
        protected void Dispose(bool disposeManagedResources)
        {
            if (disposed == false)
            {
                // Runs only when no timeout or failure was logged, because those paths null the
                // stopwatch.
                if (exceptionThrown == false)
                {
                    long lMSec = stopwatch.ElapsedMilliseconds;
                    // With no timeout the limit is 3000 ms. Otherwise it is the smaller of 3/4 of
                    // the timeout and 10 s: an 8 s timeout gives 6000 ms, a 60 s timeout gives
                    // 10000 ms.
                    double dLimit = 3000;
                    if (-1 != timeout)
                        // set limit to 3/4 the timeout time or 10 seconds, whichever is smaller
                        dLimit = Math.Min(timeout * 0.75, 10000);
                    if (lMSec > dLimit)
                    {
                        double dSec = (double)lMSec / 1000;
                        string msg = "Timeout warning: " + functionName + " function took " +
                            dSec.ToString(".###") + " seconds to complete.";
                        if (null == eventLog)
                            SetupEventLog();
                        eventLog.WriteEntry(msg, EventLogEntryType.Warning);
                    }
                }
                if (null != eventLog)
                {
                    eventLog.Close();
                    eventLog.Dispose();
                    eventLog = null;
                }
                stopwatch = null;
                disposed = true;
            }
        }

		// private method
		private void SetupEventLog()
		{
			// This writes under the fixed eventSourceName, not a per-application source.
			eventLog = new EventLog();
			eventLog.Log = "Application";
			eventLog.Source = eventSourceName;
		}
	}

}
