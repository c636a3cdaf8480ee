using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace TACLibrary
{
	/// <summary>
	/// Application log: lines go to %APPDATA%\TACViewer\log.txt and to Trace.
	/// </summary>
	public static class Logger
	{
		private static readonly object _lock = new object();

		private static readonly string _logFilePath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TACViewer", "log.txt");

		public static void Log(string message)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t" + message;
			Trace.WriteLine(line);
			lock (_lock)
			{
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(_logFilePath));
					File.AppendAllText(_logFilePath, line + Environment.NewLine);
				}
				catch (Exception ex)
				{
					// Logging must never break the caller; Trace still has the line.
					Trace.WriteLine("Unable to write the log file: " + ex.Message);
				}
			}
		}

		public static void LogException(Exception ex)
		{
			Log(ex.ToString());
		}
	}
}
