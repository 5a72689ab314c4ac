/*
 * Exercises the serial port, SerialPrinter and the printer paths through session and wizard
 * against a ReceiptPrinter device. The device writes what it receives to a temporary file and
 * counts cuts. xUnit builds the class anew for each test, so each test gets its own device and
 * file, and Dispose removes both. Before opening a port, a test calls MapPort so that the COM name
 * it uses leads to this test's device, each test with a different name. Printing is checked by
 * waiting for one cut and comparing the file with the receipt followed by ReceiptPrinter.CutLine.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Serial;
using Galsabex.Payments.Stubs;
using Galsabex.Payments.Tests.Config;
using Galsabex.Payments.Tests.Sessions;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms;
using Galsabex.Payments.VTS.R100.Client.POSLib32.DefaultHandlers;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Galsabex.Payments.VTS.R100.POSTypes;
using Xunit;

namespace Galsabex.Payments.Tests.Serial
{
	// The COM ports reach the receipt printer stand-in through the kernel32 comm stand-in. The
	// wizard and ServerAgent use the process-wide DialogManager.
	[Collection("DialogManager")]
	public class SerialTests : IDisposable
	{
		private const string Receipt = "MERCHANT COPY\nTOTAL   10.00\nAPPROVED";
		private readonly string file_ = Path.GetTempFileName();
		private readonly ReceiptPrinter printer_;

		public SerialTests()
		{
			// These four strings match the psc, pscm, pscv and pc values that PrinterXml gives the
			// printer, so both sides use the same values.
			printer_ = new ReceiptPrinter(file_, "100401", "08", "00", "0A0A0A0A0A1B6D");
		}

		public void Dispose()
		{
			printer_.Dispose();
			File.Delete(file_);
		}

		private void MapPort(string name)
		{
			// Every test sets this before opening a port of that name.
			Environment.SetEnvironmentVariable("KERNEL32COMM_" + name, printer_.DevicePath);
		}

		// A default-printer element for a TM-T88 on the given port.
		private static XmlElement PrinterXml(string port)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<default-printer type='SerialPrinter'><port>" + port + "</port><baud>19200</baud><databits>8</databits><parity>n</parity>"
				+ "<stopbit>1</stopbit><pc>0A0A0A0A0A1B6D</pc><psc>100401</psc><pscm>08</pscm><pscv>00</pscv></default-printer>");
			return doc.DocumentElement;
		}

		[Fact]
		public void PortWritesReadsWithTimeoutAndSeesTheLines()
		{
			MapPort("COM41");
			// The 300 ms value is the read timeout measured below.
			SerialPort port = new SerialPort("COM41", 9600, ByteSize.EightBit, Parity.No, StopBits.One, TimeSpan.FromMilliseconds(300), TimeSpan.Zero);
			try
			{
				// A second open of COM41 while this one is held must fail, and so must COM49,
				// which no test maps.
				Assert.Throws<SerialException>(() => new SerialPort("COM41"));
				Assert.Throws<SerialException>(() => new SerialPort("COM49"));

				Assert.Equal(3, port.Write(ByteArray.Parse("100401")));
				// The device answers the three-byte write with a single zero byte.
				Assert.Equal(new byte[] { 0 }, port.Read(1).Bytes);
				DateTime start = DateTime.Now;
				Assert.Equal("", port.ReadAscii(1));
				// With nothing left to read, ReadAscii returns empty only after about the 300 ms
				// timeout; 250 ms allows for timer slack.
				Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(250));
				port.ReadTimeout = TimeSpan.Zero;
				// With a zero timeout the read runs on a task, so a blocking read would fail the 2
				// s wait instead of hanging the test.
				Task<string> now = Task.Run(() => port.ReadAscii(1));
				Assert.True(now.Wait(2000));
				Assert.Equal("", now.Result);

				port.DTR = true;
				port.RTS = false;
				Assert.True(port.CTS && port.DSR);
				// Disposing the device early drops both input lines; Dispose disposes it again at
				// the end.
				printer_.Dispose();
				Assert.False(port.CTS || port.DSR);
			}
			finally
			{
				port.Dispose();
			}
		}

		[Fact]
		public void PrinterFromConfigPrintsReceiptWithCut()
		{
			MapPort("COM42");
			SerialPrinterConfig config = new SerialPrinterConfig();
			config.ComPort = "COM42";
			config.StatusCommand = "100401";
			config.StatusCommandResponseMasks = "08";
			config.StatusCommandResponseValues = "00";
			SerialPrinter printer = new SerialPrinter(config);

			Assert.True(new PrinterHandler(printer).OnPrintReceipt(Receipt, ReceiptType.Customer));
			// OnPrintReceipt may return before the device has everything, so the file is compared
			// only after the cut, waiting up to 5 s.
			Assert.True(SpinWait.SpinUntil(() => printer_.Cuts == 1, 5000));
			// The extra spaces in Receipt must reach the file unchanged.
			Assert.Equal(Receipt + ReceiptPrinter.CutLine, File.ReadAllText(file_));
		}

		[Fact]
		public void PrinterFromXmlPrintsOnlyWhileOnline()
		{
			MapPort("COM43");
			PrinterHandler handler = new PrinterHandler(new SerialPrinter(PrinterXml("COM43")));

			printer_.Offline = true;
			// While offline the print must fail. Because the file later holds just one receipt and
			// one cut, nothing from the failed attempt may reach the device.
			Assert.False(handler.OnPrintReceipt(Receipt, ReceiptType.Merchant));
			printer_.Offline = false;
			Assert.True(handler.OnPrintReceipt(Receipt, ReceiptType.Merchant));
			Assert.True(SpinWait.SpinUntil(() => printer_.Cuts == 1, 5000));
			Assert.Equal(Receipt + ReceiptPrinter.CutLine, File.ReadAllText(file_));
		}

		[Fact]
		public void SessionPrintsTheServersReceiptOnTheDefaultPrinter()
		{
			MapPort("COM44");
			Assert.Equal("OK", SessionTests.PrintThroughSession(Receipt, PrinterXml("COM44").OuterXml));
			Assert.True(SpinWait.SpinUntil(() => printer_.Cuts == 1, 5000));
			Assert.Equal(Receipt + ReceiptPrinter.CutLine, File.ReadAllText(file_));
		}

		[Fact]
		public void WizardPrintsItsTestPageOnTheSerialPrinter()
		{
			MapPort("COM45");
			// The operator picks the serial printer, port COM45 and the TM-T88 model, asks for the
			// test page and says it printed well.
			System.Windows.Forms.Timer operatorTimer = ServerAgentTests.StartOperator(form =>
			{
				string button = "yesBtn";
				if (form is PrinterSelection)
				{
					ServerAgentTests.Find<RadioButton>(form, "serialPrinter").Checked = true;
					button = "continueBtn";
				}
				else if (form is SerialPrinterParameters)
				{
					ServerAgentTests.Find<TextBox>(form, "comPort").Text = "COM45";
					ServerAgentTests.Find<ComboBox>(form, "printerModel").SelectedIndex = 1;
					button = "continueBtn";
				}
				ServerAgentTests.Find<Button>(form, button).PerformClick();
			});
			try
			{
				ServerAgentConfig config = ServerAgentAutoConfigWizard.Execute(new ServerAgentConfig(), ConfigurationDefaults.Dialog | ConfigurationDefaults.TerminalServer);
				Assert.Equal("COM45", ((SerialPrinterConfig)config.PrinterConfig).ComPort);
			}
			finally
			{
				operatorTimer.Dispose();
			}
			// The wizard's test page ends with a cut like any receipt.
			Assert.True(SpinWait.SpinUntil(() => printer_.Cuts == 1, 5000));
			Assert.StartsWith("-------- PRINTER TEST --------\n", File.ReadAllText(file_));
		}
	}
}
