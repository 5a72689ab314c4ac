using System.Text;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// Helpers to encode and decode event fields as bytes.
	/// </summary>
	abstract class EventEncoder
	{
		/// <summary>
		/// The first byte of every encoded event, and Eventfactory dispatches on it. Changing a
		/// value breaks reading bytes from other senders.
		/// </summary>
		public enum TypeID
		{
			Simple = 0,
			Standard = 1,
		}

		public static ByteArray IntToHex(int intValue)
		{
			return ArrayUtils.IntToHex(intValue);
		}

		public static int HexToInt(ByteArray bytes, int index)
		{
			return ArrayUtils.HexToInt(bytes, index);
		}

		public static long HexToLong(ByteArray bytes, int index)
		{
			return ArrayUtils.HexToLong(bytes, index);
		}

		public static ByteArray LongToHex(long longValue)
		{
			return ArrayUtils.LongToHex(longValue);
		}

		public static void AppendString(ByteArray array, string value)
		{
			// UTF-8 on both sides, so text beyond ASCII is kept; ASCII text gives the same bytes.
			byte[] valueBytes = Encoding.UTF8.GetBytes(value);
			array.Append(ArrayUtils.IntToHex(valueBytes.Length));
			array.Append(valueBytes);
		}

		/// <summary>
		/// Reads 4 bytes and moves index past them. For example, index 9 reads bytes 9..12 and
		/// leaves index at 13.
		/// </summary>
		public static int GetInt(ByteArray array, ref int index)
		{
			index += 4;
			return ArrayUtils.HexToInt(array, index-4);
		}

		/// <summary>
		/// The prefix counts UTF-8 bytes, not characters, to match AppendString.
		/// </summary>
		public static string GetString(ByteArray array, ref int index)
		{
			int length = EventEncoder.GetInt(array, ref index);
			string val = Encoding.UTF8.GetString(array.Bytes, index, length);
			index += length;
			return val;
		}
	}
}
