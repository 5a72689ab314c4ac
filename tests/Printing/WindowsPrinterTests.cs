using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Xunit;

namespace Galsabex.Payments.Tests.Printing
{
	/// <summary>
	/// Prints on the CUPS printer PDF (the default printer) that test.sh starts with stubs/cups/cups.sh;
	/// cups-pdf writes each job to ~/PDF, read back with pdftotext. The stand-in in stubs/SystemManagement
	/// answers the printer's WMI queries from CUPS.
	/// </summary>
	public class WindowsPrinterTests
	{
		private const string Receipt = "MERCHANT COPY\nTOTAL 10.00\nAPPROVED";

		[Fact]
		public void PrintsReceiptFromConfig()
		{
			WindowsPrinterConfig config = new WindowsPrinterConfig(Xml("<default-printer type='WindowsPrinter'><printer-name>PDF</printer-name>"
				+ "<margin-top>50</margin-top><margin-left>100</margin-left><line-height>40</line-height><print-timeout>10</print-timeout></default-printer>"));
			Match[] words = PrintAndRead(new WindowsPrinter(config), Receipt, null);

			Assert.Equal("MERCHANT COPY TOTAL 10.00 APPROVED", string.Join(" ", words.Select(w => w.Groups[4].Value)));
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
			Assert.Equal("PDF", printer.PrinterName);
			string fonts = null;
			Match[] words = PrintAndRead(printer, Receipt, file => fonts = Run("pdffonts", "\"" + file + "\""));

			Assert.Equal(5, words.Length);
			Assert.Contains("DejaVuSansMono", fonts);
			Assert.InRange(At(words[0], 1), 59, 62);
			Assert.InRange(At(words[0], 2), 200, 210);
			Assert.InRange(At(words[0], 3) - At(words[0], 2), 14, 20);
		}

		[Fact]
		public void StoppedPrinterDoesNotPrint()
		{
			WindowsPrinter printer = new WindowsPrinter(new WindowsPrinterConfig { PrinterName = "PDF" });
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
		}

		[Fact]
		public void FindsInstalledPrintersByExactName()
		{
			Assert.True(WindowsPrinter.IsPrinterInstalled("PDF"));
			Assert.False(WindowsPrinter.IsPrinterInstalled("pdf"));
			Assert.False(WindowsPrinter.IsPrinterInstalled("NoSuchPrinter"));
			Assert.Equal("PDF", new WindowsPrinter(new WindowsPrinterConfig { PrinterName = "NoSuchPrinter" }).PrinterName);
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

		/// <summary>
		/// Prints the text, checks Print returns true, and returns the words of the file cups-pdf writes
		/// for it (pdftotext -bbox); inspect gets the file before it is deleted.
		/// </summary>
		private static Match[] PrintAndRead(WindowsPrinter printer, string text, Action<string> inspect)
		{
			string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
			string[] before = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
			Assert.True(printer.Print(text));
			for (DateTime end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(200))
			{
				string file = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.pdf").Except(before).FirstOrDefault() : null;
				string page = file == null ? "" : Run("pdftotext", "-bbox \"" + file + "\" -");
				if (page.Contains("</page>"))
				{
					if (inspect != null)
					{
						inspect(file);
					}
					File.Delete(file);
					return Regex.Matches(page, "<word xMin=\"([\\d.]+)\" yMin=\"([\\d.]+)\" xMax=\"[\\d.]+\" yMax=\"([\\d.]+)\">([^<]*)</word>").Cast<Match>().ToArray();
				}
			}
			throw new TimeoutException("No PDF from the printer PDF in " + dir);
		}

		private static string Run(string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
