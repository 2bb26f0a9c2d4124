/*
 * Binds the window's close button from the DOM and relays its clicks as CloseButtonClicked, with
 * the bound container element as sender rather than the button. WindowHeader subscribes to these
 * events.
 */
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using System;

namespace RenmeRia.Controllers.advanced
{
    public class WindowButtons : MouseDragArea
    {
        /// <summary>
        /// Null until Bind assigns it, so HandlePostBind cannot run earlier.
        /// </summary>
        private Button close;

        public event EventHandler MaximizeButtonClicked;

        public event EventHandler CloseButtonClicked;

        public event EventHandler MinimizeButtonClicked;

        public WindowButtons(DomElement bound) : base(bound)
        {

        }

        protected override void HandlePostBind(DomDocument document)
        {
            close.Click += CloseButtonClickEventHandler;
        }

        private void HandleMinimizeClick(object sender, ControlEventHandlerArgs e)
        {
            if (MinimizeButtonClicked != null)
            {
                MinimizeButtonClicked.Invoke(bound, EventArgs.Empty);
            }
        }
        private void HandleMaximizeClick(object sender, ControlEventHandlerArgs e)
        {
            if (MaximizeButtonClicked != null)
            {
                MaximizeButtonClicked.Invoke(bound, EventArgs.Empty);
            }
        }
        private void CloseButtonClickEventHandler(object sender, ControlEventHandlerArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked.Invoke(bound, EventArgs.Empty);
            }
        }
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            this.close = AddRequiredField<Button>(document,  bound, "Button", "close");

            // Must follow AddRequiredField, because it subscribes to the button that lookup
            // returns.
            HandlePostBind(document);
        }
    }
}
