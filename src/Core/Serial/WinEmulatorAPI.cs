/*
 * Simulates a device in memory for ports named with the emulator prefix. Write decodes the
 * outgoing frame and stores a canned reply in responseBa_, and the next Read hands that reply back
 * and empties it. Open and Close only toggle hComm_, so Write's closed-port check behaves as on a
 * real port. Timeouts are ignored and the modem-line members throw.
 */
using System;

namespace Galsabex.Payments.Core.Serial
{
	internal class WinEmulatorAPI : SerialAPIBase, ISerialAPI
	{
		private const byte STX = 2;
		private const byte ETX = 3;
		private const byte ACK = 6;
		private const byte NAK = 21;

		//-------------------------------------------------------------
		public void SetCommunicationTimeouts(TimeSpan readTotalTimeoutConstant, TimeSpan writeTotalTimeoutConstant)
		{
		}

		//-------------------------------------------------------------
		public void Open(string serialPort, int baudRate, ByteSize byteSize, Parity parity, StopBits stopBits)
		{
			hComm_ = 1;
		}

		//-------------------------------------------------------------
		public void Close()
		{
			hComm_ = INVALID_HANDLE_VALUE;
		}

		/// <summary>
		/// Pending reply, replaced by each Write except when ba.Equals a single ACK byte.
		/// </summary>
		ByteArray responseBa_ = new ByteArray();

		//-------------------------------------------------------------
		public ByteArray Read(int numBytes)
		{
			// numBytes is ignored: the whole pending reply comes back at once, and a second Read
			// with no Write between returns an empty array.
			ByteArray ba = new ByteArray(responseBa_);

			responseBa_.Clear();

			return ba;
		}

		// Implementation of the VTS.R100 protocol
		//-------------------------------------------------------------
		public int Write(byte[] writeBytes)
		{
			if (hComm_ != INVALID_HANDLE_VALUE)
			{
				ByteArray ba = new ByteArray(writeBytes);

				// Writes longer than 3 bytes lose their first byte and last two (STX, ETX, LRC);
				// shorter writes are matched unchanged.
				if (ba.Count > 3)
				{
					ba = ba.SubArray(1, ba.Count - 3);
				}

				string text = System.Text.Encoding.ASCII.GetString(ba.Bytes, 0, ba.Count);

				// "devicetimeout" queues no reply, so the next Read returns nothing.
				if (text.ToLower() == "devicetimeout")
				{
					responseBa_ = new ByteArray();
				}
				else if (text.ToLower() == "nak")
				{
					responseBa_ = new ByteArray(NAK);
				}
				else if (!ba.Equals(new byte[] { ACK }))
				{
					if (text.ToLower() == "ackrequest")
					{
						responseBa_ = new ByteArray(ACK);
					}
					else
					{
						// Other bodies are echoed as an acknowledged frame: STX "12" ETX LRC
						// queues ACK STX '1' '2' ETX 0x00.
						responseBa_ = new ByteArray();

						responseBa_.Append(ACK);
						responseBa_.Append(STX);
						responseBa_.Append(ba);
						responseBa_.Append(ETX);
						responseBa_.Append(SerialPortUtils.CalculateLrc(ba));
					}
				}
			}
			else
			{
				throw new SerialException("Attempt to write to closed port");
			}

			return writeBytes.Length;
		}

		//-------------------------------------------------------------
		public bool DTR
		{
			set
			{
				throw new SerialException("Not implemented");
			}
		}

		//-------------------------------------------------------------
		public bool RTS
		{
			set
			{
				throw new SerialException("Not implemented");
			}
		}

		//-------------------------------------------------------------
		public bool CTS
		{
			get
			{
				throw new SerialException("Not implemented");
			}
		}

        //-------------------------------------------------------------
        public bool DSR
        {
            get
            {
                throw new SerialException("Not implemented");
            }
        }


        protected IntPtr CreateFile(string FileName)
        {
            return new IntPtr(0);
        }
	}
}
