/*
 * Gets the name of the last directory in a path by splitting on the platform's directory
 * separator.
 */
using System;
using System.IO;

namespace Utilities
{
	public static class PathHelper
	{
		public static string GetParentDirectoryName(string filePath)
		{
			string parentDirectory = Path.GetDirectoryName(filePath);
			return GetNameOfLastDirectoryInPath(parentDirectory);
		}

		public static string GetNameOfLastDirectoryInPath(string directoryPath)
		{
			// Only Path.DirectorySeparatorChar is searched: "a\b\c" on Windows gives "c", a path
			// without a separator is returned whole, and a trailing separator yields an empty
			// string.
			int lastDirectorySeparatorIndex = directoryPath.LastIndexOf(Path.DirectorySeparatorChar);
			if (lastDirectorySeparatorIndex < 0)
			{
				return directoryPath;
			}
			return directoryPath.Substring(lastDirectorySeparatorIndex + 1);
		}
	}
}
