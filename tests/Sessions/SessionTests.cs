using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using Galsabex.Payments.Core;
using Galsabex.Payments.Stubs;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Galsabex.Payments.VTS.R100.Client.POSLib32.DefaultHandlers;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Galsabex.Payments.VTS.R100.POSTypes;
using Xunit;

namespace Galsabex.Payments.Tests.Sessions
{
	public class SessionTests : IDisposable
	{
		string folder_ = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		TerminalServer server_;
		TaskPoolCE pool_ = new TaskPoolCE(3);

		public SessionTests()
		{
			Directory.CreateDirectory(folder_);
			File.WriteAllText(Path.Combine(folder_, "Sale.xml"), "<script><print-receipt name='Print'><receipt-data>SALE {Amount}\nAPPROVED</receipt-data><receipt-type>Customer</receipt-type></print-receipt><result name='Text'>PAID {Amount} {Print}</result></script>");
			File.WriteAllText(Path.Combine(folder_, "Slow.xml"), "<script><print-receipt after='1'><receipt-data>SLOW</receipt-data></print-receipt></script>");
			server_ = new TerminalServer(folder_, "T01");
			server_.Start(0);
		}

		public void Dispose()
		{
			server_.Stop();
			pool_.Dispose();
			Directory.Delete(folder_, true);
		}

		TerminalSession NewSession(IPrinter printer)
		{
			TerminalSession session = new TerminalSession(new IPEndPoint(IPAddress.Loopback, server_.Port), pool_);
			session.PrinterHandler = new PrinterHandler(printer);
			return session;
		}

		static NameValueCollection Args(string function)
		{
			NameValueCollection args = new NameValueCollection();
			args.Add("Function", function);
			args.Add("Amount", "1000");
			return args;
		}

		[Fact]
		public void OpenOnlyForAKnownTerminal()
		{
			using (TerminalSession session = NewSession(null))
			{
				Assert.True(session.Open("T01", "LANE1"));
				Assert.True(session.IsOpen);
				session.Close();
				Assert.False(session.IsOpen);
			}
			using (TerminalSession session = NewSession(null))
			{
				Assert.False(session.Open("T99", "LANE1"));
				Assert.False(session.IsOpen);
			}
		}

		[Fact]
		public void ExecuteFunctionPrintsTheReceipt()
		{
			string file = Path.Combine(folder_, "receipts.txt");
			using (TerminalSession session = NewSession(new FilePrinter(new FilePrinterConfig { PrintToFile = file })))
			{
				Assert.True(session.Open("T01", "LANE1"));
				ExecuteFunctionResult result = session.ExecuteFunction(Args("Sale"));
				Assert.Equal(RequestResult.OK, result.RequestResult);
				Assert.Equal("OK", result.ReturnValues["Print"]);
				Assert.Equal("PAID 1000 OK", result.ReturnValues["Text"]);
				Assert.StartsWith("SALE 1000\r\nAPPROVED", File.ReadAllText(file));

				session.PrinterHandler = new PrinterHandler(new NullPrinter());
				Assert.Equal("PAID 1000 FAILED", session.ExecuteFunction(Args("Sale")).ReturnValues["Text"]);
				Assert.Equal("Unknown function 'Refund'", session.ExecuteFunction(Args("Refund")).ReturnValues["Error"]);
				session.Close();
			}
		}

		[Fact]
		public void BeginExecuteFunctionCallsBackOrIsPolled()
		{
			using (TerminalSession session = NewSession(new NullPrinter()))
			{
				Assert.True(session.Open("T01", "LANE1"));
				ExecuteFunctionResult called = null;
				ManualResetEvent done = new ManualResetEvent(false);
				session.BeginExecuteFunction(Args("Sale"), r => { called = r; done.Set(); });
				Assert.True(done.WaitOne(10000));
				Assert.Equal("FAILED", called.ReturnValues["Print"]);

				int handle = session.BeginExecuteFunction(Args("Slow"));
				Assert.Null(session.GetFunctionResult(handle));
				Assert.Throws<ApplicationException>(() => session.BeginExecuteFunction(Args("Sale")));
				ExecuteFunctionResult polled = null;
				for (int i = 0; i < 100 && polled == null; i++, Thread.Sleep(100))
					polled = session.GetFunctionResult(handle);
				Assert.Equal("FAILED", polled.ReturnValues["Step1"]);
				session.Close();
			}
		}

		[Fact]
		public void LostLinkFailsTheCallAndOpenReconnects()
		{
			using (TerminalSession session = NewSession(null))
			{
				session.PrinterHandler = new StoppingHandler { Server = server_ };
				Assert.True(session.Open("T01", "LANE1"));
				Assert.Equal(RequestResult.GeneralFailure, session.ExecuteFunction(Args("Sale")).RequestResult);
				Assert.False(session.IsOpen);

				server_.Start(server_.Port);
				Assert.True(session.Open("T01", "LANE1"));
				session.Interrupt();
				Assert.False(session.IsOpen);
				Assert.True(session.Open("T01", "LANE1"));
			}
		}

		class StoppingHandler : IPrinterHandler
		{
			public TerminalServer Server;
			public bool OnPrintReceipt(string text, ReceiptType type) { Server.Stop(); return true; }
			public void Dispose() { }
		}
	}
}
