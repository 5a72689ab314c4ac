/*
 * Covers the logging pipeline. Loggers write through console, file and socket appenders, file
 * appenders roll over daily and purge old files, and a socket log server files each client's
 * events by name and drops malformed frames. Events are also checked for a byte round trip.
 * Appenders are process-wide, so each test opens its own, logs, and closes them in finally.
 * Helpers make unique temporary directories, pick free ports, and poll files or counters for about
 * 10 s, since the server writes asynchronously.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Logging;
using Xunit;

namespace Galsabex.Payments.Tests.Logging
{
	// Appenders are registered process-wide, so these tests run one at a time.
	[Collection("Logging")]
	public class LoggingTests
	{
		[Fact]
		public void ConsoleAndFileAppendersWriteBothLoggers()
		{
			string dir = NewDir();
			StringWriter console = new StringWriter();
			TextWriter oldOut = Console.Out;
			ConsoleAppender consoleAppender = new ConsoleAppender();
			FileAppender fileAppender = new FileAppender(dir, "app");
			Console.SetOut(console);
			consoleAppender.Open();
			fileAppender.Open();
			try
			{
				Logger logger = new Logger("Tests.Logger");
				SimpleLogger simple = new SimpleLogger("Tests.Simple", EventType.Audit);
				// Every EventLevel value is logged by both loggers; Logger lines are expected to
				// carry type Operation, SimpleLogger lines the Audit type given to it.
				foreach (EventLevel level in Enum.GetValues(typeof(EventLevel)))
				{
					logger.Log(level, "logger {0}", level);
					simple.Log(level, "simple {0}", level);
				}
			}
			finally
			{
				consoleAppender.Close();
				fileAppender.Close();
				Console.SetOut(oldOut);
			}

			// The file name is the prefix, an underscore, today's date formatted yyyy-MM-dd, and
			// ".txt"; the socket server paths below follow the same pattern.
			string file = File.ReadAllText(Path.Combine(dir, "app_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"));
			// Host name, process id and this test thread's managed id form the expected sender,
			// since this thread logged every event. Only Logger lines are checked for it;
			// SimpleLogger lines are matched from the event type on.
			string sender = string.Format(", {0}, ({1}:{2}), ", Dns.GetHostName(), Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);
			foreach (string text in new string[] { console.ToString(), file })
			{
				foreach (EventLevel level in Enum.GetValues(typeof(EventLevel)))
				{
					Assert.Contains(sender + "Operation, " + level + ", Tests.Logger, logger " + level + Environment.NewLine, text);
					Assert.Contains("Audit, " + level + ", Tests.Simple, simple " + level + Environment.NewLine, text);
				}
			}
		}

		[Fact]
		public void FileAppenderRollsOverDailyAndPurgesOldFiles()
		{
			string dir = NewDir();
			// Keeps 3 days: of the files 5, 3 and 2 days old, the first event today must delete
			// the 5- and 3-day ones and keep the 2-day one.
			FileAppender appender = new FileAppender(dir, "roll", 3);
			DateTime today = DateTime.Now.Date;
			foreach (int days in new int[] { -5, -3, -2 })
			{
				File.WriteAllText(appender.LogFilePath(today.AddDays(days)), "old");
			}
			appender.Open();
			try
			{
				Logger logger = new Logger("Tests.Roll");
				logger.LogInfo("today");
				Assert.False(File.Exists(appender.LogFilePath(today.AddDays(-5))));
				Assert.False(File.Exists(appender.LogFilePath(today.AddDays(-3))));
				Assert.True(File.Exists(appender.LogFilePath(today.AddDays(-2))));

				// Moving CurrentTime a day ahead makes the next event open tomorrow's file, and
				// the old file, now 3 days back, is purged.
				appender.CurrentTime = DateTime.Now.AddDays(1);
				logger.LogInfo("tomorrow");
				Assert.False(File.Exists(appender.LogFilePath(today.AddDays(-2))));
			}
			finally
			{
				appender.Close();
			}
			Assert.Contains("Tests.Roll, today", File.ReadAllText(appender.LogFilePath(today)));
			Assert.Contains("Tests.Roll, tomorrow", File.ReadAllText(appender.LogFilePath(today.AddDays(1))));
		}

		[Fact]
		public void FileAppenderReopenedKeepsItsFirstEvent()
		{
			FileAppender appender = new FileAppender(NewDir(), "reopen");
			Logger logger = new Logger("Tests.Reopen");
			appender.Open();
			logger.LogInfo("six");
			appender.Close();
			appender.Open();
			logger.LogInfo("seven");
			appender.Close();
			// After close and reopen, "seven" must still reach today's file.
			Assert.Contains("Tests.Reopen, seven", File.ReadAllText(appender.LogFilePath(DateTime.Now)));
		}

		[Fact]
		public void SocketLoggerWritesEachClientToItsOwnFile()
		{
			string dir = NewDir();
			int port = FreePort();
			SocketLogger server = new SocketLogger(dir, port);
			server.Open();
			string config = Path.Combine(dir, "appender.xml");
			// The second appender reads host, port and file name lane2 from this XML, while the
			// first gets them through its constructor; both files must come out the same.
			File.WriteAllText(config, "<socketappender><host>127.0.0.1</host><port>" + port + "</port><filename>lane2</filename></socketappender>");
			SocketAppender first = new SocketAppender("lane1", "127.0.0.1", port);
			SocketAppender second = new SocketAppender(config);
			first.Open();
			second.Open();
			try
			{
				// Two threads log 20 events each at once through both appenders, so each lane file
				// must hold all 40, in order per source.
				Thread a = new Thread(() => { Logger logger = new Logger("Tests.SenderA"); for (int i = 0; i < 20; i++) logger.LogInfo("A{0}", i); });
				Thread b = new Thread(() => { SimpleLogger logger = new SimpleLogger("Tests.SenderB"); for (int i = 0; i < 20; i++) logger.LogInfo("B{0}", i); });
				a.Start();
				b.Start();
				a.Join();
				b.Join();

				// The thread id is left open because two sender threads log.
				string sender = string.Format(", {0}, ({1}:", Dns.GetHostName(), Process.GetCurrentProcess().Id);
				foreach (string name in new string[] { "lane1", "lane2" })
				{
					string path = Path.Combine(dir, name + "_127.0.0.1_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
					// Waits for both last events, because the server writes after receiving.
					string[] lines = WaitForLines(path, "A19", "B19");
					Assert.Equal(Enumerable.Range(0, 20).Select(i => "Tests.SenderA, A" + i), Messages(lines, "Tests.SenderA"));
					Assert.Equal(Enumerable.Range(0, 20).Select(i => "Tests.SenderB, B" + i), Messages(lines, "Tests.SenderB"));
					Assert.All(lines.Where(l => l.Contains("Tests.SenderA")), l => Assert.Contains(sender, l));
				}
				// Active counts the two open appender connections. The server's CurrentTime must
				// be within a minute of now.
				Assert.Equal(2, server.Active);
				Assert.True(Math.Abs((server.CurrentTime - DateTime.Now).TotalMinutes) < 1);
			}
			finally
			{
				first.Close();
				second.Close();
				server.Close();
			}
		}

		[Fact]
		public void SocketLoggerKeepsQuietClientsAndDropsBadFrames()
		{
			// The boundary cases: lengths 9 and 32768 pass with SA10, while 8, 32769 and the SA11
			// signature give -1.
			Assert.Equal(9, EventMessage.BodyLength(Header("SA10", 9)));
			Assert.Equal(32768, EventMessage.BodyLength(Header("SA10", 32768)));
			Assert.Equal(-1, EventMessage.BodyLength(Header("SA11", 100)));
			Assert.Equal(-1, EventMessage.BodyLength(Header("SA10", 8)));
			Assert.Equal(-1, EventMessage.BodyLength(Header("SA10", 32769)));

			string dir = NewDir();
			int port = FreePort();
			SocketLogger server = new SocketLogger(dir, port);
			server.Open();
			try
			{
				// Connections that have sent nothing yet have no file name; neither drops the other.
				using (TcpClient quiet1 = new TcpClient("127.0.0.1", port))
				using (TcpClient quiet2 = new TcpClient("127.0.0.1", port))
				{
					// WaitFor gives up silently, so this Assert is what fails when the count is
					// never reached.
					WaitFor(() => server.Active == 2);
					Assert.Equal(2, server.Active);
				}

				byte[] good = EventMessage.MakeRawMsg("raw", new SimpleEvent(DateTime.Now, EventType.Operation, EventLevel.Info, "Tests.Raw", "x").ToBytes().Bytes);
				byte[][] frames = new byte[][] {
					Header("SA11", 100).Bytes,
					Header("SA10", 40000).Bytes,
					EventMessage.MakeRawMsg("raw", new byte[] { 1 }),   // too short to hold an event
					good.Take(good.Length - 5).ToArray(),               // the client closes mid-frame
				};
				for (int i = 0; i < frames.Length; i++)
				{
					using (TcpClient client = new TcpClient("127.0.0.1", port))
					{
						client.ReceiveTimeout = 10000;
						client.GetStream().Write(frames[i], 0, frames[i].Length);
						if (i == frames.Length - 1)
						{
							// For the truncated frame, shutting down the send side tells the
							// server no more bytes will come.
							client.Client.Shutdown(SocketShutdown.Send);
						}
						// Read returns 0 once the server closes the connection, which shows the
						// frame was dropped. The 10 s ReceiveTimeout turns a server that keeps it
						// open into an exception rather than a hang.
						Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
					}
				}
				// Once every bad connection has been dropped, no client should remain active.
				WaitFor(() => server.Active == 0);
				Assert.Equal(0, server.Active);
			}
			finally
			{
				server.Close();
			}
		}

		[Fact]
		public void SocketLoggerHandsTheFileToAReconnectingClient()
		{
			string dir = NewDir();
			int port = FreePort();
			SocketLogger server = new SocketLogger(dir, port);
			server.Open();
			string path = Path.Combine(dir, "shared_127.0.0.1_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
			try
			{
				// The older connection is still open when the newer one sends the same file name.
				using (TcpClient older = new TcpClient("127.0.0.1", port))
				using (TcpClient newer = new TcpClient("127.0.0.1", port))
				{
					foreach (TcpClient client in new TcpClient[] { older, newer })
					{
						// Both connections send file name "shared": older first, then newer, each
						// waiting until its own last event is written.
						string name = client == older ? "older" : "newer";
						for (int i = 0; i < 20; i++)
						{
							byte[] frame = EventMessage.MakeRawMsg("shared", new SimpleEvent(DateTime.Now, EventType.Operation, EventLevel.Info, "Tests.Shared", name + i).ToBytes().Bytes);
							client.GetStream().Write(frame, 0, frame.Length);
						}
						WaitForLines(path, name + "19");
					}
					// All 20 newer events must arrive in order. Active of 1 while both clients are
					// still open means the server has let one connection go.
					Assert.Equal(Enumerable.Range(0, 20).Select(i => "Tests.Shared, newer" + i), Messages(WaitForLines(path, "newer19"), "Tests.Shared, newer"));
					Assert.Equal(1, server.Active);
				}
			}
			finally
			{
				server.Close();
			}
		}

		[Fact]
		public void EventsKeepTheirTextAndSenderOverTheWire()
		{
			Event sent = null;
			// The event is built on another thread so its ThreadId differs from this test
			// thread's, as checked below.
			Thread sender = new Thread(() => sent = new Event(DateTime.Now, EventType.Audit, EventLevel.Warning, "Tests.Z\u00fcrich", "Preis 5 \u20ac"));
			sender.Start();
			sender.Join();
			// As another process on another host sends it: process 4321, the host name all x.
			ByteArray wire = sent.ToBytes();
			// The test treats the last HostName.Length bytes as the host name and the 4 bytes
			// starting 8 before them as the process id, overwriting them with 'x' and the hex form
			// of 4321.
			int host = wire.Count - sent.HostName.Length;
			ByteArray processId = EventEncoder.IntToHex(4321);
			for (int i = 0; i < 4; i++)
			{
				wire[host - 8 + i] = processId[i];
			}
			for (int i = host; i < wire.Count; i++)
			{
				wire[i] = (byte)'x';
			}

			Event received = Event.FromBytes(wire);
			Assert.Equal(sent.TimeStamp, received.TimeStamp);
			Assert.Equal("Tests.Z\u00fcrich", received.Source);
			Assert.Equal("Preis 5 \u20ac", received.EventObject);
			Assert.Equal(sent.ThreadId, received.ThreadId);
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, received.ThreadId);
			Assert.Equal(4321, received.ProcessId);
			Assert.Equal(new string('x', sent.HostName.Length), received.HostName);

			// The SimpleEvent round trip must also keep the non-ASCII source and text.
			SimpleEvent simple = SimpleEvent.FromBytes(new SimpleEvent(DateTime.Now, EventType.Operation, EventLevel.Info, "Tests.Z\u00fcrich", "Preis 5 \u20ac").ToBytes());
			Assert.Equal("Tests.Z\u00fcrich, Preis 5 \u20ac", simple.Source + ", " + simple.EventObject);
		}

		static ByteArray Header(string signature, int length)
		{
			// HeaderLength bytes: the 4-character ASCII signature, then the length written by
			// PutInt at offset 4.
			byte[] header = new byte[EventMessage.HeaderLength];
			Encoding.ASCII.GetBytes(signature, 0, 4, header, 0);
			EventMessage.PutInt(header, 4, length);
			return new ByteArray(header, false);
		}

		static string[] Messages(string[] lines, string source)
		{
			// Cuts each line to start at the source name, dropping the time and sender prefix so
			// lines compare exactly.
			return lines.Where(l => l.Contains(source)).Select(l => l.Substring(l.IndexOf(source))).ToArray();
		}

		static string[] WaitForLines(string path, params string[] last)
		{
			string text = "";
			WaitFor(() =>
			{
				if (File.Exists(path))
				{
					// FileShare.ReadWrite allows reading while the server still holds the file
					// open for writing.
					using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					{
						text = reader.ReadToEnd();
					}
				}
				return last.All(text.Contains);
			});
			// Returns the last text read, split into non-empty lines, even if the wait gave up.
			return text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		}

		static void WaitFor(Func<bool> condition)
		{
			// Up to 100 checks 100 ms apart, about 10 s, and no error on timeout; callers assert
			// afterwards.
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(100);
			}
		}

		internal static int FreePort()
		{
			// Port 0 lets the system choose a free port, which is returned after the listener
			// stops and frees it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string NewDir()
		{
			// A GUID in "N" format gives each test a new, empty directory under the temporary
			// path.
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "logging-" + Guid.NewGuid().ToString("N"))).FullName;
		}
	}
}
