/*
 * Options for a marker: the layout that places the mark, and the element to draw, read as an Image
 * or a Text by the subclasses.
 */
namespace BatchPDFCommand.Core
{
	public class MarkOption : BaseOption
    {
        public SellanexLayout Layout;
        public object Element;

        public MarkOption()
            : base()
        {
        }
    }
}
