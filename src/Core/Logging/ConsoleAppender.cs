/*
 * Writes each event to the console as one line, using the formatter given at construction or a
 * default SimpleFormatter; registration with the event manager comes from the base Open.
 */
using System;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// Appender that writes to the Console
	/// </summary>
	public class ConsoleAppender : AppenderBase
	{
		public ConsoleAppender()
		{
			formatter_ = new SimpleFormatter();
		}

		public ConsoleAppender(IFormatter formatter)
		{
			formatter_ = formatter;
		}

		public override void Append(Event theEvent)
		{
            Console.WriteLine(formatter_.Format(theEvent));
		}

		public override void Append(SimpleEvent theEvent)
		{
            Console.WriteLine(formatter_.Format(theEvent));
		}

		private IFormatter formatter_;
	}
}
