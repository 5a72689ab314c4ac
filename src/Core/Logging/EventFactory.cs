/*
 * Rebuilds an Event or SimpleEvent from serialized bytes by reading the type tag in the first
 * byte, the tag their ToBytes writes. An empty body or an unknown tag is reported through LogDebug
 * and yields null.
 */
using System;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// The event factory.
	/// </summary>
	abstract class Eventfactory
	{
		static SimpleLogger logger_ = new SimpleLogger("EventFactory");

		public static object FromBytes(ByteArray body)
		{
			if (body == null)
			{
				throw new ArgumentNullException("body");
			}

			object result = null;

			if (body.Count > 0)
			{
				switch (body[0])
				{
					case (byte)EventEncoder.TypeID.Simple:
						result = SimpleEvent.FromBytes(body);
						break;
					case (byte)EventEncoder.TypeID.Standard:
						result = Event.FromBytes(body);
						break;
					default:
						logger_.LogDebug("Unknown event type {0}", body[0]);
						break;
				}
			}
			else
			{
				logger_.LogDebug("Invalid empty event body");
			}
			return result;
		}
	}
}
