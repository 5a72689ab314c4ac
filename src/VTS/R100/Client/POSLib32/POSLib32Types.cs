/*
 * Declares a factory delegate that returns a terminal session, a flags enum of configuration
 * defaults and a list of printer states.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
    using System;
    using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
    using System.Management;
    using System.Drawing.Printing;

    public delegate ITerminalSession CreateSessionHandler();

    [Flags]
    public enum ConfigurationDefaults
    {
        None = 0x0,
        Dialog = 0x1,
        TerminalServer = 0x2,
        Printer = 0x4,
        NoConfiguration = 0x8,
        /// <summary>
        /// All is 0x7, meaning Dialog, TerminalServer and Printer together (1|2|4); it leaves out
        /// NoConfiguration (0x8).
        /// </summary>
        All = 0x7
    }

    public enum PrinterStatus {
        Undefined,
        Other,
        Unknown,
        Idle,
        Printing,
        WarmingUp,
        Stopped,
        Offline
    }
}
