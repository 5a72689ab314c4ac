using System.Collections;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// The event manager.
	/// </summary>
	class EventManager
	{
		static EventManager()
		{
			appenders_ = new ArrayList();
		}

		private EventManager()
		{
		}

		/// <summary>
		/// Process an event.
		/// </summary>
		/// <param name="logEvent">The log event to process.</param>
		public static void ProcessEvent(Event logEvent)
		{
			// Appenders run one after another on the caller's thread while the lock is held. One
			// that throws stops the rest. One that registers or deregisters from inside Append
			// changes the list mid-enumeration, and the enumeration then throws.
			lock (appenders_)
			{
				foreach (IAppender appender in appenders_)
				{
					appender.Append(logEvent);
				}
			}
		}

		/// <summary>
		/// Process an event.
		/// </summary>
		/// <param name="logEvent">The log event to process.</param>
		public static void ProcessEvent(SimpleEvent logEvent)
		{
			lock (appenders_)
			{
				foreach (IAppender appender in appenders_)
				{
					appender.Append(logEvent);
				}
			}
		}

		/// <summary>
		/// Register an appender.
		/// </summary>
		/// <param name="appender">The appender.</param>
		public static void RegisterAppender(IAppender appender)
		{
			lock (appenders_)
			{
				// Nothing prevents duplicates, so an appender opened twice gets each event twice,
				// and each Remove takes out one entry.
				appenders_.Add(appender);
			}
		}

		/// <summary>
		/// Deregister an appender.
		/// </summary>
		/// <param name="appender">The appender.</param>
		public static void DeRegisterAppender(IAppender appender)
		{
			lock (appenders_)
			{
				appenders_.Remove(appender);
			}
		}

		/// <summary>
		/// The appender list.
		/// </summary>
		private static ArrayList appenders_;
	}
}
