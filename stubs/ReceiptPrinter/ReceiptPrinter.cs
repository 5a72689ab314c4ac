// Stands in for a serial receipt printer (such as an Epson TM-T88) on the far end of the cable. It
// holds the master side of a pseudo-terminal pair; the slave device (DevicePath, e.g. /dev/pts/3) is
// the port a client opens, through the kernel32 comm stand-in for a COM name
// (KERNEL32COMM_COM1=/dev/pts/3). The text it is sent is appended to a file. The status command it
// is configured with is answered with the status values while online, and with the masked bits
// flipped while Offline. The cut command is counted and written to the file as a cut line.
//   Usage: ReceiptPrinter.exe file [statusCommand masks values [cutCommand]]
//   (hex, e.g. receipts.txt 100401 08 00 0A0A0A0A0A1B6D). It prints the device path, then reads
//   "offline" and "online" lines from its input until the input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Galsabex.Payments.Core;

namespace Galsabex.Payments.Stubs
{
	public class ReceiptPrinter : IDisposable
	{
		public const string CutLine = "\n-------- cut --------\n";

		private const int O_RDWR = 2, O_NOCTTY = 0x100;
		private const short POLLIN = 1;

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
		[DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
		[DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
		[DllImport("libc")] private static extern int ptsname_r(int fd, StringBuilder name, IntPtr length);
		[DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
		[DllImport("libc")] private static extern int close(int fd);
		[DllImport("libc")] private static extern int poll([In, Out] PollFd[] fds, UIntPtr count, int timeout);
		[DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

		private readonly int master_, slave_;
		private readonly string file_;
		private readonly byte[] status_, values_, masks_, cut_;
		private readonly List<byte> pending_ = new List<byte>();
		private readonly Thread reader_;
		private volatile bool stop_, offline_;
		private int cuts_;

		public ReceiptPrinter(string file, string statusCommand, string masks, string values, string cutCommand)
		{
			file_ = file;
			if (!string.IsNullOrEmpty(statusCommand))
			{
				status_ = ByteArray.Parse(statusCommand).Bytes;
				masks_ = ByteArray.Parse(masks).Bytes;
				values_ = ByteArray.Parse(values).Bytes;
			}
			cut_ = ByteArray.Parse(cutCommand).Bytes;

			StringBuilder name = new StringBuilder(128);
			master_ = posix_openpt(O_RDWR | O_NOCTTY);
			if (master_ < 0 || grantpt(master_) != 0 || unlockpt(master_) != 0 || ptsname_r(master_, name, (IntPtr)name.Capacity) != 0)
			{
				throw new IOException("No pseudo-terminal: " + Marshal.GetLastWin32Error());
			}
			DevicePath = name.ToString();
			// Holding the slave open keeps the master usable while no client has the port.
			slave_ = open(DevicePath, O_RDWR | O_NOCTTY);

			reader_ = new Thread(Run);
			reader_.IsBackground = true;
			reader_.Start();
		}

		/// <summary>The printer's serial port, the slave device of the pair.</summary>
		public string DevicePath { get; private set; }

		public bool Offline
		{
			get { return offline_; }
			set { offline_ = value; }
		}

		public int Cuts
		{
			get { return Volatile.Read(ref cuts_); }
		}

		public void Dispose()
		{
			if (stop_)
			{
				return;
			}
			stop_ = true;
			reader_.Join();
			close(slave_);
			close(master_);
		}

		private void Run()
		{
			byte[] buffer = new byte[4096];
			PollFd[] fds = { new PollFd { fd = master_, events = POLLIN } };

			while (!stop_)
			{
				fds[0].revents = 0;
				int ready = poll(fds, (UIntPtr)1, 100);
				if (ready > 0 && (fds[0].revents & POLLIN) != 0)
				{
					int count = (int)read(master_, buffer, (IntPtr)buffer.Length);
					for (int i = 0; i < count; i++)
					{
						pending_.Add(buffer[i]);
					}
					Take(false);
				}
				else if (ready == 0)
				{
					Take(true);
				}
			}
		}

		// Answers the status commands and notes the cuts in what has arrived; the bytes before them
		// are text. A tail that may begin a command waits for more until the line goes quiet.
		private void Take(bool quiet)
		{
			int at;
			byte[] command;

			while ((command = FirstCommand(out at)) != null)
			{
				Record(at);
				pending_.RemoveRange(0, command.Length);
				if (command == status_)
				{
					byte[] reply = new byte[values_.Length];
					for (int i = 0; i < reply.Length; i++)
					{
						reply[i] = (byte)(offline_ ? values_[i] ^ masks_[i] : values_[i]);
					}
					write(master_, reply, (IntPtr)reply.Length);
				}
				else
				{
					File.AppendAllText(file_, CutLine, Encoding.ASCII);
					Interlocked.Increment(ref cuts_);
				}
			}

			int keep = 0;
			for (int length = pending_.Count; !quiet && keep == 0 && length > 0; length--)
			{
				if (StartsAt(cut_, pending_.Count - length, length) || StartsAt(status_, pending_.Count - length, length))
				{
					keep = length;
				}
			}
			Record(pending_.Count - keep);
		}

		private byte[] FirstCommand(out int at)
		{
			for (at = 0; at < pending_.Count; at++)
			{
				if (StartsAt(status_, at, status_ == null ? 0 : status_.Length))
				{
					return status_;
				}
				if (StartsAt(cut_, at, cut_.Length))
				{
					return cut_;
				}
			}
			return null;
		}

		// Whether the first length bytes of command are in pending_ at start.
		private bool StartsAt(byte[] command, int start, int length)
		{
			if (command == null || length == 0 || length > command.Length || start + length > pending_.Count)
			{
				return false;
			}
			for (int i = 0; i < length; i++)
			{
				if (pending_[start + i] != command[i])
				{
					return false;
				}
			}
			return true;
		}

		// Appends the first count pending bytes to the file as text.
		private void Record(int count)
		{
			if (count > 0)
			{
				using (FileStream stream = new FileStream(file_, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
				{
					stream.Write(pending_.GetRange(0, count).ToArray(), 0, count);
				}
				pending_.RemoveRange(0, count);
			}
		}

		public static int Main(string[] args)
		{
			if (args.Length != 1 && args.Length != 4 && args.Length != 5)
			{
				Console.Error.WriteLine("Usage: ReceiptPrinter.exe file [statusCommand masks values [cutCommand]]");
				return 2;
			}
			string cut = args.Length == 5 ? args[4] : "0A0A0A0A0A1B6D";
			using (ReceiptPrinter printer = args.Length == 1 ? new ReceiptPrinter(args[0], null, null, null, cut)
				: new ReceiptPrinter(args[0], args[1], args[2], args[3], cut))
			{
				Console.WriteLine(printer.DevicePath);
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					printer.Offline = line.Trim() == "offline" || (printer.Offline && line.Trim() != "online");
				}
			}
			return 0;
		}
	}
}
