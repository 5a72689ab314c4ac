using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Xml;
using System.Management;
using System.Runtime.InteropServices;



namespace Galsabex.Payments.Core.Logging
{
    // socket appender. send events to a server using TCP/IP to send
    // them. for portability, code is in C#
    public class SocketAppender : AppenderBase
    {
		// configuration data
		private int     port_       = -1;
		private string  ipAddress_  = null;
		private IPEndPoint    ipEndPoint_ = null;
		private Net.TCP.TcpSocket socket_ = null;
		private string  fileName_   = null;
		private TimeSpan  timeout_;

		// constructor simply remembers the configuration file name
		public SocketAppender(string configFile)
		{
			LoadConfiguration(configFile);
		}

		// constructor simply remembers the configuration file name
		public SocketAppender(XmlNode config)
		{
			LoadConfiguration(config);
		}

		//Constructor to create SocketAppender without creating a configuration file
		public SocketAppender(string fileName, string ipAddress, int port) : this(fileName, ipAddress, port, TimeSpan.FromSeconds(900))
		{
		}

		//Constructor to create SocketAppender without creating a configuration file and with a custom timeout
		public SocketAppender(string fileName, string ipAddress, int port, TimeSpan timeout)
		{
			fileName_ = fileName;
			ipAddress_ = ipAddress;
			port_ = port;
			timeout_ = timeout;
		}

		// load socketappender configuration from the given config file
		private void LoadConfiguration(string configFile)
		{
			// load configuration off disk
			XmlDocument configData = new XmlDocument();
			configData.Load(configFile);

			// find socket appender config element
			XmlNode root = configData;
			XmlNode sac = null;
			// Root here is the XmlDocument node, whose name is "#document", so in practice only
			// its direct element children are searched.
			if (root.Name == "socketappender")
			{
				sac = root;
			}
			else
			{
				// recurse over all config nodes checking name and type
				foreach(XmlNode xn in root.ChildNodes)
				{
					if (xn.Name == "socketappender" && xn is XmlElement)
					{
						// found config
						sac = xn;
						break;
					}
				}
			}
			// Passes null when no socketappender element exists, which the node overload rejects
			// with ArgumentNullException.
			LoadConfiguration(sac);
		}

		// load socketappender configuration from the given config node
		private void LoadConfiguration(XmlNode configNode)
		{

			if (configNode == null)
				throw new ArgumentNullException("configNode");

			// setup config parameters as defaults
			bool foundport = false;

			// process config elements
			foreach(XmlNode config in configNode)
			{
				if (config.Name == "port")
				{
					// int.Parse throws on non-numeric text; the range is checked after the loop.
					port_ = int.Parse(config.InnerText);
					foundport = true;
				}
				else if (config.Name == "host")
				{
					ipAddress_ = config.InnerText.Trim();
				}
				else if (config.Name == "filename")
				{
					fileName_ = config.InnerText.Trim();
				}
				else if (config.Name == "timeout")
				{					
					var seconds = int.Parse(config.InnerText);
					// Zero or negative seconds are rejected. Without a timeout element, timeout_
					// keeps its default of TimeSpan.Zero.
					if (seconds <= 0)
					{
						throw new ApplicationException("Configuration timeout value is invalid");
					}
					timeout_ = TimeSpan.FromSeconds(seconds);
				}
			}

			// check mandatory elements
			if (ipAddress_ == null || ipAddress_.Length == 0)
			{
				throw new ApplicationException("Configuration is missing a host (address)");
			}
			if (!foundport)
			{
				throw new ApplicationException("Configuration is missing a port");
			}
			else if (port_ > 65535 || port_ <= 0)
			{
				throw new ApplicationException("Configuration port value is invalid.");
			}
			// check mandatory elements
			if (fileName_ == null || fileName_.Length == 0)
			{
				throw new ApplicationException("Configuration is missing a filename");
			}
			// A literal IP address is tried first; if parsing fails, the text is resolved as a
			// host name.
			try
			{
				// get ip end point 
				ipEndPoint_ = new IPEndPoint(IPAddress.Parse(ipAddress_), port_);
			}
			catch
			{
				// assume error is due to invalid the IP address
				// try resolving address as host name and generate the IPEndPoint from that
				// wrap this up in an exception handler
				ipEndPoint_ = new IPEndPoint(Galsabex.Payments.Core.DeviceIndependent.Environment.GetIPV4Address(ipAddress_), port_);
			}
		}

		// closes the message sending socket. this is robust and
		// will ignore any exceptions
		private void CloseSocket()
		{
			// close the socket and set it null
			// this means the logger should attempt to reconnect on
			// its next message
			Net.TCP.TcpSocket socketToClose = socket_;
			// Cleared before Dispose so a later send sees null and reconnects even if Dispose
			// throws.
			socket_ = null;
			try
			{
				if (socketToClose != null)
				{
					socketToClose.Dispose();
				}
			}
			catch {}		// drop all exceptions
		}

		// open the message socket
		private bool OpenSocket()
		{
			bool newSocket = false;
			try
			{
				if (socket_ == null)
				{
					// set the current active socket
					socket_ = new Net.TCP.TcpSocket();
					// A failed connect leaves socket_ null through CloseSocket, so each later send
					// retries the connection.
					socket_.Connect(ipAddress_, port_);
					newSocket = true;
				}
			}
			catch (Exception )
			{
				// ensure we close the socket on error
				CloseSocket();
			}
			// True only when a new connection was made in this call, not when one already existed.
			return newSocket;
		}

		// implementation of AppenderBase.Open()
		public override void Open()
		{
			base.Open ();
			OpenSocket();
		}


		// implementation of Appender.Close()... called by destructors
		// deregistered first, so no event sent meanwhile opens a new socket that stays open
		public override void Close()
		{
			base.Close();
			CloseSocket();
		}

		// implement Append
		// it serializes the event then sends it to the server
		public override void Append(Event theEvent)
		{
			AppendToLog(theEvent.ToBytes());
		}

		// implement Append
		// it serializes the event then sends it to the server
		public override void Append(SimpleEvent theEvent)
		{
			AppendToLog(theEvent.ToBytes());
		}

		// append an event
		private void AppendToLog(ByteArray eventData)
		{
			SendData(EventMessage.MakeRawMsg(fileName_, eventData.Bytes));
		}

		// send data to remote server
		private void SendData(byte[] data)
		{
			// open new connection if needed wrap this all up in an
			// exception handler so we can cleanup the socket 
			// without propogating back the exception to the user
			try
			{
				// set the current active socket
				OpenSocket();
				if (socket_ != null)
				{
					// Write is bounded by timeout_, which is 900 seconds by default through the
					// three-argument constructor.
					socket_.Write(new ByteArray(data, false), timeout_);
				}
			}
			catch
			{
				// Send errors are swallowed and the event is lost; the socket is dropped so the
				// next event reconnects.
				CloseSocket();
			}
		}
    }


	// implements a logger that accepts remote socket connections and logs
	// events from those connections to the appropiate file
	public class SocketLogger : ILoggerRegistry
	{
		// members
		private		static readonly Logger logger_ = new Logger();
		private		string				logDirectory_ = string.Empty;
		private		int					port_ = -1;
		private		string				initialMessage_ = null;
		Net.TCP.TcpSocketListener       listener_ = null;
		Hashtable	activeLoggers_ = new Hashtable();

		// constructor
		public SocketLogger(string logDirectory, int port)
		{
			port_ = port;
			logDirectory_ = logDirectory;
			initialMessage_ = null;
		}

		// constructor
		public SocketLogger(string logDirectory, int port, string initialMessage)
		{
			port_ = port;
			logDirectory_ = logDirectory;
			initialMessage_ = initialMessage;
		}

		// open the logger
		public void Open()
		{
			StartListening();
		}

		// close the logger and free all resources
		public void Close()
		{
			StopListening();
			DropActiveLoggers();
		}

		// start listening for new connections
		private void StartListening()
		{
			// The resolved addresses are only used to fail early when the machine has none; the
			// listener is started with the port alone.
			IPHostEntry localHost = Dns.GetHostEntry("localhost");
			if (localHost.AddressList.Length > 0)
			{
                listener_ = new Net.TCP.TcpSocketListener();
				listener_.StartListening(ConnectionHandler, port_);
			}
			else
			{
				throw new ApplicationException("No IP addresses available for this machine");
			}
		}

		// incominng connection has arrived handle this connection by creating
		// a ServerLogger thread
		private void ConnectionHandler(Net.TCP.TcpSocket socket)
		{
			if (socket.Socket.Connected)
			{
				logger_.LogInfo("New socket logger connection from '{0}' connecting to '{1}'", socket.RemoteEndPoint.ToString(), socket.LocalEndPoint.ToString());
				// The new logger registers itself with this registry in its own constructor, so
				// the local is not kept.
				ServerSocketLogger logger = new ServerSocketLogger(socket, this, logDirectory_, initialMessage_);
			}
		}

		// stop listening for incoming connections
		private void StopListening()
		{
			try
			{
				if (listener_ != null)
					listener_.Dispose();
			}
			catch (Exception e)
			{
				logger_.LogDebug("Exception stopping listener - '{0}'", e.Message);
			}
		}

		// drop the active loggers thus closing the files
		private void DropActiveLoggers()
		{
			ArrayList loggerList = new ArrayList();
			lock(activeLoggers_.SyncRoot)
			{
				// add all connections to the list
				loggerList = new ArrayList(activeLoggers_.Values);
				// Cleared under the lock so new registrations start from an empty table while the
				// old loggers close outside it.
				activeLoggers_.Clear();
			}

			// close all log connections outside of lock
			foreach( ServerSocketLogger s in loggerList)
				s.Close();
		}

		public DateTime CurrentTime
		{
			get
			{
				DateTime current = DateTime.Now;
				lock(activeLoggers_.SyncRoot)
				{
					IEnumerator e = activeLoggers_.Values.GetEnumerator();
					// Takes the time from whichever logger the enumeration returns first; with no
					// loggers, the local clock is used.
					if (e.MoveNext())
                        current = ((ServerSocketLogger)e.Current).CurrentTime;
				}
				return current;
			}

			set
			{
				lock(activeLoggers_.SyncRoot)
				{
					foreach( ServerSocketLogger logger in activeLoggers_.Values)
						logger.CurrentTime = value;
				}
			}
		}

		// get the count of connections
		public int Active
		{
			get
			{
				int count;
				lock (activeLoggers_.SyncRoot)
				{
					count = activeLoggers_.Count;
				}
				return count;
			}
		}

		private void DropLogger( ServerSocketLogger loggerToDrop )
		{
			string fullName = loggerToDrop.ExpandedLogName;

			// build a list of loggers to drop matching or the same as this class
			// we do this to avoid errors with removing this ServerLogger inside enumeration loop.
			// this could happen when we've been reset
			ArrayList loggersToDrop = new ArrayList();
			lock(activeLoggers_.SyncRoot)
			{
				foreach( ServerSocketLogger logger in activeLoggers_.Values)
				{
					// Loggers writing the same expanded file name are dropped too, so two
					// connections never hold the same file open; a logger with no name yet matches none.
					if ( (logger == loggerToDrop) || (fullName.Length > 0 && String.Compare(fullName, logger.ExpandedLogName) == 0 ) )
						loggersToDrop.Add(logger);
				}
			}

			// drop all connections outside of lock
			foreach( ServerSocketLogger logger in loggersToDrop)
			{
				logger_.LogDebug("Removing pre-existing logger {0}", fullName);
				// Removal runs outside this method's lock but inside the lock Add already holds on
				// the same SyncRoot, which is re-entrant.
				activeLoggers_.Remove(logger);
				logger.Close();
			}
		}

		void ILoggerRegistry.Add(ServerSocketLogger logger)
		{
			lock(activeLoggers_.SyncRoot)
			{
				// Must run before Add: Hashtable.Add throws on a duplicate key, and an older
				// logger for the same file has to be closed first.
				DropLogger(logger);
				activeLoggers_.Add(logger, logger);
			}
		}

		void ILoggerRegistry.Remove(ServerSocketLogger logger)
		{
			lock(activeLoggers_.SyncRoot)
			{
				activeLoggers_.Remove(logger);
			}
		}

	}



    public class EventMessage
    {
        private static SimpleLogger logger_ = new SimpleLogger("EventMessage");

        // constants
        public const int HeaderLength = 8;
        public const string HeaderSignature = "SA10";

        // absolute min length for a valid message
        public const int MinMessageLength = HeaderLength * 2;

        // class members
        private object  parameter_;
        private string  fileName_;

        public EventMessage(string fileName, object parameter)
        {
            fileName_ = fileName;
            parameter_ = parameter;
        }
        public object Parameter { get { return parameter_; } }
        public string FileName { get { return fileName_; } }

        static public int BodyLength(ByteArray header)
        {
            int nlength = -1;
            if ( header.Count >= HeaderLength)
            {
                // validate header
                string signature = Encoding.ASCII.GetString(header.Bytes, 0, EventMessage.HeaderSignature.Length);
                if (string.Compare(EventMessage.HeaderSignature, signature) != 0)
                {
                    logger_.LogDebug("Header signature mismatch expected '{0}' got '{1}'", EventMessage.HeaderSignature, signature);
                }
                else
                {
                    int index = EventMessage.HeaderSignature.Length;
                    // Reads the little-endian body length that MakeRawMsg wrote right after the
                    // signature.
                    nlength = EventMessage.GetInt(header.Bytes, ref index); 
                    // The length must exceed the 8 bytes taken by the filename-length and
                    // data-length ints and stay at or under 32768; anything else returns -1 so the
                    // caller can reject the frame.
                    if (nlength <= EventMessage.HeaderLength  || nlength > 32768)
                    {
                        logger_.LogDebug("Message data length is invalid {0}", nlength);
                        nlength = -1;
                    }
                }
            }
            else
            {
                logger_.LogDebug("Data passed is too short to be a valid header only got {0} bytes", header.Count);
            }
            if (nlength < 0)
            {
                logger_.LogDebug ("Header bytes {0}", header);
            }
            return nlength;
        }

        // store an int in a byte array
        public static int PutInt(byte[] destination, int index, int intValue)
        {
            // Little-endian layout, low byte first; 0x01020304 is stored as 04 03 02 01. GetInt
            // must read in the same order.
            destination[index + 0] = (byte)(intValue & 0xFF);
            destination[index + 1] = (byte)((intValue >> 8) & 0xFF);
            destination[index + 2] = (byte)((intValue >> 16) & 0xFF);
            destination[index + 3] = (byte)((intValue >> 24) & 0xFF);
            // Returns the index just past the four written bytes so calls can be chained.
            index += 4;
            return index;
        }

        // get an int from a byte array
        public static int GetInt(byte[] data, ref int index)
        {
            int ret = -1;
            // No bounds check: index+3 must lie inside data or an IndexOutOfRangeException is
            // thrown.
            ret = (int)data[index];
            ret += ((int)data[index + 1]) << 8;
            ret += ((int)data[index + 2]) << 16;
            // A top byte of 0x80 or more yields a negative result, which callers treat as invalid.
            ret += ((int)data[index + 3]) << 24;
            index += 4;
            return ret;
        }

        // make raw message
        public static byte[] MakeRawMsg(string fileName, byte[] data)
        {
            // get lengths
            int dataLength = 0;
            if (data != null)
                dataLength = data.Length;
            // fileName.Length counts chars while the copy below uses ASCII bytes, so one char per
            // byte is assumed for the lengths to match.
            int messageLength = HeaderLength + fileName.Length + dataLength;

            // make message buffer
            byte[] message = new byte[HeaderSignature.Length+4+messageLength];

            // copy signature
            byte[] sig = System.Text.Encoding.ASCII.GetBytes(HeaderSignature);
            Array.Copy(sig, 0, message, 0, sig.Length);
            int index = HeaderSignature.Length;

            // copy message length into message
            index = PutInt(message, index, messageLength);

            // copy in filename length
            index = PutInt(message, index, fileName.Length);

            // copy in filename
            sig = System.Text.Encoding.ASCII.GetBytes(fileName);
            Array.Copy(sig, 0, message, index, sig.Length);
            index += sig.Length;

            // copy in data length
            index = PutInt(message, index, dataLength);

            // copy in data
            if ( data != null)
                Array.Copy(data, 0, message, index, data.Length);

            // return valid buffer
            return message;
        }
    }

	// create a stream logger that does not open the streamwriter
	// it expects the streamwriter to be opened by its users
	internal class CustomFileAppender : FileAppender
	{
		public CustomFileAppender(string directory, string name) : base(directory, name, null)
		{}

		public CustomFileAppender(string directory, string name, string initialMessage) : base(directory, name, initialMessage)
		{}

		// open a stream logger
		public override void Open()
		{

		}
	}

	// ServerLogger instances just handle the actual message handling
	// it simply ensures that any message requests are added to the 
	// required file.
	internal class ServerSocketLogger
	{
		// class members
		private		static readonly Logger logger_ = new Logger();
        private		string currentBaseLogName_ = null;
		private		string fullLogName_ = String.Empty;
		private		string connectionID_ = null;
		private		CustomFileAppender localAppender_ = null;
		private		string logDirectory_ = null;
		private		string initialMessage_ = null;
		private		MessageRelay relay_ = null;
		private		ILoggerRegistry registry_ = null;

		public ServerSocketLogger(Net.TCP.TcpSocket socket, ILoggerRegistry registry, string directory, string initialMessage)
		{
			// set vars
            logDirectory_ = directory;
			registry_ = registry;
			// Only the remote address is used, so two connections from the same host sending the
			// same file name map to one log file and replace each other.
			connectionID_ = socket.RemoteEndPoint.Address.ToString();
			initialMessage_ = initialMessage;

            // create message relay passing this connections ID so errors can be logged
			// against this connection
			relay_ = new MessageRelay(socket, new SocketLoggerMsgFactory());
			relay_.ProcessMessage = new MessageRelay.ProcessMessageHandler(IncomingMessage);
			relay_.ConnectionDropped = new MessageRelay.ConnectionDroppedHandler(ConnectionDropped);

			// add thei logger to the registry before it can receive, so a first message that
			// registers it again under its file name finds it there and it never drops itself
			registry_.Add(this);

			// start listening
			relay_.StartListening();
		}

		// called to close this logger and ensure the appender is closed
		// this is required when we're reset
		public void Close()
		{
			logger_.LogDebug("Closing server side logger");
			relay_.Close();
			CloseAppender();
			RemoveFromRegistry();
		}

		// incoming message handler
		private void IncomingMessage(MessageRelay sender, object message)
		{
			EventMessage m = message as EventMessage;
			if (m != null)
			{
				// its a wrapped event
				AppendEvent(m);
			}
			else if (message == null)
			{
				logger_.LogDebug("incoming message is null");
			}
			else
			{
				// handle un expected data as an error and drop the connection
				logger_.LogDebug("incoming message is not valid");
				// Any object that is not an EventMessage ends the connection; null messages from
				// failed parses are only logged.
				Close();
			}
		}

		public string ExpandedLogName
		{
			get
			{return fullLogName_;}
		}

		// cleanup path names
		private string CleanFilename(string name)
		{
			char[] invalidPathChars = Path.GetInvalidPathChars();
			foreach (char c in invalidPathChars)
				name = name.Replace(c, '_');
			name = name.Replace(Path.VolumeSeparatorChar, '_');
			name = name.Replace(Path.DirectorySeparatorChar, '_');
			name = name.Replace(Path.AltDirectorySeparatorChar, '_');
			return name;
		}

		// open the appender if needed
		private bool OpenAppenderIfRequired(EventMessage m)
		{
			if (m.FileName != null && m.FileName.Length > 0)
			{
				// if we dont have an appender then open it
				// if we do have an appender but the filename has changed then
				// close the current file and reopen a new appender
				if (string.Compare(m.FileName, currentBaseLogName_, true) != 0)
				{						
					logger_.LogDebug("File name has changed from '{0}' to '{1}'", currentBaseLogName_, m.FileName);
					CloseAppender();
				}

				if (localAppender_ == null)
				{
					// remember the filename we're using
					currentBaseLogName_ = m.FileName;
					// Path and volume separators in the client-supplied name are replaced, so the
					// file stays inside logDirectory_.
					fullLogName_ = CleanFilename(string.Format("{0}_{1}", currentBaseLogName_, connectionID_));

					// register again under the file name, so an older logger for the same file is closed first
					RemoveFromRegistry();
					registry_.Add(this);

					// open a new appender
					localAppender_ = new CustomFileAppender(logDirectory_, fullLogName_, initialMessage_);
					localAppender_.Open();
				}
			}
			else 
			{
				// invalid message
				logger_.LogDebug("Incoming message without a filename");
				// A message without a filename closes the whole connection, and the method then
				// returns false.
				Close();
			}
			return (localAppender_ != null);
		}

		// close the file appender if it has been created
		// it is taken from the field at once, so a dropped connection and a closing server
		// never close the same file together
		private void CloseAppender()
		{
			CustomFileAppender appender = System.Threading.Interlocked.Exchange(ref localAppender_, null);
			if (appender != null)
			{
				appender.Close();
			}
		}

		// append a wrapped events
		private void AppendEvent(EventMessage m)
		{
			if (OpenAppenderIfRequired(m))
			{
				// convert message to an event
				// cant do this before because we dont actually know what the type is
				SimpleEvent se = m.Parameter as SimpleEvent;
				if (se != null)
				{
					localAppender_.Append(se);
					return;
				}
				Event e = m.Parameter as Event;
				if (e != null)
				{
					localAppender_.Append(e);
					return;
				}

				// The message was invalid so log it and shutdown this connection
				logger_.LogDebug("Incoming log message without an event for file '{0}'", m.FileName);
				Close();
			}
		}

		// remove from the registry if we have one
		private void RemoveFromRegistry()
		{
			if (registry_ != null)
				registry_.Remove(this);
		}

		// called when the connection is dropped i.e. no longer valid
		private void ConnectionDropped(MessageRelay sender)
		{
			// The registry entry is removed before the file closes, so a reset enumeration no
			// longer sees this logger.
			RemoveFromRegistry();
			CloseAppender();
		}

		public DateTime CurrentTime
		{
			get
			{
                if (localAppender_ != null)
                    return localAppender_.CurrentTime;
                // With no open file, the local clock is returned, and setting the time is ignored.
                return DateTime.Now;
			}

            set
            {
                if (localAppender_ != null)
                    localAppender_.CurrentTime = value;
            }
        }
	}

	// A message factory that builds messages containing raw data
	// the length of the message is indicated by the header
	public class SocketLoggerMsgFactory : IMessageFactory
	{
		private static readonly Logger logger_ = new Logger();

		// return the size of the header
		public int HeaderSize
		{
			get { return EventMessage.HeaderLength; }
		}

		// called to determine the size of the body by
		// decoding the header
		public int BodySize(ByteArray header)
		{
			return EventMessage.BodyLength(header);
		}


		// MakeMessage builds a message object from the passed data
		// the data is a serialized event wrapped in a message with
		// a name of file to send the log to
		public object MakeMessage(ByteArray body, int count)
		{
			if (body == null)
				throw new ArgumentNullException("body");

			// check length
			EventMessage m = null;
			try
			{
				// The body holds at least two 4-byte length ints plus data, so anything shorter
				// cannot be parsed.
				if (count < EventMessage.MinMessageLength)
				{
					logger_.LogDebug("Invalid incoming message its only {0} bytes long", count);
					return null;
				}


				// extract filename
				int index = 0;
				int filenameLength = EventMessage.GetInt(body.Bytes, ref index);
				// The filename length is checked against count less its own 4 bytes so the
				// SubArray below stays inside the body.
				if (filenameLength < 0 || filenameLength > count - 4)
				{
					logger_.LogDebug("Invalid filenamelength {0}", filenameLength);
				}
				else
				{
					// get the filename from buffer
					byte[] filenameArr = body.SubArray(index, filenameLength).Bytes;
					string fileName = Encoding.ASCII.GetString(filenameArr, 0, filenameArr.Length);
					index += filenameLength;

					// get length of data to rebuild....
					int dataLength = EventMessage.GetInt(body.Bytes, ref index);

					// handle bad data
					if (dataLength <= 0)
					{
						logger_.LogDebug("Invalid bodylength {0}", dataLength);
					}
					else
					{
						// rebuild the object
						object eventObj = null;
						// The event must end exactly at count; trailing or missing bytes reject
						// the whole message.
						if (index + dataLength == count)
						{
							eventObj = Eventfactory.FromBytes(body.SubArray(index, dataLength));
							m = new EventMessage(fileName, eventObj);
						}
						else
						{
							logger_.LogDebug("Invalid event length expected {0} got {1}", count-index, dataLength);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any parse or deserialize failure leaves m null, which IncomingMessage logs and
				// ignores.
				logger_.LogDebug("MakeMessage exception - '{0}'", e.Message);
			}
			return m;
		}

		// only return the main data excluding the headers
		public bool IncludeHeaders
		{
			// The relay passes only the body, so offsets here start at the filename length, not
			// the signature.
			get { return false; }
		}
	}
}
