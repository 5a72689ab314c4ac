using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Galsabex.Payments.Core.DeviceIndependent
{
    /// <summary>Tools, probably because of P/Invoke stuff in them, which it makes no sense to
    /// migrate to a new Windows OS in a single commit</summary>
    public class WindowsOSTools
    {
        #region "Argh!  Keep forgeting this is here!"
        
        enum ShowWindow : int
        {
            SW_RESTORE          = 9,
        }

        /// <summary>Win 32 API method import</summary>
        [DllImport("user32.dll")]
        private static extern Int32 ShowWindowAsync(IntPtr hWnd, ShowWindow swCommand);

        /// <summary>Win 32 API method import</summary>
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        /// <summary>Win 32 API method import</summary>
        [DllImport("user32.dll")]
        private static extern Boolean SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetDiskFreeSpaceEx(
                                                string directoryName,
                                                out UInt64 freeBytesAvailable,
                                                out UInt64 totalNumberOfBytes,
                                                out UInt64 totalNumberOfFreeBytes);
        #endregion



        /// <summary>Check for started from a network location - won't start if true, because AppDomainSetup.ApplicationBase
        /// fails if local execution path is on the network</summary>
        public static bool IsStartedFromNetworkLocation()
        {
            bool logonAppDomainSucceeded = false;

            // we can't call this after we create loader appdomain, because it sets up the security principal thread
            // once and then threw if it was already underway when it was created.  The flow causes the app to be
            // started from LoaderAppDomain, and hence the call gets failed here.  We don't care about the return this
            // is not the first time so it's ok. 
            try
            {
                // Only the result of this call is used: an exception here, not any network check,
                // gives true.
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            }
            catch
            {
                logonAppDomainSucceeded = true;
            }
            return logonAppDomainSucceeded;
        }





        /// <summary>Check current user is in a given role, returns false if can't work it out</summary>
        public static bool IsInRole(WindowsBuiltInRole role)
        {
            bool isInRole;
            try
            {
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                if (wi != null)
                {
                    WindowsPrincipal wp = new WindowsPrincipal(wi);

                    isInRole = wp.IsInRole(role);
                }
                else
                {
                    isInRole = false;
                }
            }
            catch
            {
                isInRole = false;
            }

            return isInRole;
        }




        /// <summary>Activate and restore an applications main window (if it's an OS window?)</summary>
        public static bool ActivateAndRestoreWindow(IntPtr hWnd)
        {
            // A minimised window is restored before being brought forward, since foregrounding
            // alone leaves it minimised.
            if (WindowsOSTools.IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, ShowWindow.SW_RESTORE);
            }

            return SetForegroundWindow(hWnd);
        }


        /// <summary>Returns the disk space available and total for a given directory</summary>
        public static bool GetDiskFreeSpaceDetails(
                            string directoryName,
                            out UInt64 freeBytesAvailable,
                            out UInt64 totalNumberOfBytes,
                            out UInt64 totalNumberOfFreeBytes)
        {
            return GetDiskFreeSpaceEx(directoryName, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
        }


        /// <summary>Tests whether the operating system is supported</summary>
        public static bool IsSupportedOS(out string osVersion)
        {
            bool isSupported = false;
            OperatingSystem os = System.Environment.OSVersion;

            // a version string
            osVersion = os.ToString();

            if (os.Platform == PlatformID.Win32NT)
            {
                // version format is major.minor.build.revision
                isSupported = os.Version.Major >= 5;
            }

            return isSupported;
        }


        /// <summary>Check this is not a service pack of the OS which doesn't have a fix</summary>
        public static bool IsSupportedServicePack()
        {
            StringCollection sl = new StringCollection();
            // Entries are matched as "major.minor servicepack"; the trailing space stands for an
            // empty service pack string, e.g. "5.1 " with no service pack.
            sl.AddRange(new string[] { "5.0 ",
                                        "5.0 Service Pack 1", 
                                        "5.0 Service Pack 2", 
                                        "5.0 Service Pack 3",
                                        "5.1 ",
                                        "5.1 Service Pack 1",
                                        "5.2 ",
                                        "5.2 Service Pack 1",
                                        "6.0 "
                                        });

            // a version string might result in none matching null since it could be "Windows NT blahblah"
            OperatingSystem os = System.Environment.OSVersion;
            string osVersion = System.String.Format("{0}.{1} {2}",
                                                        os.Version.Major,
                                                        os.Version.Minor,
                                                        os.ServicePack);

            // Returns false only on an exact match of a listed version string.
            return !sl.Contains(osVersion);
        }


        /// <summary>Service packs greater or equal to 2 of XP have this problem - see http://support.microsoft.com/?kbid=927891</summary>
        public static bool DoesServicePackRequireHotfix()
        {
            StringCollection sl = new StringCollection();
            sl.AddRange(new string[] { "5.1 Service Pack 2" }
                                        );

            OperatingSystem os = System.Environment.OSVersion;
            string osVersion = System.String.Format("{0}.{1} {2}",
                                                        os.Version.Major,
                                                        os.Version.Minor,
                                                        os.ServicePack);
            bool doesRequire = sl.Contains(osVersion);

            if (doesRequire)
            {
                string sxsDLLLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + @"\sxs.dll";
                if (System.IO.File.Exists(sxsDLLLocation))
                {
                    FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(sxsDLLLocation);

                    // I guess this is right and the OS incorrectly reports it as a pre-SP2 version...
                    if (fileInfo.FileMajorPart == 5 && fileInfo.FileMinorPart == 1 && fileInfo.FileBuildPart == 2600)
                    {
                        doesRequire = fileInfo.FilePrivatePart < 3295;
                    }
                }
            }
            return doesRequire;
        }



        /// <summary>Is this a 32bit OS?</summary>
        public static bool Is32bitOS
        {
            get
            {
                // Reports the pointer size of this process, so a 32-bit process on a 64-bit OS
                // gives true here.
                return System.IntPtr.Size == 4; 
            }
        }



        /// <summary>Is this a 64bit OS?</summary>
        public static bool Is64bitOS
        {
            get
            {
                return  System.IntPtr.Size == 8;
            }
        }



        /// <summary>Attempt to find a MAC address from an arbitrary network interface</summary>
        public static byte[] MACAddress
        {
            get
            {
                byte[] macAddressBytes = null;
                if (HasNetworkInterface)
                {
                    // Takes the first interface in enumeration order, which may be loopback or a
                    // tunnel with an empty address.
                    System.Net.NetworkInformation.NetworkInterface[] iflist = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                    macAddressBytes = iflist[0].GetPhysicalAddress().GetAddressBytes();
                }
                return macAddressBytes;
            }
        }



        /// <summary>Returns an arbitrary MAC address principal interface as a string</summary>
        public static string MACAddressAsString
        {
            get
            {
                string retMacAddress = null;

                byte[] macAddressBytes = MACAddress;
                if (macAddressBytes != null)
                {
                    System.Text.StringBuilder macAddressBuilder = new System.Text.StringBuilder();
                    for (int index = 0; index < macAddressBytes.Length; index++)
                    {
                        macAddressBuilder.Append(macAddressBytes[index].ToString("X2"));
                        if (index != (macAddressBytes.Length - 1))
                        {
                            macAddressBuilder.Append("-");
                        }

                        // An empty address array leaves the result null; e.g. bytes 00 1A 2B give
                        // "00-1A-2B".
                        retMacAddress = macAddressBuilder.Length > 0 ? macAddressBuilder.ToString() : null;
                    }
                }

                return retMacAddress;
            }
        }



        /// <summary>Test for presence of any network interface</summary>
        public static bool HasNetworkInterface
        {
            get
            {
                bool foundOne;

                try
                {
                    System.Net.NetworkInformation.NetworkInterface[] iflist = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                    if (iflist.Length > 0)
                    {
                        foundOne = true;
                    }
                    else
                    {
                        foundOne = false;
                    }
                }
                catch
                {
                    foundOne = false;
                }

                return foundOne;
            }
        }
    }
}
