using System;

namespace Galsabex.Payments.Core.Messaging.VMP
{
	///<summary>
	///<para>
	///The fixed-size header in front of every VMP message. Numbers are big-endian, as
	///<see cref="ArrayUtils"/> writes them:
	///</para>
	///<code>
	/// offset size field
	///  0     3    marker "VMP" (0x56 0x4D 0x50)
	///  3     1    message type in bits 0-6, test-route flag in bit 7
	///  4     4    format code (see VMPFormat)
	///  8     4    source node
	/// 12     4    destination node
	/// 16     8    message ID
	/// 24     4    payload size, the number of bytes after the header (never negative)
	///</code>
	///</summary>
	public class VMPHeader
	{
		/// <summary>
		/// Header length in bytes.
		/// </summary>
		public const int Size = 28;

		private const byte TestRouteBit = 0x80;
		private static readonly byte[] Marker = { 0x56, 0x4D, 0x50 };

		//...Fields
		private byte type_;
		private uint formatCode_;
		private uint sourceNode_;
		private uint destNode_;
		private ulong messageID_;
		private int payloadSize_;

		public uint SourceNode
		{
			get { return sourceNode_; }
			set { sourceNode_ = value; }
		}

		public uint DestNode
		{
			get { return destNode_; }
			set { destNode_ = value; }
		}

		public ulong MessageID
		{
			get { return messageID_; }
			set { messageID_ = value; }
		}

		public uint FormatCode
		{
			get { return formatCode_; }
			set { formatCode_ = value; }
		}

		/// <summary>
		/// The message type without the test-route bit. Setting it rewrites the whole type byte and
		/// so clears the test-route flag; codes the enum does not name are kept as they are.
		/// </summary>
		public VMPMessageType Type
		{
			get { return (VMPMessageType)(type_ & ~TestRouteBit); }
			set { type_ = (byte)((byte)value & ~TestRouteBit); }
		}

		public int PayloadSize
		{
			get { return payloadSize_; }
			set { payloadSize_ = value; }
		}

		/// <summary>
		/// The high bit of the type byte.
		/// </summary>
		public bool TestRoute
		{
			get { return (type_ & TestRouteBit) != 0; }
			set { type_ = (byte)(value ? (type_ | TestRouteBit) : (type_ & ~TestRouteBit)); }
		}

		/// <summary>
		/// Writes the header in its wire form.
		/// </summary>
		/// <returns>Exactly <see cref="Size"/> bytes.</returns>
		public ByteArray WriteToBuffer()
		{
			ByteArray buffer = new ByteArray(Marker);

			buffer.Append(type_);
			buffer.Append(ArrayUtils.UIntToHex(formatCode_));
			buffer.Append(ArrayUtils.UIntToHex(sourceNode_));
			buffer.Append(ArrayUtils.UIntToHex(destNode_));
			buffer.Append(ArrayUtils.LongToHex((long)messageID_));
			buffer.Append(ArrayUtils.IntToHex(payloadSize_));

			return buffer;
		}

		/// <summary>
		/// Reads a header from its wire form.
		/// </summary>
		/// <param name="buffer">Exactly <see cref="Size"/> bytes.</param>
		/// <exception cref="FormatException">The buffer is not a VMP header.</exception>
		public static VMPHeader ReadFromBuffer(ByteArray buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if (buffer.Count != Size)
			{
				throw new FormatException(string.Format("VMP header must be {0} bytes, got {1}", Size, buffer.Count));
			}
			for (int i = 0; i < Marker.Length; i++)
			{
				if (buffer[i] != Marker[i])
				{
					throw new FormatException("VMP header marker missing");
				}
			}

			VMPHeader header = new VMPHeader();

			header.type_ = buffer[3];
			header.formatCode_ = ArrayUtils.HexToUInt(buffer, 4);
			header.sourceNode_ = ArrayUtils.HexToUInt(buffer, 8);
			header.destNode_ = ArrayUtils.HexToUInt(buffer, 12);
			header.messageID_ = (ulong)ArrayUtils.HexToLong(buffer, 16);
			header.payloadSize_ = ArrayUtils.HexToInt(buffer, 24);

			if (header.payloadSize_ < 0)
			{
				throw new FormatException(string.Format("VMP payload size {0} is negative", header.payloadSize_));
			}

			return header;
		}
	}
}
