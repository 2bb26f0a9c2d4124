/*
 * Actor that turns one image file into a PDF after Helper.VerifyItem checks the item; only the
 * local destination copy receives any change VerifyItem makes.
 */
namespace BatchPDFCommand.Core
{

	public class ImageConverter : Actor<DestinationItem, BaseOption>
    {
        public ImageConverter()
            : base()
        {
        }

        protected override void Work()
        {
            var imageFilePath = WorkItem.Source;
            var destination = WorkItem.Destination;

            Helper.VerifyItem(imageFilePath, ref destination);
            ImageToPdfConverter.ImageToPdfPage(imageFilePath, destination);
        }
    }
}
