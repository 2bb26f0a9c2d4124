/*
 * Specializes the SimpleActor flow for one source and one destination file. PreProcess checks the
 * item, creates the destination, reads the source and opens a stamper over both. ClosePdf releases
 * all three and clears the fields.
 */
using iTextSharp.text.pdf;
using System.IO;

namespace BatchPDFCommand.Core
{
	public class SinglePdfManipulator<TOptionType> : SimpleActor<DestinationItem, TOptionType>
		where TOptionType : BaseOption
	{
		protected FileStream DestFileStream;
		protected PdfStamper Stamper;

		protected override void NullfyObjects()
		{
			base.NullfyObjects();
			DestFileStream = null;
			Stamper = null;
		}

		protected virtual void OpenStamper()
		{
			Stamper = new PdfStamper(Reader, DestFileStream);
		}

		protected override void PreProcess()
		{
			Helper.VerifyItem(WorkItem.Source, ref WorkItem.Destination);
			DestFileStream = File.Create(WorkItem.Destination);
			ReadPdf();
			// OpenStamper needs Reader and DestFileStream already set; PdfSigner overrides only
			// this step.
			OpenStamper();
		}

		protected override void ClosePdf()
		{
			SharpHelper.ClosePdf(Stamper, DestFileStream, Reader, null);
			NullfyObjects();
		}
	}
}
