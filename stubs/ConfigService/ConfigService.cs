// Stands in for the Terminal Server's configuration service, which ServerAgent.Initialise(host,
// port, client) and ClientConfigurationReader ask for a client's configuration. It listens on
// 127.0.0.1 and answers each PIPA-framed <config-request> from <folder>/<client>.xml: that file's
// root when it is the asked application's element (e.g. <poslib-config>), else the root's child of
// that name. A client with no file, or no such element, gets
// <application><configserver error="..."/></application>.
//   Usage: ConfigService.exe [port (default 21011)] [folder (default: the current folder)]
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.VTS.R100.VTSLinkRenderer11;

namespace Galsabex.Payments.Stubs
{
	public class ConfigService
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

		private string folder_;
		private TcpSocketListener listener_;

		public ConfigService(string folder)
		{
			folder_ = folder;
		}

		/// <summary>The port listened on; Start(0) takes a free one.</summary>
		public int Port { get { return listener_.Address.Port; } }

		public void Start(int port)
		{
			listener_ = new TcpSocketListener();
			listener_.StartListening(OnConnection, IPAddress.Loopback, port);
		}

		public void Stop()
		{
			listener_.Dispose();
		}

		/// <summary>The reply to one request's body.</summary>
		public string Answer(string request)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(request);
			string client = doc.DocumentElement["client"].InnerText;
			string application = doc.DocumentElement["application"].InnerText;

			string file = Path.Combine(folder_, client + ".xml");
			if (client == "" || Path.GetFileName(file) != client + ".xml" || !File.Exists(file))
				return Error(application, "Unknown client '" + client + "'");

			XmlDocument config = new XmlDocument();
			config.XmlResolver = null;
			config.Load(file);
			XmlElement found = config.DocumentElement.Name == application ? config.DocumentElement : config.DocumentElement[application];
			if (found == null)
				return Error(application, "No " + application + " for client '" + client + "'");
			return found.OuterXml;
		}

		private static string Error(string application, string text)
		{
			return "<" + application + "><configserver error=\"" + SecurityElement.Escape(text) + "\"/></" + application + ">";
		}

		private void OnConnection(TcpSocket socket)
		{
			try
			{
				ByteArray header = socket.Read(VTSLinkHeader.HeaderSize, Timeout);
				ByteArray body = socket.Read(VTSLinkHeader.MessageLength(header), Timeout);
				string reply;
				try
				{
					reply = Answer(Encoding.ASCII.GetString(body.Bytes, 0, body.Count));
				}
				catch (Exception e)
				{
					reply = Error("config", "Bad request: " + e.Message);
				}
				socket.Write(new ByteArray(Encoding.ASCII.GetBytes(VTSLinkHeader.AttachHeader(reply))), Timeout);
			}
			finally
			{
				socket.Dispose();
			}
		}

		public static void Main(string[] args)
		{
			ConfigService service = new ConfigService(args.Length > 1 ? args[1] : ".");
			service.Start(args.Length > 0 ? Int32.Parse(args[0]) : 21011);
			Console.WriteLine("Configuration service stand-in on 127.0.0.1:{0}, files in {1}", service.Port, Path.GetFullPath(service.folder_));
			Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
