/*
 * Declares the logging contracts. Appenders and formatters each take both Event and SimpleEvent. A
 * message factory gives a header size, reads a body size from a header and builds messages. Levels
 * run from Debug 0 to Severe 4.
 */
namespace Galsabex.Payments.Core.Logging
{
	using System;

	internal interface ILoggerRegistry
	{
		void Add(ServerSocketLogger logger);
		void Remove(ServerSocketLogger logger);
	}

	public enum EventLevel
	{
		Severe = 4,
		Error = 3,
		Warning = 2,
		Info = 1,
		Debug = 0
	}

	public enum EventType
	{
		Audit = 1,
		Operation = 0
	}

	public interface IAppender
	{
		void Append(Event theEvent);
		void Append(SimpleEvent theEvent);
	}
	public interface IFormatter
	{
		string Format(Event theEvent);
		string Format(SimpleEvent theEvent);
	}
	public interface IMessageFactory
	{
		int HeaderSize { get; }
		int BodySize(ByteArray header);
		object MakeMessage(ByteArray body, int count);
		bool IncludeHeaders { get; }
	}
}
