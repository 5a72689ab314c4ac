using System;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// Simple formatter.
	/// </summary>
	public class SimpleFormatter : IFormatter
	{
		/// <summary>
		/// Initialize instance of a SimpleFormatter.
		/// </summary>
		public SimpleFormatter()
		{
			// Tokens: %d date, %t time, %m milliseconds, %H host, %P empty, %p process, %c thread,
			// %T type, %L level, %S source, %M message. "(%p:%c)" becomes, for example,
			// "(1234:7)".
			format_ = "%d, %t.%m, %H, %P(%p:%c), %T, %L, %S, %M";
			simpleFormat_ = "%d, %t.%m, %T, %L, %S, %M";
		}

		/// <summary>
		/// Initialize instance of a SimpleFormatter with a format string.
		/// </summary>
		/// <param name="format">The format string to use.</param>
		public SimpleFormatter(string format)
		{
			// Both kinds of event share this string, so host, process and thread tokens show "?"
			// for simple events.
			format_ = format;
			simpleFormat_ = format;
		}

		/// <summary>
		/// Initialize instance of a SimpleFormatter with a format string.
		/// </summary>
		/// <param name="format">The format string to use.</param>
		/// <param name="simpleFormat">The format string to use for simple events.</param>
		public SimpleFormatter(string format, string simpleFormat)
		{
			format_ = format;
			simpleFormat_ = simpleFormat;
		}

		/// <summary>
		/// Formats and returns a string.
		/// </summary>
		/// <param name="theEvent">The event.</param>
		/// <returns>The formated string.</returns>	
		public string Format(Event theEvent)
		{
			// Replacements apply in sequence to the growing result, so a value containing a later
			// token is expanded as well. For example, a source of "%M" becomes the message.
			string result = format_;
			result = result.Replace("%d", theEvent.TimeStamp.ToString("yyyy-MM-dd"));
			result = result.Replace("%t", theEvent.TimeStamp.ToString("HH:mm:ss"));
			result = result.Replace("%m", theEvent.TimeStamp.ToString("fff"));
			result = result.Replace("%H", theEvent.HostName);
			result = result.Replace("%P", "");
			result = result.Replace("%p", theEvent.ProcessId.ToString());
			result = result.Replace("%c", theEvent.ThreadId.ToString());
			result = result.Replace("%T", theEvent.Type.ToString());
			result = result.Replace("%L", theEvent.Level.ToString());
			result = result.Replace("%S", theEvent.Source);
			// A null EventObject throws here.
			result = result.Replace("%M", theEvent.EventObject.ToString());
			return result;
		}

		/// <summary>
		/// Formats a simple event; host, process and thread fields are shown as "?".
		/// </summary>
		/// <param name="theEvent">The event.</param>
		/// <returns>The formatted string.</returns>	
		public string Format(SimpleEvent theEvent)
		{
			string result = simpleFormat_;
			result = result.Replace("%d", theEvent.TimeStamp.ToString("yyyy-MM-dd"));
			result = result.Replace("%t", theEvent.TimeStamp.ToString("HH:mm:ss"));
			result = result.Replace("%m", theEvent.TimeStamp.ToString("fff"));
			result = result.Replace("%H", "?");
			result = result.Replace("%P", "?");
			result = result.Replace("%p", "?");
			result = result.Replace("%c", "?");
			result = result.Replace("%T", theEvent.Type.ToString());
			result = result.Replace("%L", theEvent.Level.ToString());
			result = result.Replace("%S", theEvent.Source);
			result = result.Replace("%M", theEvent.EventObject.ToString());
			return result;
		}

		private string format_;
		private string simpleFormat_;
	}
}
