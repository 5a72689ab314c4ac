using System;
using System.Timers;
using System.Runtime.InteropServices;

namespace Galsabex.Payments.Core.Serial
{
    /// <summary>
    /// Win32 implementation of ISerialAPI over the kernel32 comm functions. hComm_ holds the port
    /// handle as an int and is -1 whenever no port is open.
    /// </summary>
    internal class Win32SerialAPI : SerialAPIBase, ISerialAPI
    {
        // Flags used by EscapeCommFunction
        private const int SETXOFF = 1;
        private const int SETXON = 2;
        private const int SETRTS = 3;
        private const int CLRRTS = 4;
        private const int SETDTR = 5;
        private const int CLRDTR = 6;
        private const int RESETDEV = 7;
        private const int SETBREAK = 8;
        private const int CLRBREAK = 9;
        private const uint MS_CTS_ON = 0x0010;
        private const uint MS_DSR_ON = 0x0020;

        //-------------------------------------------------------------
        #region Win32 API Declarations

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern IntPtr CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool GetCommState(
            int hFile,
            ref DCB lpDCB);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool BuildCommDCB(
            string lpDef,
            ref DCB lpDCB);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool SetCommState(
            int hFile,
            ref DCB lpDCB);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool GetCommTimeouts(
            int hFile,
            ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool SetCommTimeouts(
            int hFile,
            ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool ReadFile(
            int hFile,
            Byte[] lpBuffer,
            int nNumberOfBytesToRead,
            ref int lpNumberOfBytesRead,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool WriteFile(
            int hFile,
            Byte[] lpBuffer,
            int nNumberOfBytesToWrite,
            ref int lpNumberOfBytesWritten,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(int hObject);

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();

        [DllImport("kernel32.dll")]
        private static extern bool EscapeCommFunction(int hFile, uint dwFunc);
        [DllImport("kernel32.dll")]
        private static extern bool GetCommModemStatus(int hFile, ref uint lpdwModemStat);
        #endregion

        //-------------------------------------------------------------
        public void SetCommunicationTimeouts(TimeSpan readTotalTimeoutConstant, TimeSpan writeTotalTimeoutConstant)
        {
            COMMTIMEOUTS timeouts;
            timeouts = GetTimeoutStructure(readTotalTimeoutConstant, writeTotalTimeoutConstant);

            // A closed port or rejected values throw, so the caller does not keep a timeout the
            // device never received.
            if (!SetCommTimeouts(hComm_, ref timeouts))
            {
                throw new SerialException("Serial port timeouts cannot be set: " + GetLastError());
            }
        }

        //-------------------------------------------------------------
        public void Open(string serialPort, int baudRate, ByteSize byteSize, Parity parity, StopBits stopBits)
        {
            DCB dcb = new DCB();

            // The \\.\ prefix opens the port in the device namespace, so names such as COM10 and
            // above resolve. Share mode 0 asks for exclusive access, so CreateFile fails while any
            // other handle holds the port.
            hComm_ = CreateFile(@"\\.\" + serialPort, // Pointer to the name of the port
                GENERIC_READ | GENERIC_WRITE,  // Access (read-write) mode
                0,            // Share mode
                System.IntPtr.Zero, // Pointer to the security attribute
                OPEN_EXISTING, // How to open the serial port
                0,            // Port attributes
                System.IntPtr.Zero).ToInt32();  // Handle to port with attribute 
            //to copy
            if (hComm_ == INVALID_HANDLE_VALUE)
            {
                throw new SerialException("Serial port cannot be initialised: " + GetLastError());
            }

            try
            {
                // Start from the driver's current DCB so that fields not assigned below keep their
                // present values.
                if (!GetCommState(hComm_, ref dcb))
                {
                    throw new SerialException("Unable to gain exclusive access to the serial device: " + GetLastError());
                }

                dcb.BaudRate = baudRate;

                // Clear every flag bit first, so no flow-control setting survives from the
                // driver's state. Only the two bits set below stay on.
                dcb.flags = 0;

                dcb.flags |= 1; // binary mode

                // A Parity value of 0 means no parity, so the parity checking bit is set only for
                // the other values.
                if (parity != Parity.No)
                {
                    dcb.flags |= 2; // parity checking
                }

                // The enum values are copied straight into the DCB, so each one must equal the
                // Win32 code for that setting.
                dcb.Parity = (byte)parity;
                dcb.ByteSize = (byte)byteSize;
                dcb.StopBits = (byte)stopBits;

                // no hw handshaking, xon/xoff or DTR/CTS enabled

                if (!SetCommState(hComm_, ref dcb))
                {
                    uint le = GetLastError();

                    // SetCommState returns ERROR_INVALID_DATA when it rejects the speed or framing
                    // combination.
                    if (le == ERROR_INVALID_DATA)
                    {
                        throw new SerialException("Comm port settings are invalid");
                    }
                    else
                    {
                        throw new SerialException("Unable to gain exclusive access to the serial device: " + le);
                    }
                }
            }
            catch
            {
                // Release the handle before rethrowing, so a failed Open does not keep exclusive
                // hold of the port.
                Close();
                throw;
            }
        }

        //-------------------------------------------------------------
        public void Close()
        {
            // Calling Close again after the handle is released does nothing.
            if (hComm_ != INVALID_HANDLE_VALUE)
            {
                CloseHandle(hComm_);
                hComm_ = INVALID_HANDLE_VALUE;
            }
        }

        //-------------------------------------------------------------
        public ByteArray Read(int numBytes)
        {
            ByteArray ba = new ByteArray();

            if (hComm_ != INVALID_HANDLE_VALUE)
            {
				int numBytesRead = 0;
				System.Byte[] readBytes = new byte[numBytes];

				// Synchronous read. It returns when numBytes arrive or the read timeout expires,
				// so numBytesRead can be lower than numBytes, even zero.
				if (!ReadFile(hComm_, // Port handle
					readBytes,     // Pointer to data to read from port
					numBytes,  // Number of bytes to read
					ref numBytesRead, // Pointer to number of bytes read
					System.IntPtr.Zero)) // Must be NULL for Windows CE
				{
					throw new SerialException("Serial port read failure: " + GetLastError());
				}

                // Only the bytes actually received go into the result. An empty ByteArray means
                // the timeout expired with no data.
                ba.Append(readBytes, 0, numBytesRead);
            }
            else
            {
                throw new SerialException("Attempt to read from closed port");
            }

		    return ba;
		}

		//-------------------------------------------------------------
		public int Write(byte[] writeBytes)
		{
			int numBytesWritten = 0;

			if (hComm_ != INVALID_HANDLE_VALUE)
			{
				// If the write timeout expires first, fewer bytes than writeBytes.Length can be
				// written. The return value is the count actually sent.
				if (!WriteFile(hComm_, // Handle to the COM port
					writeBytes, // Bytes to write
					writeBytes.Length, // Number of bytes to write
					ref numBytesWritten, // Number of bytes written
					System.IntPtr.Zero)) //must be NULL for Windows CE
				{
					throw new SerialException("Serial port write failure: " + GetLastError());
				}
			}
			else
			{
				throw new SerialException("Attempt to write to closed port");
			}

			return numBytesWritten;
		}

		//-------------------------------------------------------------
		public bool DTR
		{
			set
			{
				if (value)
				{
					EscapeCommFunction(hComm_, SETDTR);
				}
				else
				{
					EscapeCommFunction(hComm_, CLRDTR);
				}
			}
		}

		//-------------------------------------------------------------
		public bool RTS
		{
			set
			{
				if (value)
				{
					EscapeCommFunction(hComm_, SETRTS);
				}
				else
				{
					EscapeCommFunction(hComm_, CLRRTS);
				}
			}
		}

		//-------------------------------------------------------------
		public bool CTS
		{
			get
			{
				uint stat = 0;
				bool ok = false;

				// If the status call fails, CTS reads as false.
				if (GetCommModemStatus(hComm_, ref stat))
				{
					if ((stat & MS_CTS_ON) == MS_CTS_ON)
					{
						ok = true;
					}
				}
				return ok;
			}
		}

        //-------------------------------------------------------------
        public bool DSR
        {
            get
            {
                uint stat = 0;
                bool ok = false;

                // If the status call fails, DSR reads as false.
                if (GetCommModemStatus(hComm_, ref stat))
                {
                    if ((stat & MS_DSR_ON) == MS_DSR_ON)
                    {
                        ok = true;
                    }
                }
                return ok;
            }
        }

        // The lpFileName parameter should specify the name of the communications resource to be opened. For more
        // information on the semantics of this event, see the Remarks section. The following table shows how the 
        // various communications resources are specified in the lpFileName parameter.
        // Resource Name Resource Lpfilename Value  
        // Communications Resource CreateFile("COM1", ...);
        // Mailslot Resource CreateFile("\\\\ServerName\\mailslot\\SlotName", . . .); CreateFile("\\\\.\\mailslot\\SlotName", . . .)
        // Named Pipe  CreateFile("\\\\ServerName\\pipe\\PipeName", . . .);
        // Disk Resource CreateFile("FileName", . . .);
        protected IntPtr CreateFile(string FileName)
        {
            // Same settings as Open, but the name is passed as given, without the \\.\ prefix.
            return CreateFile(FileName,                			// Pointer to the name of the port
				GENERIC_READ | GENERIC_WRITE,  // Access (read-write) mode
				0,                         	// Share mode
				System.IntPtr.Zero,				// Pointer to the security attribute
				OPEN_EXISTING,             	// How to open the serial port
				0,                         	// Port attributes
				System.IntPtr.Zero);			// Handle to port with attribute 
				//to copy
		}
	}
}
