namespace Galsabex.Payments.Core.Logging{using System;internal interface ILoggerRegistry{void Add(ServerSocketLogger logger);void Remove(ServerSocketLogger logger);}}namespace Galsabex.Payments.Core{using System;public interface IAsyncOperation{bool WaitForCompletion(TimeSpan timeout);}public interface IMessageReadOperation:IAsyncOperation{void Begin(int maxBytes, EventHandler completionHandler);ByteArray End();}public interface IStreamReadOperation:IAsyncOperation{void Begin(int minBytes, int maxBytes, EventHandler completionHandler);ByteArray End();}public delegate void TaskProcessor();}namespace Galsabex.Payments.Core.Logging{
/// <summary>
/// Higher values mean more severe events, from Debug at 0 up to Severe at 4.
/// </summary>
public enum EventLevel
{
Severe = 4,
Error = 3,
Warning = 2,
Info = 1,
Debug = 0
}

public enum EventType
{
Audit = 1,
Operation = 0
}

public interface IAppender
{
void Append(Event theEvent);
void Append(SimpleEvent theEvent);
}
public interface IFormatter
{
string Format(Event theEvent);
string Format(SimpleEvent theEvent);
}
/// <summary>
/// Supplies the framing rules: HeaderSize bytes are read first, BodySize turns them into the body
/// length, and MakeMessage builds the message object.
/// </summary>
public interface IMessageFactory
{
int HeaderSize { get; }
/// <summary>
/// Must return a positive value; zero or less makes the relay drop the connection.
/// </summary>
int BodySize(ByteArray header);
/// <summary>
/// The count is the number of valid bytes in the buffer passed as body.
/// </summary>
object MakeMessage(ByteArray body, int count);
/// <summary>
/// When true the message bytes passed to MakeMessage start with the header; when false they hold
/// only the body.
/// </summary>
bool IncludeHeaders { get; }
}
}namespace Galsabex.Payments.Core.Serial{using System;public enum AsciiTable:byte{Nul=0x00,Soh=0x01,Stx=0x02,Etx=0x03,Eot=0x04,Enq=0x05,Ack=0x06,Bel=0x07,Bs=0x08,Ht=0x09,Lf=0x0A,Vt=0x0B,Ff=0x0C,Cr=0x0D,So=0x0E,Si=0x0F,Dle=0x10,Dc1=0x11,Dc2=0x12,Dc3=0x13,Dc4=0x14,Nak=0x15,Syn=0x16,Etb=0x17,Can=0x18,Em=0x19,Sub=0x1A,Esc=0x1B,Fs=0x1C,Gs=0x1D,Rs=0x1E,Us=0x1F,}public enum ByteSize:byte{FiveBit=0x05,SixBit=0x06,SevenBit=0x07,EightBit=0x08,}internal interface ISerialAPI{void Open(string serialPort,int baudRate,ByteSize byteSize,Parity parity,StopBits stopBits);void Close();ByteArray Read(int numBytes);int Write(byte[] writeBytes);bool Connected{get;}void SetCommunicationTimeouts(TimeSpan readTotalTimeoutConstant,TimeSpan writeTotalTimeoutConstant);bool DTR{set;}bool RTS{set;}bool CTS{get;}bool DSR{get;}}public enum Parity:byte{No=0x00,Odd=0x01,Even=0x02,Mark=0x03,Space=0x04,}public enum StopBits:byte{One=0x00,OnePointFive=0x01,Two=0x02,}}namespace Galsabex.Payments.Core.Streams
{using System;
    public interface ISecureProtocolAuthenticator
    {
        bool Authenticate(SecureStream validatingStream, object peerContext);
    }

    public enum SecureProtocol
    {
        None,
        Negotiate,
        SSL
    }

    public enum SslPeerContext
    {
        Sender,
        Certificate,
        Chain,
        Errors
    }

    /// <summary>
    /// Wraps another stream, attached afterwards, and exposes it again as an IStream.
    /// </summary>
    public interface IStreamModifier : IStream, IDisposable
    {
        void AttachModifiedStream(IStream stream);
    }

    public interface ISslServerAuthenticator : ISecureProtocolAuthenticator
    {
        string TargetHost { get; }
    }

    public interface IStream : IDisposable
    {
        /// <summary>
        /// The minBytes and maxBytes pair lets a read finish with fewer bytes than the most it
        /// asked for.
        /// </summary>
        IStreamReadOperation BeginRead(int minBytes, int maxBytes, EventHandler readCompleteHandler);
        IStreamReadOperation BeginRead(int bytes, EventHandler readCompleteHandler);
        ByteArray Read(int count, TimeSpan timeout);
        int Read(ByteArray buffer, int index, int count, TimeSpan timeout);
        int Read(ByteArray buffer, int index, int minCount, int maxCount, TimeSpan timeout);
        int Write(ByteArray buffer, TimeSpan timeout);
        int Write(ByteArray buffer, int index, int count, TimeSpan timeout);
        System.IO.Stream GetFrameworkStream();
    }
}

namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
    using System;
    using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
    using System.Management;
    using System.Drawing.Printing;

    public delegate ITerminalSession CreateSessionHandler();

    /// <summary>
    /// All combines the first three flags (1 | 2 | 4 = 7) and leaves out NoConfiguration.
    /// </summary>
    [Flags]
    public enum ConfigurationDefaults
    {
        None = 0x0,
        Dialog = 0x1,
        TerminalServer = 0x2,
        Printer = 0x4,
        NoConfiguration = 0x8,
        /// <summary>
        /// Must be updated if another default flag is added.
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

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms
{
	using System;
	using System.Windows.Forms;

	using Galsabex.Payments.VTS.R100.POSTypes;
	using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
	using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard;

    /// <remarks>
    /// Defines the elements of an engine for providing an EFT experience
    /// </remarks>
	internal interface IPOSForm : IDisposable
	{
        /// <summary>
        /// Result is only meaningful once the form has been disposed.
        /// </summary>
        void Initialise(POSDialog dialog);

        // Result after disposing
        POSDialogResult Result { get; }
	}
}

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management
{
    public enum HorizontalLocation
    {
        Left, Center, Right, Default
    }

    public enum VerticalLocation
    {
        Top, Center, Bottom, Default
    }

    public interface ITextInput
    {
        bool Focus();
        void Activate();
        void Deactivate();
        string Text { get; set; }
        void AddText(string text);
        bool DeleteChar();
        int MaxLength { get; }
        bool IsNumericOnly { get; }
    }

    internal interface IFlashable
    {
        void StartFlash();
        void EndFlash();
    }

    /// <summary>
    /// For informing a text entry that some text is available
    /// </summary>
    internal interface ITextController
    {
        void AddText(string text);
        void DeleteChar();
        void ExecuteKeyboard();
    }
}

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    internal delegate void ButtonClickDelegate(string buttonCode);
    internal delegate void ValidationDelegate(bool valid);

    internal delegate void InputValidationDelegate();
}

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon.Internal
{
	using System;
    using System.Collections.Specialized;

	internal delegate void DialogProcessDelegate(object request);
	internal delegate ExecuteFunctionResult InternalFunctionDelegate(NameValueCollection args);
}

namespace Galsabex.Payments.VTS.R100.ClientConfiguration
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.IO;
    using System.Xml.Xsl;

    public interface IClientConfiguration
    {
        string ReadApplicationConfig(string client, string application);
    }
}
