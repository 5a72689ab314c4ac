using System;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Threading;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// EventObject contains information about a logging.
	/// </summary>
	[Serializable]
	public class Event
	{
		/// <summary>
		/// Static initialization.
		/// </summary>
		static Event()
		{
			// Host name and process id are read once per process and copied into every event built
			// here. Only FromBytes replaces them with the sender's values.
			localProcessId_ = Process.GetCurrentProcess().Id;

			localMachine_ = Dns.GetHostName();
		}

		/// <summary>
		/// Initialize instance of EventObject.
		/// </summary>
		/// <param name="timeStamp">Timestamp of event object.</param>
		/// <param name="type">Event type.</param>
		/// <param name="level">Event level</param>
		/// <param name="source">Source of logging event.</param>
		/// <param name="eventObject">Logged object for event.</param>
		public Event(DateTime timeStamp, EventType type, EventLevel level, string source, object eventObject)
		{
			timeStamp_ = timeStamp;
			type_ = type;
			level_ = level;
			source_ = source;
			eventObject_ = eventObject;
			// This is the id of the thread running the constructor, so an event must be built on
			// the thread it describes.
			threadId_ = Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Timestamp of event.
		/// </summary>
		public DateTime TimeStamp
		{
			get {return timeStamp_;}
		}

		public string HostName
		{
			get {return machine_;}
		}

		public int ProcessId
		{
			get {return processId_;}
		}

		public int ThreadId
		{
			get {return threadId_;}
		}

		/// <summary>
		/// Event type.
		/// </summary>
		public EventType Type
		{
			get {return type_;}
		}

		/// <summary>
		/// Event level.
		/// </summary>
		public EventLevel Level
		{
			get {return level_;}
		}

		/// <summary>
		/// Source of the event.
		/// </summary>
		public string Source
		{
			get {return source_;}
		}

		/// <summary>
		/// The event object.
		/// </summary>
		public object EventObject
		{
			get {return eventObject_;}
		}

		/// <summary>
		/// Returns event as string.
		/// </summary>
		/// <returns>Event as string.</returns>
		public override string ToString()
		{
			// eventObject_.ToString is called below, so an event with a null object throws here.
			StringBuilder sb = new StringBuilder(250);
			sb.Append(timeStamp_.ToString("yyyy-MM-dd, "));
			sb.Append(timeStamp_.ToString("HH:mm:ss.fff, "));
			sb.Append(machine_);
			sb.Append(", ");
			sb.Append("("); 
			sb.Append(processId_.ToString());
			sb.Append(":");
			sb.Append(threadId_.ToString());
			sb.Append("), ");
			sb.Append(type_.ToString());
			sb.Append(", ");
			sb.Append(level_.ToString());
			sb.Append(", ");
			sb.Append(source_);
			sb.Append(", ");
			sb.Append(eventObject_.ToString());
			return sb.ToString();
		}

		/// <summary>
		/// Convert the class to serialized bytes.
		/// </summary>
		/// <returns>ByteArray</returns>
		public ByteArray ToBytes()
		{
			// Layout: byte 0 type id, bytes 1..8 ticks, 4 bytes type, 4 bytes level, source and
			// text each as a 4-byte byte count plus UTF-8, then thread id, process id and host
			// name. Everything before the thread id matches SimpleEvent.ToBytes except byte 0.
			ByteArray result = new ByteArray();
			result.Append((byte)EventEncoder.TypeID.Standard);
			result.Append(EventEncoder.LongToHex(timeStamp_.Ticks));
			result.Append(EventEncoder.IntToHex((int)type_));
			result.Append(EventEncoder.IntToHex((int)level_));
			EventEncoder.AppendString(result, source_);
			// Only the object's ToString text is sent, so a decoded event always holds a string
			// EventObject.
			EventEncoder.AppendString(result, eventObject_.ToString());

			result.Append(EventEncoder.IntToHex(threadId_));
			result.Append(EventEncoder.IntToHex(processId_));
			EventEncoder.AppendString(result, machine_);
			return result;
		}

		/// <summary>
		/// Convert the serialized bytes back into this class.
		/// </summary>
		/// <param name="source">The serialized bytes.</param>
		/// <returns>Event</returns>
		public static Event FromBytes(ByteArray source)
		{
			// Offset 1 skips the type byte. Ticks fill bytes 1..8, so the next field starts at 1 +
			// 8 = 9.
			long ticks = EventEncoder.HexToLong(source, 1);
			DateTime timeStamp = DateTime.MinValue;
			// Ticks added to DateTime.MinValue restore the instant, but the Kind is always
			// Unspecified.
			timeStamp = timeStamp.AddTicks(ticks);

			int index = 9;
			EventType eventType = (EventType)EventEncoder.GetInt(source, ref index);
			EventLevel eventLevel = (EventLevel)EventEncoder.GetInt(source, ref index);
			string sourceName = EventEncoder.GetString(source, ref index);
			string eventObject = EventEncoder.GetString(source, ref index);

            // thread id, process id and host name of the sender are kept
            int threadId = EventEncoder.GetInt(source, ref index);
            int processId = EventEncoder.GetInt(source, ref index);
            string machine = EventEncoder.GetString(source, ref index);

			// The constructor stamps the local thread, process and host. The assignments below
			// must follow it to put back the sender's values.
			Event result = new Event(
				timeStamp,
				eventType,
				eventLevel,
				sourceName,
				eventObject
				);
			result.threadId_ = threadId;
			result.processId_ = processId;
			result.machine_ = machine;
			return result;
		}

		/// <summary>
		/// Timestamp of event.
		/// </summary>
		private DateTime timeStamp_;

		/// <summary>
		/// The current thread id.
		/// </summary>
		private int threadId_;

		/// <summary>
		/// Event type.
		/// </summary>
		private EventType type_;

		/// <summary>
		/// Event level.
		/// </summary>
		private EventLevel level_;

		/// <summary>
		/// Event source.
		/// </summary>
		private string source_;

		/// <summary>
		/// Event object.
		/// </summary>
		private object eventObject_;

		/// <summary>
		/// Machine name of the process that made the event.
		/// </summary>
		private string machine_ = localMachine_;

		/// <summary>
		/// Id of the process that made the event.
		/// </summary>
		private int processId_ = localProcessId_;

		/// <summary>
		/// Static machine name.
		/// </summary>
		private static string localMachine_;

		/// <summary>
		/// Static process id.
		/// </summary>
		private static int localProcessId_;
	}
}
