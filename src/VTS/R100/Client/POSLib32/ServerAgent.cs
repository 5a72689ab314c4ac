/*
 * Sets up and tears down the process-wide state that terminal sessions depend on: the dialog
 * manager, the default printer and a task pool. Several Initialise overloads take the settings
 * from different places: an application config file (falling back to the auto-configuration
 * wizard), a local XML file, an XML node, or a configuration service on the Terminal Server. All
 * of them refuse to run while any piece of that state is still set, and Finalise clears the state
 * so that initialisation can happen again. CreateSession goes through a replaceable handler, which
 * by default builds a TerminalSession that shares the endpoint, task pool and default printer.
 */
using System;
using Device = Galsabex.Payments.Core.DeviceIndependent;
using System.Net;
using System.Management;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
using Galsabex.Payments.Core;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Galsabex.Payments.VTS.R100.Client.POSLib32.DefaultHandlers;
using Galsabex.Payments.VTS.R100.ClientConfiguration;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
	public sealed class ServerAgent : ServerAgentBase
	{
		///////////////////////////////////////////////////////////
		// Static API
		///////////////////////////////////////////////////////////

		private static CreateSessionHandler createSessionHandler_;
		/// <summary>
		/// These three fields together mark the agent as initialised; every Initialise overload
		/// checks all of them and Finalise resets them.
		/// </summary>
		private static bool managerInitialised_ = false;
		private static bool printerInitialised_ = false;
		private static TaskPoolCE threadPool_ = null;
		/// <summary>
		/// Starts as an empty config, so the reconfigure path still has an object to fill in when
		/// loading the named configuration throws.
		/// </summary>
		private static ServerAgentConfig config_ = new ServerAgentConfig();

		// General
		public static void Initialise(string applicationName, IPrinter printer)
		{
			// The shorter overloads forward with reconfigure false and ConfigurationDefaults.None.
			Initialise(applicationName, printer, false, ConfigurationDefaults.None);
		}

		public static void Initialise(string applicationName, IPrinter printer, bool reconfigure)
		{
			Initialise(applicationName, printer, reconfigure, ConfigurationDefaults.None);
		}

		public static void Initialise(string applicationName, IPrinter printer, bool reconfigure, ConfigurationDefaults defaults)
		{
			if (!managerInitialised_ && !printerInitialised_ && (threadPool_ == null))
			{
				// Initialise the configuration from file
				bool configGenerate = reconfigure;

				// A missing or unreadable application configuration is not fatal; it switches to
				// generating a new one, just as reconfigure does.
				try
				{
					config_ = new ServerAgentConfig(applicationName);
				}
				catch
				{
					configGenerate = true;
				}

				if (configGenerate)
				{
					// Initialise a new configuration
					if (config_ == null)
						config_ = new ServerAgentConfig();

					// If the caller supplies a printer, the config records that the POS controls
					// printing.
					config_.PrinterPOSControlled = (printer != null);
					config_.DialogScalingFactor = 1.5;

					if (defaults != ConfigurationDefaults.NoConfiguration)
					{
						// The wizard may return a different config object, and returns null when
						// it is not completed.
						config_ = ServerAgentAutoConfigWizard.Execute(config_, defaults);

						// With NoConfiguration the wizard is skipped and nothing is saved, so the
						// defaults set above are used as they are.
						if (config_ == null)
							throw new ApplicationException("The auto-configuration did not complete.");

						config_.ToXml(applicationName);
					}
				}

				// The InitialiseFromAutoConfig function assumes the configuration has been
				// stored in the Server Agent's config file, and uses the configuration
				// settings retrieved from there, so that the settings in the auto-config
				// wizard will be put there first.
				InitialiseFromAutoConfig(ServerAgentAutoConfigWizard.GetIPEndPoint(config_.TerminalServerAddress, config_.TerminalServerPort));

				// The pool size comes from the configuration here, while the XML-based paths use a
				// fixed size of 5.
				threadPool_ = new TaskPoolCE(config_.TaskPoolConcurrency);

				DialogManager.Initialise(config_.DialogScalingFactor, config_.DialogUseTouchscreen, config_.DialogForceFocus, config_.DialogDefaultXPos, config_.DialogDefaultYPos);
				managerInitialised_ = true;

				// Set default printer
				if (printer != null)
					DefaultPrinter = printer;
				else if (config_.PrinterConfig is WindowsPrinterConfig)
					DefaultPrinter = new WindowsPrinter(config_.PrinterConfig as WindowsPrinterConfig);
				else if (config_.PrinterConfig is SerialPrinterConfig)
					DefaultPrinter = new SerialPrinter(config_.PrinterConfig as SerialPrinterConfig);
				else if (config_.PrinterConfig is FilePrinterConfig)
					DefaultPrinter = new FilePrinter(config_.PrinterConfig as FilePrinterConfig);
				else
					DefaultPrinter = new NullPrinter();

				printerInitialised_ = true;
			}
			else
			{
				throw new ApplicationException("ServerAgent has already been initialised.");
			}
		}

		public static void Initialise(string configFile)
		{
			if (!managerInitialised_ && !printerInitialised_ && (threadPool_ == null))
			{
				if (!File.Exists(configFile))
					throw new ApplicationException("Configuration file does not exist.");

				XmlDocument doc = new XmlDocument();
				// Clearing the resolver stops the document from fetching external resources such
				// as DTDs while it loads.
				doc.XmlResolver = null;

				try
				{
					doc.Load(configFile);
				}
				catch (Exception e)
				{
					throw new ApplicationException("Could not load configuration file.", e);
				}

				XmlNode root = doc.DocumentElement;

				if (root == null)
					throw new ApplicationException("Root node does not exist.");

				// remote-config takes precedence: if it is present, any poslib-config element is
				// ignored and the settings are fetched from the server instead.
				if (root["remote-config"] != null)
				{
					XmlNode node = root["remote-config"];

					string host = null;
					int port = 0;
					string client = null;

					if (node["host"] != null)
						host = node["host"].InnerText;

					if (node["port"] != null)
					{
						try
						{
							// A non-numeric port fails here; an absent port stays 0, which the
							// network overload turns into its default.
							port = System.Int32.Parse(node["port"].InnerText);
						}
						catch
						{
							throw new ApplicationException(String.Format("Invalid remote config port ({0})", node["port"].InnerText));
						}
					}

					if (node["client"] != null)
						client = node["client"].InnerText;

					// host or client may still be null here, and the overload below fills in the
					// defaults.
					Initialise(host, port, client);
				}
				else if (root["poslib-config"] != null)
				{
					InitialiseTasks(root["poslib-config"]);
				}
				else
				{
					throw new ApplicationException("Node 'poslib-config' does not exist.");
				}
			}
			else
			{
				throw new ApplicationException("ServerAgent has already been initialised.");
			}
		}

		public static void Initialise(XmlNode configNode)
		{
			if (!managerInitialised_ && !printerInitialised_ && (threadPool_ == null))
			{
				InitialiseTasks(configNode);
			}
			else
			{
				throw new ApplicationException("ServerAgent has already been initialised.");
			}
		}

		public static void Initialise(string configHostOrIP, int configPort, string clientName)
		{
			if (!managerInitialised_ && !printerInitialised_ && (threadPool_ == null))
			{
				// Handle parameters if empty ("default")
				if (clientName == null)
				{
					try
					{
						clientName = Dns.GetHostName();
					}
					catch (Exception e)
					{
						throw new ApplicationException("Could not retrieve this computer's host name.", e);
					}
				}

				if (configHostOrIP == null)
					configHostOrIP = "127.0.0.1";

				if (configPort == 0)
					configPort = 21011;

				string configApplication = "poslib-config";

				ClientConfigurationReader reader = null;
				string configResult = null;

				try
				{
					reader = new ClientConfigurationReader(configHostOrIP, configPort);
					// Asks the server for the poslib-config application settings of this client.
					configResult = reader.ReadApplicationConfig(clientName, configApplication);
				}
				catch(Exception e)
				{
					throw new ApplicationException("Failed to retrieve the configuration from the Terminal Server.", e);
				}

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;

				try
				{
					doc.LoadXml(configResult);
				}
				catch (Exception e)
				{
					throw new ApplicationException("Invalid configuration received from the Terminal Server.", e);
				}

				// this request is rejected, try with the default string if the terminal/pos
				// is not one that was already configured.
				if (doc.DocumentElement.InnerXml == "" || doc.DocumentElement["configserver"] != null)
				{
					clientName = "Default";

					try
					{
						configResult = reader.ReadApplicationConfig(clientName, configApplication);
					}
					catch (Exception e)
					{
						throw new ApplicationException("Failed to retrieve the default configuration from the Terminal Server.", e);
					}

					try
					{
						doc.LoadXml(configResult);
					}
					catch (Exception e)
					{
						throw new ApplicationException("Invalid default configuration received from the Terminal Server.", e);
					}
				}

				// The same test is applied again after any retry; the configserver element's error
				// attribute is appended to the message, and the message names the client that was
				// last tried.
				if (doc.DocumentElement.InnerXml != "" && doc.DocumentElement["configserver"] == null)
				{
					InitialiseTasks(doc.DocumentElement);
				}
				else
				{
					string error = "Unable to retrieve configuration for '" + clientName + "' POS Lib client. ";

					if (doc.DocumentElement["configserver"] != null)
						error += doc.DocumentElement["configserver"].GetAttribute("error");

					throw new ApplicationException(error);
				}
			}
			else
			{
				throw new ApplicationException("ServerAgent has already been initialised.");
			}
		}

		public static void Finalise()
		{
			// Each piece is released on its own, so a partial initialisation can still be
			// finalised. Calling this with nothing initialised throws.
			if (managerInitialised_ || printerInitialised_ || (threadPool_ != null))
			{
				if (managerInitialised_)
				{
					DialogManager.Finalise();
					managerInitialised_ = false;
				}

				if (printerInitialised_)
				{
					DefaultPrinter.Dispose();
					printerInitialised_ = false;
				}

				if (null != threadPool_)
				{
					threadPool_.Dispose();
					threadPool_ = null;
				}
			}
			else
			{
				throw new ApplicationException("ServerAgent has already been finalised.");
			}
		}

		public static ITerminalSession CreateSession()
		{
			// Invokes whatever handler is currently set, so replacing OnCreateSession changes how
			// every later session is built.
			return OnCreateSession();
		}

		public static CreateSessionHandler OnCreateSession
		{
			get
			{
				// Created lazily, so the default factory is used until a caller assigns another
				// handler. Assigning null just brings the default back on the next read.
				if (null == createSessionHandler_)
				{
					createSessionHandler_ = new CreateSessionHandler(DefaultCreateSession);
				}

				return createSessionHandler_;
			}

			set
			{
				createSessionHandler_ = value;
			}
		}

		public static IPrinter DefaultPrinter
		{
			get
			{
				return defaultPrinter_;
			}

			set
			{
				// Assigning a printer disposes the one it replaces, so the agent owns every
				// printer set through this property.
				if (defaultPrinter_ != null)
					defaultPrinter_.Dispose();

				defaultPrinter_ = value;
			}
		}

		private static ITerminalSession DefaultCreateSession()
		{
			// Every session shares the static endpoint and task pool, so sessions should only be
			// created after a successful Initialise.
			TerminalSession session = new TerminalSession(serverEndPoint_ ,threadPool_);

			session.DialogHandler = new DialogHandler();
			// Each session gets a PrinterHandler around the printer that is current when the
			// session is created; a later change of DefaultPrinter does not reach existing
			// sessions.
			session.PrinterHandler = new PrinterHandler(DefaultPrinter);

			return session;
		}

		private static void InitialiseTasks(XmlNode node)
		{
			// The node is read first, and then the dialog and default-printer children are looked
			// up among its direct children. Either one may be absent.
			ReadConfig(node);
			threadPool_ = new TaskPoolCE(5);

			InitialiseDialogManager(FindNode(node, "dialogs"));
			InitialisePrinter(FindNode(node, "default-printer"));
		}

		private static void InitialiseDialogManager(XmlNode dialogNode)
		{
			// Defaults for anything the dialogs node leaves out: a scaling of 1.5, no touchscreen,
			// focus forced, and the dialog centred on both axes.
			double scaling= 1.5;
			bool touchscreen = false;
			bool forcefocus = true;
			HorizontalLocation xPos = HorizontalLocation.Center;
			VerticalLocation yPos = VerticalLocation.Center;

			if (dialogNode != null)
			{
				foreach (XmlNode child in dialogNode.ChildNodes)
				{
					try
					{
						// Non-element children such as comments or whitespace are skipped; any
						// other element name throws.
						if (child.NodeType == XmlNodeType.Element)
						{
							if (child.Name == "scaling")
							{
								// Parsed with the invariant culture, so "1.25" is read the same
								// way whatever the machine's locale is.
								scaling = Double.Parse(child.InnerText.ToString(), System.Globalization.CultureInfo.InvariantCulture);
							}
							else if (child.Name == "touchscreen")
							{
								touchscreen = Boolean.Parse(child.InnerText.ToString());
							}
							else if (child.Name == "forcefocus")
							{
								forcefocus = Boolean.Parse(child.InnerText.ToString());
							}
							else if (child.Name == "x-pos")
							{
                                xPos = ( HorizontalLocation ) Device.Enum.Parse(typeof(HorizontalLocation), child.InnerText.ToString());
							}
							else if (child.Name == "y-pos")
							{
								yPos = (VerticalLocation)Device.Enum.Parse(typeof(VerticalLocation), child.InnerText.ToString());
							}
							else
							{
								throw new ApplicationException(String.Format("Invalid node name {0}.", child.Name));
							}
						}
					}
					catch (Exception e)
					{
						// Both parse errors and unknown element names end up here and are rethrown
						// with the original exception as the inner one.
						throw new ApplicationException("Invalid node type - expected element node.", e);
					}
				}
			}

			DialogManager.Initialise(scaling, touchscreen, forcefocus, xPos, yPos);
			// The flag is set only after DialogManager.Initialise returns, so a failure leaves the
			// agent uninitialised.
			managerInitialised_ = true;
		}

		private static XmlNode FindNode(XmlNode parentNode, string NodeName)
		{
			XmlNode wanted = null;

			// Only direct children are searched; the first element with a matching name wins, and
			// null comes back when there is none.
			foreach (XmlNode child in parentNode.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element && child.Name == NodeName)
				{
					wanted = child;
					break;
				}
			}

			return wanted;
		}

		private static void InitialisePrinter(XmlNode node)
		{
			try
			{
				if (node != null)
				{
					// The type attribute picks the printer class, and an unknown value falls back
					// to NullPrinter. A missing attribute causes an exception, which the catch
					// below wraps.
					switch (node.Attributes["type"].Value)
					{
						case "SerialPrinter":
							DefaultPrinter = new SerialPrinter(node);
							break;
						case "FilePrinter":
							DefaultPrinter = new FilePrinter(node);
							break;
						case "WindowsPrinter":
							DefaultPrinter = new WindowsPrinter(node);
							break;
						default:
							DefaultPrinter = new NullPrinter();
							break;
					}
				}
				else
				{
					DefaultPrinter = new NullPrinter();
				}

				// It is reached only after DefaultPrinter has been assigned without an exception.
				printerInitialised_ = true;
			}
			catch (Exception e)
			{
				// The inner message goes into the new message and the original exception is kept
				// as the inner exception.
				throw new ApplicationException(String.Format("Error reading printer configuration - {0}", e.Message), e);
			}
		}

		/// <summary>
		/// With a private constructor no instances can be made, so the agent is used only through
		/// its static members.
		/// </summary>
		private ServerAgent()
		{
		}
	}
}
