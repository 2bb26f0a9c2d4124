/*
 * A container control whose Bind does nothing, so binding adds no behaviour to the element.
 */
using MonoMac.WebKit;

// ReSharper disable once CheckNamespace
namespace RenmeRia.HtmlControls
{
    public class Panel : Control
    {

        public Panel(DomElement bound)
            : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
        }
    }
}
