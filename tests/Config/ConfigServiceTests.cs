using System;
using System.IO;
using System.Net.Sockets;
using System.Xml;
using Galsabex.Payments.Stubs;
using Galsabex.Payments.VTS.R100.ClientConfiguration;
using Xunit;

namespace Galsabex.Payments.Tests.Config
{
	public class ConfigServiceTests : IDisposable
	{
		const string Lane = "<poslib-config><vts><host>127.0.0.1</host><port>21000</port></vts><dialogs><scaling>1</scaling></dialogs><default-printer type=\"FilePrinter\"><printtofile>r.txt</printtofile></default-printer></poslib-config>";

		string folder_ = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		ConfigService service_;

		public ConfigServiceTests()
		{
			Directory.CreateDirectory(folder_);
			File.WriteAllText(Path.Combine(folder_, "LANE01.xml"), "<client>" + Lane + "<other/></client>");
			service_ = new ConfigService(folder_);
			service_.Start(0);
		}

		public void Dispose()
		{
			service_.Stop();
			Directory.Delete(folder_, true);
		}

		[Fact]
		public void ReaderFetchesTheClientsElement()
		{
			ClientConfigurationReader reader = new ClientConfigurationReader("127.0.0.1", service_.Port);
			Assert.Equal(Lane, reader.ReadApplicationConfig("LANE01", "poslib-config"));

			XmlDocument unknown = new XmlDocument();
			unknown.LoadXml(reader.ReadApplicationConfig("LANE99", "poslib-config"));
			Assert.Equal("poslib-config", unknown.DocumentElement.Name);
			Assert.Equal("Unknown client 'LANE99'", unknown.DocumentElement["configserver"].GetAttribute("error"));
			unknown.LoadXml(reader.ReadApplicationConfig("LANE01", "absent"));
			Assert.NotNull(unknown.DocumentElement["configserver"]);
		}

		[Fact]
		public void ReaderThrowsWithNoService()
		{
			int port = service_.Port;
			service_.Stop();
			Assert.ThrowsAny<SocketException>(() => new ClientConfigurationReader("127.0.0.1", port).ReadApplicationConfig("LANE01", "poslib-config"));
			service_.Start(0);
		}
	}
}
