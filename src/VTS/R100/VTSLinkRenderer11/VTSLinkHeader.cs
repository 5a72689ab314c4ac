using System;
using Galsabex.Payments.Core;
using System.Text;


namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
    /// <summary>
    /// Translate the PIPA message header from and to a message body.
    /// </summary>
    public abstract class VTSLinkHeader
    {
        /// <summary>
        /// Layout is "PIPA", two version digits, a separator, eight length digits, and the same
        /// separator, e.g. "PIPA21\r00000005\r".
        /// </summary>
        public const int HeaderSize = 16; 
        
        private const int HeaderLengthFieldSize = 8;

        /// <summary>
        /// Determine the message length and verify it's being called with a valid header
        /// </summary>
        /// <param name="header">A ByteArray containing 16 bytes which represent a PIPA header</param>
        /// <returns>An int of the body length of the PIPA message</returns>
        public static int MessageLength(ByteArray header)
        {
            // Checks run in order and stop at the first failure, which is thrown as
            // ApplicationException.
            int result = 0;
                  
            // Hard coded offset to keep this simple and understandable
            int indexOfEndOfVersion = 7;
            string error = null;

            if (header.Count < HeaderSize) error = "PIPA header is too short";

            string headerString = "";
            if (error == null)
            {
                // The first seven bytes cover the signature, the version and the first separator.
                if(header.Count >= indexOfEndOfVersion) headerString = Encoding.ASCII.GetString(header.Bytes, 0, indexOfEndOfVersion);
                if (headerString.IndexOf("PIPA") != 0) error = "PIPA header signature not found";
            }

            if (error == null)
            {
                // Guard against a multi-byte or two-byte terminator, making the whole header 17 bytes
                // Actually it is a single byte terminator, but when decoded with Encode.UTF8,
                // then it will pick up the following zero.
                char sep = headerString[6];
                if (sep != '\r' && sep != '\n')
                    error = "PIPA header separator not LF or CR";
                else
                {
                    // Bytes 6 and 15 must hold the same separator character.
                    if (header[6] != header[15]) error = "PIPA header separators not consistent";
                }
            }

            if (error == null)
            {
                int version = 0;
                try
                {
                    version  = int.Parse(headerString.Substring(4,2));
                    // Only versions 13 to 21 are accepted.
                    if (version > 12 && version <= 21)
                    {
                        try
                        {
                            // Eight ASCII digits at bytes 7 to 14 give the body length, which
                            // excludes the 16 header bytes.
                            result = int.Parse(Encoding.ASCII.GetString(header.Bytes, 7, HeaderLengthFieldSize));
                        }
                        catch
                        {
                            error = "PIPA header length is not numeric";
                        }
                        if (result < 0) error = "PIPA header length is invalid";
                    }
                    else
                    {
                        error = "PIPA header version is not valid";
                    }
                }
                catch
                {
                    error = "PIPA header version is not numeric";
                }
            }

            if (error != null)
            {
                throw new ApplicationException(error);
            }

            return result;
        }
        /// <summary>
        /// Return the supplied message with an attached PIPA header
        /// </summary>
        /// <param name="message">The message body</param>
        /// <returns>PIPA header + message</returns>
        public static string AttachHeader(string message)
        {
            // The length counts characters, e.g. "HELLO" gives "PIPA21\r00000005\rHELLO". It
            // equals the byte count only for single-byte text.
            return String.Format("PIPA21\r{0:00000000}\r{1}", message.Length, message);
        }
    }
}
