using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Authentication;

using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.Core.Streams;

namespace Galsabex.Payments.Core.Messaging.VMP
{
	/// <summary>
	/// Client for a framed request/reply exchange with a host. Each send reconnects on demand,
	/// stamps the next message ID and waits for the matching response.
	/// </summary>
	public class VMPClient : IDisposable
	{
		//...Fields
		private bool isWinCE_;
		private bool enableAcks_;
		private object lock_ = new object();
		/// <summary>
		/// Starts at 1 and is incremented in a finally block after every send attempt, so a failed
		/// send still consumes its ID and a late reply to it can never match a later request.
		/// </summary>
		private ulong nextMessageID_ = 1;
		private string host_;
		private int port_;
		private TcpSocket socket_;
		private SecureProtocol secureProtocol_;
		private ISecureProtocolAuthenticator serverAuthenticator_ = null;
		private bool sslPerformCRLChecking_;
		private TimeSpan writeTimeout_ = TimeSpan.FromSeconds(5.0);
		private TimeSpan ackTimeout_ = TimeSpan.FromSeconds(5.0);

		/// <summary>
		/// DateTime.MinValue means no idle disconnect deadline is set; any other value forces a
		/// reconnect once the clock passes it.
		/// </summary>
		private DateTime disconnectTime_ = DateTime.MinValue;
		//...Fields that may persist across connections
		private StreamStack stream_;
		private uint sourceNode_;
		private static SimpleLogger log_ = new SimpleLogger("VMPClient");//...static logger might be iffy

		///<summary>
		///<para>
		///Creates a client that's not connected to a <see cref="VMPHost"/> instance
		///</para>
		///</summary>
		///<param name="host">
		///<para>
		///The host of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		///<param name="port">
		///<para>
		///The port of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		public VMPClient(string host, int port)
			: this(host, port, false, SecureProtocol.None, null)
		{
		}

		///<summary>
		///<para>
		///Creates a client that's not connected to a <see cref="VMPHost"/> instance
		///</para>
		///</summary>
		///<param name="host">
		///<para>
		///The host of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		///<param name="port">
		///<para>
		///The port of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		///<param name="enableAcks">
		///<para>
		///Specifies if the client requests explicit acknowledgments or allows them to be implicit
		///</para>
		///</param>
		public VMPClient(string host, int port, bool enableAcks)
			: this(host, port, enableAcks, SecureProtocol.None, null)
		{
		}
		///<summary>
		///<para>
		///Creates a client that's not connected to a <see cref="VMPHost"/> instance
		///</para>
		///</summary>
		///<param name="host">
		///<para>
		///The host of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		///<param name="port">
		///<para>
		///The port of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		///<param name="enableAcks">
		///<para>
		///Specifies if the client requests explicit acknowledgments or allows them to be implicit
		///</para>
		///</param>
		///<param name="secureProtocol">
		///<para>
		///Specifies the type of secure communication (if any) used to connect to the host
		///</para>
		///</param>
		public VMPClient(string host, int port, bool enableAcks, SecureProtocol secureProtocol, ISecureProtocolAuthenticator serverAuthenticator)
			: this(host, port, enableAcks, secureProtocol, serverAuthenticator, false)
		{
		}
		///<summary>
		///<para>
		///Creates a client that's not connected to a <see cref="VMPHost"/> instance
		///</para>
		///</summary>
		///<param name="host">
		///<para>
		///The host of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		///<param name="port">
		///<para>
		///The port of the <see cref="VMPHost"/> instance
		///</para>
		///</param>
		///<param name="enableAcks">
		///<para>
		///Specifies if the client requests explicit acknowledgments or allows them to be implicit
		///</para>
		///</param>
		///<param name="secureProtocol">
		///<para>
		///Specifies the type of secure communication (if any) used to connect to the host
		///</para>
		///</param>
		public VMPClient(string host, int port, bool enableAcks, SecureProtocol secureProtocol,
			ISecureProtocolAuthenticator serverAuthenticator, bool sslPerformCRLChecking)
		{
			if (host == null)
			{
				throw new ArgumentNullException("host");
			}

			TestPort(port);

			host_ = host;
			port_ = port;
			enableAcks_ = enableAcks;
			// On WinCE the socket receive timeout is not set when connecting.
			isWinCE_ = (System.Environment.OSVersion.Platform == PlatformID.WinCE);
			secureProtocol_ = secureProtocol;
			serverAuthenticator_ = serverAuthenticator;
			sslPerformCRLChecking_ = sslPerformCRLChecking;

			log_.LogDebug("Preparing ({0}, {1}) connection to '{2}:{3}'",
				enableAcks_, secureProtocol_, host_, port_);
		}

		public bool Connect()
		{
			return EnsureConnected();
		}

		/// <summary>
		/// Sanity check 
		/// </summary>
		/// <param name="port">The TCP port to use for connectivity</param>
		private static void TestPort(int port)
		{
			// Valid TCP ports are 1 to 65535; zero and negative values are rejected here rather
			// than at connect time.
			if (port <= 0 || port > 0xFFFF)
			{
				throw new ArgumentOutOfRangeException("port");
			}
		}

		///<summary>
		///<para>
		///Gets or sets the maximum time the <see cref="VMPClient"/> will wait for a message acknowledgement
		///</para>
		///</summary>
		public TimeSpan AckTimeout
		{
			get
			{
				TimeSpan result;
				lock (lock_)
				{
					result = ackTimeout_;
				}
				return result;
			}
			set
			{
				lock (lock_)
				{
					ackTimeout_ = value;
					log_.LogDebug("AckTimeout has been set to {0}", ackTimeout_);
				}
			}
		}

		///<summary>
		///<para>
		///Gets or sets the maximum time the <see cref="VMPClient"/> will wait for a lower-level write
		///to complete when submitting a message
		///</para>
		///</summary>
		public TimeSpan WriteTimeout
		{
			get
			{
				TimeSpan result;
				lock (lock_)
				{
					result = writeTimeout_;
				}
				return result;
			}
			set
			{
				// A zero write timeout is accepted; only negative spans are rejected.
				if (value.TotalMilliseconds < 0)
				{
					throw new ArgumentOutOfRangeException("value", "Timeout cannot be less than zero");
				}
				lock (lock_)
				{
					writeTimeout_ = value;
					log_.LogDebug("WriteTimeout has been set to {0}", writeTimeout_);
				}
			}
		}

		/// <summary>
		/// Not guarded by lock_; it is read without locking while a request header is built.
		/// </summary>
		public uint SourceNode
		{
			get
			{
				return sourceNode_;
			}
			set
			{
				sourceNode_ = value;
			}
		}

		public bool TestRoute(uint format)
		{
			bool result = false;

			// Locks on the instance, not lock_, so sends are serialised against each other but not
			// against the timeout setters.
			lock (this)
			{
				if (EnsureConnected())
				{
					try
					{
						VMPHeader request = new VMPHeader();

						request.SourceNode = sourceNode_;
						request.MessageID = nextMessageID_;
						request.FormatCode = format;
						// This request never asks for an ACK, even when acks are enabled, and no
						// reply is read.
						request.Type = VMPMessageType.Request;//..make sure we save setting the high bit for the last thing, otherwise we forget to turn it off for used headers
						request.PayloadSize = 0;
						request.TestRoute = true;

						ByteArray buffer = request.WriteToBuffer();

						try
						{
							// Uses the configured write timeout, unlike the payload-carrying
							// overload, which uses the caller's timeout for the write.
							int count = stream_.Write(buffer, writeTimeout_);
							if (count != buffer.Count)
							{
								throw new System.IO.IOException("incomplete write");
							}
							result = true;
						}
						catch (Exception e)
						{
							log_.LogError("Unable to send test route request - {0}", e.Message);
							// Any failure drops the connection so the next call reconnects from
							// scratch.
							Disconnect();
						}
					}
					finally
					{
						nextMessageID_++;
					}
				}
				else
				{
					log_.LogError("Unable to send test route request - connection not available");
				}
			}

			return result;
		}

		public bool TestRoute(uint format, ByteArray request, TimeSpan timeout)
		{
			bool result = false;

			lock (this)
			{
				ByteArray response = null;

				if (EnsureConnected())
				{
					try
					{
						VMPHeader header = new VMPHeader();

						header.SourceNode = sourceNode_;
						header.MessageID = nextMessageID_;
						header.FormatCode = format;

						if (enableAcks_)
						{
							header.Type = VMPMessageType.AcknowledgedRequest;
						}
						else
						{
							header.Type = VMPMessageType.Request;
						}

						header.PayloadSize = 0;
						header.TestRoute = true;

						ByteArray requestBuffer = new ByteArray();

						if (request != null)
						{
							requestBuffer.Append(request);
						}

						header.PayloadSize = requestBuffer.Count;

						ByteArray headerBuffer = header.WriteToBuffer();

						//...Construct the message

						ByteArray buffer = headerBuffer;

						buffer.Append(requestBuffer);

						try
						{
							// Deadline for the whole round trip. The read gets only what is left
							// after the write, clamped at zero; for example, a 10 s timeout with a
							// 3 s write leaves 7 s to read.
							DateTime requestDeparture = DateTime.Now + timeout;
							int count = stream_.Write(buffer, timeout);
							if (count != buffer.Count)
							{
								throw new System.IO.IOException("incomplete write");
							}

							try
							{
								//...don't like this way of doing things as it doesn't track elapsed time
								// until the subsequent time we try to read

								timeout = requestDeparture - DateTime.Now;
								if (timeout.TotalMilliseconds < 0)
								{
									timeout = TimeSpan.Zero;
								}
								ClientResult clientResult = ReadResponseEx(header, timeout);
					
								if (clientResult.Result == ClientResultType.Ok)
								{
									response = clientResult.Response;
								}
							}
							catch (Exception e)
							{
								log_.LogError("Unexpected exception in TestRoute - {0}", e.Message);
							}
						}
						catch (Exception e)
						{
							log_.LogError("Unable to send test route request - {0}", e.Message);
							Disconnect();
						}
					}
					finally
					{
						nextMessageID_++;
					}
				}
				else
				{
					log_.LogError("Unable to send test route request - connection not available");
				}

				// Route success means exactly a one-byte payload equal to 0xFF; any other reply,
				// or none, counts as failure.
				if ((response != null) && (response.Count == 1))//..having problems if sourceNode_ = non-zero
				{
					result = (response[0] == 0xFF);
				}
			}

			return result;
		}

		public ByteArray SendRequest(UInt32 format, ByteArray request, TimeSpan timeout)
		{
			// Checked here as well as in the overload it calls, so a null request fails before the
			// destination is defaulted to 0.
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			//...Send the request.  
			return SendRequest(0, format, request, timeout);
		}

		/// <summary>
		/// Collapses every failure kind into null; callers that must tell a timeout from a lost
		/// connection should use SendRequestEx.
		/// </summary>
		public ByteArray SendRequest(uint destination, UInt32 format, ByteArray request, TimeSpan timeout)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			//...Send the request
			ClientResult clientResult = SendRequestEx(destination, format, request, timeout);
			ByteArray response = null;
			if (clientResult.Result == ClientResultType.Ok)
			{
				response = clientResult.Response;
			}

			return response;
		}

		public ClientResult SendRequestEx(uint destination, UInt32 format, ByteArray request, TimeSpan timeout)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			ClientResult result;
			lock (this)
			{
				if (EnsureConnected())
				{
					try
					{
						VMPHeader header = new VMPHeader();

						//...Build message content
						header.MessageID = nextMessageID_;
						header.SourceNode = sourceNode_;
						header.DestNode = destination;
						header.FormatCode = format;

						if (enableAcks_)
						{
							header.Type = VMPMessageType.AcknowledgedRequest;
						}
						else
						{
							header.Type = VMPMessageType.Request;
						}

						header.PayloadSize = request.Count;

						ByteArray headerBuffer = header.WriteToBuffer();

						//...Construct the message

						ByteArray buffer = headerBuffer;

						buffer.Append(request);

						try
						{
							// Same deadline handling as TestRoute: the read receives the time
							// remaining after the write, clamped at zero.
							DateTime requestDeparture = DateTime.Now + timeout;
							int count = stream_.Write(buffer, timeout);
							if (count != buffer.Count)
							{
								throw new System.IO.IOException("incomplete write");
							}
							try
							{
								//...don't like this way of doing things as it doesn't track elapsed time
								// until the subsequent time we try to read

								timeout = requestDeparture - DateTime.Now;
								if (timeout.TotalMilliseconds < 0)
								{
									timeout = TimeSpan.Zero;
								}
								result = ReadResponseEx(header, timeout);
							}
							catch (Exception e)
							{
								// Only a read failure that throws lands here. The connection is
								// kept, so a late reply can still arrive and be discarded by its
								// stale message ID.
								result = new ClientResult(ClientResultType.ResponseTimeout, null);
								log_.LogError("Unexpected exception in SendRequest - {0}", e.Message);
							}
						}
						catch (Exception e)
						{
							// Write failures drop the connection; read timeouts do not.
							result = new ClientResult(ClientResultType.RequestCouldNotBeSent, null);
							log_.LogError("Unable to send request - {0}", e.Message);
							Disconnect();
						}
					}
					finally
					{
						nextMessageID_++;
					}
				}
				else
				{
					result = new ClientResult(ClientResultType.NoConnection, null);
					log_.LogError("Unable to send request - connection not available");
				}
			}

			return result;
		}

		public void Dispose()
		{
			Disconnect();
		}

		/// <summary>
		/// Echoes the received header back with the type changed to Acknowledgement and no payload,
		/// so the ID and nodes match the message being acknowledged.
		/// </summary>
		private bool SendAck(ByteArray headerBuffer)
		{
			VMPHeader ackHeader = VMPHeader.ReadFromBuffer(headerBuffer);

			ackHeader.PayloadSize = 0;
			ackHeader.Type = VMPMessageType.Acknowledgement;

			ByteArray buffer = ackHeader.WriteToBuffer();

			log_.LogDebug("Sending ACK");
			try
			{
				// Success only if the whole header was written.
				return (stream_.Write(buffer, writeTimeout_) == VMPHeader.Size);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns Ok only when exactly count bytes arrived. An empty read on a socket that is
		/// still open counts as a timeout; anything else counts as a lost connection.
		/// </summary>
		private ClientResult ReadRaw(TimeSpan timeout, int count)
		{
			ClientResult result;

			try
			{
				ByteArray buffer = stream_.Read(count, timeout);    
                if (buffer != null && buffer.Count == count)
				{
					result = new ClientResult(ClientResultType.Ok, buffer);
				}
                else if (buffer != null && buffer.Count == 0 && !socket_.EndOfStream)
                {
                    //...May have gotten 0 because its not yet available.
                    //...but since we have a valid connection, we'll try again
                    result = new ClientResult(ClientResultType.ResponseTimeout, null);
                }
                else
				{
					log_.LogWarning("ReadRaw failed to read requested bytes({0})", count);
					result = new ClientResult(ClientResultType.NoConnection, null);
				}
			}
			catch (Exception e)
			{
				log_.LogWarning("Exception reading from socket - {0}", e.Message);
				result = new ClientResult(ClientResultType.NoConnection, null);
			}

			return result;
		}

		/// <summary>
		/// Reads messages until the matching response arrives or time runs out. ACKs, events, stray
		/// requests and responses with the wrong ID are skipped. Incoming acknowledged requests and
		/// events are ACKed before they are inspected.
		/// </summary>
		private ClientResult ReadResponseEx(VMPHeader requestHeader, TimeSpan timeout)
		{
			ClientResult result = null;
			// Snapshot taken without lock_, so a concurrent AckTimeout change does not affect this
			// wait.
			TimeSpan originalAckTimeout = ackTimeout_;
			// While true, the request's own ACK has not yet been seen, and each header read is
			// capped at the ACK timeout.
			bool verifyThenIgnore = enableAcks_;
			bool disconnected = false;
			DateTime clockStart = DateTime.Now;

			while (result == null)
			{
				TimeSpan remainingTime = timeout - (DateTime.Now - clockStart);
				ClientResult headerClientResult = null;

				// Until the ACK arrives, the header wait is the ACK timeout rather than the
				// overall remaining time. If the timeout is 30 s and the ACK timeout is 5 s, a
				// missing ACK ends the wait after about 5 s. Once the overall budget is spent the
				// wait ends too, even while events keep arriving without the ACK.
				if (verifyThenIgnore && (timeout > originalAckTimeout) && (remainingTime >= TimeSpan.Zero))
				{
					remainingTime = originalAckTimeout;
				}
				else if (remainingTime < TimeSpan.Zero)
				{
					// Skips the read and leaves the loop with a timeout result once the overall
					// budget is spent.
					headerClientResult = new ClientResult(ClientResultType.ResponseTimeout, null);
				}

				VMPHeader incomingHeader = null;

				if (headerClientResult == null)
				{
					incomingHeader = null;
					headerClientResult = ReadRaw(remainingTime, VMPHeader.Size);

					switch (headerClientResult.Result)
					{
					case ClientResultType.ResponseTimeout:
						break;
					case ClientResultType.Ok:
						try
						{
							incomingHeader = VMPHeader.ReadFromBuffer(headerClientResult.Response);
						}
						catch
						{
							// An unparsable header means the stream is out of frame, so the
							// connection must be dropped.
							disconnected = true;
						}
						break;
					default:
						disconnected = true;
						break;
					}
				}
				if (disconnected)
				{
					Disconnect();
					result = new ClientResult(ClientResultType.NoConnection, null);
				}
				else if (headerClientResult.Result != ClientResultType.Ok)
				{
					result = headerClientResult;
					log_.LogWarning("Failed to read header - {0} '{1}'", headerClientResult.Result, headerClientResult.Response);
				}
				else
				{
					ByteArray payload = null;

					if (incomingHeader.PayloadSize > 0)
					{
						//...Payload exists.  Let the remaining time elapse for it.  If its less than 5 seconds, allow 5 seconds
						remainingTime = timeout - (DateTime.Now - clockStart);
						// Payload reads get at least 5 s even past the overall deadline, because
						// abandoning a frame halfway would desynchronise the stream.
						if (remainingTime < TimeSpan.FromSeconds(5))
						{
							remainingTime = TimeSpan.FromSeconds(5);
						}

						ClientResult payloadClientResult = ReadRaw(remainingTime, incomingHeader.PayloadSize);
						switch (payloadClientResult.Result)
						{
						case ClientResultType.Ok:
							payload = payloadClientResult.Response;
							break;
						default:
							// A partial payload leaves the stream out of frame, so the connection
							// is dropped.
							Disconnect();
							result = new ClientResult(payloadClientResult.Result, null);
							break;
						}
					}
					else
					{
						payload = new ByteArray();
					}

					if (result == null)
					{
						if ((incomingHeader.Type == VMPMessageType.AcknowledgedEvent) || (incomingHeader.Type == VMPMessageType.AcknowledgedRequest))
						{
							if (!SendAck(headerClientResult.Response))
							{
								// The flag is acted on only at the top of the next loop pass, so a
								// response in this same message can still return Ok.
								disconnected = true;
							}
						}

						switch (incomingHeader.Type)
						{
						case VMPMessageType.Response:
						case VMPMessageType.AcknowledgedResponse:
							if (incomingHeader.MessageID == requestHeader.MessageID)
							{
								// Source and destination must be the swap of the request's nodes;
								// mismatches are dropped. Test-route replies are dropped silently.
								if ((incomingHeader.DestNode == requestHeader.SourceNode) && (incomingHeader.SourceNode == requestHeader.DestNode))
								{
									result = new ClientResult(ClientResultType.Ok, payload);
								}
								else if (incomingHeader.TestRoute == false)
								{
									log_.LogWarning("Ignoring message(ID:{0}) with incorrect nodes: expected Src {1}, Dest {2} got {3},{4}", incomingHeader.MessageID, requestHeader.SourceNode, requestHeader.DestNode, incomingHeader.DestNode, incomingHeader.SourceNode);
								}
							}
							else if (incomingHeader.TestRoute == false)
							{
								log_.LogWarning("Ignoring unexpected message ID '{0}'", incomingHeader.MessageID);
							}
							break;
						case VMPMessageType.Request:
						case VMPMessageType.AcknowledgedRequest:
							log_.LogWarning("Ignoring unexpected message type '{0}'", incomingHeader.Type);
							break;
						case VMPMessageType.Event:
						case VMPMessageType.AcknowledgedEvent:
							log_.LogWarning("Ignoring unexpected message type '{0}'", incomingHeader.Type);
							break;
						case VMPMessageType.Acknowledgement:
							if (verifyThenIgnore)
							{
								if (incomingHeader.MessageID == requestHeader.MessageID)
								{
									verifyThenIgnore = false;
								}
								else
								{
									log_.LogWarning("Ignoring unexpected ACK ID '{0}'. Expected '{1}'.", incomingHeader.MessageID, requestHeader.MessageID);
								}
							}
							break;
						default:
							//...ignore protocol defined but unrecognized message types
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Verifies socket is connected.  If it is not it attempts to re-establish connection.
		/// </summary>
		/// <returns>bool true if connected</returns>
		private bool EnsureConnected()
		{
			bool result = false;

			if (disconnectTime_ != DateTime.MinValue)
			{
				// Once the idle deadline passes, the connection is dropped and reopened below.
				if (DateTime.Now >= disconnectTime_)
				{
					log_.LogDebug("EnsureConnected; Idle disconnect time reached (Now={0}, DisconnectTime={1}, Diff={2}).", DateTime.Now, disconnectTime_, DateTime.Now - disconnectTime_);
					Disconnect(true);
				}
			}

			// A peer-closed socket is discarded so that a fresh connection is made.
			if ((socket_ != null) && (socket_.EndOfStream == true))
			{
				Disconnect(true);
			}

			if (socket_ == null)
			{
				try
				{
					IPAddress ipAddress = Galsabex.Payments.Core.DeviceIndependent.Environment.GetIPV4Address(host_);
					IPEndPoint endpoint = new IPEndPoint(ipAddress, port_);

					try
					{
						socket_ = new TcpSocket();
						stream_ = new StreamStack(socket_);

						if (isWinCE_ == false)
						{
							// Value in milliseconds, giving 1 s.
							socket_.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
						}

						socket_.Connect(endpoint);
						// The secure layer is pushed only after the TCP connect succeeds; None and
						// any other value leave the stream plain.
						switch (secureProtocol_)
						{
						case SecureProtocol.SSL:
							stream_.PushModifier(new SslClientStream(null, /* no client certificate */
								SslProtocols.Tls12, (ISslServerAuthenticator)serverAuthenticator_, sslPerformCRLChecking_));
							break;
						case SecureProtocol.Negotiate:
							stream_.PushModifier(new SecureClientStream());
							break;
						}
						log_.LogDebug("Connected to '{0}'", endpoint);
						result = true;
					}
					catch (Exception e)
					{
						log_.LogError("Failed to connect to '{0}' - {1}", endpoint, e.Message);
						Disconnect(true);
					}
				}
				catch (Exception e)
				{
					// Reached when name resolution fails. A resolved name with no IPv4 address
					// yields null, and the IPEndPoint constructor then throws here too.
					log_.LogError("Unable to resolve host '{0}' to an address - {1}", host_, e.Message);
				}
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Assume we want socket erros() logged.  Calls Disconnect(false)
		/// </summary>
		private void Disconnect()
		{
			Disconnect(false);
		}

		private void Disconnect(bool ignoreErrors)
		{
			// Fields are cleared before disposing, so a dispose failure still leaves the client
			// ready to reconnect.
			StreamStack stream = stream_;
			stream_ = null;
			socket_ = null;
			try
			{
				if (stream != null)
				{
					stream.Dispose();
				}
			}
			catch (Exception e)
			{
				if (ignoreErrors == false)
				{
					log_.LogWarning("Unable to shutdown socket - {0}", e.Message);
				}
			}
		}
	}
}
