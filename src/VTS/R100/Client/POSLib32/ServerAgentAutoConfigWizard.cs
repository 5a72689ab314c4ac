/*
 * Runs a step-by-step setup wizard for the server agent configuration: dialog display settings,
 * the terminal server address with a live TCP connection check, and a receipt printer with an
 * optional test page. Execute drives a state machine over ConfigurationStep, showing one form per
 * step and choosing the next step from the form's DialogResult, while NextStep skips any section
 * whose bit is set in the ConfigurationDefaults flags. Every form goes through the shared static
 * DialogManager, which must be initialised before the loop and finalised afterwards. The wizard
 * writes user input directly into the passed configuration object, and it returns that object only
 * when the wizard completes successfully.
 */
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;

using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
using Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms;

using POSLibCommon = Galsabex.Payments.VTS.R100.Client.POSLibCommon;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
	/// <summary>
	/// Holds only static members and is never instantiated; the abstract modifier just prevents
	/// creating an instance.
	/// </summary>
	internal abstract class ServerAgentAutoConfigWizard
	{
		/// <summary>
		/// States of the wizard loop in Execute; CompletedOk and Failure end the loop, and every
		/// other state shows or does one thing and then picks the next state.
		/// </summary>
		private enum ConfigurationStep
		{
			DialogParameters,
			TerminalServerForm,
			TerminalServerCheck,
			TerminalServerCheckError,
			PrinterSelection,
			SerialPrinterParameters,
			WindowsPrinterParameters,
			PrinterTestPageQuery,
			PrintingTestPage,
			PrintedOkQuery,
			PrintingFailed,
			CompletedOk,
			Failure
		}

		/// <summary>
		/// Resolves host to an IPv4 address and pairs it with port; resolution errors propagate to
		/// the caller, and ConnectionCheck catches them.
		/// </summary>
		public static IPEndPoint GetIPEndPoint(string host, int port)
		{
			System.Net.IPAddress ip = Galsabex.Payments.Core.DeviceIndependent.Environment.GetIPV4Address(host);
			return new IPEndPoint(ip, port);
		}

		/// <summary>
		/// Returns null when the user cancels or a step fails, and returns currentConfig, which is
		/// already modified by the forms, when the wizard completes. If defaults is exactly All, no
		/// UI is shown and a fresh default object is returned.
		/// </summary>
		public static ServerAgentConfig Execute(ServerAgentConfig currentConfig, ConfigurationDefaults defaults)
		{
			ServerAgentConfig result = null;

			if (defaults == ConfigurationDefaults.All)
			{// Return a new default configuration object
				result = new ServerAgentConfig();
			}
			else
			{// Execute the configuration wizard
				// A null current configuration is replaced with defaults so the forms always have
				// values to start from.
				if (currentConfig == null)
					currentConfig = new ServerAgentConfig();

				// Set up the configuration form management
				DialogManager.Initialise(
					currentConfig.DialogScalingFactor,
					false,
					true,
					HorizontalLocation.Center,
					VerticalLocation.Center);

				DialogManager.Enabled = true;

				try
				{
					// Only a placeholder so the variable is definitely assigned; the error step is
					// reached only from TerminalServerCheck, which replaces it with an instance
					// built from the real exception.
					TerminalServerCheckError terminalServerCheckError = new TerminalServerCheckError();

					DialogResult dr;

					// For example, with Dialog set and TerminalServer clear in defaults, the
					// wizard starts at TerminalServerForm.
					ConfigurationStep configurationStep = (DialogConfigRequired(defaults) ? ConfigurationStep.DialogParameters : NextStep(ConfigurationStep.DialogParameters, defaults));

					bool moreSteps = true;

					while (moreSteps)
					{
						switch (configurationStep)
						{
							case ConfigurationStep.DialogParameters:
								{
									// Retry shows the form again after applying its values, so the
									// user can preview a new scaling or position before pressing
									// OK.
									while (configurationStep == ConfigurationStep.DialogParameters)
									{
										bool finishedWithForm = false;

										DialogParameters dialogParameters = new DialogParameters(currentConfig);

										dr = ExecuteForm(dialogParameters);

										if (dr == DialogResult.Retry)
										{// Keep the same form
											finishedWithForm = true;
										}
										else if (dr == DialogResult.OK)
										{
											finishedWithForm = true;

											configurationStep = NextStep(
												ConfigurationStep.DialogParameters,
												defaults);
										}
										else
										{
											// Cancelling this form ends the wizard without
											// applying any values it holds.
											configurationStep = ConfigurationStep.Failure;
										}

										if (finishedWithForm)
										{
											dialogParameters.SetValues(currentConfig);

											// Update the configuration form management
											DialogManager.Finalise();

											// While the form is still being repeated, touchscreen
											// mode is forced off and focus is forced on; the saved
											// touchscreen and focus choices take effect only once
											// the wizard moves past this step.
											DialogManager.Initialise(
												currentConfig.DialogScalingFactor,
												(configurationStep != ConfigurationStep.DialogParameters) && currentConfig.DialogUseTouchscreen,
												(configurationStep == ConfigurationStep.DialogParameters) || currentConfig.DialogForceFocus,
												currentConfig.DialogDefaultXPos,
												currentConfig.DialogDefaultYPos);
										}
									}
								}
								break;

							case ConfigurationStep.TerminalServerForm:
								{
									TerminalServerForm terminalServerForm = new TerminalServerForm(currentConfig);

									dr = ExecuteForm(terminalServerForm);

									if (dr == DialogResult.OK)
									{
										terminalServerForm.SetValues(currentConfig);

										configurationStep = ConfigurationStep.TerminalServerCheck;
									}
									else
									{
										configurationStep = ConfigurationStep.Failure;
									}
								}
								break;

							case ConfigurationStep.TerminalServerCheck:
								{
									TerminalServerCheck terminalServerCheck = new TerminalServerCheck();

									// Shown without waiting, because the connection attempt below
									// blocks; the form is hidden and disposed by hand afterwards.
									ConfigAndShowForm(terminalServerCheck);

									// Returns the failure as an exception instead of throwing it,
									// so null means the TCP connect succeeded.
									Exception ex = ConnectionCheck(currentConfig.TerminalServerAddress, currentConfig.TerminalServerPort);

									if (ex == null)
									{
										configurationStep = NextStep(ConfigurationStep.TerminalServerCheck, defaults);
									}
									else
									{
										configurationStep = ConfigurationStep.TerminalServerCheckError;

										terminalServerCheckError = new TerminalServerCheckError(ex);
									}

									terminalServerCheck.Hide();
									terminalServerCheck.Dispose();
								}
								break;

							case ConfigurationStep.TerminalServerCheckError:
								{
									// The user's answer is ignored: the wizard always returns to
									// the address form so the user can correct it.
									ExecuteForm(terminalServerCheckError);

									configurationStep = ConfigurationStep.TerminalServerForm;
								}
								break;

							case ConfigurationStep.PrinterSelection:
								{
									// When the POS software drives the printer, printer setup is
									// skipped and the wizard completes here; this break leaves the
									// switch.
									if (currentConfig.PrinterPOSControlled)
									{
										configurationStep = ConfigurationStep.CompletedOk;

										break;
									}

									PrinterSelection printerSelection = new PrinterSelection(currentConfig);

									dr = ExecuteForm(printerSelection);

									if (dr == DialogResult.OK)
									{
										printerSelection.SetValues(currentConfig);

										// The selection form decides the printer config type, and
										// that type picks which parameter form follows; an unknown
										// type ends in Failure.
										if (currentConfig.PrinterConfig is WindowsPrinterConfig)
										{
											configurationStep = ConfigurationStep.WindowsPrinterParameters;
										}
										else if (currentConfig.PrinterConfig is POSLibCommon.SerialPrinterConfig)
										{
											configurationStep = ConfigurationStep.SerialPrinterParameters;
										}
										else
										{
											configurationStep = ConfigurationStep.Failure;
										}
									}
									else
									{
										configurationStep = ConfigurationStep.Failure;
									}
								}
								break;

							case ConfigurationStep.SerialPrinterParameters:
								{
									while (configurationStep == ConfigurationStep.SerialPrinterParameters)
									{
										SerialPrinterParameters serialPrinterParameters = new SerialPrinterParameters(currentConfig);

										dr = ExecuteForm(serialPrinterParameters);

										if (dr == DialogResult.OK)
										{
											// If SetValues throws, the step does not change, so
											// the loop shows the serial parameter form again
											// rather than accepting bad values.
											try
											{
												serialPrinterParameters.SetValues(currentConfig);

												configurationStep = ConfigurationStep.PrinterTestPageQuery;
											}
											catch
											{ }
										}
										else
										{
											// Cancelling a parameter form goes back to printer
											// selection rather than ending the wizard.
											configurationStep = ConfigurationStep.PrinterSelection;
										}
									}
								}
								break;

							case ConfigurationStep.WindowsPrinterParameters:
								{
									WindowsPrinterParameters windowsPrinterParameters = new WindowsPrinterParameters(currentConfig);

									dr = ExecuteForm(windowsPrinterParameters);

									if (dr == DialogResult.OK)
									{
										windowsPrinterParameters.SetValues(currentConfig);

										configurationStep = ConfigurationStep.PrinterTestPageQuery;
									}
									else
									{
										configurationStep = ConfigurationStep.PrinterSelection;
									}
								}
								break;

							case ConfigurationStep.PrinterTestPageQuery:
								{
									PrintTestPageQuery printTestPageQuery = new PrintTestPageQuery();

									dr = ExecuteForm(printTestPageQuery);

									if (dr == DialogResult.Yes)
									{
										configurationStep = ConfigurationStep.PrintingTestPage;
									}
									else if (dr == DialogResult.No)
									{
										// Declining the test page finishes the wizard with the
										// settings already entered.
										configurationStep = ConfigurationStep.CompletedOk;
									}
									else
									{
										configurationStep = ConfigurationStep.Failure;
									}
								}
								break;

							case ConfigurationStep.PrintingTestPage:
								{
									PrintingTestPage printingTestPage = new PrintingTestPage();

									ConfigAndShowForm(printingTestPage);

									// A printer object is built from the saved config type; each
									// print call is synchronous, and the progress form stays shown
									// until it returns.
									if (currentConfig.PrinterConfig is WindowsPrinterConfig)
									{
										WindowsPrinter printer = new WindowsPrinter(currentConfig.PrinterConfig as WindowsPrinterConfig);

										if (PrintTestPage(printer))
										{
											configurationStep = ConfigurationStep.PrintedOkQuery;
										}
										else
										{
											configurationStep = ConfigurationStep.PrintingFailed;
										}
									}
									else if (currentConfig.PrinterConfig is POSLibCommon.SerialPrinterConfig)
									{
										POSLibCommon.SerialPrinter printer = new POSLibCommon.SerialPrinter(currentConfig.PrinterConfig as POSLibCommon.SerialPrinterConfig);

										if (PrintTestPage(printer))
										{
											configurationStep = ConfigurationStep.PrintedOkQuery;
										}
										else
										{
											configurationStep = ConfigurationStep.PrintingFailed;
										}
									}
									else
									{
										configurationStep = ConfigurationStep.Failure;
									}

									printingTestPage.Hide();
									printingTestPage.Dispose();
								}
								break;

							case ConfigurationStep.PrintingFailed:
								{
									PrintingFailed printingFailed = new PrintingFailed();

									dr = ExecuteForm(printingFailed);

									if (dr == DialogResult.Yes)
									{
										configurationStep = ConfigurationStep.PrinterSelection;
									}
									else if (dr == DialogResult.No)
									{
										// Choosing No accepts the configuration even though the
										// test page failed.
										configurationStep = ConfigurationStep.CompletedOk;
									}
									else
									{
										configurationStep = ConfigurationStep.Failure;
									}
								}
								break;

							case ConfigurationStep.PrintedOkQuery:
								{
									PrintedOkQuery printedOkQuery = new PrintedOkQuery();

									dr = ExecuteForm(printedOkQuery);

									if (dr == DialogResult.Yes)
									{
										configurationStep = NextStep(
											ConfigurationStep.PrintedOkQuery,
											defaults);
									}
									else if (dr == DialogResult.No)
									{
										// When the printout was wrong, the user returns to the
										// parameter form that matches the current printer type.
										if (currentConfig.PrinterConfig is WindowsPrinterConfig)
										{
											configurationStep = ConfigurationStep.WindowsPrinterParameters;
										}
										else if (currentConfig.PrinterConfig is POSLibCommon.SerialPrinterConfig)
										{
											configurationStep = ConfigurationStep.SerialPrinterParameters;
										}
										else
										{
											configurationStep = ConfigurationStep.PrinterSelection;
										}
									}
									else
									{
										configurationStep = ConfigurationStep.Failure;
									}
								}
								break;

							case ConfigurationStep.CompletedOk:
								{
									// Only this path sets result; every other way out of the loop
									// leaves it null.
									result = currentConfig;

									moreSteps = false;
								}
								break;

							case ConfigurationStep.Failure:
								{
									moreSteps = false;
								}
								break;

							default:
								{
									moreSteps = false;
								}
								break;
						}
					}
				}
				finally
				{
					// Runs even if a form throws, so the DialogManager set up at the start is
					// always finalised.
					DialogManager.Finalise();
				}
			}

			return result;
		}

		/// <summary>
		/// A set bit in defaults means that section keeps its defaults; a clear bit means the
		/// wizard must ask for it.
		/// </summary>
		private static bool DialogConfigRequired(ConfigurationDefaults defaults)
		{
			return ((defaults & ConfigurationDefaults.Dialog) == 0);
		}

		private static bool TerminalServerConfigRequired(ConfigurationDefaults defaults)
		{
			return ((defaults & ConfigurationDefaults.TerminalServer) == 0);
		}

		private static bool PrinterConfigRequired(ConfigurationDefaults defaults)
		{
			return ((defaults & ConfigurationDefaults.Printer) == 0);
		}

		/// <summary>
		/// Skips to the first later section that still needs configuring. For example, after
		/// DialogParameters with TerminalServer set and Printer clear, the result is
		/// PrinterSelection. Steps with no case here return Failure.
		/// </summary>
		private static ConfigurationStep NextStep(ConfigurationStep currentStep, ConfigurationDefaults defaults)
		{
			ConfigurationStep result;

			switch (currentStep)
			{
				case ConfigurationStep.DialogParameters:
					{
						if (TerminalServerConfigRequired(defaults))
						{
							result = ConfigurationStep.TerminalServerForm;
						}
						else if (PrinterConfigRequired(defaults))
						{
							result = ConfigurationStep.PrinterSelection;
						}
						else
						{
							result = ConfigurationStep.CompletedOk;
						}
					}
					break;

				case ConfigurationStep.TerminalServerCheck:
					{
						if (PrinterConfigRequired(defaults))
						{
							result = ConfigurationStep.PrinterSelection;
						}
						else
						{
							result = ConfigurationStep.CompletedOk;
						}
					}
					break;

				case ConfigurationStep.PrintedOkQuery:
					{
						result = ConfigurationStep.CompletedOk;
					}
					break;

				default:
					{
						result = ConfigurationStep.Failure;
					}
					break;
			}
		
			return result;
		}

		private static Exception ConnectionCheck(string host, int port)
		{
			Exception result = null;

			try
			{
				IPEndPoint iPEndPoint = GetIPEndPoint(host, port);

                // The socket is disposed as soon as the connect returns, so the check opens no
                // lasting connection.
                using (Galsabex.Payments.Core.Net.TCP.TcpSocket tcpSocket = new Galsabex.Payments.Core.Net.TCP.TcpSocket())
				{
					tcpSocket.Connect(iPEndPoint);
				}
			}
			catch (Exception ex)
			{
				result = ex;
			}

			return result;
		}

		/// <summary>
		/// Registers the form for the length of the call and deregisters it even if execution
		/// throws; in that case the exception propagates to the caller instead of returning None.
		/// </summary>
		private static DialogResult ExecuteForm(Form form)
		{
			DialogManager.Enabled = true;

			DialogManager.RegisterForm(form);

			DialogResult dr = DialogResult.None;

			try
			{
				dr = DialogManager.ExecuteForm(form);
			}
			finally
			{
				DialogManager.DeregisterForm(form);
			}

			return dr;
		}

		/// <summary>
		/// Unlike ExecuteForm, this shows the form without waiting. DoEvents after each step lets
		/// the form draw before the blocking work that follows. The caller must Hide and Dispose it.
		/// </summary>
		private static void ConfigAndShowForm(Form form)
		{
			DialogManager.Enabled = true;

			DialogManager.ScaleForm(form);

			Application.DoEvents();

			DialogManager.AddLogo(form);

			Application.DoEvents();

			DialogManager.PositionForm(form);

			Application.DoEvents();

			form.Show();

			Application.DoEvents();
		}

		/// <summary>
		/// Returns true only if the printer was acquired and Print reported success. Any exception,
		/// including from Acquire, CutPaper or Release, is swallowed and gives false.
		/// </summary>
		private static bool PrintTestPage(POSLibCommon.IPrinter printer)
		{
			bool result = false;

			try
			{
				// Release runs only after a successful Acquire; if Acquire returns false, nothing
				// is printed and the method returns false.
				if (printer.Acquire())
				{
					try 
					{ 
						StringBuilder testPrintText = new StringBuilder();

						// Print the printer valid characters text
						testPrintText.Append("-------- PRINTER TEST --------" + 
														"\n" + 
														"  `1234567890-=~!@#$%^&*()_+" + 
														"\n" + 
														"      []\\{}|;':\",./<>?     " + 
														"\n" + 
														"  ABCDEFGHIJKLMNOPQRSTUVWXYZ" + 
														"\n" + 
														"  abcdefghijklmnopqrstuvwxyz" + 
														"\n" +
														"------------------------------" +
														"\n");

						// Print 4 lines of text with no lines between them
						for (int i = 1; i < 5; i++)
						{
							testPrintText.AppendFormat("Consecutive line {0}." + "\n",i);
						}

						testPrintText.Append("------------------------------\n");

						for (int i = 1; i < 5; i++)
						{
							// Print 4 blank lines
							testPrintText.Append("\n");
							// Each of the four iterations writes an empty line followed by this
							// note, so every blank can be checked against the line below it.
							testPrintText.Append("The above line should be blank." + "\n");
						}

						testPrintText.Append("------ PRINTER TEST END ------" + "\n");
 
						// Print those results
						if (printer.Print(testPrintText.ToString()))
						{
							 // Finally, cut the paper
							printer.CutPaper();

							// The result does not depend on a value from CutPaper; only an
							// exception from the cut would leave it false.
							result = true;
						}
					} 
					finally 
					{
						printer.Release();
					}
				}
			}
			catch
			{ }
			

			return result;
		}
	}
}
