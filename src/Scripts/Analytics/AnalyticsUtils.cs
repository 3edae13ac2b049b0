/*
 * Static helpers for the analytics code: party lookups and flattening, file reads and writes that
 * report IOException through a return value or a log line instead of throwing, substring counting,
 * time stamps and ordering of events. The only shared state is a list of log lines. writeToLogs
 * and DebugLog append to it, and writeTo empties it into a text file in the parent of
 * Application.dataPath and then opens that file through the shell. Lines must be added before
 * writeTo runs, because it clears the list after writing.
 */
using System.IO;
using System;
using UnityEngine;
using System.Diagnostics;

namespace RiftAnalytics {
	public static class AnalyticsUtils {
		/// <summary>
		/// Buffer filled by writeToLogs and emptied by writeTo.
		/// </summary>
		private static System.Collections.Generic.List<string> m_asLogs = new System.Collections.Generic.List<string>();
		private enum eErrorType {
			Default,
			Error,
			Warning
		}

		/// <summary>
		/// Searches the array in order and returns the first entity whose InstanceID matches.
		/// Returns null when nothing matches or the array is empty.
		/// </summary>
		public static PartyCharacterData getEntity(string _sInstanceID, PartyCharacterData[] _aoEntities) {
			foreach(PartyCharacterData o in _aoEntities) {
				if(_sInstanceID == o.InstanceID) {
					return o;
				}
			} // foreach

			return null;
		} // getEntity

		/// <summary>
		/// Lists each party member and then that member's saved followers. Members get an empty
		/// parent ID and followers get their owner's InstanceID. Example: members A (followers F1,
		/// F2) and B give [A, F1, F2, B].
		/// </summary>
		public static AdventurerStat[] teamToAdventurerStats(System.Collections.Generic.List<PartyCharacterData> _aoEntities) {
			System.Collections.Generic.List<AdventurerStat> l = new System.Collections.Generic.List<AdventurerStat>();
			for(int i = 0; i < _aoEntities.Count; i++) {
				PartyCharacterData o = _aoEntities[i];
				l.Add(new AdventurerStat(o, ""));

				for(int j = 0; j < o.m_aoSavedFollowers.Count; j++) {
					PartyCharacterData o2 = o.m_aoSavedFollowers[j];
					l.Add(new AdventurerStat(o2, o.InstanceID));
				} // for
			} // for

			return l.ToArray();
		}

		/// <summary>
		/// Deletes only the files directly in the folder, not subfolders. Keeps going after a
		/// failed deletion but returns false if any deletion threw IOException.
		/// </summary>
		public static bool deleteAllFilesFromDirectory(string _sPath) {
			string[] aoFiles = Directory.GetFiles(_sPath);
			bool bReturn = true;

			foreach (string filePath in aoFiles) {
				try {
					File.Delete(filePath);
					Console.WriteLine($"File '{filePath}' deleted.");
				} catch (IOException ex) {
					bReturn = false;
					Console.WriteLine($"Failed to delete file '{filePath}': {ex.Message}");
				}
			} // foreach

			return bReturn;
		} // deleteAllFilesFromDirectory

		/// <summary>
		/// Returns an empty string when reading throws IOException, so callers can't tell a failed
		/// read from an empty file.
		/// </summary>
		public static string getTextFromFile(string _sPath) {
			try {
				return File.ReadAllText(_sPath);
			} catch (IOException e) {
				UnityEngine.Debug.Log("An error occurred while reading the file:");
				UnityEngine.Debug.Log(e.Message);
				return "";
			}
		} // getTextFromFile

		public static bool writeTextToFile(string _sText, string _sPath) {
			try {
				// FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other
				// handles read or write while this one is open. WriteLine adds a newline after the
				// text.
				using (StreamWriter writer = new StreamWriter(new FileStream(_sPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))) {
					writer.WriteLine(_sText);
				}

				UnityEngine.Debug.Log(string.Format("Succesfully write to {0}", _sPath));

				return true;
			} catch (IOException e) { // most likely that the file is already opened.
				UnityEngine.Debug.Log(string.Format("File {0} is already opened and cannot be modified.", _sPath));
				return false;
			}
		} // writeTextToFile

		/// <summary>
		/// Renames by moving the file within its own folder, so _sNewName is a file name rather
		/// than a path. An IOException is only printed, and the caller gets no result.
		/// </summary>
		public static void changeFileName(string _sFilePath, string _sNewName) {
			try {
        string sDirectoryPath = Path.GetDirectoryName(_sFilePath);
        // Combine the directory path and the new file name
        sDirectoryPath = Path.Combine(sDirectoryPath, _sNewName);
        // Move the file to the new path with the new name
        File.Move(_sFilePath, sDirectoryPath);
        Console.WriteLine("File renamed successfully.");
      } catch (IOException e) {
        Console.WriteLine("An error occurred while renaming the file:");
        Console.WriteLine(e.Message);
      }
		} // changeFileName

		public static int numberOfAppearances(string _sWord, string _sText) {
			int iCount = 0;

			// Counts non-overlapping matches, because each search resumes after the end of the
			// previous match. Example: "aa" in "aaaa" is found at 0 and 2, which gives 2.
			for (int i = _sText.IndexOf(_sWord); i != -1; i = _sText.IndexOf(_sWord, i + _sWord.Length)) {
				iCount++;
			}

			return iCount;
		} // numberOfAppearances

		public static long getUnixTime() {
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		} // getUnixTime

		/// <summary>
		/// Has the Comparison shape, so it can be passed to List.Sort to order events by ascending
		/// Time.
		/// </summary>
		public static int compareTime(this rift_event _a, rift_event _b) {
			return _a.Time.CompareTo(_b.Time);
		}

		public static string[] GetAllJSONFilesContent(string _sPath) {
			System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>();
			if (!Directory.Exists(_sPath))
				return l.ToArray();

			string[] aoFiles = Directory.GetFiles(_sPath, "*.json");
			// Ordinal sorting makes the returned order depend only on the characters of the file
			// names, not on the culture or the file system's listing order.
			Array.Sort<string>(aoFiles, StringComparer.Ordinal);

			for(int i = 0; i < aoFiles.Length; ++i) {
				string f = aoFiles[i];
				l.Add(File.ReadAllText(f));
			}

			return l.ToArray();
		} // GetAllJSONFilesContent

		private static void DebugLog(string _sText, eErrorType _eType = eErrorType.Default) {
			writeToLogs(_sText);
		}

		public static void writeToLogs(string _sText) {
			m_asLogs.Add(_sText);
		}

		public static void writeTo() {
			// Parent of the Unity data folder; in the editor this is the project root.
			string sDebugFolder = System.IO.Directory.GetParent(Application.dataPath).FullName;
			if (!Directory.Exists(sDebugFolder))
				Directory.CreateDirectory(sDebugFolder);

			string sPath = Path.Combine(sDebugFolder, "testing.txt");
			Utils.writeToFile(m_asLogs, sPath);
			m_asLogs.Clear();
			// Opens the written file with the system's default program for its extension.
			Process.Start(new ProcessStartInfo(sPath) { UseShellExecute = true });
		}
	}
}
