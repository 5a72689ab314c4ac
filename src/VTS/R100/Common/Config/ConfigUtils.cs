using System;
using System.Net;
using Microsoft.Win32;

namespace Galsabex.Payments.VTS.R100.Common.Config
{
	public abstract class ConfigUtils
	{
		public static string MachineName
		{
			get
			{
				return GetMachineName();
			}
		}
		#region Methods... Public
		/// <summary>
		/// Returns the CLIENTNAME environment value when set, otherwise the host name. The result
		/// is upper case or null.
		/// </summary>
		public static string GetMachineName()
		{
			string name = null;
			string clientname = null;
			
			try
			{
				clientname = Environment.GetEnvironmentVariable("CLIENTNAME");
			}
			catch{ /* no harm, just can't get the info */}
			
			// Both sides are upper-cased, so any casing of "console" falls back to the host name.
			if ((clientname == null) || (clientname.ToUpper() == "CONSOLE".ToUpper()))
			{	// Client name would be the console name; don't use it.
				// Use computer name, then DNS name
				name = GetSimpleMachineName();
			}
			else
			{	// Use clientname (won't be "console" since we check for it above).
				name = clientname.ToUpper();
			}
			return name;
		}
		#endregion

		#region Methods... Internal
		private static string GetSimpleMachineName()
		{
			string name = null;
			try
			{
				// Environment.MachineName is used only when the DNS host name lookup throws.
				name = Dns.GetHostName();
			}
			catch
			{
				// CAN'T resort to NetBIOS name, as that would cause error in ListenTCPIP telling user to update HOSTS file
				name = Environment.MachineName;
			}
			
			if (name != null)
			{
				name = name.ToUpper();
			}	
			return name;
		}
		#endregion
	}

}
