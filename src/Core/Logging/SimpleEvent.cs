using System;
using System.Text;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// A simple logging event.
	/// </summary>
	[Serializable]
	public class SimpleEvent
	{
		/// <summary>
		/// Initialize instance of EventObject.
		/// </summary>
		/// <param name="timeStamp">Timestamp of event object.</param>
		/// <param name="type">Event type.</param>
		/// <param name="level">Event level</param>
		/// <param name="source">Source of logging event.</param>
		/// <param name="eventObject">Logged object for event.</param>
		public SimpleEvent(DateTime timeStamp, EventType type, EventLevel level, string source, object eventObject)
		{
			// Carries no host, process or thread id, and formatters print "?" for those fields.
			timeStamp_ = timeStamp;
			type_ = type;
			level_ = level;
			source_ = source;
			eventObject_ = eventObject;
		}

		/// <summary>
		/// Timestamp of event.
		/// </summary>
		public DateTime TimeStamp
		{
			get {return timeStamp_;}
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
			StringBuilder sb = new StringBuilder(250);
			sb.Append(timeStamp_.ToString("yyyy-MM-dd, "));
			sb.Append(timeStamp_.ToString("HH:mm:ss.fff, "));
			sb.Append(type_.ToString());
			sb.Append(", ");
			sb.Append(level_.ToString());
			sb.Append(", ");
			sb.Append(source_);
			sb.Append(", ");
			// A null event object throws here.
			sb.Append(eventObject_.ToString());
			return sb.ToString();
		}

		/// <summary>
		/// Convert the class to serialized bytes.
		/// </summary>
		/// <returns>ByteArray</returns>
		public ByteArray ToBytes()
		{
			// Byte 0 is 0, bytes 1..8 hold ticks, 9..12 type and 13..16 level, then source and
			// text each as a 4-byte byte count plus UTF-8. This matches the first part of
			// Event.ToBytes.
			ByteArray result = new ByteArray();
			result.Append((byte)EventEncoder.TypeID.Simple);
			result.Append(EventEncoder.LongToHex(timeStamp_.Ticks));
			result.Append(EventEncoder.IntToHex((int)type_));
			result.Append(EventEncoder.IntToHex((int)level_));
			EventEncoder.AppendString(result, source_);
			// Only ToString text is sent, so a decoded event holds a string.
			EventEncoder.AppendString(result, eventObject_.ToString());
			return result;
		}

		/// <summary>
		/// Convert the serialized bytes back into this class.
		/// </summary>
		/// <param name="source">The serialized bytes.</param>
		/// <returns>SimpleEvent</returns>
		public static SimpleEvent FromBytes(ByteArray source)
		{
			// The type byte is not read here, because Eventfactory dispatches on it.
			long ticks = EventEncoder.HexToLong(source, 1);
			DateTime timeStamp = DateTime.MinValue;
			timeStamp = timeStamp.AddTicks(ticks);

			int index = 9;
			EventType eventType = (EventType)EventEncoder.GetInt(source, ref index);
			EventLevel eventLevel = (EventLevel)EventEncoder.GetInt(source, ref index);
			string sourceName = EventEncoder.GetString(source, ref index);
			string eventObject = EventEncoder.GetString(source, ref index);
			SimpleEvent result = new SimpleEvent(
				timeStamp,
				eventType,
				eventLevel,
				sourceName,
				eventObject
				);
			return result;
		}

		/// <summary>
		/// Timestamp of event.
		/// </summary>
		private DateTime timeStamp_;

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
	}
}
