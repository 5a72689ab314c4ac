/*
 * Runs ServerAgent against a ConfigService that serves client settings from files in a temporary
 * folder, with each test getting a new instance, folder and service on a free port. The tests
 * check that a known client gets its own settings, that an unknown client falls back to 'Default',
 * and that a pos.config file can point ServerAgent at the service.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Galsabex.Payments.Stubs;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Xunit;

namespace Galsabex.Payments.Tests.Config
{
	/// <summary>
	/// ServerAgent is static and sets up the static DialogManager, hence its collection.
	/// </summary>
	[Collection("DialogManager")]
	public class ConfigServiceTests : IDisposable
	{
		/// <summary>
		/// The client's settings, with a FilePrinter writing to r.txt, so a FilePrinter as
		/// DefaultPrinter shows that these settings were used.
		/// </summary>
		const string Lane = "<poslib-config><vts><host>127.0.0.1</host><port>21000</port></vts><dialogs><scaling>1</scaling></dialogs><default-printer type=\"FilePrinter\"><printtofile>r.txt</printtofile></default-printer></poslib-config>";

		string folder_ = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		ConfigService service_;

		public ConfigServiceTests()
		{
			Directory.CreateDirectory(folder_);
			// The settings sit inside a <client> root next to an unrelated <other/> element.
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
		public void InitialiseAsksTheServiceThenDefault()
		{
			ServerAgent.Initialise("127.0.0.1", service_.Port, "LANE01");
			Assert.IsType<FilePrinter>(ServerAgent.DefaultPrinter);
			ServerAgent.Finalise();

			// Neither LANE99.xml nor Default.xml exists yet, so the error names 'Default', not
			// 'LANE99'.
			ApplicationException error = Assert.Throws<ApplicationException>(() => ServerAgent.Initialise("127.0.0.1", service_.Port, "LANE99"));
			Assert.Equal("Unable to retrieve configuration for 'Default' POS Lib client. Unknown client 'Default'", error.Message);

			File.WriteAllText(Path.Combine(folder_, "Default.xml"), "<poslib-config><vts><host>127.0.0.1</host><port>21000</port></vts></poslib-config>");
			ServerAgent.Initialise("127.0.0.1", service_.Port, "LANE99");
			Assert.IsType<NullPrinter>(ServerAgent.DefaultPrinter);
			ServerAgent.Finalise();
		}

		[Fact]
		public void ConfigFileCanPointAtTheService()
		{
			string file = Path.Combine(folder_, "pos.config");
			File.WriteAllText(file, "<pos><remote-config><host>127.0.0.1</host><port>" + service_.Port + "</port><client>LANE01</client></remote-config></pos>");
			ServerAgent.Initialise(file);
			Assert.IsType<FilePrinter>(ServerAgent.DefaultPrinter);
			ServerAgent.Finalise();

			// With the service stopped the connection fails, and the SocketException comes back
			// wrapped as the ApplicationException's inner exception.
			service_.Stop();
			ApplicationException error = Assert.Throws<ApplicationException>(() => ServerAgent.Initialise(file));
			Assert.IsType<SocketException>(error.InnerException);
			// Restarted so that Dispose stops a running service, as it does after the other test.
			service_.Start(0);
		}
	}
}
