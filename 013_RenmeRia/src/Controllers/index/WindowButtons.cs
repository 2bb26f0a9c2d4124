/*
 * Forwards clicks on the close, minimize and maximize buttons as three plain events, passing the
 * bound element as sender so subscribers never see the inner buttons. Bind grabs the buttons by id
 * and then HandlePostBind attaches the click handlers. A click with no subscriber does nothing.
 */
using System;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class WindowButtons : MouseDragArea
    {
        // Button fields
        private Button close;
        private Button minimize;
        private Button maximize;

        public event EventHandler MaximizeButtonClicked;
        public event EventHandler CloseButtonClicked;
        public event EventHandler MinimizeButtonClicked;

        public WindowButtons( DomElement bound ) : base(bound)
        {
        }

        protected override void HandlePostBind(DomDocument document)
        {
            close.Click += CloseButtonClickEventHandler;
            maximize.Click += HandleMaximizeClick;
            minimize.Click += HandleMinimizeClick;
        }

        private void HandleMinimizeClick(object sender, ControlEventHandlerArgs e)
        {
            if (MinimizeButtonClicked != null)
            {
                MinimizeButtonClicked(bound, EventArgs.Empty);
            }
        }

        private void HandleMaximizeClick(object sender, ControlEventHandlerArgs e)
        {
            if (MaximizeButtonClicked != null)
            {
                MaximizeButtonClicked(bound, EventArgs.Empty);
            }
        }

        private void CloseButtonClickEventHandler(object sender, ControlEventHandlerArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(bound, EventArgs.Empty);
            }
        }

        /// <summary>
        /// HandlePostBind must follow the field grabs, because it subscribes to the buttons found
        /// here.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document); 
            close = this.AddRequiredField<Button>(document, bound, "Button", "close");
            minimize = this.AddRequiredField<Button>(document, bound, "Button", "minimize");
            maximize = this.AddRequiredField<Button>(document, bound, "Button", "maximize");
            HandlePostBind(document);
        }
    }
}
