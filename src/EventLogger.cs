using System.Diagnostics;
using System.Security;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// This class provides a central place to write logs to the Event log.
	/// </summary>
	public class EventLogger
	{
		private EventLog m_log;

        /// <summary>
        /// Becomes false when the event source cannot be created for lack of rights. From then on
        /// Write and Close return at once.
        /// </summary>
        private bool _canAccessLog = true;

        /// <summary>
		/// Create an instance of this class.
		/// </summary>
		public EventLogger()
        {
            m_log = new EventLog();
        }

        /// <summary>
        /// Define an Event Log for Accessing the System Event Log.
        /// </summary>
        /// <param name="source">Event logger source</param>
        public void CreateLog(string source)
        {
            bool sourceExists = false;

            try
            {
                // A SecurityException, raised when some logs cannot be searched without higher
                // rights, is treated as "not found", so creation is still attempted.
                sourceExists = EventLog.SourceExists(source);
            }
            catch (SecurityException)
            {
                sourceExists = false;
            }

            //Try creating the source if it doesn't exist.
            try
            {
                // Only SecurityException is caught. Other failures from CreateEventSource reach
                // the caller.
                if (!sourceExists)
                    EventLog.CreateEventSource(source, "Application");
            }
            catch (SecurityException)
            {
            	_canAccessLog = false;
            }

            // If CreateLog is never called, Source stays unset. WriteEntry then throws, and Write
            // swallows that.
            if (_canAccessLog)
            {
                //Setup event log.
                m_log.Log = "Application";
                m_log.Source = source;
            }
        }

		/// <summary>
		/// Close the Event Log.
		/// </summary>
		public void Close()
		{
            if (!_canAccessLog)
            {
                return;
            }

			if(m_log!=null)
				m_log.Close();
		}

        public enum EventSeverity
        {
            EventError = 0,
            EventWarning = 1,
            EventInformation = 2
        };

		/// <summary>
		/// Write the given message to the Event Log with the given severity.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
        public void Write(string message, EventSeverity severity)
		{
            if (!_canAccessLog)
            {
                return;
            }

            // Write failures are swallowed so that logging never interrupts the caller.
            try
            {
                switch (severity)
                {
                    case EventSeverity.EventError:
                        m_log.WriteEntry(message, EventLogEntryType.Error);
                        break;

                    case EventSeverity.EventWarning:
                        m_log.WriteEntry(message, EventLogEntryType.Warning);
                        break;

                    case EventSeverity.EventInformation:
                        m_log.WriteEntry(message, EventLogEntryType.Information);
                        break;

                    // Values outside the enum are logged as Information.
                    default:
                        m_log.WriteEntry(message, EventLogEntryType.Information);
                        break;
                }
            }
            catch
            {
            }

		}

        /// <summary>
        /// This overload always writes at Error level.
        /// </summary>
        public void Write(string message)
        {
            if (!_canAccessLog)
            {
                return;
            }

            try
            {
                m_log.WriteEntry(message, System.Diagnostics.EventLogEntryType.Error);
            }
            catch
            {
            }

        }
	}
}
