/*
 * A track bar control whose Bind is empty, so binding the element attaches no listeners.
 */
using MonoMac.WebKit;

// ReSharper disable once CheckNamespace
namespace RenmeRia.HtmlControls
{
    public class TrackBar : Control
    {
        public TrackBar(DomElement bound)
            : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
        }
    }
}
