using System;
using System.Runtime.InteropServices;

namespace Galsabex.Payments.Core.DeviceIndependent
{
	/// <summary>
	/// Encapsulates Windows CE API calls.
	/// </summary>
	public class WinCEAPI : IWinAPI
	{
		/// <summary>
		/// Event action codes.
		/// </summary>
		private enum EventAction:uint
		{
			// from MSC
			EVENT_PULSE = 1,
			/// <summary>
			/// These values are passed straight to EventModify as its action code, so they must
			/// stay as they are.
			/// </summary>
			EVENT_RESET = 2,
			EVENT_SET = 3
		}
		
		/// <summary>
		/// Waits on a handle (CE only).
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="WaitForSingleObject", SetLastError=true)]
		private static extern int WaitForSingleObjectCE(IntPtr handle, int milliseconds); //32bit

		[DllImport("coredll.dll", EntryPoint="CreateEvent", SetLastError=true)]
		private static extern IntPtr CreateEventCE(IntPtr attr, int manualReset, int state, string name);

		/// <summary>
		/// Used to apply PulseEvent, SetEvent, ResetEvent actions on an event handle (CE only).
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="EventModify", SetLastError=true)]
		private static extern int EventModify(IntPtr handle, EventAction action);
		
		[DllImport("coredll.dll", EntryPoint="CloseHandle", SetLastError=true)]
		private static extern int CloseHandleCE(IntPtr handle);
		
		[DllImport("coredll.dll", EntryPoint="GetLastError", SetLastError=true)]
		private static extern int GetLastErrorCE();

		/// <summary>
		/// Calls WaitForSingleObject whichever platform e.g. 32/64bit.
		/// </summary>
		public int WaitForSingleObject(IntPtr handle, int milliseconds)
		{
			// This takes the same milliseconds as the desktop call, where -1 waits without limit.
			return WaitForSingleObjectCE(handle, milliseconds);
		}

		/// <summary>
		/// Calls CreateEvent whichever platform e.g. 32/64bit.
		/// </summary>
		public IntPtr CreateEvent(IntPtr eventAttributes, int manualReset, int initialState, string name)
		{
			// manualReset and initialState are BOOLs, with nonzero meaning true. Failure returns
			// IntPtr.Zero.
			return CreateEventCE(eventAttributes, manualReset, initialState, name);
		}

		/// <summary>
		/// Calls SetEvent whichever platform e.g. 32/64bit.
		/// </summary>
		public int SetEvent(IntPtr handle)
		{
			// CE exposes set, reset and pulse through the one EventModify call, so these three
			// methods differ only in the action code.
			return EventModify(handle, EventAction.EVENT_SET);
		}

		/// <summary>
		/// Calls ResetEvent whichever platform.
		/// </summary>
		public int ResetEvent(IntPtr handle)
		{
			return EventModify(handle, EventAction.EVENT_RESET);
		}
		
		/// <summary>
		/// Calls PulseEvent on whichever platform e.g. 32/64bit.
		/// </summary>
		public int PulseEvent(IntPtr handle)
		{
			return EventModify(handle, EventAction.EVENT_PULSE);
		}
		
		/// <summary>
		/// Calls CloseHandle on whichever platform e.g. 32/64bit.
		/// </summary>
		public int CloseHandle(IntPtr handle)
		{
			return CloseHandleCE(handle);
		}

		/// <summary>
		/// Calls GetLastError on whichever platform e.g. 32/64bit.
		/// </summary>
		public int GetLastError()
		{
			return GetLastErrorCE();
		}
	}
}
