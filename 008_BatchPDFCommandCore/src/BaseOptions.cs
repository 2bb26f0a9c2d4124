using System.Collections.Generic;
using CommandLine;

namespace BatchPDFCommand.Core
{
	/// <summary>
	/// The command-line options every PDF verb shares: what to read and where to write.
	/// </summary>
	public abstract class BaseOptions
	{
		/// <summary>
		/// The options of the verb being run; actors and Helper read the output settings here.
		/// </summary>
		public static BaseOptions CurrentOptions { get; set; }

		/// <summary>
		/// The kind of file searched for in the input folders.
		/// </summary>
		public virtual FileFormat SourceFormat
		{
			get { return FileFormat.PdfFiles; }
		}

		[Option('i', "input", Required = true, MetaValue = "FILES OR FOLDERS", HelpText = "The input files and/or folders. Folders are searched with their sub-folders")]
		public IEnumerable<string> InputFilesOrFolders { get; set; }

		[Option('o', "output", Required = true, MetaValue = "FOLDER", HelpText = "The output folder")]
		public string OutputFolder { get; set; }

		[Option("overwrite", Required = false, Default = false, HelpText = "If present, overwrite existing output files. Default to not: a number is added to the file name")]
		public bool OverwriteExistingFile { get; set; }

		[Option("mirror", Required = false, Default = false, HelpText = "If present, mirror the folder structure of the input folders in the output folder")]
		public bool MirrorSourceFolderStructure { get; set; }

		[Option("prefix", Required = false, Default = "", HelpText = "The prefix of the output file names")]
		public string OutputFileNamePrefix { get; set; }

		[Option("suffix", Required = false, Default = "", HelpText = "The suffix of the output file names")]
		public string OutputFileNameSuffix { get; set; }

		/// <summary>
		/// Makes the work item for a file found under rootDirectory (or named directly).
		/// </summary>
		public abstract ActionItem GetActionItem(string filePath, string rootDirectory);
	}
}
