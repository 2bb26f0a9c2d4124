using System;

using MonoMac.AppKit;
using RenmeRia.HtmlControls;
using MonoMac.WebKit;
using RenmeRia;

namespace RenmeRia.Controllers.settings
{
    /// <summary>
    /// Title-bar button strip; only the close button is bound, so the maximize and minimize events
    /// are never raised from here.
    /// </summary>
    public class WindowButtons : MouseDragArea
    {
        public WindowButtons(DomElement bound) : base (bound) {
        }

        public event EventHandler MaximizeButtonClicked;
        public event EventHandler CloseButtonClicked;
        public event EventHandler MinimizeButtonClicked;

        private Button close;

        protected override void HandlePostBind(DomDocument document) {
            close.Click += CloseButtonClickEventHandler;
        }

        private void HandleMinimizeClick(object sender, ControlEventHandlerArgs e) {
            if (MinimizeButtonClicked != null)
                MinimizeButtonClicked(bound, System.EventArgs.Empty);
        }

        private void HandleMaximizeClick(object sender, ControlEventHandlerArgs e) {
            if (MaximizeButtonClicked != null)
                MaximizeButtonClicked(bound, System.EventArgs.Empty);
        }

        private void CloseButtonClickEventHandler(object sender, ControlEventHandlerArgs e) {
            if (CloseButtonClicked != null)
                CloseButtonClicked(bound, System.EventArgs.Empty);
        }

        protected override void Bind(DomDocument document) {
            base.Bind (document);
            // Binding fails unless the skin has a Button named close inside this element.
            close = AddRequiredField<Button>(document, bound, "Button", "close");
            HandlePostBind (document);
        }
    }
}
