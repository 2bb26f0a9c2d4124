/*
 * Wraps a DOM text area element as a control. Bind registers captured "change" and "input"
 * listeners whose redirects raise the OnChange and OnInput events with the control in the
 * arguments. It also ensures the element's first child is a text node and blocks the context menu.
 * SetValue and GetValue write and read the value through script that runs synchronously on the
 * main thread, finding the element by Id.
 */
using System;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using MonoMac.Foundation;
using Utilities;

namespace RenmeRia.Controllers.index
{
    public class TextArea : Control
    {
        /// <summary>
        /// Redirect objects created once in the constructor and registered as listeners in Bind.
        /// </summary>
        DomEventRedirect change;
        DomEventRedirect input;
        public TextArea(DomElement bound)
            : base(bound)
        {
            change = new DomEventRedirect(HandleOnChange);
            input = new DomEventRedirect(HandleOnInput);
        }

        public event EventHandler OnChange;
        public event EventHandler OnInput;

        /// <summary>
        /// Passes the DOM sender through unchanged; the control itself travels in
        /// ControlEventHandlerArgs.
        /// </summary>
        void HandleOnChange(object sender, EventArgs e)
        {
            if (OnChange != null)
                OnChange(sender, new ControlEventHandlerArgs(this));
        }

        void HandleOnInput(object sender, EventArgs e)
        {
            if (OnInput != null)
                OnInput(sender, new ControlEventHandlerArgs(this));
        }

        /// <summary>
        /// Leaves an existing leading text node alone. Otherwise, later on the main thread, it
        /// appends an empty text node or swaps it in for the current first child. Any failure there
        /// is ignored.
        /// </summary>
        protected void AddTextNode(DomDocument document)
        {
            if (bound.FirstChild is DomText)
                return;
            Bound.BeginInvokeOnMainThread(delegate
                {
                    try
                    {
                        DomText textNode = document.CreateTextNode("");
                        if (Bound.FirstChild == null)
                            Bound.AppendChild(textNode);
                        else
                            Bound.ReplaceChild(textNode, Bound.FirstChild);
                    }
                    catch { }
                });
        }
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            HandlePostBind(document);
            AddTextNode(document);
            // The third argument registers the listener in the capture phase.
            this.bound.AddEventListener("change", change, true);
            this.bound.AddEventListener("input", input, true);
            // Returning false from the handler suppresses the context menu.
            bound.SetAttribute("oncontextmenu", "return false;");
        }

        public void SetValue(string val)
        {
            // Runs synchronously on the main thread, so the value is applied when this returns and
            // an editor saved right after loading reads it. A null is written as an empty string.
            bound.InvokeOnMainThread(delegate
            {
                try
                {
                    if (val == null)
                        val = "";
                    HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "value", val);
                }
                catch (Exception)
                {
                    SystemOutput.WriteLine("Error setting TextArea text");
                }
            });
        }
        public string GetValue()
        {
            string val = "";
            // Blocks until the script read finishes, so val is set before the return; if the read
            // throws, "" is returned.
            bound.InvokeOnMainThread(delegate
                {
                    try
                    {
                        val = HtmlUtils.GetStringAttributeValueJSByID(bound, Id, "value");
                    }
                    catch { }
                });
            return val;
        }
    }
}
