/*
 * A Panel subclass whose Bind also does nothing, so it adds no binding behaviour.
 */
using MonoMac.WebKit;
// ReSharper disable once CheckNamespace

namespace RenmeRia.HtmlControls
{
    public class StackPanel : Panel
    {

        public StackPanel(DomElement bound)
            : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
        }
    }
}
