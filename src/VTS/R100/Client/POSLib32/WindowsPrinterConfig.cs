using System;
using System.Xml;

using Galsabex.Payments.VTS.R100.Client.POSLibCommon;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
    /// <summary>
    /// Class containing the configuration settings for WindowsPrinter
    /// </summary>
	public class WindowsPrinterConfig : PrinterConfig
    {
        /// <summary>
        /// A printer name to use in this instance, or null/empty to use the default windows printer
        /// </summary>
        public string    PrinterName;

        /// <summary>
        /// The top margin to use when printing text
        /// </summary>
        public float MarginTop      = 25.0f;

        /// <summary>
        /// The left margin to use when printing text
        /// </summary>
        public float MarginLeft     = 25.0f;

        /// <summary>
        /// The printer line height to use, or 0 if to use the auto-adjust feature
        /// </summary>
        public float LineHeight;

        /// <summary>
        /// The print timeout in seconds
        /// </summary>
        public int   PrintTimeout   = 20;

        /// <summary>
        /// Initialises a configuration instance using system defaults.
        /// </summary>
        public WindowsPrinterConfig()
        {
        }

        /// <summary>
        /// Initialises a configuration instance using information from an XML node.
        /// </summary>
        /// <param name="configNode">The configuration node</param>
        /// <Remarks>
        /// Initialise a configuration instance from the XML node "Configuration", and use system defaults
        /// for all remaining fields specified.
        /// </Remarks>
        public WindowsPrinterConfig( XmlNode configNode )
        {
            // Fields absent from configNode keep their initialiser values.
            FromXml( configNode );
        }

        /// <summary>
        /// Returns the XML representation of this configuration
        /// </summary>
        /// <param name="writer">The writer used to write the XML document into</param>
        /// <remarks>
        /// The XML serialisation of this configuration object is returned.
        /// </remarks>
        public void ToXml( XmlWriter writer )
        {
            // A null name is left out, so reading back keeps the default printer; an empty name is
            // written as an empty element.
            if ( PrinterName != null )
            {
                writer.WriteElementString( "printer-name", PrinterName );
            }

            // Convert.ToString uses the current culture, as does Single.Parse in FromXml, so the
            // file reads back only under a culture with the same decimal separator.
            writer.WriteElementString( "margin-top", Convert.ToString( MarginTop ) );
            writer.WriteElementString( "margin-left", Convert.ToString( MarginLeft ) );
            
            // Zero means the line height is measured from the font, so it is left out.
            if ( LineHeight > 0 )
            {
                writer.WriteElementString( "line-height", Convert.ToString( LineHeight ) );
            }

            writer.WriteElementString( "print-timeout", Convert.ToString( PrintTimeout ) );
        }

        /// <summary>
        /// Initialises a configuration instance using information from an XML node.
        /// </summary>
        /// <param name="node">The configuration node</param>
        /// <Remarks>
        /// Initialises a configuration instance from the XML node "Configuration", and use current settings
        /// for all remaining fields not specified in the node.
        /// </Remarks>
        public void FromXml( XmlNode node )
        {
            // Reads direct children of node, whereas WindowsPrinter(XmlNode) looks under a
            // <config> child. Missing elements keep the current value. A malformed number throws
            // FormatException, and the fields after it are not read.
            XmlNode aNode;

            aNode = node.SelectSingleNode("printer-name");
            if ( aNode != null )
            {
                PrinterName = aNode.InnerText;
            }

            aNode = node.SelectSingleNode("margin-top");
            if ( aNode != null )
            {
                MarginTop =  System.Single.Parse( aNode.InnerText );
            }

            aNode = node.SelectSingleNode("margin-left");
            if ( aNode != null )
            {
                MarginLeft =  System.Single.Parse( aNode.InnerText );
            }

            aNode = node.SelectSingleNode("line-height");
            if ( aNode != null )
            {
                LineHeight =  System.Single.Parse( aNode.InnerText );
            }

            aNode = node.SelectSingleNode("print-timeout");
            if ( aNode != null )
            {
                PrintTimeout =  System.Int32.Parse( aNode.InnerText );
            }
        }
    }
}
