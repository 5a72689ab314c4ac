using System;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Security.Principal;

namespace Galsabex.Payments.Core.DeviceIndependent
{
	/// <summary>
	/// Represents an object instance whose purpose is to ensure that only 1 instance of
	/// a cross platform application is active.
	/// </summary>
	public class InstanceChecker : DisposableObject
	{
		/// <summary>
		/// The inter-application mutex.
		/// </summary>
		private readonly Mutex mutex_;
		
		/// <summary>
		/// If current process has ownership - this should equal TRUE.
		/// </summary>
		private bool isOwner_;

		/// <summary>
		/// Constructor.
		/// </summary>
		public InstanceChecker(string name, bool isUserSpecific)
		{
			// validate
			if(String.IsNullOrEmpty(name))
			{
				HandleConstructorException();
				throw new ArgumentNullException("name", "The application name cannot be a null reference or empty.");
			}

			// ensure name is unique per user
			if(isUserSpecific)
			{ 
				// windows
				string currentUser = WindowsIdentity.GetCurrent().Name;
				char [] charsToReplace = { '\\', '/', ':', '.', '*', '?', '|', '"' };
				foreach(char charToReplace in charsToReplace)
				{
					currentUser = currentUser.Replace(charToReplace, '_');
				}
				name = name + "_" + currentUser;
			}
			
			// create a local mutex
			try
			{
				// The creator takes ownership at once. isOwner_ comes back false when another
				// process already holds the name.
				mutex_ = new Mutex(true, name, out isOwner_);
			}
			catch
			{
				HandleConstructorException();
				throw;
			}
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~InstanceChecker()
		{
			Dispose();
		}

		/// <summary>
		/// Indicates if another instance is running.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				ThrowOnDisposed();
				// A non-owner tries again for up to one second, so IsRunning turns false once the
				// other instance has released or exited. If that owner ended without releasing,
				// WaitOne throws AbandonedMutexException.
				if(!isOwner_)isOwner_ = mutex_.WaitOne(1000, false);
				return !isOwner_;
			}
		}

		/// <summary>
		/// Activates and restores the specified application.
		/// </summary>
		public bool Activate(Assembly assembly)
		{
			bool activated = false;

			try
			{
				// attempt to locate the first instance of the first application instance
				Process otherProcess = null;
				Process thisProcess = Process.GetCurrentProcess();
				string [] shortNames = { assembly.GetName().Name };					
				foreach(string shortName in shortNames)
				{
					foreach(Process process in Process.GetProcessesByName(shortName))
					{
						// The current process is skipped. With several other matches, the last one
						// found is used.
						if(thisProcess.Id != process.Id)
						{
							otherProcess = process;
						}
					}
				}
				
				// activate the other instance's window.
				if(otherProcess != null)
				{
					activated = WindowsOSTools.ActivateAndRestoreWindow(otherProcess.MainWindowHandle);
				}
			}
			catch
			{
			}

			return activated;
		}
			
		/// <summary>
		/// Indicates that the active process is finished.
		/// </summary>
		public void Release()
		{
			if(isOwner_)
			{
				isOwner_ = false;
				// ReleaseMutex throws unless it is called on the thread that acquired the mutex.
				// OnDispose swallows that exception.
				mutex_.ReleaseMutex();
			}
		}

		/// <summary>
		/// Exits the mutex.
		/// </summary>
		protected override void OnDispose()
		{
			try{Release();}catch{}
			try{mutex_.Close();}catch{}
			// Finalization is suppressed here, so the destructor's Dispose runs only when Dispose
			// was never called.
			GC.SuppressFinalize(this);
		}
	}
}
