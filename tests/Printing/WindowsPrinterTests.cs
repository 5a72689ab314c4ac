/*
 * Prints receipts through WindowsPrinter built four ways: from a WindowsPrinterConfig, from an XML
 * node, from a ServerAgent session and from the configuration wizard. It then reads back the PDF
 * the printer produced to check the result. Each test snapshots the output folder with Pdfs before
 * printing. Printed then waits for a file outside that snapshot, turns it into word boxes and
 * deletes it. Word order and coordinates are compared with the margins, line height and font size
 * in the configuration.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Galsabex.Payments.Stubs;
using Galsabex.Payments.Tests.Config;
using Galsabex.Payments.Tests.Sessions;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Xunit;

namespace Galsabex.Payments.Tests.Printing
{
	/// <summary>
	/// Prints on the CUPS printer PDF (the default printer) that test.sh starts with stubs/cups/cups.sh;
	/// cups-pdf writes each job to ~/PDF, read back with pdftotext. The stand-in in stubs/SystemManagement
	/// answers the printer's WMI queries from CUPS. The wizard and ServerAgent use the process-wide
	/// DialogManager, and every test here prints on PDF, which one of them stops.
	/// </summary>
	[Collection("DialogManager")]
	public class WindowsPrinterTests
	{
		/// <summary>
		/// Three lines give five words, MERCHANT, COPY, TOTAL, 10.00 and APPROVED, so words[0],
		/// words[2] and words[4] start the lines.
		/// </summary>
		private const string Receipt = "MERCHANT COPY\nTOTAL 10.00\nAPPROVED";

		[Fact]
		public void PrintsReceiptFromConfig()
		{
			WindowsPrinterConfig config = new WindowsPrinterConfig(Xml("<default-printer type='WindowsPrinter'><printer-name>PDF</printer-name>"
				+ "<margin-top>50</margin-top><margin-left>100</margin-left><line-height>40</line-height><print-timeout>10</print-timeout></default-printer>"));
			string[] before = Pdfs();
			Assert.True(new WindowsPrinter(config).Print(Receipt));
			Match[] words = Printed(before, null);

			// Group 4 of each match holds the word's text.
			Assert.Equal("MERCHANT COPY TOTAL 10.00 APPROVED", string.Join(" ", words.Select(w => w.Groups[4].Value)));
			// The first word must start at about margin-left 100 and margin-top 50, and lines two
			// and three must each start 40 below the one before, matching line-height.
			Assert.InRange(At(words[0], 1), 99, 102);
			Assert.InRange(At(words[0], 2), 50, 56);
			Assert.InRange(At(words[2], 2) - At(words[0], 2), 39.5, 40.5);
			Assert.InRange(At(words[4], 2) - At(words[2], 2), 39.5, 40.5);
		}

		[Fact]
		public void PrintsReceiptFromXmlNodeOnDefaultPrinter()
		{
			WindowsPrinter printer = new WindowsPrinter(Xml("<default-printer type='WindowsPrinter'><config><font size='16'>DejaVu Sans Mono</font>"
				+ "<margin-top>200</margin-top><margin-left>60</margin-left><print-timeout>10</print-timeout></config></default-printer>"));
			// With no printer-name in the XML, PrinterName comes out as PDF.
			Assert.Equal("PDF", printer.PrinterName);
			string fonts = null;
			string[] before = Pdfs();
			Assert.True(printer.Print(Receipt));
			// pdffonts must run inside the callback, because Printed deletes the file right after
			// calling it.
			Match[] words = Printed(before, file => fonts = Run("pdffonts", "\"" + file + "\""));

			Assert.Equal(5, words.Length);
			Assert.Contains("DejaVuSansMono", fonts);
			Assert.InRange(At(words[0], 1), 59, 62);
			Assert.InRange(At(words[0], 2), 200, 210);
			// yMax minus yMin of the first word, 14 to 20, is the height expected from a font of
			// size 16.
			Assert.InRange(At(words[0], 3) - At(words[0], 2), 14, 20);
		}

		[Fact]
		public void StoppedPrinterDoesNotPrintAndKeepsNothingForTheNextPrint()
		{
			// No print-timeout is set here, and the check below expects the failing print to take
			// at least 9.5 s.
			WindowsPrinter printer = new WindowsPrinter(new WindowsPrinterConfig { PrinterName = "PDF" });
			// cupsdisable stops the queue so the job cannot complete; the finally block re-enables
			// it even if an assertion fails, because later tests print on the same queue.
			Run("cupsdisable", "PDF");
			try
			{
				DateTime start = DateTime.Now;
				Assert.False(printer.Print(Receipt));
				Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(9.5));
			}
			finally
			{
				Run("cupsenable", "PDF");
			}
			// The snapshot is taken once the queue is back, and only SECOND RECEIPT may appear in
			// the next file, so the failed job must not come out with it.
			string[] before = Pdfs();
			Assert.True(printer.Print("SECOND RECEIPT"));
			Assert.Equal("SECOND RECEIPT", string.Join(" ", Printed(before, null).Select(w => w.Groups[4].Value)));
		}

		[Fact]
		public void FindsInstalledPrintersByExactName()
		{
			Assert.True(WindowsPrinter.IsPrinterInstalled("PDF"));
			// The name match is case-sensitive.
			Assert.False(WindowsPrinter.IsPrinterInstalled("pdf"));
			Assert.False(WindowsPrinter.IsPrinterInstalled("NoSuchPrinter"));
			// An unknown printer name is replaced by PDF.
			Assert.Equal("PDF", new WindowsPrinter(new WindowsPrinterConfig { PrinterName = "NoSuchPrinter" }).PrinterName);
		}

		[Fact]
		public void SessionPrintsTheServersReceiptOnTheDefaultPrinter()
		{
			string[] before = Pdfs();
			Assert.Equal("OK", SessionTests.PrintThroughSession(Receipt, "<default-printer type='WindowsPrinter'><config><print-timeout>10</print-timeout></config></default-printer>"));
			Assert.Equal("MERCHANT COPY TOTAL 10.00 APPROVED", string.Join(" ", Printed(before, null).Select(w => w.Groups[4].Value)));
		}

		[Fact]
		public void WizardListsThePdfPrinterAndPrintsItsTestPage()
		{
			// The operator picks a Windows printer, then PDF from the installed printers, asks for the
			// test page and says it printed well.
			string[] listed = null;
			string[] before = Pdfs();
			System.Windows.Forms.Timer operatorTimer = ServerAgentTests.StartOperator(form =>
			{
				// Every form other than the two handled below is answered with its yes button,
				// which covers the test-page prompts.
				string button = "yesBtn";
				if (form is PrinterSelection)
				{
					ServerAgentTests.Find<RadioButton>(form, "windowsPrinter").Checked = true;
					button = "continueBtn";
				}
				else if (form is WindowsPrinterParameters)
				{
					ComboBox installed = ServerAgentTests.Find<ComboBox>(form, "installedPrinters");
					// The listed names are copied inside the callback, while the form is still
					// open.
					listed = installed.Items.Cast<string>().ToArray();
					ServerAgentTests.Find<RadioButton>(form, "selectPrinter").Checked = true;
					installed.SelectedItem = "PDF";
					button = "continueBtn";
				}
				ServerAgentTests.Find<Button>(form, button).PerformClick();
			});
			try
			{
				ServerAgentConfig config = ServerAgentAutoConfigWizard.Execute(new ServerAgentConfig(), ConfigurationDefaults.Dialog | ConfigurationDefaults.TerminalServer);
				Assert.Equal("PDF", ((WindowsPrinterConfig)config.PrinterConfig).PrinterName);
			}
			finally
			{
				// The timer is disposed even if the wizard throws, so it stops acting on forms.
				operatorTimer.Dispose();
			}
			Assert.Contains("PDF", listed);
			string page = string.Join(" ", Printed(before, null).Select(w => w.Groups[4].Value));
			Assert.StartsWith("-------- PRINTER TEST --------", page);
			Assert.EndsWith("------ PRINTER TEST END ------", page);
		}

		private static XmlNode Xml(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		/// <summary>A word's xMin (1), yMin (2) or yMax (3), in points from the page's top left.</summary>
		private static double At(Match word, int coordinate)
		{
			return double.Parse(word.Groups[coordinate].Value);
		}

		private static readonly string outDir_ = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

		private static string[] Pdfs()
		{
			// The folder may not exist before the first job, and then there is nothing to exclude.
			return Directory.Exists(outDir_) ? Directory.GetFiles(outDir_) : new string[0];
		}

		/// <summary>
		/// Waits for the file cups-pdf writes for a job printed since before, and returns its words
		/// (pdftotext -bbox); inspect gets the file before it is deleted.
		/// </summary>
		private static Match[] Printed(string[] before, Action<string> inspect)
		{
			// Polls every 200 ms for at most 15 s before giving up with TimeoutException.
			for (DateTime end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(200))
			{
				// The first file not in the snapshot is taken as this job's output.
				string file = Pdfs().Except(before).FirstOrDefault();
				string page = file == null ? "" : Run("pdftotext", "-bbox \"" + file + "\" -");
				// The file may still be half written; only output containing a closing page tag is
				// parsed, and otherwise the loop tries again.
				if (page.Contains("</page>"))
				{
					if (inspect != null)
					{
						inspect(file);
					}
					File.Delete(file);
					// The pattern captures xMin, yMin, yMax and the word text as groups 1 to 4,
					// skipping xMax.
					return Regex.Matches(page, "<word xMin=\"([\\d.]+)\" yMin=\"([\\d.]+)\" xMax=\"[\\d.]+\" yMax=\"([\\d.]+)\">([^<]*)</word>").Cast<Match>().ToArray();
				}
			}
			throw new TimeoutException("No PDF from the printer PDF in " + outDir_);
		}

		private static string Run(string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(info))
			{
				// Standard output is read to the end before WaitForExit, so a full pipe cannot
				// leave the child blocked while this process waits for it.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
