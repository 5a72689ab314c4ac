// Stands in for the Terminal Server (VTS), which POS programs reach through ServerAgent sessions
// over the PIPA/VTSLink protocol. It listens on 127.0.0.1, answers every ping at once, opens a
// session only for the terminals it is given, answers end-session, and runs execute-function from
// a script: <folder>/<Function>.xml, whose root holds server requests (show-message-dialog,
// card-swipe-dialog, input-dialog, list-dialog, table-dialog, print-receipt, cancel-dialog) and
// <result name="..."> templates. Each request is sent after the answers to the earlier ones, or
// after="seconds" after the previous one was sent. "{Name}" in the script is replaced by the
// function's argument or the earlier answer of that name (by nothing if there is none). The reply
// holds every answer (the step's name="..." or StepN: the dialog's result code, its fields as
// Name.Field1..., a print's or a cancel's OK/FAILED) and the filled-in results. An unknown
// function gets an Error result.
//   Usage: TerminalServer.exe port scriptFolder terminal...
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.VTS.R100.VTSLinkRenderer11;

namespace Galsabex.Payments.Stubs
{
	public class TerminalServer
	{
		private string folder_;
		private ArrayList terminals_;
		private ArrayList connections_ = new ArrayList();
		private TcpSocketListener listener_;
		private int nextID_;

		public TerminalServer(string scriptFolder, params string[] terminals)
		{
			folder_ = scriptFolder;
			terminals_ = new ArrayList(terminals);
		}

		/// <summary>The port listened on; Start(0) takes a free one.</summary>
		public int Port { get; private set; }

		public void Start(int port)
		{
			listener_ = new TcpSocketListener();
			listener_.StartListening(OnConnection, IPAddress.Loopback, port);
			Port = listener_.Address.Port;
		}

		/// <summary>Stops listening and drops every connection.</summary>
		public void Stop()
		{
			listener_.Dispose();
			lock (connections_)
			{
				foreach (TcpSocket socket in connections_)
					socket.Dispose();
				connections_.Clear();
			}
		}

		private void OnConnection(TcpSocket socket)
		{
			lock (connections_)
				connections_.Add(socket);
			new Connection(this, socket).Run();
		}

		public static void Main(string[] args)
		{
			string[] terminals = new string[args.Length - 2];
			Array.Copy(args, 2, terminals, 0, terminals.Length);
			TerminalServer server = new TerminalServer(args[1], terminals);
			server.Start(Int32.Parse(args[0]));
			Console.WriteLine("Terminal Server stand-in on 127.0.0.1:{0}, scripts in {1}, terminals {2}", server.Port, Path.GetFullPath(args[1]), String.Join(",", terminals));
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>One client's link: its reader answers at once, functions run on their own thread.</summary>
		private class Connection
		{
			private TerminalServer server_;
			private TcpSocket socket_;
			private string terminal_;
			private BlockingCollection<VTSLinkMessage> answers_ = new BlockingCollection<VTSLinkMessage>();

			public Connection(TerminalServer server, TcpSocket socket)
			{
				server_ = server;
				socket_ = socket;
			}

			public void Run()
			{
				try
				{
					VTSLinkMessage message;
					while ((message = Receive()) != null)
					{
						if (message is VTSLinkStartSessionRequest)
						{
							VTSLinkStartSessionRequest start = (VTSLinkStartSessionRequest)message;
							VTSLinkStartSessionResponse response = (VTSLinkStartSessionResponse)start.CreateResponse();
							bool known = server_.terminals_.Contains(start.TerminalName);
							terminal_ = known ? start.TerminalName : null;
							response.Result = known ? ResultCode.OK : ResultCode.FAILED;
							response.ResultText = "Unknown terminal '" + start.TerminalName + "'";
							Send(response);
						}
						else if (message is VTSLinkEndSessionRequest)
						{
							terminal_ = null;
							Send(((VTSLinkRequest)message).CreateResponse());
						}
						else if (message is VTSLinkExecuteFunctionRequest)
							new Thread(Execute) { IsBackground = true }.Start(message);
						else if (message is VTSLinkRequest)
							Send(((VTSLinkRequest)message).CreateResponse());
						else
							answers_.Add(message);
					}
				}
				catch (InvalidVTSLinkMessageException)
				{
				}
				finally
				{
					answers_.CompleteAdding();
					socket_.Dispose();
				}
			}

			private VTSLinkMessage Receive()
			{
				ByteArray header = socket_.Read(VTSLinkHeader.HeaderSize, TimeSpan.MaxValue);
				if (header.Count < VTSLinkHeader.HeaderSize)
					return null;
				int length = VTSLinkHeader.MessageLength(header);
				ByteArray body = socket_.Read(length, TimeSpan.MaxValue);
				return body.Count < length ? null : VTSLinkMessage.FromBytes(body);
			}

			private void Send(VTSLinkMessage message)
			{
				try
				{
					lock (this)
						socket_.Write(message.ToBytes());
				}
				catch (Exception)
				{
					// the link is gone; the reader ends the connection
				}
			}

			private void Execute(object message)
			{
				VTSLinkExecuteFunctionRequest request = (VTSLinkExecuteFunctionRequest)message;
				string function = request.Arguments["Function"];
				string file = Path.Combine(server_.folder_, function + ".xml");
				NameValueCollection results = new NameValueCollection();
				try
				{
					if (terminal_ == null)
						results.Add("Error", "No session open");
					else if (function == null || Path.GetFileName(file) != function + ".xml" || !File.Exists(file))
						results.Add("Error", "Unknown function '" + function + "'");
					else
						RunScript(file, request.Arguments, results);
				}
				catch (Exception e)
				{
					results.Add("Error", e.Message);
				}
				Send(new VTSLinkExecuteFunctionResponse(request.RequestID, results));
			}

			private void RunScript(string file, NameValueCollection arguments, NameValueCollection results)
			{
				XmlDocument script = new XmlDocument();
				script.XmlResolver = null;
				script.Load(file);
				NameValueCollection values = new NameValueCollection(arguments);
				Hashtable pending = new Hashtable();
				int step = 0;

				foreach (XmlNode node in script.DocumentElement.ChildNodes)
				{
					if (node.NodeType != XmlNodeType.Element || node.Name == "result")
						continue;
					XmlElement element = (XmlElement)node;
					step++;
					if (element.HasAttribute("after"))
						Thread.Sleep(TimeSpan.FromSeconds(Double.Parse(element.GetAttribute("after"), CultureInfo.InvariantCulture)));
					else
						Collect(pending, results, values);

					string id = "S" + Interlocked.Increment(ref server_.nextID_);
					VTSLinkMessage request = VTSLinkMessage.CreateMessage("<pipa-request requestID='" + id + "'>" + Fill(element.OuterXml, values, true) + "</pipa-request>");
					pending[id] = element.HasAttribute("name") ? element.GetAttribute("name") : "Step" + step;
					Send(request);
				}
				Collect(pending, results, values);

				foreach (XmlNode node in script.DocumentElement.GetElementsByTagName("result"))
					results.Add(((XmlElement)node).GetAttribute("name"), Fill(node.InnerText, values, false));
			}

			/// <summary>Waits for the answers to every request still pending.</summary>
			private void Collect(Hashtable pending, NameValueCollection results, NameValueCollection values)
			{
				while (pending.Count > 0)
				{
					VTSLinkMessage answer;
					if (!answers_.TryTake(out answer, TimeSpan.FromMinutes(5)))
						throw new ApplicationException(answers_.IsCompleted ? "The link closed" : "No answer from the client");
					string name = (string)pending[answer.RequestID];
					if (name == null)
						continue;
					pending.Remove(answer.RequestID);

					NameValueCollection got = new NameValueCollection();
					if (answer is VTSLinkDialogResponse)
					{
						VTSLinkDialogResponse dialog = (VTSLinkDialogResponse)answer;
						got.Add(name, dialog.Result.ResultCode);
						for (int i = 0; i < dialog.Result.ResultData.Count; i++)
							got.Add(name + ".Field" + (i + 1), (string)dialog.Result.ResultData[i]);
					}
					else if (answer is VTSLinkPrintReceiptResponse)
						got.Add(name, ((VTSLinkPrintReceiptResponse)answer).PrintResult.ToString());
					else if (answer is VTSLinkCancelDialogResponse)
						got.Add(name, ((VTSLinkCancelDialogResponse)answer).CancelResult.ToString());
					results.Add(got);
					values.Add(got);
				}
			}

			/// <summary>Replaces each "{Name}" by its value (escaped inside XML), or by nothing.</summary>
			private static string Fill(string text, NameValueCollection values, bool xml)
			{
				return Regex.Replace(text, @"\{([\w.]+)\}", m => xml ? VTSLinkMessage.NormaliseXML(values[m.Groups[1].Value]) : values[m.Groups[1].Value]);
			}
		}
	}
}
