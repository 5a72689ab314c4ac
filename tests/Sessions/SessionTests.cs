/*
 * Runs ServerAgent sessions against a TerminalServer that plays XML scripts from a temporary
 * folder. The constructor writes the Sale, Slow and Dialogs scripts and starts the server on a
 * free port for terminal T01. It then initialises the static ServerAgent with that address and a
 * file printer writing receipts.txt in the same folder. Dispose undoes all of it in reverse, so
 * the next test starts clean. Each test opens a session for T01, calls a script by its Function
 * argument and checks the named values it returns. PrintThroughSession repeats the setup with a
 * given printer for the printer tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.Stubs;
using Galsabex.Payments.Tests.Dialogs;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon.Internal;
using Galsabex.Payments.VTS.R100.POSTypes;
using Xunit;

namespace Galsabex.Payments.Tests.Sessions
{
	/// <summary>
	/// Sessions made by ServerAgent against the Terminal Server stand-in; ServerAgent and the
	/// DialogManager it sets up are static, hence one collection.
	/// </summary>
	[Collection("DialogManager")]
	public class SessionTests : IDisposable
	{
		/// <summary>
		/// Shared title and prompt block that every dialog in the Dialogs script carries.
		/// </summary>
		const string Prompt = "<title>T</title><prompt><text>P</text><summary-text></summary-text><align>left</align><type>Normal</type></prompt>";

		string folder_ = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		TerminalServer server_;

		public SessionTests()
		{
			Directory.CreateDirectory(folder_);
			// In Sale, {Amount} is filled from the function arguments and {Print} from the answer
			// of the print-receipt named Print, so Text shows both.
			File.WriteAllText(Path.Combine(folder_, "Sale.xml"), "<script><print-receipt name='Print'><receipt-data>SALE {Amount}\nAPPROVED</receipt-data><receipt-type>Customer</receipt-type></print-receipt><result name='Text'>PAID {Amount} {Print}</result></script>");
			// The print in Slow is unnamed and carries after='1'; the polling test expects no
			// result right after starting it, and reads the print's answer under Step1.
			File.WriteAllText(Path.Combine(folder_, "Slow.xml"), "<script><print-receipt after='1'><receipt-data>SLOW</receipt-data></print-receipt></script>");
			// Six dialogs are shown in turn. Gone is never answered by the test and ends as
			// aborted, while the cancel-dialog named Cancel itself answers OK.
			File.WriteAllText(Path.Combine(folder_, "Dialogs.xml"), "<script>"
				+ "<list-dialog name='List'>" + Prompt + "<items><item>Cheque</item><item>Savings</item></items><timeout>30</timeout></list-dialog>"
				+ "<show-message-dialog name='Message'>" + Prompt + "<buttons><button><label>Yes</label><code>YES</code></button><button><label>No</label><code>NO</code></button></buttons><timeout>30</timeout></show-message-dialog>"
				+ "<input-dialog name='Input'>" + Prompt + "<fields><field><label>Amount</label><type>Numeric</type><minsize>1</minsize><maxsize>6</maxsize><default>{Amount}</default></field></fields><timeout>30</timeout></input-dialog>"
				+ "<card-swipe-dialog name='Card'>" + Prompt + "<allow-man-PAN>False</allow-man-PAN><timeout>30</timeout></card-swipe-dialog>"
				+ "<table-dialog name='Table'>" + Prompt + "<columns><column><text>Account</text></column></columns><rows><cell><text>Cheque</text></cell></rows><timeout>30</timeout></table-dialog>"
				+ "<list-dialog name='Gone'>" + Prompt + "<items><item>A</item></items><timeout>30</timeout></list-dialog><cancel-dialog name='Cancel' after='1'/></script>");
			server_ = new TerminalServer(folder_, "T01");
			server_.Start(0);
			XmlDocument config = new XmlDocument();
			config.LoadXml("<poslib-config><vts><host>127.0.0.1</host><port>" + server_.Port + "</port></vts><default-printer type='FilePrinter'><printtofile>"
				+ Path.Combine(folder_, "receipts.txt") + "</printtofile></default-printer></poslib-config>");
			ServerAgent.Initialise(config.DocumentElement);
		}

		public void Dispose()
		{
			// The hook is cleared first, so a wrapper set by a test does not outlive it.
			ServerAgent.OnCreateSession = null;
			ServerAgent.Finalise();
			server_.Stop();
			Directory.Delete(folder_, true);
		}

		/// <summary>
		/// Has a Terminal Server stand-in send one print-receipt through a ServerAgent session whose
		/// default printer is the given default-printer element; returns the answer the server got.
		/// </summary>
		internal static string PrintThroughSession(string receipt, string defaultPrinter)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "Sale.xml"), "<script><print-receipt name='Print'><receipt-data>" + receipt + "</receipt-data></print-receipt></script>");
			TerminalServer server = new TerminalServer(folder, "T01");
			server.Start(0);
			XmlDocument config = new XmlDocument();
			config.LoadXml("<poslib-config><vts><host>127.0.0.1</host><port>" + server.Port + "</port></vts><dialogs/>" + defaultPrinter + "</poslib-config>");
			ServerAgent.Initialise(config.DocumentElement);
			try
			{
				using (ITerminalSession session = ServerAgent.CreateSession())
				{
					// This server was also made for T01, so the open must succeed.
					Assert.True(session.Open("T01", "LANE1"));
					NameValueCollection args = new NameValueCollection();
					args.Add("Function", "Sale");
					// The value under Print is what the printer reported for the receipt.
					string answer = session.ExecuteFunction(args).ReturnValues["Print"];
					session.Close();
					return answer;
				}
			}
			finally
			{
				// ServerAgent is finalised and the server stopped even when an assertion fails, so
				// later tests start without this configuration.
				ServerAgent.Finalise();
				server.Stop();
				Directory.Delete(folder, true);
			}
		}

		static NameValueCollection Args(string function)
		{
			NameValueCollection args = new NameValueCollection();
			args.Add("Function", function);
			// Amount 1000 feeds {Amount} in every script.
			args.Add("Amount", "1000");
			return args;
		}

		[Fact]
		public void OpenOnlyForAKnownTerminal()
		{
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				Assert.True(session.Open("T01", "LANE1"));
				Assert.True(session.IsOpen);
				session.Close();
				Assert.False(session.IsOpen);
			}
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				// The server only knows T01, so opening T99 fails and leaves the session closed.
				Assert.False(session.Open("T99", "LANE1"));
				Assert.False(session.IsOpen);
			}
		}

		[Fact]
		public void ExecuteFunctionPrintsTheReceipt()
		{
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				Assert.True(session.Open("T01", "LANE1"));
				ExecuteFunctionResult result = session.ExecuteFunction(Args("Sale"));
				Assert.Equal(RequestResult.OK, result.RequestResult);
				Assert.Equal("OK", result.ReturnValues["Print"]);
				Assert.Equal("PAID 1000 OK", result.ReturnValues["Text"]);
				// The \n in the script's receipt comes out as \r\n in the file.
				Assert.StartsWith("SALE 1000\r\nAPPROVED", File.ReadAllText(Path.Combine(folder_, "receipts.txt")));
				// An unknown function comes back as an Error value rather than an exception.
				Assert.Equal("Unknown function 'Refund'", session.ExecuteFunction(Args("Refund")).ReturnValues["Error"]);
				session.Close();
			}
			// With a printer that fails, Print becomes FAILED and the script still completes,
			// putting FAILED into Text.
			ServerAgent.DefaultPrinter = new NullPrinter();
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				Assert.True(session.Open("T01", "LANE1"));
				Assert.Equal("PAID 1000 FAILED", session.ExecuteFunction(Args("Sale")).ReturnValues["Text"]);
				session.Close();
			}
		}

		[Fact]
		public void BeginExecuteFunctionCallsBackOrIsPolled()
		{
			ServerAgent.DefaultPrinter = new NullPrinter();
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				Assert.True(session.Open("T01", "LANE1"));
				ExecuteFunctionResult called = null;
				ManualResetEvent done = new ManualResetEvent(false);
				session.BeginExecuteFunction(Args("Sale"), r => { called = r; done.Set(); });
				Assert.True(done.WaitOne(10000));
				Assert.Equal("FAILED", called.ReturnValues["Print"]);

				// A polled call returns a handle, and its result stays null until the script ends.
				int handle = session.BeginExecuteFunction(Args("Slow"));
				Assert.Null(session.GetFunctionResult(handle));
				// A second call is refused while one is still pending.
				Assert.Throws<ApplicationException>(() => session.BeginExecuteFunction(Args("Sale")));
				ExecuteFunctionResult polled = null;
				// Up to 100 polls 100 ms apart, about 10 s.
				for (int i = 0; i < 100 && polled == null; i++, Thread.Sleep(100))
					polled = session.GetFunctionResult(handle);
				Assert.Equal("FAILED", polled.ReturnValues["Step1"]);
				session.Close();
			}
		}

		[Fact]
		public void LostLinkFailsTheCallAndOpenReconnects()
		{
			CreateSessionHandler standard = ServerAgent.OnCreateSession;
			// The standard factory is kept and wrapped, so every session created here gets the
			// stopping handler.
			ServerAgent.OnCreateSession = () =>
			{
				ITerminalSession made = standard();
				made.PrinterHandler = new StoppingHandler { Server = server_ };
				return made;
			};
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				Assert.True(session.Open("T01", "LANE1"));
				// The handler stops the server while Sale's receipt is printed, so the call fails
				// with GeneralFailure and the session closes.
				Assert.Equal(RequestResult.GeneralFailure, session.ExecuteFunction(Args("Sale")).RequestResult);
				Assert.False(session.IsOpen);

				// Restarting on the old port lets the same session reopen without new settings.
				server_.Start(server_.Port);
				Assert.True(session.Open("T01", "LANE1"));
				// Interrupt closes the session, and it can then be opened again.
				session.Interrupt();
				Assert.False(session.IsOpen);
				Assert.True(session.Open("T01", "LANE1"));
			}
		}

		[Fact]
		public void FailedSendWhilePolledCallRunsClosesTheSession()
		{
			// The session's link is swapped for one that is not connected, so the next send fails
			// while the polled call's result is still null.
			FieldInfo socket = typeof(TerminalSessionBase).GetField("clientSocket_", BindingFlags.Instance | BindingFlags.NonPublic);
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				Assert.True(session.Open("T01", "LANE1"));
				session.BeginExecuteFunction(Args("Slow"));
				// The original socket is disposed when this block ends, after the unconnected one
				// has taken its place.
				using ((TcpSocket)socket.GetValue(session))
				{
					socket.SetValue(session, new TcpSocket());
					Assert.False(session.IsOpen);
				}
			}
		}

		class StoppingHandler : IPrinterHandler
		{
			public TerminalServer Server;
			/// <summary>
			/// Stops the server from inside the print callback yet reports success, so the failure
			/// the test sees comes from the lost link, not from printing.
			/// </summary>
			public bool OnPrintReceipt(string text, ReceiptType type) { Server.Stop(); return true; }
			public void Dispose() { }
		}

		/// <summary>
		/// Acts as the operator on each new dialog form in turn, on the form's thread.
		/// </summary>
		static void Operate(params Action<Form>[] steps)
		{
			List<Form> seen = new List<Form>();
			foreach (Action<Form> step in steps)
			{
				Form form = null;
				// Waits up to 200 tries 50 ms apart, about 10 s, for a visible BlankForm that has
				// a handle and has not been handled yet; Invoke needs that handle.
				for (int i = 0; i < 200 && form == null; i++, Thread.Sleep(50))
					form = Application.OpenForms.OfType<BlankForm>().FirstOrDefault(f => f.Visible && f.IsHandleCreated && !seen.Contains(f));
				Assert.NotNull(form);
				seen.Add(form);
				// Invoke runs the step on the form's own thread, as WinForms controls require, and
				// returns when it is done.
				form.Invoke(new MethodInvoker(() => step(form)));
			}
		}

		static void Press(Control form, string text)
		{
			// Single throws unless exactly one button carries that text.
			DialogTests.Find<Button>(form).Single(b => b.Text == text).PerformClick();
		}

		[Fact]
		public void EveryDialogIsShownAndAnswered()
		{
			using (ITerminalSession session = ServerAgent.CreateSession())
			{
				Assert.True(session.Open("T01", "LANE1"));
				ExecuteFunctionResult result = null;
				ManualResetEvent done = new ManualResetEvent(false);
				session.BeginExecuteFunction(Args("Dialogs"), r => { result = r; done.Set(); });
				Operate(f =>
				{
					// OnClick is protected, so reflection calls it to select Savings as a click
					// would.
					typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(DialogTests.Find<ClickableLabel>(f).Single(l => l.Text == "Savings"), new object[] { EventArgs.Empty });
					Press(f, "OK");
				}, f => Press(f, "No"), f => Press(f, "OK"), f => Press(f, "Cancel"), f => Press(f, "OK"));
				Assert.True(done.WaitOne(20000));
				NameValueCollection values = result.ReturnValues;
				// Savings is item 1 counting from 0. Input.Field1 keeps its default of 1000, Card
				// was cancelled, and Gone ended aborted while Cancel answered OK.
				Assert.Equal(new[] { "#OK", "1", "NO", "#OK", "1000", "#CANCEL", "#OK", "#ABORTED", "OK" },
					new[] { "List", "List.Field1", "Message", "Input", "Input.Field1", "Card", "Table", "Gone", "Cancel" }.Select(n => values[n]));
				// No dialog form may still be visible once the function has returned.
				Assert.DoesNotContain(Application.OpenForms.OfType<BlankForm>(), f => f.Visible);
				session.Close();
			}
		}
	}
}
