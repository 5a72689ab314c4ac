/*
 * Declares enumerations and a serial-port contract for serial communication. ISerialAPI opens a
 * named port with a baud rate, ByteSize, Parity and StopBits, and reads and writes bytes. It sets
 * the read and write timeouts, lets callers set the DTR and RTS lines, and reports CTS and DSR.
 */
namespace Galsabex.Payments.Core.Serial
{
	using System;

	/// <summary>
	/// Names the ASCII control characters 0x00 to 0x1F as byte values.
	/// </summary>
	public enum AsciiTable : byte
	{
		Nul = 0x00,
		Soh = 0x01,
		Stx = 0x02,
		Etx = 0x03,
		Eot = 0x04,
		Enq = 0x05,
		Ack = 0x06,
		Bel = 0x07,
		Bs = 0x08,
		Ht = 0x09,
		Lf = 0x0A,
		Vt = 0x0B,
		Ff = 0x0C,
		Cr = 0x0D,
		So = 0x0E,
		Si = 0x0F,
		Dle = 0x10,
		Dc1 = 0x11,
		Dc2 = 0x12,
		Dc3 = 0x13,
		Dc4 = 0x14,
		Nak = 0x15,
		Syn = 0x16,
		Etb = 0x17,
		Can = 0x18,
		Em = 0x19,
		Sub = 0x1A,
		Esc = 0x1B,
		Fs = 0x1C,
		Gs = 0x1D,
		Rs = 0x1E,
		Us = 0x1F,
	}

	public enum ByteSize : byte
	{
		FiveBit = 0x05,
		SixBit = 0x06,
		SevenBit = 0x07,
		EightBit = 0x08,
	}

	internal interface ISerialAPI
	{
		void Open(string serialPort, int baudRate, ByteSize byteSize, Parity parity, StopBits stopBits);
		void Close();
		ByteArray Read(int numBytes);
		int Write(byte[] writeBytes);
		bool Connected { get; }
		void SetCommunicationTimeouts(TimeSpan readTotalTimeoutConstant, TimeSpan writeTotalTimeoutConstant);
		bool DTR { set; }
		bool RTS { set; }
		bool CTS { get; }
		bool DSR { get; }
	}

	public enum Parity : byte
	{
		No = 0x00,
		Odd = 0x01,
		Even = 0x02,
		Mark = 0x03,
		Space = 0x04,
	}

	public enum StopBits : byte
	{
		One = 0x00,
		OnePointFive = 0x01,
		Two = 0x02,
	}
}
