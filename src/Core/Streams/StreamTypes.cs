/*
 * Declares the contracts for stream layers. An IStream reads and writes ByteArray data with
 * timeouts, either synchronously or through an IStreamReadOperation, and can hand out a
 * System.IO.Stream. An IStreamModifier is an IStream that is attached over another stream;
 * StreamStack calls AttachModifiedStream with its current top to stack layers.
 */
namespace Galsabex.Payments.Core.Streams
{
    using System;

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
        IStreamReadOperation BeginRead(int minBytes, int maxBytes, EventHandler readCompleteHandler);
        IStreamReadOperation BeginRead(int bytes, EventHandler readCompleteHandler);
        ByteArray Read(int count, TimeSpan timeout);
        int Read(ByteArray buffer, int index, int count, TimeSpan timeout);
        /// <summary>
        /// minCount and maxCount bound how many bytes one read takes; StreamStack passes both
        /// unchanged to its top layer.
        /// </summary>
        int Read(ByteArray buffer, int index, int minCount, int maxCount, TimeSpan timeout);
        int Write(ByteArray buffer, TimeSpan timeout);
        int Write(ByteArray buffer, int index, int count, TimeSpan timeout);
        System.IO.Stream GetFrameworkStream();
    }
}
