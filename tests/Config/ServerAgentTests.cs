/*
 * Tests ServerAgent's process-wide Initialise and Finalise, the ServerAgentConfig settings file
 * kept under a per-test application name, and the configuration wizard forms. For the forms,
 * StartOperator polls the open forms on a Windows Forms timer and answers each modal form once
 * with a scripted action. That timer ticks on the thread pumping messages, which is the one that
 * called ShowDialog. Dispose deletes the temp folder and any settings folder a test wrote.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Galsabex.Payments.VTS.R100.Common.Config;
using Xunit;

namespace Galsabex.Payments.Tests.Config
{
	// ServerAgent and the DialogManager it sets up are process-wide.
	[Collection("DialogManager")]
	public class ServerAgentTests : IDisposable
	{
		string folder_ = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// GetRandomFileName has a dot in it, so it is stripped to leave a plain name for the
		/// settings folder that ConfigFileBase builds from it.
		/// </summary>
		string app_ = "Test" + Path.GetRandomFileName().Replace(".", "");

		public ServerAgentTests()
		{
			Directory.CreateDirectory(folder_);
		}

		public void Dispose()
		{
			Directory.Delete(folder_, true);
			string settings = ConfigFileBase.GetClientsConfigPath(app_);
			if (Directory.Exists(settings))
				Directory.Delete(settings, true);
		}

		/// <summary>
		/// The dialogs text is pasted in as raw XML. The whole document is saved as poslib.xml and
		/// the inner poslib-config element is returned, so a test can initialise from either the
		/// node or the file, and both print to receipts.txt in the temp folder.
		/// </summary>
		XmlElement PosLibConfig(string dialogs)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<settings><poslib-config><vts><host>127.0.0.1</host><port>21000</port></vts><dialogs>" + dialogs +
				"</dialogs><default-printer type='FilePrinter'><printtofile>" + Path.Combine(folder_, "receipts.txt") +
				"</printtofile></default-printer></poslib-config></settings>");
			doc.Save(Path.Combine(folder_, "poslib.xml"));
			return doc.DocumentElement["poslib-config"];
		}

		/// <summary>
		/// Goes through the printer's full Acquire, Print, Release cycle, then checks that the text
		/// reached the file. Callers pass different text each time, so each check proves its own
		/// print.
		/// </summary>
		void PrintsToTheFile(string text)
		{
			IPrinter printer = ServerAgent.DefaultPrinter;
			Assert.IsType<FilePrinter>(printer);
			Assert.True(printer.Acquire());
			Assert.True(printer.Print(text));
			printer.Release();
			Assert.Contains(text, File.ReadAllText(Path.Combine(folder_, "receipts.txt")));
		}

		[Fact]
		public void InitialiseFromXmlAndFileThenFinalise()
		{
			XmlElement config = PosLibConfig("<scaling>1.25</scaling><touchscreen>false</touchscreen><forcefocus>true</forcefocus><x-pos>Left</x-pos><y-pos>Top</y-pos>");

			ServerAgent.Initialise(config);
			PrintsToTheFile("FROM NODE");
			ServerAgent.Finalise();

			ServerAgent.Initialise(Path.Combine(folder_, "poslib.xml"));
			PrintsToTheFile("FROM FILE");
			ServerAgent.Finalise();
		}

		[Fact]
		public void InitialiseTwiceOrWithUnknownDialogSettingIsRefused()
		{
			XmlElement config = PosLibConfig("<scaling>1</scaling>");
			ServerAgent.Initialise(config);
			// A second Initialise is refused whether it is given a node or a file path, and so is
			// a Finalise with nothing initialised.
			Assert.Throws<ApplicationException>(() => ServerAgent.Initialise(config));
			Assert.Throws<ApplicationException>(() => ServerAgent.Initialise(Path.Combine(folder_, "poslib.xml")));
			ServerAgent.Finalise();
			Assert.Throws<ApplicationException>(() => ServerAgent.Finalise());

			// The dialogs section accepts only names it knows; the parse error is the inner
			// exception.
			ApplicationException e = Assert.Throws<ApplicationException>(() => ServerAgent.Initialise(PosLibConfig("<scaling>1</scaling><colour>red</colour>")));
			Assert.Equal("Invalid node name colour.", e.InnerException.Message);
			// The half-done initialisation is undone by Finalise.
			ServerAgent.Finalise();
		}

		[Fact]
		public void SettingsFileKeepsThePrinterType()
		{
			ServerAgentConfig config = new ServerAgentConfig();
			config.PrinterPOSControlled = true;
			config.ToXml(app_);
			Assert.True(new ServerAgentConfig(app_).PrinterPOSControlled);

			config.PrinterPOSControlled = false;
			config.PrinterConfig = new FilePrinterConfig();
			config.ToXml(app_);
			// Loading and saving again without changes must also keep the FilePrinter type, not
			// only the first save.
			new ServerAgentConfig(app_).ToXml(app_);
			config = new ServerAgentConfig(app_);
			Assert.False(config.PrinterPOSControlled);
			Assert.IsType<FilePrinterConfig>(config.PrinterConfig);
		}

		internal static T Find<T>(Form form, string name) where T : Control
		{
			// Searches child controls at every depth and takes the first match; a missing name
			// throws rather than returning null.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// The operator: every 50 ms it answers the first visible modal form that it has not
		/// answered yet. Dispose the timer to stop it.
		/// </summary>
		internal static Timer StartOperator(Action<Form> answer)
		{
			// Forms already answered are skipped, so a form still open after its answer is not
			// answered again on the next tick. The break means each tick answers at most one form.
			List<Form> answered = new List<Form>();
			Timer operatorTimer = new Timer();
			operatorTimer.Interval = 50;
			operatorTimer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.Modal && form.Visible && !answered.Contains(form))
					{
						answered.Add(form);
						answer(form);
						break;
					}
				}
			};
			operatorTimer.Start();
			return operatorTimer;
		}

		[Fact]
		public void WizardFormIsScaledOnceAndCentredOnTheScreen()
		{
			// The operator notes where the Terminal Server form is shown, then cancels the wizard.
			Rectangle shown = Rectangle.Empty;
			Timer operatorTimer = StartOperator(form =>
			{
				// Bounds are taken when the form is answered, so they are where it was shown
				// before it was cancelled.
				if (form is TerminalServerForm)
					shown = form.Bounds;
				form.DialogResult = DialogResult.Cancel;
			});
			try
			{
				// 1.5 is the scale the wizard starts with.
				Rectangle[] bounds = new Rectangle[2];
				double[] scaling = { 1.0, 1.5 };
				for (int i = 0; i < scaling.Length; i++)
				{
					ServerAgentConfig config = new ServerAgentConfig();
					config.DialogScalingFactor = scaling[i];
					// Cancelling the wizard makes Execute return null.
					Assert.Null(ServerAgentAutoConfigWizard.Execute(config, ConfigurationDefaults.Dialog | ConfigurationDefaults.Printer));
					bounds[i] = shown;
				}
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				// With the width at scale 1.5 divided by the width at 1.0, a single scaling gives
				// about 1.5, for example 400 to 600 pixels. Scaling twice would give 2.25, for
				// example 900 pixels, which is outside 1.4 to 1.6.
				Assert.InRange(bounds[1].Width / (double)bounds[0].Width, 1.4, 1.6);
				Assert.True(area.Contains(bounds[1]));
				// The form's horizontal centre must lie within 2 pixels of the working area's
				// centre.
				Assert.InRange(bounds[1].X + bounds[1].Width / 2 - (area.X + area.Width / 2), -2, 2);
			}
			finally
			{
				operatorTimer.Dispose();
			}
		}

		[Fact]
		public void WizardSavesTheSettingsTheNextStartUses()
		{
			// A real listener on a free loopback port stands for a reachable Terminal Server. The
			// first port entered, closedPort, is expected to fail the wizard's check.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			int closedPort = Logging.LoggingTests.FreePort();

			// The operator answers each modal form on top; a form not in the script is cancelled.
			List<string> steps = new List<string>();
			Timer operatorTimer = StartOperator(form =>
			{
				string step = form.GetType().Name;
				steps.Add(step);
				string button = "continueBtn";
				// Only the first DialogParameters is filled in. Its tryBtn leads to a second
				// DialogParameters, whose scaling text is recorded to show that the entered value
				// was kept.
				if (step == "DialogParameters" && steps.Count == 1)
				{
					Find<TextBox>(form, "scaling").Text = "1.25";
					Find<CheckBox>(form, "touchscreen").Checked = true;
					Find<CheckBox>(form, "forceFocus").Checked = false;
					// One step along each axis; the saved Right and Top below are the result.
					Find<Button>(form, "xPosNext").PerformClick();
					Find<Button>(form, "yPosPrevious").PerformClick();
					button = "tryBtn";
				}
				else if (step == "DialogParameters")
					steps.Add(Find<TextBox>(form, "scaling").Text);
				else if (step == "TerminalServerForm")
					Find<TextBox>(form, "port").Text = Convert.ToString(steps.Contains("TerminalServerCheckError") ? ((IPEndPoint)server.LocalEndpoint).Port : closedPort);
				else if (step == "TerminalServerCheckError")
					button = "okBtn";
				else if (step == "WindowsPrinterParameters")
					Find<TextBox>(form, "topMargin").Text = "10";
				else if (step == "PrintTestPageQuery")
					button = "noBtn";
				else if (step != "PrinterSelection")
					button = null;

				if (button != null)
					Find<Button>(form, button).PerformClick();
				else
					form.DialogResult = DialogResult.Cancel;
			});
			try
			{
				// With the third argument true the wizard runs, as the recorded steps show.
				ServerAgent.Initialise(app_, null, true);
				// The steps in order: a retry of the dialog form, one failed and one passed server
				// check, then the printer pages, with the test print declined.
				Assert.Equal(new string[] { "DialogParameters", "DialogParameters", "1.25", "TerminalServerForm", "TerminalServerCheckError", "TerminalServerForm", "PrinterSelection", "WindowsPrinterParameters", "PrintTestPageQuery" }, steps);
				ServerAgent.Finalise();

				ServerAgentConfig saved = new ServerAgentConfig(app_);
				Assert.Equal(1.25, saved.DialogScalingFactor);
				Assert.True(saved.DialogUseTouchscreen);
				Assert.False(saved.DialogForceFocus);
				Assert.Equal(HorizontalLocation.Right, saved.DialogDefaultXPos);
				Assert.Equal(VerticalLocation.Top, saved.DialogDefaultYPos);
				Assert.Equal(10f, ((WindowsPrinterConfig)saved.PrinterConfig).MarginTop);

				// Read back with no wizard: sessions go to the Terminal Server entered.
				ServerAgent.Initialise(app_, null);
				Assert.Equal(9, steps.Count);
				Assert.IsType<WindowsPrinter>(ServerAgent.DefaultPrinter);
				ServerAgent.CreateSession().Dispose();
				Assert.True(server.Pending());
			}
			finally
			{
				// Finalise throws if the test already finalised, so that case is ignored here.
				try { ServerAgent.Finalise(); } catch (ApplicationException) { }
				operatorTimer.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void LocationsAreUnderTheCommonApplicationDataFolder()
		{
			string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ComponentLocator.BaseName);
			Assert.Equal(Path.Combine(root, "Admin", "http___pos_example_com_8080", "Logs"), ComponentLocator.GetAdminLogLocation("http://pos.example.com:8080", "Admin", false));
		}

		[Fact]
		public void SettingsFilePrinterWithoutItsFileUsesTheDefaultFile()
		{
			// A FilePrinter entry with no printtofile element.
			File.WriteAllText(ConfigFileBase.GetClientsConfigFilePath(ServerAgentConfig.ConfigName, app_),
				"<PIP-N><version>1.0</version><config><default-printer type='FilePrinter'/></config></PIP-N>");
			Assert.Equal("C:\\receipts.txt", ((FilePrinterConfig)new ServerAgentConfig(app_).PrinterConfig).PrintToFile);
		}

		[Fact]
		public void ScalingWithADecimalPointReadsTheSameUnderACommaCulture()
		{
			CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as its decimal separator, so "1.25" must still read as 1.25 here,
			// both from the dialogs node and from the settings file, and be written with a point.
			System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				ServerAgent.Initialise(PosLibConfig("<scaling>1.25</scaling>"));
				using (Form form = new Form())
				{
					float size = form.Font.Size;
					DialogManager.ScaleForm(form);
					// Compared to 3 decimal places, since font sizes are floats.
					Assert.Equal(size * 1.25, form.Font.Size, 3);
				}
				ServerAgent.Finalise();

				ServerAgentConfig config = new ServerAgentConfig();
				config.DialogScalingFactor = 1.25;
				config.ToXml(app_);
				Assert.Contains("<scaling>1.25</scaling>", File.ReadAllText(ConfigFileBase.GetClientsConfigFilePath(ServerAgentConfig.ConfigName, app_)));
				Assert.Equal(1.25, new ServerAgentConfig(app_).DialogScalingFactor);
			}
			finally
			{
				try { ServerAgent.Finalise(); } catch (ApplicationException) { }
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void SerialPrinterFormWithNoSerialSettingsKeepsTheDefaultBaudRate()
		{
			ServerAgentConfig config = new ServerAgentConfig();
			// Builds the form on a fresh config, with no serial settings, and writes its values
			// back at once.
			new SerialPrinterParameters(config).SetValues(config);
			Assert.Equal(9600, ((SerialPrinterConfig)config.PrinterConfig).BaudRate);
		}

		[Fact]
		public void TerminalServerFormChecksThePortItWasNotTypedIn()
		{
			// The operator types a host only and presses Continue, then enters a port.
			bool stayedOpen = false;
			// Both Continue clicks happen within one answer. The first, with the port empty, must
			// leave DialogResult at None, meaning the form stays open; the second, with port
			// 21000, closes it with OK.
			Timer operatorTimer = StartOperator(form =>
			{
				Find<TextBox>(form, "host").Text = "localhost";
				Find<Button>(form, "continueBtn").PerformClick();
				stayedOpen = form.DialogResult == DialogResult.None;
				Find<TextBox>(form, "port").Text = "21000";
				Find<Button>(form, "continueBtn").PerformClick();
			});
			try
			{
				using (TerminalServerForm form = new TerminalServerForm())
				{
					Assert.Equal(DialogResult.OK, form.ShowDialog());
					Assert.True(stayedOpen);
					ServerAgentConfig config = new ServerAgentConfig();
					// The entered port is read back through SetValues, not from the text box.
					form.SetValues(config);
					Assert.Equal(21000, config.TerminalServerPort);
				}
			}
			finally
			{
				operatorTimer.Dispose();
			}
		}
	}
}
