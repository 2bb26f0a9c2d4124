using MonoMac.WebKit;

using RenmeRia.HtmlControls;
using IxreRia;

namespace RenmeRia
{
    public class ButtonWithLabel : Button
    {
        Label text;

        public ButtonWithLabel(DomElement bound)
            : base(bound)
        {
        }

        /// <summary>
        /// Called when the control is bound to the DOM.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void Bind(DomDocument document)
        {
            // The label is bound before the base button binding, unlike the other controls here.
            text = AddRequiredField<Label>(document, bound, "Label", "text");

            base.Bind(document);
        }
    }
}
