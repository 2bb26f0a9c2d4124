/*
 * Base class for markers that stamp a mark onto pages of the PDF open in Stamper; a subclass
 * supplies the mark's size and its drawing. The mark is rendered once into a one-page PDF in
 * memory, and those bytes are cached and imported as a template on each run. For each chosen page,
 * the layout turns the page's actual box and the mark size into a transform. The layout's
 * MarkOnPage chooses the pages, and EmbeddingLayer chooses over or under the existing content.
 */
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing.Drawing2D;

using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
    public abstract class Marker : SinglePdfManipulator<MarkOption>
    {
        protected abstract Rectangle ElementSize { get; }

        /// <summary>
        /// To draw a mark on PDF page.
        /// </summary>
        /// <param name="writer">The PdfWriter which is opened</param>
        /// <param name="document">The Document which is opend for editing its content</param>
        protected abstract void DrawMark(PdfWriter writer, Document document);

        protected Marker()
            : base()
        {
        }

        private SellanexLayout Layout
        {
            get { return Option.Layout;  }
        }

        private const int MemoryStreamCapacity = 1024 * 100;
        
        private Rectangle _elementSize;
        private byte[] _markPageData;

        /// <summary>
        /// _elementSize is captured together with the cached bytes, so ElementSize is read once per
        /// instance, while every call still builds a fresh reader and imported page from those
        /// bytes.
        /// </summary>
        private PdfImportedPage GetMarkPage()
        {
            if (_markPageData == null)
            {
                _elementSize = ElementSize;

                var stream = new MemoryStream();
                var document = new Document(_elementSize, 0, 0, 0, 0);
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                document.Open();

                DrawMark(writer, document);
                document.Close();

                // Here, must copy the memory array out
                _markPageData = stream.ToArray();
                stream.Close();
            }

            var reader = new PdfReader(_markPageData);
            var page = Stamper.GetImportedPage(reader, 1);

            return page;
        }
        
        protected override void Manipulate()
        {
            int count = Stamper.Reader.NumberOfPages;
            PdfImportedPage markPage = GetMarkPage();

            
            var markOn = Option.Layout.MarkOnPage;
            // A plain Stamper instance, or a FirstPage layout, marks only page one.
            if ( GetType() == typeof(Stamper) || markOn == MarkOnPage.FirstPage)
            {
                count = 1;
            }
            // EvenPages on a 5-page file gives start 2 and step 2, which marks pages 2 and 4; any
            // value besides AllPages, FirstPage and EvenPages starts at 1 with step 2, which marks
            // 1, 3 and 5.
            int start = markOn == MarkOnPage.EvenPages ? 2 : 1;
            int step = markOn == MarkOnPage.AllPages || markOn == MarkOnPage.FirstPage ? 1 : 2;

            for (int i = start; i <= count; i+= step)
            {
                PdfContentByte content = Layout.EmbeddingLayer == MarkEmbeddingLayer.Overlay ? Stamper.GetOverContent(i) : Stamper.GetUnderContent(i);
                var actualBox = SharpHelper.GetActualPageSize(Stamper.Reader, i);
                var matrix = Layout.PerformLayoutOnPdfPage(actualBox, _elementSize);
                // The six matrix elements are the a b c d e f of the PDF content matrix, so the
                // template drawn at 0,0 lands where the layout placed it.
                content.ConcatCtm(matrix.Elements[0], matrix.Elements[1], matrix.Elements[2], matrix.Elements[3], matrix.Elements[4], matrix.Elements[5]);
                content.AddTemplate(markPage, 0, 0);
            }
        }
    }
}
