/*
 * Wraps a serial connection behind ISerialAPI. Open picks the implementation: an in-memory
 * emulator, the Windows CE one or the Win32 one. Reads, writes, timeouts and modem lines are then
 * passed straight to it. Each constructor calls Open before assigning ReadTimeout and
 * WriteTimeout, because those setters push values into impl_, which Open creates. The timeout
 * fields hold the last values the implementation accepted. Only the constructors call Open, so
 * nothing reopens the port after Dispose.
 */
using System;

namespace Galsabex.Payments.Core.Serial
{
    public class SerialPort
	{
		/// <summary>
		/// Set by Open; every public member except Port and the timeout getters goes through it.
		/// </summary>
		private ISerialAPI impl_;

		private string serialPort_ = "COM1";
		private int baudRate_ = 19200;
		private ByteSize byteSize_ = ByteSize.EightBit;
		private Parity parity_;
		private StopBits stopBits_;

		TimeSpan readTimeout_ = TimeSpan.FromMilliseconds(15);
		TimeSpan writeTimeout_ = TimeSpan.Zero;

		//-------------------------------------------------------------
		public SerialPort()
		{
			Open("COM1", 19200, ByteSize.EightBit, Parity.No, StopBits.One);
			ReadTimeout = readTimeout_;
			WriteTimeout = writeTimeout_;
		}

		//-------------------------------------------------------------
		public SerialPort(string serialPort)
		{
			Open(serialPort, 19200, ByteSize.EightBit, Parity.No, StopBits.One);
			ReadTimeout = readTimeout_;
			WriteTimeout = writeTimeout_;
		}

		//-------------------------------------------------------------
		public SerialPort(string serialPort, int baudRate, ByteSize byteSize, Parity parity, StopBits stopBits)
		{
			Open(serialPort, baudRate, byteSize, parity, stopBits);
			ReadTimeout = readTimeout_;
			WriteTimeout = writeTimeout_;
		}

		//-------------------------------------------------------------
		public SerialPort(string serialPort, int baudRate, ByteSize byteSize, Parity parity, StopBits stopBits, TimeSpan readTimeout, TimeSpan writeTimeout)
		{
			Open(serialPort, baudRate, byteSize, parity, stopBits);
			ReadTimeout = readTimeout;
			WriteTimeout = writeTimeout;
		}

		//-------------------------------------------------------------
		private void Open(string serialPort, int baudRate, ByteSize byteSize, Parity parity, StopBits stopBits)
		{
			serialPort_ = serialPort;
			baudRate_ = baudRate;
			parity_ = parity;
			byteSize_ = byteSize;
			stopBits_ = stopBits;

			// Names are matched case-insensitively, so "Emulator1" selects the emulator; otherwise
			// the running platform decides.
			if (serialPort_.ToLower().StartsWith("emulator"))
			{
				impl_ = new WinEmulatorAPI();
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                impl_ = new WinCESerialAPI();
            }
			else
			{
				impl_ = new Win32SerialAPI();
			}
			
			impl_.Open(serialPort_, baudRate_, byteSize_, parity_, stopBits_);
		}

		//-------------------------------------------------------------
		public void Dispose()
		{
			// impl_ stays assigned after Close, so later calls reach a closed implementation; the
			// Win32 one then throws on Read and Write.
			if (impl_ != null)
			{
 				impl_.Close();
			}
		}

		//-------------------------------------------------------------
		public int WriteAscii(string text)
		{
			return impl_.Write(System.Text.Encoding.ASCII.GetBytes(text));
		}

		//-------------------------------------------------------------
		public int Write(ByteArray bytes)
		{
			return impl_.Write(bytes.Bytes);
		}

		//-------------------------------------------------------------
		public int Write(byte[] bytes)
		{
			return impl_.Write(bytes);
		}

		//-------------------------------------------------------------
		public ByteArray Read(int numBytes)
		{
			return impl_.Read(numBytes);
		}

		//-------------------------------------------------------------
		public string ReadAscii(int numChars)
		{
			// numChars is a byte count. Only the first Count bytes are decoded, and a read that
			// returns nothing yields "" rather than null.
			ByteArray ba = impl_.Read(numChars);
			string response = "";

			if (ba.Count > 0)
			{
				response = System.Text.Encoding.ASCII.GetString(ba.Bytes, 0, ba.Count);
			}

			return response;
		}
		
		//-------------------------------------------------------------
		public string Port
		{
			get
			{
				return serialPort_;
			}
		}

		//-------------------------------------------------------------
		public TimeSpan ReadTimeout
		{
			get
			{
				return readTimeout_;
			}
			set
			{
				// The device is updated before the field, so if SetCommunicationTimeouts throws,
				// ReadTimeout still reports the old value. The write timeout is resent because the
				// call sets both.
				impl_.SetCommunicationTimeouts(value, writeTimeout_);

				readTimeout_ = value;
			}
		}

		//-------------------------------------------------------------
		public TimeSpan WriteTimeout
		{
			get
			{
				return writeTimeout_;
			}
			set
			{
				// Same order as ReadTimeout: the current read timeout goes along with the new
				// write value.
				impl_.SetCommunicationTimeouts(readTimeout_, value);

				writeTimeout_ = value;
			}
		}

		//-------------------------------------------------------------
		public bool Connected
		{
			get
			{
				return impl_.Connected;
			}
		}

		//-------------------------------------------------------------
		public bool DTR
		{
			set
			{
				impl_.DTR = value;
			}
		}

		//-------------------------------------------------------------
		public bool RTS
		{
			set
			{
				impl_.RTS = value;
			}
		}

		//-------------------------------------------------------------
		public bool CTS
		{
			get
			{
				return impl_.CTS;
			}
		}

        //-------------------------------------------------------------
        public bool DSR
        {
            get
            {
                return impl_.DSR;
            }
        }

		//-------------------------------------------------------------
		public bool WaitForCTS(TimeSpan timeout, int sleepInMilliseconds)
		{
			bool ret = false;
			// Polls CTS until it is high or the deadline passes, sleeping between polls. With a
			// 100 ms timeout and 20 ms sleeps it checks about six times. A zero or negative
			// timeout skips the loop and returns false without reading CTS.
			DateTime expiresAt = DateTime.Now.Add(timeout);

			while (!ret && DateTime.Now < expiresAt)
			{
				if (CTS)
				{
					ret = true;
				}
				else
				{
					System.Threading.Thread.Sleep(sleepInMilliseconds);
				}
			}

			return ret;
		}
    }

    /// <summary>
    /// Thrown by the implementations when opening, reading, writing or setting timeouts fails, and
    /// by the emulator for modem lines.
    /// </summary>
    public class SerialException : ApplicationException
    {
        public SerialException(string message) : base(message)
        {
        }
    }
}
