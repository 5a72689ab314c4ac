/*
 * Wraps the Windows CE serial driver in coredll.dll behind ISerialAPI and keeps one native handle
 * in hComm_, which every other member checks. Open creates the handle from a port name, reads the
 * current DCB, overwrites the baud rate, framing and flag bits, and writes it back; it closes the
 * handle again if any step fails. SetCommunicationTimeouts needs an open handle and builds its
 * COMMTIMEOUTS with the base class helper. Read and Write pass blocking calls straight through and
 * report how many bytes moved. Close releases the handle and marks the port closed, so Connected
 * turns false.
 */
using System;
using System.Runtime.InteropServices;

namespace Galsabex.Payments.Core.Serial
{
    /// <summary>
    /// Holds the Win32 constants, native structures and timeout conversion used by the serial
    /// implementation, plus the handle field whose value decides Connected.
    /// </summary>
    internal class SerialAPIBase
    {
        /// <summary>
        /// These values match the Win32 definitions that the native calls and structures expect.
        /// </summary>
        protected const uint MAXDWORD = 0xffffffff;
        protected const uint GENERIC_READ = 0x80000000;
        protected const uint GENERIC_WRITE = 0x40000000;
        protected const int OPEN_EXISTING = 3;
        /// <summary>
        /// Handles are kept as int, so a failed open is detected by comparing with -1 rather than
        /// with an IntPtr.
        /// </summary>
        protected const int INVALID_HANDLE_VALUE = -1;
        protected const int ERROR_INVALID_DATA = 13;

        // COMMTIMEOUTS structure used to configure the serial port
        protected struct COMMTIMEOUTS 
        {
            /// <summary>
            /// Field order and 32-bit widths must match the native COMMTIMEOUTS, because the struct
            /// is passed by ref to GetCommTimeouts and SetCommTimeouts.
            /// </summary>
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }

        // DCB structure used to configure the serial port
        protected struct DCB 
        {
            /// <summary>
            /// The layout must match the native DCB field for field, with the native bit fields
            /// packed into the single flags word; Open edits only BaudRate, flags, Parity, ByteSize
            /// and StopBits and keeps the rest as the driver returned them.
            /// </summary>
            public int DCBlength;
            public int BaudRate;
            public uint flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
            public ushort wReserved1;
        }

        /// <summary>
        /// True from a successful Open until Close; a failed Open also leaves it false, because its
        /// catch block closes the handle.
        /// </summary>
        public bool Connected { get { return hComm_ != INVALID_HANDLE_VALUE; } }
        
        // Handle to the open RS232 Port
        protected int hComm_ = INVALID_HANDLE_VALUE;     // Open comms port

        /// <summary>
        /// Zero means return at once (for a read, interval MAXDWORD with both totals 0 returns
        /// what has arrived), MaxValue or MinValue means wait forever (MAXDWORD), and anything
        /// else is a total timeout in milliseconds with no per-byte multiplier. For example 2.5 s
        /// becomes 2500.
        /// </summary>
        static protected COMMTIMEOUTS GetTimeoutStructure(TimeSpan readTimeout, TimeSpan writeTimeout)
        {
            COMMTIMEOUTS timeouts = new COMMTIMEOUTS();
            // Stays 0 unless the no-wait case below sets it, so the finite and infinite cases rely
            // on the total timeout alone.
            timeouts.ReadIntervalTimeout = 0;
            if(readTimeout == TimeSpan.Zero) // no wait
            {
                timeouts.ReadIntervalTimeout = MAXDWORD;
                timeouts.ReadTotalTimeoutConstant = 0;
            }            
            else if(readTimeout == TimeSpan.MaxValue || readTimeout == TimeSpan.MinValue) // infinite wait
            {
                timeouts.ReadTotalTimeoutConstant = MAXDWORD;
            }
            else
            {
                // The cast truncates fractional milliseconds, so 1.9 ms becomes 1.
                timeouts.ReadTotalTimeoutConstant = (uint)readTimeout.TotalMilliseconds;
            }
            // Multipliers are 0 in every case, so the timeout does not grow with the number of
            // bytes requested.
            timeouts.ReadTotalTimeoutMultiplier = 0;
            timeouts.WriteTotalTimeoutMultiplier = 0;
            if(writeTimeout == TimeSpan.Zero)  // no wait
            {
                timeouts.WriteTotalTimeoutConstant = 0;
            }
            else if(writeTimeout == TimeSpan.MaxValue || writeTimeout == TimeSpan.MinValue) // infinite wait
            {
                timeouts.WriteTotalTimeoutConstant = MAXDWORD;
            }
            else
            {
                timeouts.WriteTotalTimeoutConstant = (uint)writeTimeout.TotalMilliseconds;
            }
            return timeouts;
        }
    }
  
    // Windows CE implementation of the ISerialAPI interface
    // This class uses the device driver accesed via the
    // Win32 API.
    internal class WinCESerialAPI : SerialAPIBase, ISerialAPI
    {
        /// <summary>
        /// Every import binds to coredll.dll, the Windows CE system library, and the handle
        /// parameters are declared int to match hComm_.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool GetCommState(int hFile, ref DCB lpDCB);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool BuildCommDCB(string lpDef, ref DCB lpDCB);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool SetCommState(int hFile, ref DCB lpDCB);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool GetCommTimeouts(int hFile, ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool SetCommTimeouts(int hFile, ref COMMTIMEOUTS lpCommTimeouts);

        /// <summary>
        /// Called without an OVERLAPPED structure, so the call blocks until the data arrives or the
        /// timeouts set through SetCommunicationTimeouts end it.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool ReadFile(int hFile, [Out] byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool WriteFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("coredll.dll")]
        static extern bool CloseHandle(int hObject);

        [DllImport("coredll.dll")]
        static extern uint GetLastError();

        /// <summary>
        /// Must follow Open, because it applies the timeouts to the handle Open stored; a rejected
        /// call surfaces as a SerialException carrying the native error code.
        /// </summary>
        public void SetCommunicationTimeouts(TimeSpan readTotalTimeoutConstant, TimeSpan writeTotalTimeoutConstant)
        {
            COMMTIMEOUTS timeouts = GetTimeoutStructure(readTotalTimeoutConstant, writeTotalTimeoutConstant);
            if(SetCommTimeouts(hComm_, ref timeouts) == false)
            {
                throw new SerialException("Serial port timeouts cannot be set: " + GetLastError());
            }
        }

        // Open and configure the specified serial port
        public void Open(string serialPort, int baudRate, ByteSize byteSize, Parity parity, StopBits stopBits)
        {
            DCB dcbSerialParams = new DCB();

            // Open the serial port for Read and Write 
            IntPtr result = CreateFile(serialPort + ":", GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // The colon is appended because Windows CE stream devices are named that way, so
            // "COM1" opens "COM1:". Share mode 0 requests exclusive access, and the returned
            // handle is narrowed to int for hComm_.
            hComm_ = result.ToInt32();
            if(hComm_ == INVALID_HANDLE_VALUE) // Failed
            {
                throw new SerialException("Serial port cannot be initialised: " + GetLastError());
            }

            // Setup the device
            try
            {
                // Reading the current state first keeps the driver's values for every DCB field
                // that is not overwritten below.
                if(GetCommState(hComm_, ref dcbSerialParams) == false) // We failed.
                {
                    throw new SerialException("Unable to gain exclusive access to the serial device: " + GetLastError());
                }
                dcbSerialParams.BaudRate = baudRate;
                dcbSerialParams.flags = 0;  // clear the whole struct
                dcbSerialParams.flags |= 0x01; // turn on binary transmission
                if(parity != Parity.No)
                {
                    dcbSerialParams.flags |= 0x02; // turn on parity checking
                }
                // Parity, ByteSize and StopBits are passed as their enum numbers, so those enum
                // values must equal the codes the driver expects.
                dcbSerialParams.Parity = (byte)parity;
                dcbSerialParams.ByteSize = (byte)byteSize;
                dcbSerialParams.StopBits = (byte)stopBits;

                if(SetCommState(hComm_, ref dcbSerialParams) == false) // Something wrong!
                {
                    uint err = GetLastError();
                    if(err == ERROR_INVALID_DATA)
                    {
                        throw new SerialException("Serial port settings are invalid");
                    }
                    else
                    {
                        throw new SerialException("Unable to gain exclusive access to the serial device: " + err);
                    }
                }
            }
            catch(Exception)
            {
                // Releases the handle opened above, so a failed configuration does not leave the
                // port held with Connected true; the original exception is then rethrown
                // unchanged.
                Close();
                throw;
            }
        }

        // Close the serial port
        public void Close()
        {
            // Calling this again, or before Open, does nothing because the handle is already -1.
            if(hComm_ != INVALID_HANDLE_VALUE)
            {
                CloseHandle(hComm_);
                hComm_ = INVALID_HANDLE_VALUE;
            }
        }

        // Read data from the serial port
        public ByteArray Read(int numBytes)
        {
            ByteArray buffer = new ByteArray();
            // The buffer is sized to the request. A numBytes of 0 gives an empty result, and a
            // negative value throws when the array is created.
            byte [] internalBuff = new byte[numBytes];

            if(hComm_ != INVALID_HANDLE_VALUE)
            {
                int bytesRead = 0;
                ReadFile(hComm_, internalBuff, numBytes, ref bytesRead, IntPtr.Zero);
                // Only the bytes actually read are copied out, so the result can be shorter than
                // numBytes, or empty when the read timeout passes with nothing received.
                byte [] returnBuff = new byte[bytesRead];
                Array.Copy(internalBuff, 0, returnBuff, 0, bytesRead);
                buffer.Append(returnBuff);
            }
            else
            {
                throw new SerialException("Attempt to read from closed port");
            }

            return buffer;
        }

        // Write data to the serial port
        public int Write(byte[] writeBytes)
        {
            int numWritten = 0;
            if(hComm_ != INVALID_HANDLE_VALUE)
            {
                // Returns the count the driver reports as written, which can be less than
                // writeBytes.Length if the write timeout ends the call; with an open port, a null
                // array throws before the native call.
                WriteFile(hComm_, writeBytes, writeBytes.Length, ref numWritten, IntPtr.Zero);
            }
            else
            {
                throw new SerialException("Attempt to write to closed port");
            }
            return numWritten;
        }

        //DTR (Data Terminal Ready) signal
        public bool DTR
        {
            set
            {
                throw new SerialException("Not implemented");
            }
        }

        public bool RTS
        {
            set
            {
                throw new SerialException("Not implemented");
            }
        }

        public bool CTS
        {
            get
            {
                throw new SerialException("Not implemented");
            }
        }

        public bool DSR
        {
            get
            {
                throw new SerialException("Not implemented");
            }
        }

        protected IntPtr CreateFile(string FileName)
        {
            return CreateFile(FileName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

        }
    }
}
