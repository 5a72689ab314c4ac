using System;

using Galsabex.Payments.Core.Net.TCP;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// Relays messages to/from a receiver
	/// </summary>
	internal class MessageRelay
	{
		private static Logger logger_ = new Logger();

		/// <summary>
		/// A delegate that accepts a MessageRelay when called
		/// </summary>
		public delegate void ConnectionDroppedHandler(MessageRelay relay);

		/// <summary>
		/// A delegate that accepts a MessageRelay and an object when called
		/// </summary>
		public delegate void ProcessMessageHandler(MessageRelay relay, object request);

		/// <summary>
		/// Indicates if this relay's communications channel is known to be closed
		/// </summary>
		private bool isSocketClosed_;

		/// <summary>
		/// A buffer of bytes that have been read by the receiver receiver
		/// </summary>
		private ByteArray rxBuffer_ = new ByteArray(1024, 0);

		/// <summary>
		/// A method to invoke when a new message has been received
		/// </summary>
		public ProcessMessageHandler ProcessMessage;

		/// <summary>
		/// A method to invoke when a the relay's communications channel is closed
		/// </summary>
		public ConnectionDroppedHandler ConnectionDropped;

		/// <summary>
		/// Factory for creating messages from the received bytes
		/// </summary>
		private IMessageFactory msgFactory_;

		/// <summary>
		/// Underlying transport data stream for async communications
		/// </summary>
		private TcpSocket socket_;

		/// <summary>
		/// An internal async callback handler for receiving bytes
		/// </summary>
		private EventHandler readCompleteHandler_;

		/// <summary>
		/// The current number of bytes received into a buffer
		/// </summary>
		private int currentRxBufferSize_;

		/// <summary>
		/// The number of bytes in the next Rx data block to be completed
		/// </summary>
		private int targetRxBufferSize_;

		/// <summary>
		/// An enumeration of the states in receiving a message
		/// </summary>
		private enum MessageReceiveState
		{
			Header = 0,
			Body = 1
		}

		/// <summary>
		/// The receive state for a message currently being processed
		/// </summary>
		private MessageReceiveState messageReceiveState_;

		/// <summary>
		/// A string identifying the remote end of the connection
		/// </summary>
		private string id_;

		/// <summary>
		/// Constructs a new relay
		/// </summary>
		/// <param name="socket">An asynchronous data stream for sending and receiving messages</param>
		/// <param name="msgFactory">A message factory for recognizing responses received from the terminal</param>
		public MessageRelay(TcpSocket socket, IMessageFactory msgFactory)
		{
			// The relay keeps both references for its whole life, so neither may be null.
			if (socket == null) {
				throw new ArgumentNullException("socket");
			}

			if (msgFactory == null) {
				throw new ArgumentNullException("msgFactory");
			}

			this.socket_ = socket;
			this.msgFactory_ = msgFactory;

			// RemoteEndPoint can throw once the socket is already disconnected; the id is only
			// used in log lines, so a placeholder keeps construction from failing.
			try {
				id_ = socket.RemoteEndPoint.ToString();
			}
			catch {
				id_ = "?.?.?.?";
			}
		}

		/// <summary>
		/// Starts receive message header processing
		/// </summary>
		public void StartListening()
		{
			// Creating the handler doubles as a started flag, so a second call never issues a
			// second concurrent header read.
			if (readCompleteHandler_ == null) {
				readCompleteHandler_ = new EventHandler(ReadComplete);
				BeginReadHeader();
			}
		}

		/// <summary>
		///  A string identifying the remote end of the connection
		/// </summary>
		public string ID
		{
			get
			{
				return id_;
			}
		}

		/// <summary>
		/// Returns whether the communications channel is known to be open
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return !isSocketClosed_;
			}
		}

		/// <summary>
		/// Returns whether headers are included in message bytes read
		/// </summary>
		public bool IncludeHeaders
		{
			get
			{
				return msgFactory_.IncludeHeaders;
			}
		}

		/// <summary>
		/// Closes the relay's underlying communications channel
		/// </summary>
		public void Close()
		{
			DropConnection();
		}

		#region Framing
		private void DropConnection()
		{
			bool doTheDropping = false;

			// Only the first caller flips the flag, so the socket is disposed and
			// ConnectionDropped raised at most once even when a send failure and a read failure
			// race.
			lock (this) {
				doTheDropping = !isSocketClosed_;
				isSocketClosed_ = true;
			}

			if (doTheDropping) {
				logger_.LogDebug("{0} Dropping connection", id_);

				// The actual closing of the socket
				try {
					// Dispose failures are logged and swallowed so that handlers are still told
					// about the drop.
					socket_.Dispose();
				}
				catch (Exception exc) {
					logger_.LogDebug("{0} Socket shutdown exception - {1}", id_, exc.Message);
				}

				// Notify that the conection is closed
				try {
					if (ConnectionDropped != null) {
						ConnectionDropped(this);
					}
				}
				catch (Exception exc) {
					logger_.LogDebug("{0} ConnectionDroppped exception - {1}", id_, exc.Message);
				}
			}
		}
		#endregion

		#region Outgoing
		/// <summary>
		/// Sends a structure of bytes to the client on the other end of the communications pipe
		/// </summary>
		/// <param name="array">A structure of bytes to send</param>
		public void SendMessage(ByteArray array)
		{
			try {
				// The flag is read without the lock, so a write can still reach a socket that is
				// being closed; the resulting exception lands in the catch below.
				if (!isSocketClosed_) {
					socket_.Write(array);
				}
			}
			catch (Exception exc) {
				logger_.LogDebug("{0} Send message exception - '{1}'", id_, exc.Message);
				DropConnection();
			}
		}
		#endregion

		#region Incoming
		#region Messages
		/// <summary>
		/// Called to process incoming transactions from the terminal
		/// </summary>
		private void OnIncomingMessage()
		{
			// With no ProcessMessage handler the received bytes are discarded and the connection
			// stays open.
			if (ProcessMessage != null) {
				object message = null;

				try {
					// The count is the frame target, which includes the header bytes when
					// IncludeHeaders is true.
					message = msgFactory_.MakeMessage(rxBuffer_, targetRxBufferSize_);
				}
				catch (Exception exc) {
					logger_.LogDebug("{0} Exception while creating a new message - {1}", id_, exc.Message);
				}

				// A factory that throws or returns null closes the connection, but an exception
				// from a handler only gets logged.
				if (message != null) {
					try {
						ProcessMessage(this, message);
					}
					catch (Exception exc) {
						logger_.LogDebug("{0} Exception while processing response - {1}", id_, exc.Message);
					}
				}
				else {
					logger_.LogDebug("{0} Unexpected null message created", id_);
					DropConnection();
				}
			}
		}
		#endregion

		#region Message Reading
		/// <summary>
		/// Start processing the header region of a new incoming  POSLib response
		/// </summary>
		private void BeginReadHeader()
		{
			// Every frame starts from an empty buffer, so the first read's ByteArray becomes the
			// buffer itself.
			currentRxBufferSize_ = 0;
			messageReceiveState_ = MessageReceiveState.Header;
			targetRxBufferSize_ = msgFactory_.HeaderSize;
			rxBuffer_ = null;

			try {
				socket_.BeginRead(targetRxBufferSize_, readCompleteHandler_);
			}
			catch (Exception exc) {
				logger_.LogDebug("{0} Read header exception - '{1}'", id_, exc.Message);
				DropConnection();
			}
		}

		/// <summary>
		/// Completes processing the header in a message, including the message length, and processes the rest of the message body
		/// </summary>
		private void BeginReadBody()
		{
			// Create a new message based on the top fieldsize byte of the header
			// Read the rest of the message
			try {
				// BodySize sees exactly HeaderSize bytes here, because the header target was just
				// reached.
				int fieldSize = msgFactory_.BodySize(
					rxBuffer_);

				// With headers kept, the target grows to header plus body, e.g. 8 + 120 = 128, and
				// the body is appended after the header.
				if (IncludeHeaders) {
					this.targetRxBufferSize_ += fieldSize;
				}
				else {
					// Headers are excluded, so the body starts in a fresh buffer
					currentRxBufferSize_ = 0;
					targetRxBufferSize_ = fieldSize;
					rxBuffer_ = null;
				}

				// A zero or negative length cannot be framed, so the connection is dropped rather
				// than reading a length of nothing.
				if (fieldSize > 0) {
					messageReceiveState_ = MessageReceiveState.Body;
					socket_.BeginRead(fieldSize, readCompleteHandler_);
				}
				else {
					logger_.LogDebug("{0} Illegal message body size ({1})", id_, fieldSize);
					DropConnection();
				}
			}
			catch (Exception exc) {
				logger_.LogDebug("{0} Failed receiving message body - {1}", id_, exc.Message);
				DropConnection();
			}
		}
		#endregion

		#region Async Data Completion
		/// <summary>
		/// Handles data received from a stream read operation
		/// </summary>
		private void ReadComplete(object sender, System.EventArgs e)
		{
			IStreamReadOperation readOperation = sender as IStreamReadOperation;

			if (readOperation != null) {
				// We assume a lack of confirmation comes in as a server shutdown or a connection error, so the port must be closed
				try {
					ByteArray bytesRead = readOperation.End();

					// A completed read returning no bytes means the peer closed the stream.
					if ((bytesRead != null) && (bytesRead.Count > 0)) {
						// Add the new bytes into the buffer
						if (rxBuffer_ == null) {
							rxBuffer_ = bytesRead;
						}
						else {
							rxBuffer_.Append(bytesRead);
						}
						currentRxBufferSize_ = rxBuffer_.Count;

						// Reads are requested for the exact remaining count, so the buffer should
						// not overrun the target.
						if (currentRxBufferSize_ >= targetRxBufferSize_) {
							// Process the buffer
							switch (messageReceiveState_) {
								case MessageReceiveState.Header:
									BeginReadBody();
									break;
								case MessageReceiveState.Body:
									OnIncomingMessage();
									// If the reader closed the socket after processing the message...

									if (isSocketClosed_) {
										break;
									}

									BeginReadHeader();
									break;
							}
						}
						else {
							try {
								// Continue receiving the rest of the buffer
								socket_.BeginRead(targetRxBufferSize_ - currentRxBufferSize_, readCompleteHandler_);
							}
							catch (Exception exc) {
								logger_.LogDebug("{0} RxData.BeginRead exception - '{1}'", id_, exc.Message);
								DropConnection();
							}
						}
					}
					else {
						// Zero bytes read - server shut down probably
						DropConnection();
					}
				}
				catch {
					// Something impossible happened - client crash probablym 
					DropConnection();
				}
			}
		}
		#endregion
		#endregion
	}
}
