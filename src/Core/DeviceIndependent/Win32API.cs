using System;
using System.Runtime.InteropServices;

namespace Galsabex.Payments.Core.DeviceIndependent
{
	/// <summary>
	/// Represents the Win32 kernel interface.
	/// </summary>
	public class Win32API : IWinAPI
	{
		#region MS KERNEL32.DLL API calls
		/// <summary>
		/// Every import sets SetLastError, so the runtime keeps each call's Win32 error code for
		/// Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32", EntryPoint="WaitForSingleObject", SetLastError=true)]
		private static extern int WaitForSingleObject32(IntPtr handle, int milliseconds); //32bit
		/// <summary>
		/// With the default ANSI charset, the runtime binds this to CreateEventA. manualReset and
		/// initialState are Win32 BOOLs where nonzero means true. A null name gives an unnamed
		/// event, and failure returns IntPtr.Zero.
		/// </summary>
		[DllImport("kernel32", EntryPoint="CreateEvent", SetLastError=true)]
		private static extern IntPtr CreateEvent32(IntPtr eventAttributes, int manualReset, int initialState, string name);//32bit
		[DllImport("kernel32", EntryPoint="ResetEvent", SetLastError=true)]
		private static extern int ResetEvent32(IntPtr hEvent);
		[DllImport("kernel32", EntryPoint="SetEvent", SetLastError=true)]
		private static extern int SetEvent32(IntPtr hEvent); //32bit
		[DllImport("kernel32", EntryPoint="PulseEvent", SetLastError=true)]
		private static extern int PulseEvent32(IntPtr hEvent);//32bit
		[DllImport("kernel32", EntryPoint="CloseHandle", SetLastError=true)]
		private static extern int CloseHandle32(IntPtr handle);//32bit
		[DllImport("kernel32", EntryPoint="GetLastError", SetLastError=true)]
		private static extern int GetLastError32(); //32bit
		#endregion

		/// <summary>
		/// Calls WaitForSingleObject whichever platform e.g. 32/64bit.
		/// </summary>
		public int WaitForSingleObject(IntPtr handle, int milliseconds)
		{
			// A milliseconds value of -1 waits without limit (INFINITE).
			return WaitForSingleObject32(handle, milliseconds);
		}

		/// <summary>
		/// Calls CreateEvent whichever platform e.g. 32/64bit.
		/// </summary>
		public IntPtr CreateEvent(IntPtr eventAttributes, int manualReset, int initialState, string name)
		{
			return CreateEvent32(eventAttributes, manualReset, initialState, name);
		}

		/// <summary>
		/// Calls SetEvent whichever platform e.g. 32/64bit.
		/// </summary>
		public int SetEvent(IntPtr handle)
		{
			// Like ResetEvent, PulseEvent and CloseHandle, this returns nonzero on success and
			// zero on failure.
			return SetEvent32(handle);
		}

		/// <summary>
		/// Calls ResetEvent whichever platform.
		/// </summary>
		public int ResetEvent(IntPtr handle)
		{
			return ResetEvent32(handle);
		}
		
		/// <summary>
		/// Calls PulseEvent on whichever platform e.g. 32/64bit.
		/// </summary>
		public int PulseEvent(IntPtr handle)
		{
			return PulseEvent32(handle);
		}
		
		/// <summary>
		/// Calls CloseHandle on whichever platform e.g. 32/64bit.
		/// </summary>
		public int CloseHandle(IntPtr handle)
		{
			return CloseHandle32(handle);
		}

		/// <summary>
		/// Returns the error code the runtime saved after the last of the calls above, which a
		/// direct call to GetLastError could find overwritten by the runtime.
		/// </summary>
		public int GetLastError()
		{
			return Marshal.GetLastWin32Error();
		}
	}
}
