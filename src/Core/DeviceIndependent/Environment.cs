using System;
using System.Collections.Specialized;		// Needed for reading appSetting value
using System.Configuration;					// Needed for reading appSettings value
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;

namespace Galsabex.Payments.Core.DeviceIndependent
{
	public abstract class Environment
	{
		/// <summary>
		/// Returns the base directory location.  This can be used to get the path to where the application resides,
		/// where config files are located, etc.
		/// </summary>
		public static string BaseDirectory
		{
			get
			{
				// CodeBase is a file URI; stripping the scheme prefix leaves a local path for
				// Path.GetDirectoryName.
				string BaseDir = Assembly.GetExecutingAssembly().GetName().CodeBase;
				BaseDir = BaseDir.Replace(@"file:///", "");
				BaseDir= Path.GetDirectoryName(BaseDir);
				return BaseDir;
			}
		}

		/// <summary>
		/// Resolves the host name or IP address to an IPV4 address (ie the first returned result is not what you want)
		/// </summary>
		/// <param name="ipAddressOrDnsName">host name or IP address</param>
		/// <returns>IP address</returns>
		public static System.Net.IPAddress GetIPV4Address(string ipAddressOrDnsName)
		{
			System.Net.IPAddress result = null;
			// May return IPv6 addresses first, so the list is scanned for the first IPv4 entry.
			IPAddress[] ipAddresses = System.Net.Dns.GetHostAddresses(ipAddressOrDnsName);

			if (ipAddresses.Length > 0)
			{
				//...return first IPv4 address
				foreach (IPAddress ip in ipAddresses)
				{
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						result = ip;
						break;
					}
				}
			}
			else
			{
				throw new ArgumentException("Unable to resolve hostname", "ipAddressOrDnsName");
			}

			// Null when the name resolves only to non-IPv4 addresses; an empty result throws
			// instead.
			return result;
		}


	}
}
