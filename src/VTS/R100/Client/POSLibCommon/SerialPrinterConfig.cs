/*
 * Holds the serial link and command settings for a printer, starting from built-in defaults, and
 * moves them to and from XML. ToXml writes one element per setting and leaves out the optional
 * command strings that are null; FromXml reads the same element names back. The static
 * GetByteSize, GetParity and GetStopBits overloads translate between the serial enums and the text
 * stored in the elements, falling back to a default for anything unrecognised. FromXml keeps the
 * current port and framing values when their elements are missing. It resets the flow-control
 * flag, model and command strings, and keeps the status masks and values only as a pair.
 */
using System;
using System.Xml;
using Galsabex.Payments.Core.Serial;
using Galsabex.Payments.VTS.R100.Common.Config;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
    public class SerialPrinterConfig : PrinterConfig
    {
        // serial port settings
        private string comPort_ = "COM1";
        private int comBaudRate_ = 9600;
        private ByteSize comByteSize_ = ByteSize.EightBit;
        /// <summary>
        /// Not initialised, so parity and stop bits start at the default value of their enums until
        /// they are set or read from XML.
        /// </summary>
        private Parity comParity_;
        private StopBits comStopBits_;
        private bool hardwareFlowControl_;

        /// <summary>
        /// Only a new instance has this default; FromXml replaces it with null when the "pc"
        /// element is missing.
        /// </summary>
        private string cutCommand_ = "0A0A0A0A0A1B6D";
        private string statusCommand_;
        private string statusCommandResponseMasks_;
        private string statusCommandResponseValues_;
        private string model_ = "Custom";

        #region general
        public SerialPrinterConfig()
        {
        }

        /// <summary>
        /// Reads on top of the field defaults, so any port, baud or framing element absent from
        /// configNode keeps its default, such as "COM1" at 9600.
        /// </summary>
        public SerialPrinterConfig(XmlNode configNode)
        {
            FromXml(configNode);
        }

        public string ComPort
        {
            get
            {
                return comPort_;
            }
            set
            {
                comPort_ = value;
            }
        }

        public int BaudRate
        {
            get
            {
                return comBaudRate_;
            }
            set
            {
                comBaudRate_ = value;
            }
        }

        public ByteSize ByteSize
        {
            get
            {
                return comByteSize_;
            }
            set
            {
                comByteSize_ = value;
            }
        }

        public Parity Parity
        {
            get
            {
                return comParity_;
            }
            set
            {
                comParity_ = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                return comStopBits_;
            }
            set
            {
                comStopBits_ = value;
            }
        }

        public bool HardwareFlowControl
        {
            get
            {
                return hardwareFlowControl_;
            }
            set
            {
                hardwareFlowControl_ = value;
            }
        }

        public string Model
        {
            get
            {
                return model_;
            }
            set
            {
                model_ = value;
            }
        }

        public string CutCommand
        {
            get
            {
                return cutCommand_;
            }
            set
            {
                cutCommand_ = value;
            }
        }

        public string StatusCommand
        {
            get { return statusCommand_; }
            set { statusCommand_ = value; }
        }

        public string StatusCommandResponseMasks
        {
            get { return statusCommandResponseMasks_; }
            set { statusCommandResponseMasks_ = value; }
        }

        public string StatusCommandResponseValues
        {
            get { return statusCommandResponseValues_; }
            set { statusCommandResponseValues_ = value; }
        }

        /// <summary>
        /// Unknown enum values are written as "8", which matches what the string overload below
        /// falls back to.
        /// </summary>
        public static string GetByteSize(ByteSize byteSize)
        {
            switch(byteSize)
            {
            case ByteSize.FiveBit:
                return "5";
            case ByteSize.SixBit:
                return "6";
            case ByteSize.SevenBit:
                return "7";
            case ByteSize.EightBit:
                return "8";
            default:
                return "8";
            }
        }

        public static ByteSize GetByteSize(string byteSize)
        {
            // Input is trimmed before matching, so " 7 " gives SevenBit. Anything else, such as
            // "9" or an empty string, gives EightBit, and a null string throws.
            byteSize = byteSize.Trim().ToLower();
            switch(byteSize)
            {
            case "5":
                return ByteSize.FiveBit;
            case "6":
                return ByteSize.SixBit;
            case "7":
                return ByteSize.SevenBit;
            case "8":
                return ByteSize.EightBit;
            default:
                return ByteSize.EightBit;
            }
        }

        public static string GetParity(Parity parity)
        {
            switch(parity)
            {
            case Parity.No:
                return "No";
            case Parity.Even:
                return "Even";
            case Parity.Odd:
                return "Odd";
            case Parity.Mark:
                return "Mark";
            case Parity.Space:
                return "Space";
            default:
                return "No";
            }
        }

        public static Parity GetParity(string parity)
        {
            // Matching ignores case and surrounding spaces, so " EVEN " becomes Even, and the
            // names written by GetParity(Parity) read back unchanged.
            parity = parity.Trim().ToLower();
            switch(parity)
            {
            case "no":
                return Parity.No;
            case "even":
                return Parity.Even;
            case "odd":
                return Parity.Odd;
            case "mark":
                return Parity.Mark;
            case "space":
                return Parity.Space;
            default:
                return Parity.No;
            }
        }

        public static string GetStopBits(StopBits stopBits)
        {
            switch(stopBits)
            {
            case StopBits.One:
                return "1";
            case StopBits.OnePointFive:
                return "1.5";
            case StopBits.Two:
                return "2";
            default:
                return "1";
            }
        }

        public static StopBits GetStopBits(string stopBits)
        {
            // Only the exact texts "1", "1.5" and "2" match; "1,5" or "one" fall back to
            // StopBits.One.
            stopBits = stopBits.Trim().ToLower();
            switch(stopBits)
            {
            case "1":
                return StopBits.One;
            case "1.5":
                return StopBits.OnePointFive;
            case "2":
                return StopBits.Two;
            default:
                return StopBits.One;
            }
        }

        /// <summary>
        /// Writes sibling elements into whatever element the writer has open, so the caller must
        /// start and end the enclosing element.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteElementString("port", comPort_);
            writer.WriteElementString("baud", Convert.ToString(comBaudRate_));
            writer.WriteElementString("databits", GetByteSize(comByteSize_));
            writer.WriteElementString("parity", GetParity(comParity_));
            writer.WriteElementString("stopbit", GetStopBits(comStopBits_));
            // bool.ToString gives "True" or "False", which bool.TryParse in FromXml accepts.
            writer.WriteElementString("hardwareflowcontrol", hardwareFlowControl_.ToString());
            // A null or empty model is stored as "Custom", the same value FromXml assumes when the
            // element is missing.
            writer.WriteElementString("model", string.IsNullOrEmpty(model_) ? "Custom" : model_);
            // Leaving out null commands lets FromXml restore them as null, since it treats a
            // missing element that way.
            if(cutCommand_ != null)
                writer.WriteElementString("pc", cutCommand_);
            if(statusCommand_ != null)
                writer.WriteElementString("psc", statusCommand_);
            if(statusCommandResponseMasks_ != null)
                writer.WriteElementString("pscm", statusCommandResponseMasks_);
            if(statusCommandResponseValues_ != null)
                writer.WriteElementString("pscv", statusCommandResponseValues_);
        }

        /// <summary>
        /// Applies the elements of node onto this instance; a null result from FindNode counts as
        /// the element being absent.
        /// </summary>
        public void FromXml(XmlNode node)
        {
            var portNode = ConfigFileBase.FindNode(node, "port");
            if(portNode != null)
                comPort_ = portNode.InnerText;

            var baudNode = ConfigFileBase.FindNode(node, "baud");
            if(baudNode != null)
                comBaudRate_ = int.Parse(baudNode.InnerText);

            var databitsNode = ConfigFileBase.FindNode(node, "databits");
            if(databitsNode != null)
                comByteSize_ = GetByteSize(databitsNode.InnerText);

            var parityNode = ConfigFileBase.FindNode(node, "parity");
            if(parityNode != null)
                comParity_ = GetParity(parityNode.InnerText);

            var stopbitNode = ConfigFileBase.FindNode(node, "stopbit");
            if(stopbitNode != null)
                comStopBits_ = GetStopBits(stopbitNode.InnerText);

            var handshakeNode = ConfigFileBase.FindNode(node, "hardwareflowcontrol");
            if(handshakeNode != null)
            {
                bool b;
                // Text that is not a boolean, such as "yes", turns flow control off rather than
                // failing.
                hardwareFlowControl_ = bool.TryParse(handshakeNode.InnerText, out b) ? b : false;
            }
            else
                hardwareFlowControl_ = false;

            var modelNode = ConfigFileBase.FindNode(node, "model");
            if(modelNode != null)
                model_ = modelNode.InnerText;
            else
                model_ = "Custom";

            var cutNode = ConfigFileBase.FindNode(node, "pc");
            if(cutNode != null)
                cutCommand_ = cutNode.InnerText;
            else
                cutCommand_ = null;

            var statusNode = ConfigFileBase.FindNode(node, "psc");
            if(statusNode != null)
                statusCommand_ = statusNode.InnerText;
            else
                statusCommand_ = null;

            // The masks are kept only when both "pscm" and "pscv" are present and non-empty. Any
            // other combination clears both, so masks never remain without their values.
            var maskNode = ConfigFileBase.FindNode(node, "pscm");
            if(maskNode != null)
            {
                var tempString = maskNode.InnerText;
                if(!string.IsNullOrEmpty(tempString))
                {
                    statusCommandResponseMasks_ = tempString;
                    var valueNode = ConfigFileBase.FindNode(node, "pscv");
                    if(valueNode != null)
                    {
                        tempString = valueNode.InnerText;
                        if(!string.IsNullOrEmpty(tempString))
                        {
                            statusCommandResponseValues_ = tempString;
                        }
                        else
                        {
                            statusCommandResponseMasks_ = null;
                            statusCommandResponseValues_ = null;
                        }
                    }
                    else
                    {
                        statusCommandResponseMasks_ = null;
                        statusCommandResponseValues_ = null;
                    }
                }
                else
                {
                    statusCommandResponseMasks_ = null;
                    statusCommandResponseValues_ = null;
                }
            }
            else
            {
                statusCommandResponseMasks_ = null;
                statusCommandResponseValues_ = null;
            }
        }

        #endregion
    }


}
