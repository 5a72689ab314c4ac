using System; 
using System.Collections.Specialized; 
using System.Threading; 

using System.Net; 
using System.Net.Sockets; 
using Galsabex.Payments.Core; 
using Galsabex.Payments.Core.Logging; 
using Galsabex.Payments.Core.Net.TCP; 
using Galsabex.Payments.VTS.R100.VTSLinkRenderer11; 
using Galsabex.Payments.VTS.R100.POSTypes; 

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon.Internal
{
	public abstract class TerminalSessionBase : ITerminalSession, IDisposable
	{   
	
		//Externally implemented interfaces
		
		/// <summary>
		/// Handles incoming dialog requests from the pos.
		/// </summary>
		public IDialogHandler DialogHandler
		{
			get {return dialog_;}
			set
			{
				// Assigning a new handler disposes the previous one, so a handler instance must
				// not be shared or reused after being replaced.
				if (dialog_ != null)
					dialog_.Dispose();

				dialog_ = value;
			}
		}

		/// <summary>
		/// Handles incoming print requests from the pos.
		/// </summary>
		public IPrinterHandler PrinterHandler
		{
			get {return printer_;}
			set
			{
				if (printer_ != null)
					printer_.Dispose();

				printer_ = value;
			}
		}

		/// <summary>
		/// True if the connection is open. Sends a ping to verify the link.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				// Reading this property sends a ping. A failed send clears isOpen_, so the
				// returned value reflects that attempt.
				if (isOpen_)
				{
					LogDebugEx("IsOpen; Sending message...");
					if (SendMessage(new VTSLinkPingRequest(VTSLinkMessage.NextRequestID)))
						LogDebugEx("IsOpen; Message sent (isOpen_=={0})", isOpen_);
					else
						LogDebugEx("IsOpen; Message NOT sent (isOpen_=={0})", isOpen_);
				}

				return isOpen_;
			}
		}

		private Galsabex.Payments.Core.Net.TCP.TcpSocket clientSocket_;

		private IDialogHandler dialog_;
		private IPrinterHandler printer_;

		private bool isOpen_;
		private bool locked_;

		private int	      messageHandle_;
		private VTSLinkDialogRequest currentRequest_;
		
		private ExecuteFunctionResult executionResult_ = new ExecuteFunctionResult();
		private	ExecuteFunctionHandler functionHandler_;

		private SafeQueueCE receivedMessageQueue_ = new SafeQueueCE();

		private bool printHandler_ = true;
		private bool showHandler_ = true;
		private bool cancelHandler_ = true;

		private static SimpleLogger logger_ = new SimpleLogger("TerminalSessionBase");
		private TaskPoolCE threadPool_;
		private System.Net.IPEndPoint endPoint_;

		private System.Threading.Timer linkIdleTimer_;
		private DateTime linkIdleTimeoutTime_ = DateTime.MaxValue;
		private DateTime lastPingResponseTime_ = DateTime.MinValue;

		private TimeSpan idleTimerRecurrence_ = TimeSpan.FromSeconds(10);

		private bool readingHeader_;
		private int targetReadCount_;

		private bool extendedLogging_ = true;
		private bool logPings_;

		private object connectionObject_ = new int();

		/// <summary>
		/// A connect failure does not throw to the caller. The socket stays null, no idle timer is
		/// created, and a later Open retries the connection.
		/// </summary>
		public TerminalSessionBase(IPEndPoint endPoint, TaskPoolCE threadPool)
		{
			try
			{
				LogDebugEx("TerminalSessionBase; Instantiating...");
				threadPool_ = threadPool;
				endPoint_ = endPoint;
				LogDebugEx("TerminalSessionBase; Invoking EnsureConnected()...");
				EnsureConnected();
				LogDebugEx("TerminalSessionBase; Setting up timer...");
				// The timer pings every idleTimerRecurrence_ so the server keeps receiving traffic
				// and ping replies refresh LastPingResponseTime.
				linkIdleTimer_ = new System.Threading.Timer(OnIdleTimer, null, idleTimerRecurrence_, idleTimerRecurrence_);
				LogDebugEx("TerminalSessionBase; Done.");
			}
			catch (SocketException ex)
			{
				logger_.LogError("Connection could not be established - {0}", ex.Message);
			}
		}


		//If a terminal model is not able to close a session with close() e.g.
		//	the sequence number used by vts linkRenderer does not match
		//	the one used internally by the pos via pos> close, then this method
		//	can be used - it simply closes the underlying connection.
		public void Interrupt()
		{
			CloseSocket();
		}


		/// <summary>
		/// Cleans up the sessions resources.
		/// Implements IDisposable.Dispose()
		/// </summary>
		public void Dispose()
		{
			// Waits up to 6 × 500 ms = 3 seconds for print, show and cancel handlers and any
			// running function to finish. After that it logs a warning and tears down regardless.
			int retryCount = 0;
			int retryMax = 6;
			LogDebugEx("Dispose; Invoked.");
			while ((!printHandler_ || !showHandler_ || !cancelHandler_ || locked_) 
				&& retryCount < retryMax)
			{
				Thread.Sleep(500);
				retryCount++;
			}

			if (retryCount >= retryMax)
			{
				logger_.LogWarning("Failed to cleanup terminal session correctly (Showing={0},Printing={1},Cancelling={2},Locked={3})", showHandler_, printHandler_, cancelHandler_, locked_);
			}

			LogDebugEx("Dispose; Invoking dialog_.Dispose()...");
			if (dialog_ != null)
				dialog_.Dispose();

			LogDebugEx("Dispose; Invoking printer_.Dispose()...");
			if (printer_ != null)
				printer_.Dispose();

			LogDebugEx("Dispose; Invoking CloseSocket()...");
			CloseSocket();

			LogDebugEx("Dispose; Invoking linkIdleTimer.Dispose()...");
			if (linkIdleTimer_ != null)
				linkIdleTimer_.Dispose();

			LogDebugEx("Dispose; Ended.");
		}
		
		/// <summary>
		/// Open a sessin with VTS for a particular terminal connection.
		/// This is a blocking call, it will return once the session has been
		/// opened (either succeeded, or failed).
		/// </summary>
		/// <param name="terminalID">Terminal ID</param>
		/// <param name="posLabel">Input channel given to VTS.</param>
		/// <returns>True on success, false if a connection could not be established or there is no connection to the terminal interface.</returns>
		public bool Open(string terminalID, string posLabel)
		{
			return Open(terminalID, posLabel, new NameValueCollection());
		}

		/// <summary>
		/// Open a sessin with VTS for a particular terminal connection.
		/// This is a blocking call, it will return once the session has been
		/// opened (either succeeded, or failed).
		/// </summary>
		/// <param name="terminalID">Terminal ID</param>
		/// <param name="posLabel">Input channel given to VTS.</param>
		/// <param name="args">Additional start layout arguments.</param>
		/// <returns>True on success, false if a connection could not be established or there is no connection to the terminal interface.</returns>
		public bool Open(string terminalID, string posLabel, NameValueCollection args)
		{
			bool result = false;
			try
			{
				LogDebugEx("Open; Opening...");

				if (EnsureConnected())
				{	
					LogDebugEx("Open; Creating start session request...");
					VTSLinkStartSessionRequest request = new VTSLinkStartSessionRequest(VTSLinkMessage.NextRequestID, terminalID, posLabel, args);
					//Process the open request
					LogDebugEx("Open; Processing start session request...");
					ExecuteFunctionResult functionResult = ProcessRequest(request);
					result = (functionResult.RequestResult == RequestResult.OK);

					LogDebugEx("Open; functionResult.RequestResult={0}", functionResult.RequestResult);
					if (!result)
					{
						//Close the connection if the vts link start session request failed
						CloseSocket();
					}
				}
			}
			catch (Exception ex)
			{
				logger_.LogDebug("Exception - {0}", ex.Message);
			}

			return result;
		}


		/// <summary>
		/// Close the sessions with VTS.
		/// This is a blocking call, it will return once the session has been
		/// closed or an error occured. Either way, the connection to VTS
		/// will be closed.
		/// </summary>
		public void Close()
		{
			try
			{
				LogDebugEx("Close; Closing terminal session...");
				VTSLinkEndSessionRequest request = new VTSLinkEndSessionRequest(VTSLinkMessage.NextRequestID);

				LogDebugEx("Close; Processing request...");
				ProcessRequest(request);
				LogDebugEx("Close; Request processed.");
				
			}
			catch (Exception ex)
			{
				logger_.LogDebug("Unexpected exception in Close() - {0}", ex.Message);
			}
			finally
			{
				//Always close the socket once this method is invoked.
				CloseSocket();
			}
		}


		/// <summary>
		/// Execute a function in VTS (e.g. authorize or something). This is blocking
		/// call, so the pos thread will blocked until the handler exits. Execute the
		/// function asynchronously if you're in a hurry :-) 
		/// </summary>
		/// <param name="arguments">Request arguments - see programmers manual.</param>
		/// <param name="handler">Delegate to handle the result</param>
		public void BeginExecuteFunction(NameValueCollection arguments, ExecuteCompleteDelegate handler)
		{
			LogDebugEx("BeginExecuteFunction; Invoked.");
			// The lock stays held after this method returns. The started handler's
			// InternalExecuteFunction releases it when the function completes.
			Lock(); //Should live as long as we are in this method
			LogDebugEx("BeginExecuteFunction; Obtained lock.");
			try
			{
				LogDebugEx("BeginExecuteFunction; Creating new execute function handler...");
				functionHandler_ = new ExecuteFunctionHandler(arguments, handler, new InternalFunctionDelegate(InternalExecuteFunction), threadPool_);
				LogDebugEx("BeginExecuteFunction; Starting the handler...");
				functionHandler_.Start();
				LogDebugEx("BeginExecuteFunction; Handler started. Exiting function.");
			}
			catch (Exception ex)
			{
				functionHandler_ = null;
				logger_.LogDebug("Unexpected exception in BeginExecuteFunction() - {0}", ex.Message);
				Unlock();
			}

		}


		/// <summary>
		/// Execute a function in VTS (e.g. authorize or something). This is a non blocking
		/// call. You maight need to create a separate worker thread to process it to avoid
		/// blocking the pos thread. The function call is executed on a separate thread,
		/// and it's result can be queried using the 'GetFunctionResult' method. The result
		/// returned is only valid until the next function call (to BeginExecuteFunction or
		/// ExecuteFunction is made).
		/// </summary>
		/// <param name="arguments">Values, see the programmers manual.</param>
		/// <returns>Message handle that can be used to obtain the result with 'GetFunctionResult'.</returns>
		public int BeginExecuteFunction(NameValueCollection arguments)
		{
			int result = -1;

			LogDebugEx("BeginExecuteFunction(args); Invoked.");
			Lock(); //Should live as long as we are in this method
			LogDebugEx("BeginExecuteFunction(args); Obtained lock.");
			try
			{
				// Bumping the handle before clearing the result makes GetFunctionResult return
				// null for the new handle until PolledHandler stores the answer. Older handles
				// also get null from then on.
				messageHandle_++;
				executionResult_ = null;
				LogDebugEx("BeginExecuteFunction(args); Creating a new execute function handler...");
				functionHandler_ = new ExecuteFunctionHandler(arguments, PolledHandler, new InternalFunctionDelegate(InternalExecuteFunction), threadPool_);
				LogDebugEx("BeginExecuteFunction(args); Starting the handler...");
				functionHandler_.Start();
				LogDebugEx("BeginExecuteFunction(args); Handler started. Exiting function.");
			
				result = messageHandle_;
			}
			catch (Exception ex)
			{
				logger_.LogDebug("Unexpected exception - {0}", ex.Message);
				Unlock();
			}

			return result;
		}

		/// <summary>
		/// Returns the Function Results for a Previous BeginExecuteFunction(args) call if any.
		/// If this method is called prior to obtaining a result from VTS, then null is returned.
		/// This function can be used to determine if VTS has a result ready, and to determine
		/// if the previous call has been lost due to another BeginExecuteFunction(args) call.
		/// </summary>
		/// <param name="messageHandle"></param>
		/// <returns></returns>
		public ExecuteFunctionResult GetFunctionResult(int messageHandle)
		{
			// A handle equal to the current one returns the stored result, or null while still
			// running. A negative handle, such as the -1 from a failed start, returns a default
			// result. Any other stale handle returns null.
			if (messageHandle == messageHandle_)
			{
				return executionResult_;
			}
			else if (messageHandle < 0)
			{
				return new ExecuteFunctionResult();
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Execute a function in VTS (e.g. authorize or something). This is blocking
		/// call, so the pos thread will blocked until the handler exits. Execute the
		/// function asynchronously if you're in a hurry :-) 
		/// </summary>
		/// <param name="arguments">Request arguments - see programmers manual.</param
		/// >
		/// <returns>The result of the function.</returns>
		public ExecuteFunctionResult ExecuteFunction(NameValueCollection arguments)
		{
			LogDebugEx("ExecuteFunction(); Invoked.");
			Lock();
			LogDebugEx("ExecuteFunction(); Obtained lock. Processing...");
			ExecuteFunctionResult result = InternalExecuteFunction(arguments);
			LogDebugEx("ExecuteFunction(); Processed.");
			return result;
		}


		private ExecuteFunctionResult InternalExecuteFunction(NameValueCollection arguments)
		{
			ExecuteFunctionResult result = new ExecuteFunctionResult();
			result.RequestResult = RequestResult.GeneralFailure;

			try
			{
				VTSLinkExecuteFunctionRequest request = new VTSLinkExecuteFunctionRequest(VTSLinkMessage.NextRequestID, arguments);
				result = ProcessRequest(request);
				
			}
			catch (Exception ex)
			{
				logger_.LogDebug("Unexpected exception - {0}", ex.Message);
			}
			finally
			{
				Unlock();
			}

			return result;
		}


		/// <summary>
		/// Only one function may run at a time. A second call throws instead of waiting. The lock
		/// is released by InternalExecuteFunction when the work finishes, or by the caller's catch
		/// if starting fails.
		/// </summary>
		private void Lock()
		{
			lock (this)
			{
				if (locked_)
				{
					logger_.LogError("ExecutionFunctionRequest in use.");
					throw new ApplicationException("previous request has not completed");
				}

				locked_ = true;
			}
		}

		private void Unlock()
		{
			lock (this)
				locked_ = false;
		}


		private void PolledHandler(ExecuteFunctionResult result)
		{
			executionResult_ = result;//not thread safe!
		}

		/// <summary>
		/// Close the connection with the terminal
		/// </summary>
		private void CloseSocket()
		{
			// Clearing isOpen_ first makes a waiting ProcessRequestInternal loop exit on its next
			// poll.
			LogDebugEx("CloseSocket(); Invoked.");
			isOpen_ = false;

			if (clientSocket_ != null)
			{
				try
				{
					LogDebugEx("CloseSocket(); Disposing socket...");
					clientSocket_.Dispose();
				}
				catch (Exception ex)
				{
					logger_.LogError("CloseSocket: Exception on clientSocket_.Close() - {0}", ex.Message);
				}

				LogDebugEx("CloseSocket(); Setting client socket to null...");
				clientSocket_ = null;
			}
			DiscardReceivedMessages();
			LastPingResponseTime = DateTime.MinValue;
			LogDebugEx("CloseSocket(); Completed.");
		}


		/// <summary>
		/// Connect to the terminal if we are not connected yet.
		/// </summary>
		/// <returns>True if we are connected, either previously or through this function.</returns>
		private bool EnsureConnected()
		{
			bool result = true;
			LogDebugEx("EnsureConnected(); Invoked.");

			// connectionObject_ serialises connecting with SendMessage's writes, so a send never
			// sees a half-created socket.
			lock (connectionObject_)
			{
				LogDebugEx("EnsureConnected(); Obtained connectionObject_ lock.");

				if (clientSocket_ == null)
				{   
					try
					{
						LogDebugEx("EnsureConnected; Creating a new socket...");
						clientSocket_ = new TcpSocket();
						LogDebugEx("EnsureConnected; Connecting socket...");
						clientSocket_.Connect(endPoint_);

						try 
						{
							// The ping clock and queue are reset before the first read starts, so
							// replies or messages from an older socket cannot count for this one.
							LastPingResponseTime = DateTime.MinValue;
							DiscardReceivedMessages();
							BeginReadMessageHeader();
							LogDebugEx("EnsureConnected; Done.");
						}
						catch (Exception ex)
						{
							logger_.LogError("Unable to start a new receive thread - {0}", ex.Message);
							CloseSocket();
							result = false;
						}
					}
					catch (Exception ex)
					{
						logger_.LogError("Unable to connect to remote host - {0}", ex.Message);
						clientSocket_ = null;
						result = false;
					}
				}
			}

			// isOpen_ is set even when the socket already existed, so calling this reopens a
			// session that was marked closed with the socket still held.
			isOpen_ = result;
			LogDebugEx("EnsureConnected(); Returning {0}", result);
			return result;
		}


		private DateTime LastPingResponseTime
		{
			get
			{
				// All instances lock the shared DateTime Type object, so this guard serialises
				// access across every session.
				lock (lastPingResponseTime_.GetType())
					return lastPingResponseTime_;
			}
			set
			{
				lock (lastPingResponseTime_.GetType())
					lastPingResponseTime_ = value;
			}
		}


		/// <summary>
		/// Send a request, and wait for a response.
		/// </summary>
		/// <param name="request"></param>
		/// <returns>The result of the request/response exchange.</returns>
		private ExecuteFunctionResult ProcessRequestInternal(VTSLinkRequest request)
		{
			bool doneProcessing = false;

			ExecuteFunctionResult result = new ExecuteFunctionResult();
			result.RequestResult = RequestResult.GeneralFailure;

			// Stale messages from a previous exchange are dropped first so that the first response
			// dequeued belongs to this request.
			DiscardReceivedMessages(); //Because we response to all requests, doesnt really matter.

			LogDebugEx("ProcessRequestInternal; SendingMessage({0})", request.GetType().Name);
			
			bool r = SendMessage(request);

			if (r)
			{
				LogDebugEx("ProcessRequestInternal; Message sent, looping.");
				//Determine timeouts.
				DateTime responseTimeout = DateTime.Now.AddSeconds(30);
				DateTime loopStartTime = DateTime.Now;
				TimeSpan pollTimeout = TimeSpan.FromSeconds(1);

				// The loop ends on a response, on an unknown or malformed message, or when isOpen_
				// drops (socket closed by the reader, a failed send or a stale ping). A missing
				// response only logs every 30 seconds and keeps waiting, so there is no overall
				// timeout here.
				while(!doneProcessing && isOpen_)
				{
					//Handle incoming data. Across this single loop, this code handles both
					//	POS-level and PosLib-level messages. This is so since there is no
					//	second thread to read from the terminal, and we still need to be able
					//	to respond to dialog requests from the terminal.
					VTSLinkMessage incomingMessage = receivedMessageQueue_.Dequeue(pollTimeout) as VTSLinkMessage;
					if (incomingMessage != null)
					{
						if (incomingMessage.IsRequest)
						{
							// Dispatch is by type name, so renaming any message class silently
							// sends it to the default branch, which ends processing with a
							// GeneralFailure result.
							switch (incomingMessage.GetType().Name)
							{
								case "VTSLinkCancelDialogRequest" :
								{
									(new DialogProcessHandler(incomingMessage, new DialogProcessDelegate(CancelDialogHandler), threadPool_)).Start();
									break;
								}
								case "VTSLinkPrintReceiptRequest" :
								{
									(new DialogProcessHandler(incomingMessage, new DialogProcessDelegate(PrintDialogHandler), threadPool_)).Start();
									break;
								}
								case "VTSLinkShowMessageDialogRequest" :
								case "VTSLinkCardSwipeDialogRequest" :
								case "VTSLinkInputDialogRequest" :
								case "VTSLinkListDialogRequest" :
								case "VTSLinkTableDialogRequest" :
								{
									// Dialogs start here but complete through ShowDialogComplete
									// on the handler's callback. Only one currentRequest_ is held,
									// so a second dialog request before the first completes
									// replaces it.
									ShowDialog((VTSLinkDialogRequest)incomingMessage);
									break;
								}
								default :
								{
									logger_.LogError("Unknown message type '{0}' received", incomingMessage.GetType().Name);
									//Don't repspond, just close the connection (this also terminates the loop)
									doneProcessing = true;
									break;
								}
							}
						}
						else if (!(incomingMessage is VTSLinkPingResponse))
						{
							if (incomingMessage is VTSLinkResponse)
							{
								result = InterpretResponse(incomingMessage as VTSLinkResponse);
								doneProcessing = true;
							}
							else
							{
								logger_.LogError("Message was neither a valid request nor a valid response.");
								//Close the connection
								doneProcessing = true;
							}
						}
					}
					else if (DateTime.Now > responseTimeout)
					{
						logger_.LogDebug("ProcessRequestInternal; Did not receive a response within {0} seconds", (DateTime.Now - loopStartTime).TotalSeconds);
						responseTimeout = DateTime.Now.AddSeconds(30);
					}
				}
			}
			else
			{
				LogDebugEx("ProcessRequestInternal; Message NOT sent.");
			}

			LogDebugEx("ProcessRequestInternal; Completed (result={0}, isOpen_={1})", result.RequestResult, isOpen_);
			return result;
		}


		private void DiscardReceivedMessages()
		{
			TimeSpan timeout = TimeSpan.FromMilliseconds(10); //Approx 10ms non-blocking.
			bool keepDiscarding = true;
			while(keepDiscarding)
			{
				object result = receivedMessageQueue_.Dequeue(timeout);
				if (result != null)
				{
					VTSLinkMessage message = result as VTSLinkMessage;
					LogDebugEx("DiscardReceivedMessages; Discarded message: {0}", message.GetType().Name);
				}
				else
				{
					keepDiscarding = false;
				}
			}
		}


		/// <summary>
		/// Send a request, and wait for a response.
		/// </summary>
		/// <param name="request"></param>
		/// <returns>The result of the request/response exchange.</returns>
		private ExecuteFunctionResult ProcessRequest(VTSLinkRequest request)
		{
			return ProcessRequestInternal(request);
		}


		/// <summary>
		/// Figures our how to process a response.
		/// </summary>
		/// <param name="response">The response to process.</param>
		/// <returns>The result derived from the response.</returns>
		private ExecuteFunctionResult InterpretResponse(VTSLinkResponse response)
		{
			ExecuteFunctionResult result = new ExecuteFunctionResult();

			switch (response.GetType().Name)
			{
				// A start-session reply counts as OK only with ResultCode.OK. Otherwise the
				// default result is returned. Unknown response types also fall through with the
				// default.
				case "VTSLinkStartSessionResponse" :
				{
					try
					{
						VTSLinkStartSessionResponse startResponse = (VTSLinkStartSessionResponse)response;
						if (startResponse.Result == ResultCode.OK)
							result.RequestResult = RequestResult.OK;
					}
					catch
					{
						logger_.LogError("Failed to read StartSession Response");
					}
					break;
				}
				case "VTSLinkExecuteFunctionResponse" :
				{
					try
					{
						VTSLinkExecuteFunctionResponse executeFunctionResponse = (VTSLinkExecuteFunctionResponse)response;
						result.ReturnValues = executeFunctionResponse.Results;
						result.RequestResult = RequestResult.OK;
					}
					catch
					{
						result.RequestResult = RequestResult.GeneralFailure;
					}
					break;
				}
				case "VTSLinkEndSessionResponse" :
				{
					result.RequestResult = RequestResult.OK;
					break;
				}
			}
			
			return result;
		}


		/// <summary>
		/// Called from the dialog process handler for a print receipt request.
		/// </summary>
		/// <param name="request"></param>
		private void PrintDialogHandler(Object request)
		{
			printHandler_ = false;
			try
			{
				VTSLinkPrintReceiptRequest printRequest = (VTSLinkPrintReceiptRequest)request;

				VTSLinkPrintReceiptResponse response = (VTSLinkPrintReceiptResponse)printRequest.CreateResponse();

				response.PrintResult = ResultCode.FAILED;
				// With no printer handler, or a false return, FAILED is reported back rather than
				// leaving the server waiting.
				if (PrinterHandler != null && PrinterHandler.OnPrintReceipt(printRequest.ReceiptData, printRequest.ReceiptType))
					response.PrintResult = ResultCode.OK;
				
				LogDebugEx("PrintDialogHandler; Invoking SendMessage(PrintResult={0})...", response.PrintResult);
				bool r = SendMessage(response);
				LogDebugEx("PrintDialogHandler; SendMessage returned '{0}'", r);
			}
			catch (Exception ex)
			{
				logger_.LogError("Failed to print receipt - {0}", ex);
			}
			printHandler_ = true;
		}


		/// <summary>
		/// Called from the message reader to initiate a dialog.
		/// </summary>
		/// <param name="request"></param>
		private void ShowDialog(VTSLinkDialogRequest request)
		{
			lock (this)
			{
				showHandler_ = false;
				try
				{
					currentRequest_ = request;
					DialogHandler.BeginExecuteDialog(currentRequest_.CreateDialog(), new ExecuteDialogComplete(ShowDialogComplete));
				}
				catch (Exception ex)
				{
					logger_.LogError("Failed to initiate dialog request - {0}", ex);
					currentRequest_ = null;
					showHandler_ = true;
				}
			}
		}



		/// <summary>
		/// Callback for when a show dialog request is completed
		/// </summary>
		/// <param name="result"></param>
		private void ShowDialogComplete(POSDialogResult result)
		{
			lock (this)
			{
				try
				{
					// Sent under the same lock as ShowDialog, so currentRequest_ cannot be
					// replaced between reading it and clearing it.
					VTSLinkDialogResponse response = currentRequest_.CreateResponse() as VTSLinkDialogResponse;
					if (response != null)
					{
						response.Result = result;

						LogDebugEx("ShowDialogComplete; Invoking SendMessage(Result='{0}')...", response.Result);
						bool r = SendMessage(response);
						LogDebugEx("ShowDialogComplete; SendMessage returned '{0}'", r);
					}
					else
					{
						logger_.LogDebug("Response created for dialog is null");
					}
				}
				catch (Exception ex)
				{
					logger_.LogError("Failed to process dialog response - {0}", ex);
				}
				finally
				{
					currentRequest_ = null;
					showHandler_ = true;
				}
			}
		}


		/// <summary>
		/// Called from the dialog process handler for a cancel dialog request.
		/// </summary>
		/// <param name="request"></param>
		private void CancelDialogHandler(Object request)
		{
			cancelHandler_ = false;
			
			VTSLinkRequest requestMessage = request as VTSLinkRequest;
			
			try
			{
				VTSLinkCancelDialogResponse response = requestMessage.CreateResponse() as VTSLinkCancelDialogResponse;

				// Runs on a pool thread. The flag is restored afterwards so Dispose stops waiting
				// even if the handler threw.
				if (dialog_.OnCancelDialog())
					response.CancelResult = ResultCode.OK;
				else
					response.CancelResult = ResultCode.FAILED;
				
				LogDebugEx("CancelDialogHandler; Invoking SendMessage(CancelResult={0})...", response.CancelResult);
				bool r = SendMessage(response);
				LogDebugEx("CancelDialogHandler; SendMessage returned '{0}'", r);
			}
			catch (Exception ex)
			{
				logger_.LogError("Invalid Request - {0}", ex.Message);
			}
			cancelHandler_ = true;
		}
	
		/// <summary>
		/// Cancel any currently running dialog request in the POS.
		/// Called when the socket breaks. If we don't do this, we
		/// may loose (or block) subsequent calls to Open() etc.
		/// </summary>
		private void AbortDialogHandler()
		{
			try
			{
				dialog_.OnCancelDialog();
				
			}
			catch (Exception ex)
			{
				logger_.LogError("Failed to abort dialogs - {0}", ex.Message);
			}
		}

		/// <summary>
		/// Send a request message to VTS.
		/// </summary>
		/// <param name="message"></param>
		/// <returns>True if the message was completely sent.</returns>
		private bool SendMessage(VTSLinkMessage message)
		{
			bool result = false;
			if (message == null)
			{
				LogDebugEx("SendMessage; Message is null.");
				throw new ArgumentNullException("message");
			}

			//Check timeouts
			bool sendMessage = true;

			// The first send after a connect or close only arms the ping clock, because
			// CloseSocket and EnsureConnected reset it to MinValue. After that, a send is refused
			// and the link interrupted once no ping reply has come for the idle period plus 5
			// seconds, e.g. 10 + 5 = 15 seconds.
			if (isOpen_ && LastPingResponseTime == DateTime.MinValue)
			{
				LastPingResponseTime = DateTime.Now;
			}
			else if (isOpen_)
			{
				DateTime pingResponseTime = LastPingResponseTime;
				DateTime pingTimeout = pingResponseTime.Add(idleTimerRecurrence_).AddSeconds(5);
				//Changed to 5 seconds because under load if we didn't get responses
				//for 5 seconds, there was propbably something else wrong somewhere (response to PING should have
				//been placed on top of the queue for this to happen). The dialog handlers do not respond to VTS
				//timeouts (bug/missing feature in VTS LinkRenderer).
				if (DateTime.Now > pingTimeout)
				{
					sendMessage = false;
					logger_.LogWarning("SendMessage; No ping replies from the server received in {0} seconds. Aborting connection.", (DateTime.Now - pingResponseTime).TotalSeconds);
					Interrupt();
				}
			}

			if (isOpen_ && sendMessage)
			{
				//Show debug messages for all messages except the ping requests.
				if (!(message is VTSLinkPingRequest) || logPings_)
				{
					logger_.LogDebug("Sending message {0}", message.GetType().Name);
				}
				//Reset timeouts whenever we send any message (request or response)
				ResetLinkIdleTimeout();

				//Send the rest of the message.
				lock (this)
				{
					if (!(message is VTSLinkPingRequest) || logPings_)
					{
						LogDebugEx("SendMessage; Obtained lock on 'this'.");
					}
					lock (connectionObject_)
					{
						if (!(message is VTSLinkPingRequest) || logPings_)
						{
							LogDebugEx("SendMessage; Obtained lock on 'connectionObject_'.");
						}
						if (clientSocket_ != null)
						{
							try
							{
								ByteArray byteData = message.ToBytes();
								if (!(message is VTSLinkPingRequest) || logPings_)
								{
									LogDebugEx("SendMessage; Invoking clientSocket_.Send(...)...");
								}
								int bytesWritten = clientSocket_.Write(byteData);

								// A short write leaves the stream out of frame, so the socket is
								// closed rather than retried.
								if (bytesWritten == byteData.Count)
								{
									result = true;
								}
								else
								{
									logger_.LogError("SendMessage; Unable to send the entire message. Closing the socket...");
									CloseSocket();
								}
							}
							catch (System.IO.IOException e)
							{
								logger_.LogError("Unable to send message - '{0}'", e.Message);
								// Errors are recorded on executionResult_, which is null while a
								// polled call runs; the failure is returned and clears isOpen_ below.
								if (executionResult_ != null)
								{
									executionResult_.RequestResult = RequestResult.NoConnection;
								}
							}
							catch (Exception e)
							{
								logger_.LogError("Unable to send message - '{0}'", e.Message);
								if (executionResult_ != null)
								{
									executionResult_.RequestResult = RequestResult.GeneralFailure;
								}
							}
						}
					}
				}

				if (!result)
				{
					isOpen_ = false;
				}
			}
			else
			{
				logger_.LogDebug("Message '{0}' was NOT sent (isOpen_=={1}, sendMessage=={2}).", message.GetType().Name, isOpen_, sendMessage);
			}
			return result;
		}


		// *** start of async message receiver *** //

		/// <summary>
		/// Starts a read cycle. Read the count bytes and then invoke the handler.
		/// </summary>
		/// <param name="count"></param>
		private void BeginRead(int count)
		{
			targetReadCount_ = count;
			// A read still pending on a socket that has since been closed must not close the
			// socket opened after it.
			TcpSocket socket = clientSocket_;
			socket.BeginRead(targetReadCount_, delegate(Object sender, EventArgs e) { if (socket == clientSocket_) ReadCompleteHandler(sender, e); });
		}


		private void BeginReadMessageHeader()
		{
			readingHeader_ = true;
			BeginRead(VTSLinkHeader.HeaderSize);
		}


		/// <summary>
		/// Invoked when a read operation completes. Either reads the remainder of a message,
		/// or calls the processing method if we have a full message.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ReadCompleteHandler(Object sender, EventArgs e)
		{
			bool abort = false;

			try
			{
				IStreamReadOperation readOperation = sender as IStreamReadOperation;
				if (readOperation != null)
				{
					// A read completes only when exactly targetReadCount_ bytes arrive. A null or
					// short result is treated as the peer closing, and the socket is torn down.
					ByteArray data = readOperation.End();
					if (data != null && data.Count == targetReadCount_)
					{
						//Read operation completed.
						ResetLinkIdleTimeout();

						// Reading alternates between a 16-byte header and a body whose length the
						// header gives. Each branch that keeps the link up must issue the next
						// header read, or reception stops.
						if (readingHeader_)
						{
							readingHeader_ = false;
							BeginRead(VTSLinkHeader.MessageLength(data));
						}
						else
						{
							VTSLinkMessage message = VTSLinkMessage.FromBytes(data);
							if (message != null && !(message is VTSLinkPingResponse))
							{
								logger_.LogDebug("Queuing incoming message: {0}", message.GetType().Name);
								//We dispose the handlers as soon as we get the messages, the queue
								//is only used to make the thread-safety work. Also, discarding queued
								//responses is tricky when iterating over a queue.
								receivedMessageQueue_.Enqueue(message);
								// The next header read is issued only after queuing, so messages
								// are queued in wire order from a single outstanding read.
								BeginReadMessageHeader();
							}
							else if (message is VTSLinkPingResponse)
							{
								LastPingResponseTime = DateTime.Now;
								if (logPings_)
									logger_.LogDebug("Received ping response");
								BeginReadMessageHeader();
							}
							else
							{
								logger_.LogWarning("Closing connection as an invalid message has been read.");
								abort = true;
							}
						}
					}
					else
					{
						logger_.LogDebug("Closing connection - partial read.");
						//Graceful termination of the socket
						abort = true;
					}
				}
				else
				{
					abort = true;
				}
			}
			catch (Exception ex)
			{
				logger_.LogDebug("Exception in read complete handler - '{0}'", ex.Message);
				abort = true;
			}

			// On any failure, a pending POS dialog is cancelled on the pool before closing.
			// Otherwise a dialog left open could block later Open calls.
			if (abort)
			{
				//Try to cancel any running dialog request while we're closing
				//	to prevent subsequent Open() calls etc. to fail.
				try
				{
					threadPool_.ScheduleTask(new TaskProcessor(AbortDialogHandler));
				}
				catch
				{ }

				try
				{
					CloseSocket();
				}
				catch{}
			}
		}

		// ****	end of async message receiver *** //

		// ***  VTS Link idle management code  *** //

		private void OnIdleTimer(Object state)
		{
			try
			{
				// Pings are sent only while open. SendMessage itself enforces the ping-reply
				// timeout.
				if (isOpen_)
				{
					if (logPings_)
					{
						LogDebugEx("OnIdleTimer; Sending ping request, lifetime({0})...", idleTimerRecurrence_);
					}
					VTSLinkPingRequest request = new VTSLinkPingRequest(VTSLinkMessage.NextRequestID);
					request.Lifetime = idleTimerRecurrence_;
					SendMessage(request);
					if (logPings_)
					{
						LogDebugEx("OnIdleTimer; Ping request sent.");
					}
				}
			}
			catch (Exception ex)
			{
				try
				{
					logger_.LogSevere("OnIdleTimer; Caught unhandled exception: {0}", ex);
				}
				catch{}
			}
		}


		private void ResetLinkIdleTimeout()
		{
			linkIdleTimeoutTime_ = DateTime.Now + TimeSpan.FromSeconds(10);
		}

		private void LogDebugEx(string format, params object[] parameters)
		{
			if (extendedLogging_)
				logger_.LogDebug(format, parameters);
		}
		
	}
}
