// Stand-in for the viewer SDK's message log, written from the add-in's calls: each line goes to
// the console and to the log file, flushed so that the file can be read while the add-in runs.
namespace com.nordenia.tool.message
{
	using System;
	using System.IO;

	public static class Message
	{
		private static readonly object sync = new object();
		private static StreamWriter logFile = null;

		public static void setLogFile(StreamWriter writer)
		{
			lock (sync)
			{
				logFile = writer;
			}
		}

		public static StreamWriter getLogFile()
		{
			return logFile;
		}

		public static void WriteLine(string line)
		{
			lock (sync)
			{
				Console.WriteLine(line);
				if (logFile != null)
				{
					logFile.WriteLine(line);
					logFile.Flush();
				}
			}
		}
	}
}
