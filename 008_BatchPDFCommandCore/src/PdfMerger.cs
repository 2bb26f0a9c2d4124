/*
 * Concatenates a series of PDFs into one output file and carries their bookmarks along, shifting
 * each bookmark's page by the number of pages already written. Prepare picks a free output name
 * and opens the file stream. The first Work call builds the Document and PdfCopy, and every Work
 * call appends all pages of its source and collects that source's adjusted bookmarks. Finish
 * attaches the collected outlines and closes everything. PdfPageRearranger holds the static
 * helpers that copy page ranges and filter and renumber bookmark trees.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.util;

namespace BatchPDFCommand.Core
{
	public class PdfMerger : Actor<ActionItem, MergeOption>
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private FileStream _outputStream;
		private PdfCopy _copyCat;
		private Document _document;
		/// <summary>
		/// Top-level bookmark nodes gathered from all sources, already renumbered to their pages in
		/// the merged output.
		/// </summary>
		private IList<INullValueDictionary<string, object>> _bookmarks;
		/// <summary>
		/// Pages written so far; this is the offset applied to the next source's bookmarks.
		/// </summary>
		private int _totalNumOfPages;

		protected override void Prepare()
		{
			base.Prepare();
			string defaultFileName = Option.FileName;
			// Example: FileName "report.PDF" is cut to "report", so the output becomes
			// "report.pdf" in the output folder.
			if (defaultFileName.EndsWith(".pdf", System.StringComparison.InvariantCultureIgnoreCase))
			{
				defaultFileName = defaultFileName.Substring(0, defaultFileName.Length - ".pdf".Length);
			}
			string fileName = defaultFileName;
			string fileFullName = Path.Combine(BaseOptions.CurrentOptions.OutputFolder, defaultFileName + ".pdf");
			if (!BaseOptions.CurrentOptions.OverwriteExistingFile)
			{
				// Without overwrite, numbered names are tried starting at 2: report.pdf, then
				// report2.pdf, report3.pdf, until a name is not taken.
				int index = 2;
				while (File.Exists(fileFullName))
				{
					defaultFileName = fileName + index;
					fileFullName = Path.Combine(BaseOptions.CurrentOptions.OutputFolder, defaultFileName + ".pdf");
					index++;
				}
			}
			Directory.CreateDirectory(BaseOptions.CurrentOptions.OutputFolder);
			_outputStream = File.Create(fileFullName);
			_bookmarks = new List<INullValueDictionary<string, object>>();
			_totalNumOfPages = 0;
		}

		protected override void Work()
		{
			Helper.VerifyFile(WorkItem.Source);
			// The document and copier are created on the first item only, and every later item
			// reuses them.
			if (_copyCat == null)
			{
				_document = new Document();
				_copyCat = new PdfCopy(_document, _outputStream);
				_document.Open();
			}
			MergePDF();
		}

		private void MergePDF()
		{
			PdfReader reader = null;
			try
			{
				reader = SharpHelper.GetPdfReader(WorkItem.Source);
				// Pages are copied before bookmarks are read, so a bookmark failure is only logged
				// and the pages stay in the output.
				int count = AddPages(reader);
				try
				{
					INullValueDictionary<string, string> destinations = PdfPageRearranger.GetNamedDestinations(reader);
					IList<INullValueDictionary<string, object>> bookmarks = SimpleBookmark.GetBookmark(reader);
					// from=1 and to=count keep bookmarks that point inside this source. The offset
					// moves them: page 3 of the second source, after a 10-page first source,
					// becomes page 13.
					IList<INullValueDictionary<string, object>> newList = PdfPageRearranger.ProcessBookmarks(bookmarks, destinations, 1, count, _totalNumOfPages);
					if (newList != null && newList.Count > 0)
					{
						foreach (INullValueDictionary<string, object> item in newList)
						{
							_bookmarks.Add(item);
						}
					}
				}
				catch (System.Exception ex)
				{
					_logger.ErrorException(ex.Message, ex);
				}
				// The offset grows even when the bookmark step failed, so later sources still line
				// up with their pages.
				_totalNumOfPages += count;
			}
			finally
			{
				SharpHelper.ClosePdf(reader, null);
			}
		}

		private int AddPages(PdfReader reader)
		{
			PdfPageRearranger.AddPages(reader, _copyCat, 1, reader.NumberOfPages);
			return reader.NumberOfPages;
		}

		protected override void Finish()
		{
			// Outlines are set only when at least one bookmark was collected, and before closing,
			// which writes the file.
			if (_copyCat != null && _bookmarks != null && _bookmarks.Count > 0)
			{
				_copyCat.Outlines = _bookmarks;
			}
			SharpHelper.ClosePdf(_document, _copyCat, _outputStream);
			// Clearing the fields lets the next Prepare and first Work start a fresh merge.
			_outputStream = null;
			_copyCat = null;
			_document = null;
			_bookmarks = null;
		}
	}
	
	#region PdfPageRearranger

	internal static class PdfPageRearranger
	{
		/// <summary>
		/// Returns the bookmark's explicit Page string; when that key is absent, it looks up the
		/// Named key in destinations. Returns null when the node has neither key.
		/// </summary>
		private static string GetPageString(INullValueDictionary<string, object> map, INullValueDictionary<string, string> destinations)
		{
			string pageStr = map.ContainsKey("Page") ? (string)map["Page"] : null;
			string namedStr = map.ContainsKey("Named") ? (string)map["Named"] : null;
			if (pageStr == null && namedStr != null)
			{
				pageStr = destinations[namedStr];
			}
			return pageStr;
		}

		/// <summary>
		/// Page strings hold a number followed by a destination spec, such as "5 XYZ 0 792 0". The
		/// method returns 5 and cuts page to " XYZ 0 792 0", keeping the leading space so the spec
		/// can be rejoined after a new number. Empty or unparsable input gives 0; a string with no
		/// space is parsed whole and only trimmed.
		/// </summary>
		private static int GetPageNo(ref string page)
		{
			int pageNumber = 0;
			if (!string.IsNullOrEmpty(page))
			{
				page = page.Trim();
				int spaceAt = page.IndexOf(' ');
				if (spaceAt < 0)
				{
					int.TryParse(page, out pageNumber);
				}
				else
				{
					int.TryParse(page.Substring(0, spaceAt), out pageNumber);
					page = page.Substring(spaceAt);
				}
			}
			return pageNumber;
		}

		/// <summary>
		/// A node is kept when it has no Action, when its action is not GoTo, when no page string
		/// is found, or when the page number lies within from..to. Page 0 from a failed parse falls
		/// outside any range that starts at 1.
		/// </summary>
		private static bool CheckHit(INullValueDictionary<string, object> map, INullValueDictionary<string, string> destinations, int from, int to)
		{
			const string keyAction = "Action";
			if (!map.ContainsKey(keyAction))
			{
				return true;
			}
			bool hit = true;
			if ("GoTo".Equals(map[keyAction]))
			{
				string page = GetPageString(map, destinations);
				if (page != null)
				{
					int pageNumber = GetPageNo(ref page);
					if (pageNumber < from || pageNumber > to)
					{
						hit = false;
					}
				}
			}
			return hit;
		}

		public static INullValueDictionary<string, string> GetNamedDestinations(PdfReader reader)
		{
			// The false and true calls read the two places a PDF can keep named destinations; both
			// results are merged into one map.
			INullValueDictionary<string, string> names = iTextSharp.text.pdf.SimpleNamedDestination.GetNamedDestination(reader, false);
			INullValueDictionary<string, string> names2 = iTextSharp.text.pdf.SimpleNamedDestination.GetNamedDestination(reader, true);
			foreach (KeyValuePair<string, string> entry in names2)
			{
				names.Add(entry.Key, entry.Value);
			}
			return names;
		}

		/// <summary>
		/// Rewrites Page as the shifted number plus the remaining spec, and drops Named so the node
		/// no longer refers to the source's named destinations. Nodes whose page parses to 0 are
		/// left untouched.
		/// </summary>
		private static void ShiftBookmarkNode(ref INullValueDictionary<string, object> node, INullValueDictionary<string, string> destinations, int shiftOffset)
		{
			string pageStr = GetPageString(node, destinations);
			int pageNo = GetPageNo(ref pageStr);
			if (pageNo == 0)
			{
				return;
			}
			pageNo += shiftOffset;
			node["Page"] = pageNo + pageStr;
			node.Remove("Named");
		}

		/// <summary>
		/// Walks one level of the tree in place, processing each node's Kids first. A node out of
		/// range is removed and its already processed children are spliced into its slot, which
		/// moves them up one level; move keeps index aligned. Example: with [A,B,C], where B is out
		/// of range with kids [B1,B2], the list becomes [A,B1,B2,C] and move becomes 1, so i=2
		/// reads index 3, which is C. The same list object is returned.
		/// </summary>
		public static IList<INullValueDictionary<string, object>> ProcessBookmarks(IList<INullValueDictionary<string, object>> list, INullValueDictionary<string, string> destinations, int from, int to, int shiftOffset)
		{
			if (list == null)
			{
				return null;
			}
			int move = 0;
			for (int i = 0, count = list.Count; i < count; i++)
			{
				int index = i + move;
				INullValueDictionary<string, object> node = list[index];
				bool hit = CheckHit(node, destinations, from, to);
				IList<INullValueDictionary<string, object>> kids = node.ContainsKey("Kids") ? (IList<INullValueDictionary<string, object>>)node["Kids"] : null;
				if (kids != null)
				{
					node["Kids"] = ProcessBookmarks(kids, destinations, from, to, shiftOffset);
				}
				if (!hit)
				{
					list.RemoveAt(index);
					move--;
					if (kids != null && kids.Count > 0)
					{
						int insertPoint = index;
						foreach (INullValueDictionary<string, object> item in kids)
						{
							list.Insert(insertPoint, item);
							insertPoint++;
						}
						move += kids.Count;
					}
				}
				else
				{
					ShiftBookmarkNode(ref node, destinations, shiftOffset);
				}
			}
			return list;
		}

		public static void AddPages(PdfReader reader, PdfCopy writer)
		{
			AddPages(reader, writer, 1, reader.NumberOfPages);
		}

		/// <summary>
		/// Copies pages from..to inclusive, in either direction. From 5 to 3 adds pages 5, 4 and 3;
		/// from equal to to adds that single page.
		/// </summary>
		public static void AddPages(PdfReader reader, PdfCopy writer, int from, int to)
		{
			int step = from <= to ? 1 : -1;
			int currentPage = from - step;
			while (currentPage != to)
			{
				int i = currentPage + step;
				PdfImportedPage page = writer.GetImportedPage(reader, i);
				writer.AddPage(page);
				currentPage += step;
			}
		}
	}

	#endregion PdfPageRearranger
}
