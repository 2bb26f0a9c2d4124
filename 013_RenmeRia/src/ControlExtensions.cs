using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Finds the required element under bound, makes its control and binds it, as a control's
        /// own AddRequiredField does; throws when the element is missing.
        /// </summary>
        public static TControl AddRequiredField<TControl>(Control owner, DomDocument document, DomElement bound, string type, string name) where TControl : Control
        {
            TControl c = HtmlUtils.CreateField<TControl>(document, bound, type, name);
            c.BindControl(document);
            return c;
        }

        /// <summary>
        /// Text without a translation id has no entry in the language files, so it is shown as
        /// it is.
        /// </summary>
        public static string Translate(this string text)
        {
            return text;
        }
    }
}
