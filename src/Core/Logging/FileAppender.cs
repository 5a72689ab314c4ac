/*
 * Appends formatted events to one text file per day, named from the prefix and the date of
 * CurrentTime, in a directory created at construction if missing. InternalAppend compares that
 * day's path with the open one. When they differ, it closes the old writer, purges aged files,
 * opens the new file for appending and writes the optional initial message once per opened file. A
 * write failure drops the writer and clears the path, so the next event reopens the file. Close
 * deregisters first, then flushes and closes the writer.
 */
using System;
using System.IO;
using System.Reflection;

namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// Appender that writes to the file system.
	/// </summary>
	public class FileAppender : AppenderBase
	{
		public FileAppender(string directory, string name)
		{
			directory_ = Path.GetFullPath(directory);
			name_ = name;
			// By default, files whose name date is 30 or more days before CurrentTime are deleted
			// at each file change.
			maxAge_ = 30;
			initialMessage_ = null;
			if (!Directory.Exists(directory_))
			{
				Directory.CreateDirectory(directory_);
			}
		}

		public FileAppender(string directory, string name, string initialMessage)
		{
			directory_ = Path.GetFullPath(directory);
			name_ = name;
			maxAge_ = 30;
			initialMessage_ = initialMessage;
			if (!Directory.Exists(directory_))
			{
				Directory.CreateDirectory(directory_);
			}
		}

		public FileAppender(string directory, string name, int maxAge)
		{
			directory_ = Path.GetFullPath(directory);
			name_ = name;
			maxAge_ = maxAge;
			initialMessage_ = null;
			if (!Directory.Exists(directory_))
			{
				Directory.CreateDirectory(directory_);
			}
		}

		public FileAppender(string directory, string name, int maxAge, string initialMessage)
		{
			directory_ = Path.GetFullPath(directory);
			name_ = name;
			maxAge_ = maxAge;
			initialMessage_ = initialMessage;
			if (!Directory.Exists(directory_))
			{
				Directory.CreateDirectory(directory_);
			}
		}

		/// <summary>
		/// Each step has its own guard, so a failing flush still lets the close run and no
		/// exception leaves the finalizer.
		/// </summary>
		~FileAppender()
		{
			if (writer_ != null)
			{
				try
				{
					writer_.Flush();
				}
				catch
				{}

				try
				{
					writer_.Close();
				}
				catch
				{}
			}
		}

		public static Version EntryAssemblyVersion
		{
			get
			{
				// Returns 0.0 when there is no entry assembly or reading its name throws.
				Version version = new Version(0, 0);

				try
				{
					Assembly assembly = Assembly.GetEntryAssembly();
					if (assembly != null)
					{
						version = assembly.GetName().Version;	
					}
				}
				catch
				{}

				return version;
			}
		}

		public override void Open()
		{
			base.Open ();
		}

		public override void Close()
		{
			// Deregistering before closing stops the event manager from handing this appender
			// events after its writer is gone.
			base.Close ();
			if (writer_ != null)
			{
				writer_.Flush();
				writer_.Close();
				writer_ = null;
			}
			// An empty path makes the next append take the reopen branch, so the appender works
			// again after a later Open.
			currentPath_ = "";
		}

		public override void Append(Event theEvent)
		{
			this.InternalAppend(theEvent.TimeStamp, formatter_.Format(theEvent));
		}

		public override void Append(SimpleEvent theEvent)
		{
			this.InternalAppend(theEvent.TimeStamp, formatter_.Format(theEvent));
		}

		private void InternalAppend(DateTime timeStamp, string line)
		{
			// The file is chosen by CurrentTime, not by the event's timestamp, so an event stamped
			// before midnight but written after it lands in the new day's file.
			string newPath = this.LogFilePath(this.CurrentTime);
            try
            {
                if (newPath != currentPath_)
                {
                    if (writer_ != null)
                        writer_.Close();

                    // Purging runs only on a path change, so it happens once per rollover or
                    // reopen, not on every event.
                    this.PurgeFiles(maxAge_);
                    writer_ = File.AppendText(newPath);
                    currentPath_ = newPath;
                    // Resetting here makes the initial message head each newly opened file.
                    initialMessageLogged_ = false;
                }

                if (initialMessage_ != null && !initialMessageLogged_)
                {
                    // The message uses the triggering event's timestamp, so it carries the same
                    // time as the line that follows it.
                    Event theEvent = new Event(timeStamp, EventType.Operation, EventLevel.Info, "Galsabex.Payments.Core.Logging.FileAppender", String.Format("<<{0}>>", initialMessage_));
                    writer_.WriteLine(formatter_.Format(theEvent));
                    initialMessageLogged_ = true;
                }

                writer_.WriteLine(line);
                // Flushing after every line keeps the file current if the process ends without
                // Close.
                writer_.Flush();
            }
            catch
            {
                // Clearing the path makes the next append close nothing and reopen the file from
                // scratch.
                currentPath_ = "";
                // The failed writer is closed, so its file handle is not left open.
                try
                {
                    if (writer_ != null)
                        writer_.Close();
                }
                catch
                {}
                writer_ = null;
            }
		}

		public void PurgeFiles(int maxAge)
		{
			try
			{
				string[] names = Directory.GetFiles(directory_, name_ + "_*.txt");
				foreach (string name in names)
				{
					try
					{
						if (name.IndexOf(name_) >= 0)
						{
							string fileName = Path.GetFileName(name);
							int start = name_.Length + 1;
							// The ten characters after the prefix and underscore hold the
							// yyyy-MM-dd date that LogFilePath writes; a name that does not parse
							// throws and is skipped by the inner catch.
							string dateString = fileName.Substring(start, 10);
							DateTime dateTime = Convert.ToDateTime(dateString);
							TimeSpan ts = this.CurrentTime - dateTime;
							// With maxAge 30, a file dated exactly 30 days before CurrentTime's
							// date is deleted, and one 29 days and some hours old is kept. A
							// negative maxAge deletes every matching file.
							if (maxAge < 0 || ts.Days >= maxAge)
							{
								File.Delete(name);
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public DateTime CurrentTime
		{
			get
			{
				return DateTime.Now.Add(timeDelta_);
			}
			set
			{
				// Only the offset from the clock is stored, so CurrentTime keeps advancing after
				// being set; setting it to the next midnight makes the next append roll over.
				timeDelta_ = value - DateTime.Now;
			}
		}

		public string LogFilePath(DateTime date)
		{
			// The prefix, underscore and date layout here is what PurgeFiles matches and parses
			// back.
			return directory_ + "\\" + name_ + "_" + date.ToString("yyyy-MM-dd") + ".txt";
		}

        /// <summary>
        /// Every FileAppender formats with the default SimpleFormatter; no constructor takes
        /// another.
        /// </summary>
        private SimpleFormatter formatter_ = new SimpleFormatter();

		/// <summary>
		/// The actual directory.
		/// </summary>
		private string directory_;

		/// <summary>
		/// The name prefix used for all the files.
		/// </summary>
		private string name_;

		/// <summary>
		/// Current file path.
		/// </summary>
		private string currentPath_ = "";

		/// <summary>
		/// Current stream.
		/// </summary>
		private StreamWriter writer_;

		/// <summary>
		/// Max age of a file.
		/// </summary>
		private int maxAge_;

		/// <summary>
		/// A simple offset from DateTime.Now.
		/// </summary>
		/// <remarks>
		/// Used for testing the file rollover.
		/// </remarks>
		private TimeSpan timeDelta_ = new TimeSpan(0);

        /// <summary>
        /// Message sent when file is first opened on a new day.
        /// </summary>
        private string initialMessage_;

        /// <summary>
        /// True if the initial message has been logged today.
        /// </summary>
        private bool initialMessageLogged_;
	}
}
