namespace Galsabex.Payments.Core.DeviceIndependent
{
	using System;
	using System.Runtime.InteropServices;

	public interface IWinAPI
	{
		int WaitForSingleObject(IntPtr handle, int milliseconds);
		/// <summary>
		/// The two int arguments act as booleans, where nonzero means true.
		/// </summary>
		IntPtr CreateEvent(IntPtr eventAttributes, int manualReset, int initialState, string name);
		// This function is used to set the state of an event object to signaled
		int SetEvent(IntPtr handle);
		// The function is used to set the state of the specified event object to nonsignaled.
		int ResetEvent(IntPtr handle);
		// This function is used to set the state of the specified event object to signaled and then reset it to nonsignaled 
		int PulseEvent(IntPtr handle);
		/// <summary>
		/// Every handle returned by CreateEvent should be closed through this method.
		/// </summary>
		int CloseHandle(IntPtr handle);
		/// <summary>
		/// Read this straight after a failing call, before any other call can overwrite it.
		/// </summary>
		int GetLastError();
	}
}
