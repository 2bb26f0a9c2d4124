using System;
using System.IO;
using System.Linq;

namespace BatchPDFCommand.Core
{
    /// <summary>
    /// Burst PDF splits a long page PDF into multiple PFD files containing a subset of
    /// the total number of pages.
    /// </summary>
    public class PdfBurster : SimpleActor<DestinationItem, BurstOption>
    {
        private readonly string _outputFolderSuffix = ".Bursted";

        /// <summary>
        /// Constructors a new PDF Burster.
        /// </summary>
        public PdfBurster() { }

        protected override void Manipulate()
        {
            iTextSharp.text.pdf.PdfCopy copy = null;
            iTextSharp.text.Document document = null;
            FileStream fs = null;

            // Determine the output folder
            var directory = Path.GetDirectoryName(WorkItem.Destination);
            var filenameWOext = Path.GetFileNameWithoutExtension(WorkItem.Source);
            // The timestamp begins with a dot, giving e.g. "Report.Bursted.2024.03.07.09.05.02/",
            // so repeated runs write to different folders.
            var outFolder = Path.Combine(directory, filenameWOext + _outputFolderSuffix + Helper.TimeStamp + Helper.DirectorySeparator);

            // Create the output folder
            Directory.CreateDirectory(outFolder);

            // Determine the file name prefix each of the output files will have
            var filenamePrefix = filenameWOext + " - ";

            // The whole file is read into memory, so the reader does not keep the source file
            // open.
            var contents = File.ReadAllBytes(WorkItem.Source);

            Reader = new iTextSharp.text.pdf.PdfReader(contents);

            try
            {
                var step = Option.Step;
                var totalPages = Reader.NumberOfPages;
                // This is the digit count of the number of output files, so names sort in order.
                // For example, 250 pages at step 10 give 25 files, 2 digits, "Report - 01.pdf". A
                // step of 0 or less never finishes.
                var totalDigits = (int)Math.Floor(Math.Log10(Math.Ceiling((double)totalPages / step))) + 1;
                var numberFormat = "D" + totalDigits;

                int start = 1;
                int count = 1;
                while (start <= totalPages)
                {
                    // The last group can be shorter; for example, 25 pages at step 10 give pages
                    // 21 to 25.
                    var end = Math.Min(start + step - 1, totalPages);
                    var fileName = filenamePrefix + 
                        count.ToString(numberFormat) + ".pdf";
                    var filePath = Path.Combine(outFolder, fileName);

                    fs = File.Create(filePath);
                    // Each output uses the first page of its group, with rotation, as its page
                    // size.
                    document = new iTextSharp.text.Document(Reader.GetPageSizeWithRotation(start));
                    copy = new iTextSharp.text.pdf.PdfCopy(document, fs);
                    document.Open();

                    // Extract and copy one segment of the pages into the new document
                    PdfPageRearranger.AddPages(Reader, copy, start, end);

                    // Save and release the obtained resources
                    SharpHelper.ClosePdf(document, copy, fs, null, null);

                    start += step;
                    count++;
                }

            }
            finally
            {
                // Make sure the streams are closed/disposed if there's an error.
                try
                {
                    // This runs on both success and error and also closes the reader; the trailing
                    // true is passed through.
                    SharpHelper.ClosePdf(document, copy, fs, Reader, null, true);
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Unable to close document", ex);
                }
            }
        }
    }
}
