using System;
using System.Net;
using System.Xml;

using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
    /// <summary>Base class for server agent classes.  This class handles
    /// config file parsing and is set to use for ...AgentServer objects.</summary>
    public abstract class ServerAgentBase
    {
        /// <summary>VTS listener port</summary>
        private static int port_;
        /// <summary>VTS listener IP Address</summary>
        private static IPAddress address_;

        /// <summary>Config file readtor</summary>
        protected static void ReadConfig(XmlNode configNode)
        {
            ReadXml(configNode);
            // The end point is built from the static fields only after ReadXml has checked them.
            serverEndPoint_ = new IPEndPoint(address_, port_);
        }

        /// <summary>Initialise from an automatically configured end point</summary>
        protected static void InitialiseFromAutoConfig(IPEndPoint endPoint)
        {
            address_ = endPoint.Address;
            port_ = endPoint.Port;
            serverEndPoint_ = new IPEndPoint(address_, port_);
        }

        /// <summary>config file reader</summary>
        protected static void ReadXml(XmlNode rootNode)
        {
            XmlNode vtsDevice = null;
            // A root with no children is silently accepted, leaving the previous address and port
            // in place.
            if (rootNode.HasChildNodes)
            {
                foreach(XmlNode configNode in rootNode.ChildNodes)
                {
                    // We found the 'vts' node
                    if (configNode.Name == "vts")
                    {
                        // When several 'vts' nodes exist, the last one wins.
                        vtsDevice = configNode;
                    }
                }

                // Get the 'VTS' client information
                if (vtsDevice != null)
                {
                    // -1 and null mark the port and host as not yet seen, so a missing 'port' or
                    // 'host' node is caught below.
                    port_ = -1;
                    address_ = null;
                    // Look for the 'host' and 'port' information under 'VTS'
                    foreach(XmlNode node in vtsDevice.ChildNodes)
                    {
                        // 'host' value determined by an string in the XML
                        if (node.Name == "host") 
                        {
                            address_ = Galsabex.Payments.Core.DeviceIndependent.Environment.GetIPV4Address(node.InnerText.ToString());
                        }
                        // 'port' value determined by an string in the XML
                        else if (node.Name == "port")
                        {
                            // Non-numeric text throws FormatException from int.Parse rather than
                            // the configuration error.
                            port_ = int.Parse(node.InnerText.ToString());
                            if (port_ < 0 || port_ > 65535)
                            {
                                logger_.LogError("VTS configuration 'port' value is invalid");
                                throw new ApplicationException("Configuration invalid");
                            }
                        }
                        else
                        {
                            logger_.LogWarning("Ignoring unexpected VTS configuration node '{0}'", node.Name);
                        }
                    } 

                    if (address_ == null)
                    {
                        logger_.LogError("VTS configuration 'host' node is missing");
                        throw new ApplicationException("Configuration invalid");
                    }
                    if (port_ < 0)
                    {
                        logger_.LogError("VTS configuration 'port' is missing or invalid");
                        throw new ApplicationException("Configuration invalid");
                    }
                

                }
                else
                {
                    logger_.LogError("Configuration node 'vts' not found");
                    throw new ApplicationException("Configuration invalid");
                }
            }
        }
        

        /// <summary>The end point of the server (immutable)</summary>
        protected static IPEndPoint serverEndPoint_ = null;

        protected static IPrinter defaultPrinter_ = new NullPrinter();
        
        /// <summary>Logger</summary>
        private static SimpleLogger logger_ = new SimpleLogger("ServerAgentBase");
    }
}
