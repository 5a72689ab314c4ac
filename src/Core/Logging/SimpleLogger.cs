using System;
using System.Configuration.Assemblies;
using System.IO;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// A simple form of the logger which does not require configuration but send messages to the log.
	/// </summary>
	public class SimpleLogger
	{
        #region Internal variables

        /// <summary>
        /// Fixed per instance: every event from this logger carries this source and event type.
        /// </summary>
        private string source_;
		private EventType type_;

		#endregion

        #region Constructor(s)

        /// <summary>
        /// Creates an instance of the simple logger
        /// </summary>
        public SimpleLogger() 
		{
			// Without arguments the source is "Unknown" and the type is Operation.
			Init("Unknown", EventType.Operation);
		}

		/// <summary>
		/// Creates an instance of the simple logger
		/// </summary>
		public SimpleLogger(EventType type) 
		{
			Init("Unknown", type);
		}

		/// <summary>
		/// Creates an instance of the simple logger
		/// </summary>
        /// <param name="source">The source of the message</param>
		public SimpleLogger(string source) 
		{
			Init(source, EventType.Operation);
		}

		/// <summary>
		/// Creates an instance of the simple logger
		/// </summary>
        /// <param name="source">The source of the message</param>
        /// <param name="type">The type of message</param>
		public SimpleLogger(string source, EventType type) 
		{
			Init(source, type);
		}

		#endregion
	
		#region Public Methods

        /// <summary>
        /// Logs a message of the specific level
        /// </summary>
        /// <param name="level">The logging level</param>
        /// <param name="eventObject">The message</param>
        public void Log(EventLevel level, object eventObject) 
		{
			// Any failure while building or handing off the event is caught and written to the
			// console, so logging never throws into the caller.
			try 
			{
				// Create an event and process it
				SimpleEvent sevt = new SimpleEvent(DateTime.Now, type_, level, 
					source_, eventObject);
				EventManager.ProcessEvent(sevt); 
			}
			catch(Exception x) 
			{
				Console.WriteLine("!!! Event Logging Exception ({0}) {1}", x, source_);
			}
		}

		/// <summary>
        /// Logs a message of the specific level
		/// </summary>
        /// <param name="level">The logging level</param>
        /// <param name="description">The message</param>
        /// <param name="objs">Parameters included in the message</param>
		public void Log(EventLevel level, string description, params object[] objs) 
		{
			// The description always goes through composite formatting, even with no arguments. A
			// literal brace such as "{x}" raises a FormatException, which is caught, and the raw
			// description goes to the console instead of the log.
			StringWriter writer = new StringWriter();
			try 
			{
				// Create the event log description
				writer.Write(description, objs);
				// Create an event and process it
				SimpleEvent sevt = new SimpleEvent(DateTime.Now, type_, level, 
					source_, writer.ToString());
				EventManager.ProcessEvent(sevt); 
			}
			catch(Exception x) 
			{
				Console.WriteLine("!!! Event Logging Exception ({0}) {1}:{2}", x, source_, description);
			}
			finally 
			{
				writer.Close();
			}
        }

        /// <summary>
        /// Logs a severe message
        /// </summary>
        /// <param name="description">The message</param>
        /// <param name="objs">The parameters in the message</param>
        public void LogSevere(string description, params object[] objs)
        {
            // A call with a single string binds to this overload rather than the object one, so
            // plain messages are formatted too; the same holds for the other Log helpers.
            Log(EventLevel.Severe, description, objs);
        }

        /// <summary>
        /// Logs a severe message
        /// </summary>
        /// <param name="eventObject">The message</param>
        public void LogSevere(object eventObject)
        {
            Log(EventLevel.Severe, eventObject);
        }

        /// <summary>
        /// Logs an error message
        /// </summary>
        /// <param name="description">The message</param>
        /// <param name="objs">The parameters in the message</param>
        public void LogError(string description, params object[] objs)
        {
            Log(EventLevel.Error, description, objs);
        }

        /// <summary>
        /// Logs an error message
        /// </summary>
        /// <param name="eventObject">The message</param>
        public void LogError(object eventObject)
        {
            Log(EventLevel.Error, eventObject);
        }

        /// <summary>
        /// Logs a warning message
        /// </summary>
        /// <param name="description">The message</param>
        /// <param name="objs">The parameters in the message</param>
        public void LogWarning(string description, params object[] objs)
        {
            Log(EventLevel.Warning, description, objs);
        }

        /// <summary>
        /// Logs a warning message
        /// </summary>
        /// <param name="eventObject">The message</param>
        public void LogWarning(object eventObject)
        {
            Log(EventLevel.Warning, eventObject);
        }

        /// <summary>
        /// Logs an informative message
        /// </summary>
        /// <param name="description">The message</param>
        /// <param name="objs">The parameters in the message</param>
        public void LogInfo(string description, params object[] objs)
        {
            Log(EventLevel.Info, description, objs);
        }

        /// <summary>
        /// Logs an informative message
        /// </summary>
        /// <param name="eventObject">The message</param>
        public void LogInfo(object eventObject)
        {
            Log(EventLevel.Info, eventObject);
        }

        /// <summary>
        /// Logs a debug message
        /// </summary>
        /// <param name="description">The message</param>
        /// <param name="objs">The parameters in the message</param>
        public void LogDebug(string description, params object[] objs)
        {
            Log(EventLevel.Debug, description, objs);
        }

        /// <summary>
        /// Logs an debug message
        /// </summary>
        /// <param name="eventObject">The message</param>
        public void LogDebug(object eventObject)
        {
            Log(EventLevel.Debug, eventObject);
        }

        #endregion

		#region Private Methods

        private void Init(string source, EventType type) 
		{
			source_ = source;
			type_ = type;
		}
		
		#endregion
	}
}
