/*
 * Keeps an integer in the value attribute of the bound element, read and written through HtmlUtils
 * by element id, and forwards the DOM change event as OnChange.
 */
using System;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
    public class HiddenInput : Control
    {
        DomEventRedirect _OnChange;

        public event EventHandler OnChange;
        public HiddenInput(DomElement bound)
            : base(bound)
        {
            // Created in the constructor and held in a field so Bind can register the same
            // redirect as the listener.
            _OnChange = new DomEventRedirect(OnChangeEventHandler);
        }

        public int Value
        {
            get
            {
                int val = 0;
                try
                {
                    // Any failure, from the lookup or from int.Parse on text such as "" or "abc",
                    // leaves val at 0.
                    val = int.Parse(HtmlUtils.GetStringAttributeValueJSByID(bound, Id, "value"));
                }
                catch
                {
                    // do nothing, it just doesn't exist yet or something weird happened
                }
                return val;
            }
            set
            {
                HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "value", value.ToString());
            }
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            // The third argument true registers the listener for the capture phase.
            bound.AddEventListener("change", _OnChange, true);
            HandlePostBind(document);
        }

        private void OnChangeEventHandler(object sender, EventArgs e)
        {
            if (OnChange != null)
                OnChange(this, EventArgs.Empty);
        }
    }
}
