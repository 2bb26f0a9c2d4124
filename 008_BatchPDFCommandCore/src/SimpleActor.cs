/*
 * Template for actors that handle one PDF per item. Work verifies the source, then runs
 * PreProcess, Manipulate, ClosePdf and PostProcess in that order, and closes again in finally. The
 * base hooks do nothing, so Reader is set only if a subclass calls ReadPdf.
 */
using iTextSharp.text.pdf;

namespace BatchPDFCommand.Core
{
	public class SimpleActor<TItemType, TOptionType> : Actor<TItemType, TOptionType>
		where TItemType : ActionItem
		where TOptionType : BaseOption
	{
		protected PdfReader Reader;

		protected virtual void NullfyObjects()
		{
			Reader = null;
		}

		protected virtual void ReadPdf(string fileName)
		{
			Reader = SharpHelper.GetPdfReader(fileName);
		}

		protected void ReadPdf()
		{
			ReadPdf(WorkItem.Source);
		}

		protected virtual void PreProcess() { }

		protected virtual void Manipulate() { }

		protected virtual void PostProcess() { }

		protected virtual void ClosePdf()
		{
			SharpHelper.ClosePdf(Reader, null);
		}

		protected override void Work()
		{
			Helper.VerifyFile(WorkItem.Source);
			NullfyObjects();
			try
			{
				PreProcess();
				Manipulate();
				// The PDFs are closed and the fields cleared before PostProcess, so PostProcess
				// sees finished output.
				ClosePdf();
				NullfyObjects();
				PostProcess();
			}
			finally
			{
				// Errors while closing are only logged, so an exception thrown above is not
				// replaced.
				try
				{
					ClosePdf();
				}
				catch (System.Exception exception)
				{
					Logger.ErrorException("Error when close item " + WorkItem.Source, exception);
				}
			}
		}
	}
}
