/*
 * Appends formatted, level-filtered log lines to a file that the protected constructor opens, so
 * instances come from subclasses. Each message is encoded as UTF-8, then written and flushed under
 * a lock. Logging returns false instead of throwing when the message is null or empty, its level
 * is above the configured one, the logger is disposed, or the write fails. Dispose closes the
 * stream and clears it, so later calls return false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace appupdatercommon.helpers
{
	public class Logger : IDisposable
	{
		private readonly string logName;
		private readonly ErrorLevel level;
		private FileStream file;
		private readonly UTF8Encoding utf8;

		protected Logger(string name, string logFolder, ErrorLevel logLevel, bool timeStamped)
		{
			logName = name;
			// No byte order mark is emitted, and invalid characters are replaced rather than
			// throwing.
			utf8 = new UTF8Encoding(false, false);
			level = logLevel;

			Directory.CreateDirectory(logFolder);

			string path;
			if (timeStamped)
			{
				// The timestamp goes down to ten-thousandths of a second, so each construction
				// gets its own file, with hyphens instead of colons to keep the name valid.
				path = Path.Combine(logFolder, string.Format(logName + ".{0}.log", DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-ffff")));
			}
			else {

				path = Path.Combine(logFolder, logName + ".log");
			}
			// Append creates the file if absent, otherwise continues after existing content.
			file = new FileStream(path, FileMode.Append, System.IO.FileAccess.Write);
			Log(ErrorLevel.INFO, "***************************** Logging configured for PID " + Process.GetCurrentProcess().Id);
		}

		public void Dispose()
		{
			try
			{
				if (file != null)
				{
					file.Close();
				}
				file = null;
			}
			catch { }
		}

		public bool Error(string message)
		{
			return Log(ErrorLevel.ERROR, message);
		}

		public bool Warning(string message)
		{
			return Log(ErrorLevel.WARNING, message);
		}

		public bool Info(string message)
		{
			return Log(ErrorLevel.INFO, message);
		}

		public bool Debug(string message)
		{
			return Log(ErrorLevel.DEBUG, message);
		}

		private bool Log(ErrorLevel msgLevel, string message)
		{
			if (string.IsNullOrEmpty(message))
			{
				return false;
			}

			if (msgLevel > level)
			{
				return false;
			}

			if (file == null)
			{
				return false;
			}

			try
			{
				string line = string.Format("({0})({1}) {2} - {3} -- {4}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
					Thread.CurrentThread.Name, logName, msgLevel, message);

				byte[] bytes = utf8.GetBytes(line);

				// The lock stops concurrent callers interleaving bytes of different lines.
				lock (this)
				{
					file.Write(bytes, 0, bytes.Length);
					file.Flush();
				}

				return true;

			}
			catch
			{
			}
			return false;
		}
	}
}
