/*
 * Names the merged output file; PdfMerger strips any .pdf suffix and then adds it back.
 */
namespace BatchPDFCommand.Core
{
	public class MergeOption : BaseOption
	{
		public string FileName;
	}
}
