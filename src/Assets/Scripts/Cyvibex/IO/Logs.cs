/*
 * Keeps one append-mode log file per session in a logs folder, prunes old files at startup, and
 * uploads the newest files to the server. The static path and writer are shared by every method.
 * InitLogsWriter must run first: until it opens the writer, WriteToLogFile silently drops lines.
 * UploadLogFiles closes the writer, sends up to three files, then reopens the same file.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Cyvibex.IO
{
	public class Logs
	{
		private static string logFilePath;
		/// <summary>
		/// Null whenever no file is open, which turns WriteToLogFile into a no-op.
		/// </summary>
		private static StreamWriter logFileStream;

		public static void WriteToLogFile(string log, bool flush = false)
		{
			if ((logFileStream != null) && (!string.IsNullOrEmpty(log)))
			{
				logFileStream.WriteLine(log);

				// Flushing every line in developer mode keeps the file current if the app dies, at
				// the cost of more disk writes.
				if (Cyvibex.Common.Settings.DeveloperMode || flush)
				{
					logFileStream.Flush();
				}
			}
		}

		private static void CloseLogFile()
		{
			if (logFileStream != null)
			{
				logFileStream.Close();
			}
			logFileStream = null;
		}

		private static void OpenLogFileForWrite(string fileName)
		{
			if (!string.IsNullOrEmpty(fileName))
			{
				// Opens in append mode, so reopening logFilePath after an upload continues the
				// same file.
				logFileStream = new StreamWriter(fileName, true);
			}
		}
		
		public static void InitLogsWriter()
		{
			// Pruning runs before the new file is created, so the new session's file is never a
			// candidate for deletion.
			RotateLogFiles();

			string logspath = GetLogsPath();
	
			if (!Directory.Exists(logspath))
			{
				Directory.CreateDirectory(logspath);
			}

			DateTime utcTime = DateTime.UtcNow;
			DateTime localTime = DateTime.Now;
			// The zero-padded, largest-unit-first stamp makes an ordinal name sort match
			// chronological order, which the rotation and upload sorts rely on.
			string fileNameTimestampInUTC = utcTime.ToString("yy-MM-dd__HH_mm_ss");
			string bannerLocalTime = localTime.ToString("yyyy-MM-dd  HH:mm:ss");
			
			logFilePath = logspath + "/" + fileNameTimestampInUTC + ".log";
			OpenLogFileForWrite(logFilePath);
			WriteToLogFile("Log start " + fileNameTimestampInUTC + " (local time " + bannerLocalTime + "sec) UTC = " + Cyvibex.Utils.TimeUtils.EpochSecondsFromTime(utcTime).ToString(), false);
		}
		
		private static void RotateLogFiles()
		{
			string logspath = GetLogsPath();
	
			if (Directory.Exists(logspath))
			{				
				string[] files2Delete = Directory.GetFiles(logspath);
				if (files2Delete.Length > 1) // we don't have to delete anything when we have 1 log file or less
				{
					bool notEnoughDiskSpace = Storage.FreeSpace < 100 * (1 << 20) /* 100 MB */;

					// sort by name
					Array.Sort(files2Delete, (string s1, string s2) => {
						return String.Compare(s1, s2);
					});
					
					// first delete all older than last 10
					int lastToDeleteIndex = Math.Max(0, files2Delete.Length - 10);
					if (notEnoughDiskSpace)
					{
						// With under 100 MB free, only the newest 3 files survive this first pass.
						lastToDeleteIndex = Math.Max(0, files2Delete.Length - 3);
					}

					// then delete older than 7 days, but keep the last 3 or 10 in case if log files exceed 2MB
					int lastToDeleteIndexFor7daysCheck = -1;
					DateTime oneWeekAgo = DateTime.UtcNow.AddDays(-7);
					long bytesCount = 0;
					// Only survivors of the count limit are checked: the newest file older than a
					// week marks a cutoff, and younger files' sizes are summed.
					for (int i = lastToDeleteIndex; i < files2Delete.Length; ++i)
					{
						FileInfo fileInfo = new FileInfo(files2Delete[i]);
						if (fileInfo.CreationTimeUtc < oneWeekAgo)
						{
							lastToDeleteIndexFor7daysCheck = i;
						}
						else
						{
							bytesCount += fileInfo.Length;
						}
					}

					const long maxBytes2Have = 2L * (1 << 20) /* 2 MB */;
					notEnoughDiskSpace = notEnoughDiskSpace || (bytesCount > maxBytes2Have);
					// Example: 15 files, plenty of space, under 2 MB, and index 7 older than a
					// week gives max(8, 15-10) = 8, so indices 0 to 7 are deleted.
					lastToDeleteIndex = Math.Max(lastToDeleteIndexFor7daysCheck + 1, files2Delete.Length - (notEnoughDiskSpace ? 3 : 10));
					
					// do delete now
					for (int i = 0; i < lastToDeleteIndex; ++i)
					{
						File.Delete(files2Delete[i]);
					}
				}
			}
		}
		
		public static void UploadLogFiles()
		{
			string logspath = GetLogsPath();
		
			if (Directory.Exists(logspath))
			{
				WriteToLogFile("Flushing Log file due to Logs Upload", true);
				// Flushing and closing first makes the current file's full contents readable by
				// File.ReadAllText below.
				CloseLogFile();

				string[] logFiles = Directory.GetFiles(logspath);
				if (logFiles.Length > 0)
				{
					// sort by name
					Array.Sort(logFiles, (string s1, string s2) => {
							return String.Compare(s1, s2);
					});
					
					const int MAX_FILES_NUMBER = 3;
					int startIndex = Math.Max(0, logFiles.Length - MAX_FILES_NUMBER);
					int iter = logFiles.Length - startIndex;
					int n = 1;
					
					for (int i = startIndex; i < logFiles.Length; ++i)
					{
						// With three files, n=1 is tagged "(oldest)" and n=3 "(latest)"; a single
						// file is tagged only "(oldest)".
						string tag = n == 1 ? "(oldest)" : (n == iter ? "(latest)" : "");
						// Strips the logs directory and one separator, leaving the bare file name.
						string fileName = logFiles[i].Substring(logspath.Length + 1, logFiles[i].Length - logspath.Length - 1);
						global::Consolation.Console.Log log = new global::Consolation.Console.Log { message = "Log File #" + n + " of " + iter + tag + " " + fileName, type = LogType.Log };

						string fileContent = File.ReadAllText(logFiles[i]);
						// An empty newest file is replaced with the console's in-memory lines.
						if (n == iter && string.IsNullOrEmpty(fileContent))
						{
							fileContent = "From Memory...\n" + global::Consolation.Console.getInstance().GetAllLogLines();
						}
						global::Consolation.Console.getInstance().LogToCyvibexServer(log, fileContent, null);
						++n;
					}
				}

				OpenLogFileForWrite(logFilePath);
			}
		}
		
		public static void SendExtendedLog(string logType, string logText)
		{
			if (!string.IsNullOrEmpty(logText))
			{	
				global::Consolation.Console.Log log = new global::Consolation.Console.Log { message = string.IsNullOrEmpty(logType) ? string.Empty : (logType + " Log File"), type = LogType.Log };
				global::Consolation.Console.getInstance().LogToCyvibexServer(log, logText, logType);
			}
		}
		
		private static string GetLogsPath()
		{
			// The feature flag moves logs to the temporary directory.
			return ((Cyvibex.Common.Features.HasFlag("log2TmpDir") ? Storage.tmpDirectory : Storage.directory) + "/logs");
		}
	}
}
