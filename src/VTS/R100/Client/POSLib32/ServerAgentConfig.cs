/*
 * Holds the client's server agent settings (dialog appearance, terminal server host and port,
 * default printer) and maps them to and from the config section of the base class's versioned XML
 * file. The constructor taking an application name loads and applies that file and throws if it is
 * absent; the default constructor keeps the field defaults. ToXmlInternal writes three elements,
 * dialogs, vts and default-printer, and FromXmlInternal reads them back, leaving a field at its
 * current value wherever its element is missing.
 */
using System;
using System.Xml;
using System.IO;

using Galsabex.Payments.Core;
using Galsabex.Payments.VTS.R100.Common.Config;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
	/// <summary>
	/// Server agent configuration.
	/// </summary>
	public class ServerAgentConfig : ConfigFileBase
	{
		/// <summary>
		/// The name of this config file.
		/// </summary>
		public const string ConfigName = "PIP-N";

		// -------------------- Dialog --------------------

		public bool DialogUseTouchscreen = false;


		// -------------------- Station --------------------
		

		public string TerminalServerAddress = "127.0.0.1";


		public int TerminalServerPort = 21000;


		public int TaskPoolConcurrency = 5;


		public double DialogScalingFactor = 1.0f;


		public bool DialogForceFocus = true;


		public HorizontalLocation DialogDefaultXPos = HorizontalLocation.Center;


		public VerticalLocation DialogDefaultYPos = VerticalLocation.Center;


		public bool PrinterPOSControlled;


		/// <summary>
		/// Null by default, which is written as printer type null; it is not written when
		/// PrinterPOSControlled is set.
		/// </summary>
		public PrinterConfig PrinterConfig;


		// -------------------------------------------------------------------------------------
		// CTORS

		/// <summary>
		/// CTOR.
		/// </summary>
		/// <param name="applicationName"></param>
		public ServerAgentConfig(string applicationName) : base(ConfigName, new Version("1.0"))
		{
            var fqpn = ConfigFileBase.GetClientsConfigFilePath(ServerAgentConfig.ConfigName, applicationName);
            if (File.Exists(fqpn))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources referenced by the document, such as a DTD,
                // are not fetched during Load.
                doc.XmlResolver = null;
                doc.Load(fqpn);
                
                // For a file written by ToXml, the first child is the element named after
                // ConfigName that holds the version and config elements.
                this.FromXml(doc.FirstChild);
            }
            else
            {
                throw new ApplicationException("The configuration does not exist.");
            }
		}

		/// <summary>
		/// Default CTOR.
		/// </summary>
		public ServerAgentConfig() : base(ConfigName, new Version("1.0"))
		{
		}

		// -------------------------------------------------------------------------------------
		// Methods

		/// <summary>
		/// Writes the settings to the given xml writer.
		/// </summary>
		/// <param name="writer"></param>
		protected override void ToXmlInternal(XmlWriter writer)
		{
			writer.WriteStartElement("dialogs");
			// The scaling factor is written and read with the invariant culture, so it reads the
			// same under any culture settings.
			writer.WriteElementString("scaling", Convert.ToString(this.DialogScalingFactor, System.Globalization.CultureInfo.InvariantCulture));
			// Booleans are written as True or False, which Boolean.Parse reads back regardless of
			// case.
			writer.WriteElementString("touchscreen", Convert.ToString(this.DialogUseTouchscreen));
			writer.WriteElementString("forcefocus", Convert.ToString(this.DialogForceFocus));
			// Enums are written by name and read back by name in FromXmlInternal.
			writer.WriteElementString("x-pos", Convert.ToString(this.DialogDefaultXPos));
			writer.WriteElementString("y-pos", Convert.ToString(this.DialogDefaultYPos));
			writer.WriteEndElement();

			writer.WriteStartElement("vts");
			writer.WriteElementString("host", this.TerminalServerAddress);
			writer.WriteElementString("port", Convert.ToString(this.TerminalServerPort));
			writer.WriteEndElement();

	
			// The printer element always carries a type attribute; for a concrete printer config,
			// that object's own ToXml then writes its settings into the same element.
			writer.WriteStartElement("default-printer");
			// The POS-controlled flag takes priority over any PrinterConfig.
			if(this.PrinterPOSControlled)
				writer.WriteAttributeString("type", "POSControlled");

			else if(this.PrinterConfig is WindowsPrinterConfig)
			{
				writer.WriteAttributeString("type", "WindowsPrinter");
				(this.PrinterConfig as WindowsPrinterConfig).ToXml(writer);
			}
			else if(this.PrinterConfig is SerialPrinterConfig)
			{
				writer.WriteAttributeString("type", "SerialPrinter");
				(this.PrinterConfig as SerialPrinterConfig).ToXml(writer);
			}
			else if(this.PrinterConfig is FilePrinterConfig)
			{
				writer.WriteAttributeString("type", "FilePrinter");
				(this.PrinterConfig as FilePrinterConfig).ToXml(writer);
			}
			else 
			{
				writer.WriteAttributeString("type", "null");
			}
			
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the settings from the given xml node.
		/// </summary>
		/// <param name="node"></param>
		protected override void FromXmlInternal(XmlNode node)
		{
			XmlNode vtsNode = FindNode(node, "vts");
			if(vtsNode != null)
			{
				XmlNode hostNode = FindNode(vtsNode, "host");
				if(hostNode != null)
				{
					this.TerminalServerAddress = hostNode.InnerText;
				}

				XmlNode portNode = FindNode(vtsNode, "port");
				if(portNode != null)
				{
					// int.Parse throws on non-numeric text, so a malformed port stops the load.
					this.TerminalServerPort = int.Parse(portNode.InnerText);
				}
			}
			
			// --------------------

			XmlNode dialogsNode = FindNode(node, "dialogs");
			if(dialogsNode != null)
			{
				XmlNode scalingNode = FindNode(dialogsNode, "scaling");
				if(scalingNode != null)
				{
					// Parsed with the invariant culture to match how it is written, so 1.5 stays
					// 1.5 where the decimal separator is a comma.
					this.DialogScalingFactor = double.Parse(scalingNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
				}

				XmlNode xPosNode = FindNode(dialogsNode, "x-pos");
				if(xPosNode != null)
				{
					this.DialogDefaultXPos = 
						(HorizontalLocation)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof(HorizontalLocation), xPosNode.InnerText);
				}


				XmlNode yPosNode = FindNode(dialogsNode, "y-pos");
				if(yPosNode != null)
				{
					this.DialogDefaultYPos = 
						(VerticalLocation)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof(VerticalLocation), yPosNode.InnerText);
				}

				XmlNode touchscreenNode = FindNode(dialogsNode, "touchscreen");
				if(touchscreenNode != null)
				{
					this.DialogUseTouchscreen = Boolean.Parse(touchscreenNode.InnerText);
				}

				XmlNode forceFocusNode = FindNode(dialogsNode, "forcefocus");
				if(forceFocusNode != null)
				{
					this.DialogForceFocus = Boolean.Parse(forceFocusNode.InnerText);
				}
			}


			XmlNode printerNode = FindNode(node, "default-printer");
			if(printerNode != null)
			{
				XmlAttribute att = printerNode.Attributes["type"];
				if(att != null)
				{
					// The type is matched case-insensitively after trimming, so ' serialprinter '
					// selects SerialPrinterConfig; an unknown value or null leaves both printer
					// fields unchanged.
					string val = att.Value.ToLower().Trim();
					if(val == "POSControlled".ToLower())
					{
						// PrinterConfig is not cleared here, so a config set earlier stays in
						// place but is not written while this flag is true.
						this.PrinterPOSControlled = true;
					}
					else if(val == "WindowsPrinter".ToLower())
					{
						this.PrinterPOSControlled = false;
						// Each printer config reads its own settings from the default-printer
						// element.
						this.PrinterConfig = new WindowsPrinterConfig(printerNode);
					}
					else if(val == "SerialPrinter".ToLower())
					{
						this.PrinterPOSControlled = false;
						this.PrinterConfig = new SerialPrinterConfig(printerNode);
					}
					else if(val == "FilePrinter".ToLower())
					{
						this.PrinterPOSControlled = false;
						this.PrinterConfig = new FilePrinterConfig(printerNode);
					}
				}

			}
		}
	}
}
