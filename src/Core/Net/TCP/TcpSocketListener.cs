using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.Core.Testing;

namespace Galsabex.Payments.Core.Net.TCP
{
    /// <summary>
    /// Create a IPV4 TCP socket that will continually listen for connections are spin off a new
    /// thread to handle each new connection that it accepts.
    /// </summary>
    public class TcpSocketListener: DisposableObject
    {
        /// <summary>
        /// Create a listener for incoming TCP connections.
        /// </summary>
        public TcpSocketListener()
        {
            // The default backlog is 10 pending connections.
            this.queueSize_ = 10;
        }

        /// <summary>
        /// Create a listener for incoming TCP connections.  
        /// </summary>
        /// <param name="queueSize"> Specify the size of the backlog queue (i.e. number of pending connections).
        /// Must be between 0 and 1000 inclusive. 
        /// </param>
        public TcpSocketListener(int queueSize)
        {
            if (queueSize < 0 || queueSize > 1000)
            {
                // This runs before the throw, so the base object can deal with the partly built
                // instance.
                this.HandleConstructorException();
                throw new ArgumentOutOfRangeException("queueSize", queueSize, "must be between 0 and 1000");
            }
            this.queueSize_ = queueSize;
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        protected override void OnDispose()
        {
            lock(this.lockObject_)
            {
                if (socket_ != null)
                {
                    // Closing the socket makes a pending BeginAccept complete; OnConnection then
                    // sees Disposed and ignores it.
                    socket_.Close();
                }
            }
        }

        /// <summary>
        /// Return the listening endpoint associated with the TcpSocketListener.
        /// </summary>
        public IPEndPoint Address
        {
            get
            {
                lock(this.lockObject_)
                {
                    // Disposal is checked before the null test, so a disposed listener reports
                    // disposal rather than "not listening".
                    this.ThrowOnDisposed();

                    if (this.address_ != null)
                    {
                        return address_;
                    }
                    else
                    {
                        throw new InvalidOperationException("TcpSocketListener is not listening");
                    }
                }
            }
        }


        /// <summary>
        /// Register a delegate for each new TCP connection that is accepted.
        /// </summary>
        /// <param name="handler">  handler for the new connection </param>
        /// <param name="port">     port to listen on </param>
        public void StartListening(TcpConnectionHandler handler, int port)
        {
            // IPAddress.Any listens on every IPv4 interface.
            this.StartListening(handler, IPAddress.Any, port);
        }

        /// <summary>
        /// Register a delegate for each new TCP connection that is accepted
        /// on a specific interface.
        /// </summary>
        /// <param name="handler">          handler for the new connection </param>
        /// <param name="interfaceAddr">    interface to listen on </param>
        /// <param name="port">             port to listen on </param>
        public void StartListening(TcpConnectionHandler handler, IPAddress interfaceAddr, int port)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            lock(this.lockObject_)
            {
                this.ThrowOnDisposed();

                // Listen
                if (socket_ == null)
                {
                    // transfer to local variables
                    this.connectHandler_ = handler;
                    // The handler, address and port are stored before Restart, because Restart and any
                    // later restarts read these fields. A second call on a listening instance throws
                    // and leaves them as they are.
                    this.interfaceAddr_ = interfaceAddr;
                    this.port_ = port;

                    Restart();
                }
                else
                {
                    throw new InvalidOperationException("already listening");
                }
            }
        }

        /// <summary>
        /// Handle the result of a Begin Accept call.  Spin off a thread to deal with a
        /// new connection, and start another async call to listen for the next connection.
        /// </summary>
        /// <param name="result">   AsyncResult containing handle to TCP connection. </param>
        private void OnConnection(IAsyncResult result)
        {
            Socket socket = null;
            
            try
            {
                // Prevent any parallel handling of new connections
                lock (this.lockObject_)
                {
                    // if we have been disposed, then this callback is not valid
                    if (!Disposed)
                    {
                        // throw an exception here for testing
                        Exceptions.EndAccept.Simulate();

                        // The lock means only one callback at a time ends an accept and posts the
                        // next one.
                        socket = socket_.EndAccept(result);

                        // Process the new connection
                        if (socket != null)
                        {
                            // If certain that we are still listening, then start the task to handle a
                            // new connection.
                            if (connectHandler_ != null)
                            {
                                // Spin a new thread for the new connection
                                ThreadPool.QueueUserWorkItem(new WaitCallback(ConnectHandler), socket);
                            }

                            // And listen for another connection if we haven't been stopped.
                            if (socket_ != null)
                            {
                                // throw an exception here for testing
                                Exceptions.BeginAccept.Simulate();

                                // The next accept is posted only after this one has been handed
                                // off, so at most one accept is outstanding.
                                socket_.BeginAccept(new AsyncCallback(OnConnection), null);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure here stops accepting; recovery depends entirely on the queued
                // restart below.
                try
                {
                    // Log the error and try to restart
                    logger_.LogError("OnConnection: Failed to accept new connection ({0}).", exception.Message);
                }
                catch
                {
                }

                // Queue up a task to restart the socket in a while.
                ThreadPool.QueueUserWorkItem(new WaitCallback(QueuedRestart), null);
            }
        }

        /// <summary>
        ///  Method to wait a while and then restart the listener.  This is to be
        ///  used from the ThreadPool
        /// </summary>
        /// <param name="unused">Parameter is unused</param>
        private void QueuedRestart(object unused)
        {
            // A failed restart queues itself again, so this retries every 3 seconds with no limit
            // until it succeeds.
            try
            {
                // Wait a short while to allow things to settle
                Thread.Sleep(TimeSpan.FromSeconds(3));
                // The lock keeps a restart from running alongside StartListening, OnConnection or
                // disposal.
                lock(this.lockObject_)
                {
                    // A listener disposed meanwhile is not restarted, so no socket outlives it.
                    if (!Disposed)
                    {
                        Restart();
                    }
                }
            }
            catch (Exception exception)
            {
                try
                {
                    // Log the error and try to restart again next time
                    logger_.LogError("QueuedRestart: Failed to restart listener ({0}).", exception.Message);
                }
                catch
                {
                }

                // Queue up a task to restart the socket in a while.
                ThreadPool.QueueUserWorkItem(new WaitCallback(QueuedRestart), null);
            }

        }


        /// <summary>
        /// Restart the listener - create a local endpoint and start listening on it.
        /// </summary>
        private void Restart()
        {
            try
            {
                // Close the old connection
                if (socket_ != null)
                {
                    // A listening socket can be neither shut down nor disconnected for another
                    // Bind, so it is closed and a new one is made below.
                    socket_.Close();
                }
                // Only IPv4 TCP is created, so interfaceAddr_ must be an IPv4 address.
                socket_ = new Socket(AddressFamily.InterNetwork,
                                                SocketType.Stream,
                                                ProtocolType.Tcp);

                // block if too many connections get queued up (defines backlog queue size).
                // Bind the socket to the local endpoint and listen 
                socket_.Bind(new IPEndPoint(interfaceAddr_, port_));
                // queueSize_ is between 0 and 1000 when set through the checked constructor.
                socket_.Listen(queueSize_);

                //throw an exception here for testing
                Exceptions.BeginAccept.Simulate();

                // The first accept is posted before address_ is filled in, so a very early
                // connection can arrive while Address still throws.
                socket_.BeginAccept(new AsyncCallback(this.OnConnection), null);

                // Get assigned port

                address_ = (IPEndPoint)(socket_.LocalEndPoint);
                // A wildcard bind is reported as the host's IPv4 address, so Address gives a
                // reachable endpoint.
                if (address_.Address.Equals(IPAddress.Any))
                {
                    address_.Address = DeviceIndependent.Environment.GetIPV4Address(Dns.GetHostName());
                }
                // For port 0 this records the port the system picked, so any restart rebinds to
                // that same port.
                port_ = address_.Port;
            }
            catch
            {
                // If failed to create the socket, then close and don't try again.
                if (socket_ != null)
                {
                    // On failure the socket is dropped, so the next Restart builds a new socket
                    // instead of reusing a broken one.
                    socket_.Close();
                    socket_ = null;
                }                
                // Exception passed to caller
                throw;
            }           
        }

        /// <summary>
        /// Startup the connection handler.
        /// </summary>
        private void ConnectHandler(object state)
        {
            // The state is always the accepted Socket from OnConnection.
            Socket socket = state as Socket;

            // The handler can only change in StartListening, which throws if already listening, so
            // a connection that gets here normally has one set.
            if (connectHandler_ != null)
            {
                // Create a TCP connection
                TcpSocket newSocket = new TcpSocket(socket);

                // The handler owns the connection once it returns; only when it throws does this
                // method dispose of it.
                try
                {
                    // Wrap the new connection and invoke the callback
                    connectHandler_(newSocket);
                }
                catch(Exception exception)
                {
                    // Close the socket and log the problem.
                    newSocket.Dispose();

                    try
                    {
                        logger_.LogWarning("ConnectHandler detected exception: {0}", exception);
                    }
                    catch
                    {
                    }
                }
            }
        }


        //-------- FIELDS -------
        static SimpleLogger logger_ = new SimpleLogger("TcpSocketListener");

        /// <summary>
        /// Callback handler for connected clients.
        /// </summary>
        private TcpConnectionHandler  connectHandler_ = null;

        /// <summary>
        /// Size of the queue of pending connections (and the backlog queue behind the scenes)
        /// </summary>
        private int                   queueSize_;

        /// <summary>
        /// Socket object used for listening.
        /// </summary>
        private Socket               socket_      = null;

        /// <summary>
        /// Local IP address and port
        /// </summary>
        private IPEndPoint          address_      = null;

        /// <summary>
        /// Local IP interface address.
        /// </summary>
        private IPAddress     interfaceAddr_;
        /// <summary>
        /// Holds the requested port until the first successful Restart, then the port actually
        /// bound.
        /// </summary>
        private int           port_;
    }
}
