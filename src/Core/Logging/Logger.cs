using System;
using System.Diagnostics;
using System.IO;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// Logs events of a source to the registered appenders.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// The source is the class two frames up the stack. Frame 0 is GetCreatingClass, 1 is this
		/// constructor, and 2 is the code calling new Logger(). Adding a call level between them
		/// names the wrong class.
		/// </summary>
		public Logger()
		{
			Init(GetCreatingClass(), EventType.Operation);
		}

		public Logger(EventType type)
		{
			Init(GetCreatingClass(), type);
		}

		public Logger(string source, EventType type)
		{
			Init(source, type);
		}

		public Logger(string source)
		{
			Init(source, EventType.Operation);
		}
		
		/// <summary>
		/// The log event.
		/// </summary>
		/// <param name="level">The log level.</param>
		/// <param name="eventObject">The object to log.</param>
		public void Log(EventLevel level, object eventObject)
		{
			try
			{
				// Timestamps are local time. Exceptions from appenders are written to the console
				// and never reach the caller.
				Event theEvent = new Event(DateTime.Now, type_, level, source_, eventObject);
				EventManager.ProcessEvent(theEvent);
			}
			catch (Exception ex)
			{
				Console.WriteLine("!!! Event Logging Exception ({0}) {1}", ex.ToString(), source_);
			}
		}

		/// <summary>
		/// The log event.
		/// </summary>
		/// <param name="level">The log level.</param>
		/// <param name="description">The format of the log string.</param>
		/// <param name="objs">The objects used in the format.</param>
		public void Log(EventLevel level, string description, params object[] objs)
		{
			using (StringWriter writer = new StringWriter())
			{
				try
				{
					// Formatting happens before the event is built, so appenders receive only the
					// formatted text. A bad format string or a missing argument throws
					// FormatException, which is caught below with the raw description printed.
					writer.Write(description, objs);
					Event theEvent = new Event(DateTime.Now, type_, level, source_, writer.ToString());
					EventManager.ProcessEvent(theEvent);
				}
				catch (Exception ex)
				{
					Console.WriteLine("!!! Event Logging Exception ({0}) {1}:{2}", ex.ToString(), source_, description);
				}
			}
		}

		/// <summary>
		/// The log severe event.
		/// </summary>
		/// <param name="description">The format of the log string.</param>
		/// <param name="objs">The objects used in the format.</param>
		public void LogSevere(string description, params object[] objs)
		{
			// A single string argument binds to the format overload rather than the object one, so
			// braces in it are parsed as format items.
			Log(EventLevel.Severe, description, objs);
		}

		/// <summary>
		/// The log severe event.
		/// </summary>
		/// <param name="eventObject">The object to log.</param>
		public void LogSevere(object eventObject)
		{
			Log(EventLevel.Severe, eventObject);
		}

		/// <summary>
		/// The log error event.
		/// </summary>
		/// <param name="description">The format of the log string.</param>
		/// <param name="objs">The objects used in the format.</param>
		public void LogError(string description, params object[] objs)
		{
			Log(EventLevel.Error, description, objs);
		}

		/// <summary>
		/// The log error event.
		/// </summary>
		/// <param name="eventObject">The error object to log.</param>
		public void LogError(object eventObject)
		{
			Log(EventLevel.Error, eventObject);
		}

		/// <summary>
		/// The log warning event.
		/// </summary>
		/// <param name="description">The format of the log string.</param>
		/// <param name="objs">The objects used in the format.</param>
		public void LogWarning(string description, params object[] objs)
		{
			Log(EventLevel.Warning, description, objs);
		}

		/// <summary>
		/// The log warning event.
		/// </summary>
		/// <param name="eventObject">The object to log.</param>
		public void LogWarning(object eventObject)
		{
			Log(EventLevel.Warning, eventObject);
		}

		/// <summary>
		/// The log info event.
		/// </summary>
		/// <param name="description">The format of the log string.</param>
		/// <param name="objs">The objects used in the format.</param>
		public void LogInfo(string description, params object[] objs)
		{
			Log(EventLevel.Info, description, objs);
		}

		/// <summary>
		/// The log info event.
		/// </summary>
		/// <param name="eventObject">The object to log.</param>
		public void LogInfo(object eventObject)
		{
			Log(EventLevel.Info, eventObject);
		}

		/// <summary>
		/// The log debug event.
		/// </summary>
		/// <param name="description">The format of the log string.</param>
		/// <param name="objs">The objects used in the format.</param>
		public void LogDebug(string description, params object[] objs)
		{
			Log(EventLevel.Debug, description, objs);
		}

		/// <summary>
		/// The log debug event.
		/// </summary>
		/// <param name="eventObject">The object to log.</param>
		public void LogDebug(object eventObject)
		{
			Log(EventLevel.Debug, eventObject);
		}

		private void Init(string source, EventType type)
		{
			source_ = source;
			type_ = type;
		}

		/// <summary>
		/// Get the creating class that called the logging method.
		/// </summary>
		/// <remarks>
		/// Looks for the second frame due to the possible use of
		/// closer mehod.
		/// </remarks>
		private string GetCreatingClass()
		{
			try
			{
				StackTrace trace = new StackTrace();
				// Frame 2 is explained at the parameterless constructor.
				StackFrame frame = trace.GetFrame(2);

				return frame.GetMethod().DeclaringType.FullName;
			}
			catch
			{
				// Also covers a missing frame or a method without a declaring type.
				return "<Unknown>";
			}
		}

		private string source_;
		private EventType type_;
	}
}
