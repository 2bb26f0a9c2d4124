/*
 * Small System.IO wrappers that create a directory only when it is absent and list the names,
 * without extensions, of files in one directory that match a search pattern.
 */
using System.Collections.Generic;
using System.IO;

namespace Utilities
{
	public static class DirectoryHelper
	{
		public static void CreateDirectoryIfNotExists(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		public static List<string> GetFileNamesWithoutExtensions(string directoryPath, string searchPattern)
		{
			var fileNames = new List<string>();
			string[] filePaths = Directory.GetFiles(directoryPath, searchPattern);
			foreach (string filePath in filePaths)
			{
				// Only the last extension is dropped, so "a.b.txt" becomes "a.b".
				string fileName = Path.GetFileNameWithoutExtension(filePath);
				fileNames.Add(fileName);
			}

			return fileNames;
		}
	}
}
