/*
 * Wraps the main window body. Bind attaches a header, a contents panel and a corner-resize
 * control, then HandlePostBind hands the header to GlobalUIController and relays its close,
 * maximize and minimize clicks as this control's own events. The news button and contents
 * visibility calls go straight to the contents panel. The relayed events use the bound DomElement
 * as sender, not this object.
 */
namespace RenmeRia.Controllers.index {
    using System;
    using MonoMac.Foundation;
    using MonoMac.WebKit;
    using RenmeRia;
    using RenmeRia.HtmlControls;
    using WindowCornerResize = RenmeRia.Controllers.modal.WindowCornerResize;
    
    
    public class MainWindowBody : Control {
        
        private WindowHeader windowHeader;
        
        private WindowContentsPanel insideBorder;
        
        private WindowCornerResize cornerResize;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Generated code")]
public MainWindowBody(DomElement bound) : 
                base(bound) {
        }

        /// <summary>
        /// Like the other two window events, it is raised with the bound DomElement as sender and
        /// EventArgs.Empty, so the header's own sender and args are not passed on.
        /// </summary>
        public event EventHandler MaximizeButtonClicked;
        
        public event EventHandler CloseButtonClicked;
        
        public event EventHandler MinimizeButtonClicked;
        
        /// <summary>
        /// Passes the request straight to the contents panel with a single flag.
        /// </summary>
        public void SetNewsButtonVisible(bool newsButtonVisible) {
            this.insideBorder.SetNewsButtonVisible(newsButtonVisible);
        }
        
        public void SetContentsVisible(bool visible) {
            this.insideBorder.SetContentsVisible(visible);
        }
        
        /// <summary>
        /// Needs windowHeader set by Bind, so it must run after the fields are bound. The header
        /// goes to GlobalUIController before any click handler is attached. Unlike MainTabControl,
        /// nothing is removed before adding, so a second call would subscribe each handler twice.
        /// </summary>
        protected override void HandlePostBind(DomDocument document) {
            GlobalUIController.Instance.SetMainWindowHeader(this.windowHeader);
            this.windowHeader.CloseButtonClicked += new EventHandler(this.CloseButtonClickEventHandler);
            this.windowHeader.MaximizeButtonClicked += new EventHandler(this.HandleMaximizeClick);
            this.windowHeader.MinimizeButtonClicked += new EventHandler(this.HandleMinimizeClick);
        }
        
        /// <summary>
        /// Drops the header's sender and args, and does nothing when there are no subscribers.
        /// </summary>
        private void HandleMinimizeClick(object sender, System.EventArgs e) {
            if ((this.MinimizeButtonClicked != null)) {
                this.MinimizeButtonClicked(this.bound, System.EventArgs.Empty);
            }
        }
        
        private void HandleMaximizeClick(object sender, System.EventArgs e) {
            if ((this.MaximizeButtonClicked != null)) {
                this.MaximizeButtonClicked(this.bound, System.EventArgs.Empty);
            }
        }
        
        private void CloseButtonClickEventHandler(object sender, System.EventArgs e) {
            if ((this.CloseButtonClicked != null)) {
                this.CloseButtonClicked(this.bound, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Binds the header, the contents panel and the corner resize in that order, then calls
        /// HandlePostBind, which depends on the header being set.
        /// </summary>
        protected override void Bind(DomDocument document) {
            base.Bind(document);
            this.windowHeader = this.AddRequiredField<WindowHeader>(document, this.bound, "WindowHeader", "windowHeader");
            this.insideBorder = this.AddRequiredField<WindowContentsPanel>(document, this.bound, "WindowContentsPanel", "insideBorder");
            this.cornerResize = this.AddRequiredField<WindowCornerResize>(document, this.bound, "WindowCornerResize", "cornerResize");
            this.HandlePostBind(document);
        }
    }
}
