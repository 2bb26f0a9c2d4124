using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia
{
    public static class ControlExtensions
    {
        /// <summary>The owner's own AddRequiredField.</summary>
        public static TControl AddRequiredField<TControl>(Control owner, DomDocument document, DomElement bound, string type, string name) where TControl : Control
        {
            return owner.AddRequiredField<TControl>(document, bound, type, name);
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
