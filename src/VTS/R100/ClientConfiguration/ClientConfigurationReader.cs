using System;
using System.Text;

using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.VTS.R100.VTSLinkRenderer11;

namespace Galsabex.Payments.VTS.R100.ClientConfiguration
{
	/// <summary>
	/// Reads a client's configuration from the Terminal Server's configuration service. Each call
	/// is one PIPA-framed request, &lt;config-request&gt;&lt;client&gt;…&lt;/client&gt;&lt;application&gt;…&lt;/application&gt;&lt;/config-request&gt;,
	/// answered by one PIPA-framed reply holding the application's element as XML text.
	/// </summary>
	public class ClientConfigurationReader : IClientConfiguration
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

		private string host_;
		private int port_;

		public ClientConfigurationReader(string host, int port)
		{
			host_ = host;
			port_ = port;
		}

		/// <summary>
		/// Opens a connection for this one exchange; a failed connection, a short or a badly
		/// framed reply throws.
		/// </summary>
		public string ReadApplicationConfig(string client, string application)
		{
			TcpSocket socket = new TcpSocket();

			try
			{
				socket.Connect(host_, port_);

				string request = "<config-request><client>" + VTSLinkMessage.NormaliseXML(client) + "</client><application>" + VTSLinkMessage.NormaliseXML(application) + "</application></config-request>";
				ByteArray data = new ByteArray(Encoding.ASCII.GetBytes(VTSLinkHeader.AttachHeader(request)));

				if (socket.Write(data, Timeout) != data.Count)
					throw new ApplicationException("The configuration request could not be sent.");

				ByteArray header = socket.Read(VTSLinkHeader.HeaderSize, Timeout);
				int length = VTSLinkHeader.MessageLength(header);
				ByteArray body = socket.Read(length, Timeout);

				if (body.Count != length)
					throw new ApplicationException("The configuration reply was cut short.");

				return Encoding.ASCII.GetString(body.Bytes, 0, body.Count);
			}
			finally
			{
				socket.Dispose();
			}
		}
	}
}
