/*
 * Composes a window out of three child controls that Bind looks up inside the bound element: a
 * header, a contents panel and a corner-resize handle. The IEditor operations (Load, Create, Save,
 * IsValid) and GetResult all pass straight through to the contents panel. The header's close
 * button and the panel's dialog button both feed one CloseButtonClicked event. The child fields
 * stay null until Bind has run, so every member that uses them, including subscribing to OnChange,
 * throws NullReferenceException if called earlier.
 */
using System;
using System.Linq;
using MonoMac.WebKit;
using IxreRia;
using IxreRia.Actions;
using WindowCornerResize = RenmeRia.Controllers.modal.WindowCornerResize;

namespace RenmeRia.Controllers.advanced
{
    public class MainWindowBody : HtmlControls.Control, IEditor<ActionListCollection>
    {
        #region Local Data

        private WindowHeader                    windowHeader;
        private WindowContentsPanel             insideAdvancedBorder;
        private WindowCornerResize              cornerResize;
        #endregion

        #region Constructors

        public MainWindowBody(DomElement bound) : base(bound)
        {
        }

        #endregion

        #region Public Events and Properties

        public event EventHandler CloseButtonClicked;

        /// <summary>
        /// Subscriptions are stored on the contents panel, not on this control, so Bind must have
        /// assigned insideAdvancedBorder before anyone subscribes.
        /// </summary>
        public event EventHandler OnChange
        {
            add { this.insideAdvancedBorder.OnChange += value; }
            remove { this.insideAdvancedBorder.OnChange -= value; }
        }
        #endregion

        #region Private event handlers

        /// <summary>
        /// The original sender is passed on unchanged, so handlers receive the header or the panel
        /// as sender, never this body.
        /// </summary>
        private void HandleClose(object sender, EventArgs e)
        {
            if(CloseButtonClicked != null)
            {
                CloseButtonClicked(sender, e);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Runs at the end of Bind, once the fields are assigned; running it a second time would
        /// attach HandleClose twice, and a single click would then raise CloseButtonClicked twice.
        /// </summary>
        protected override void HandlePostBind(DomDocument document)
        {
            windowHeader.CloseButtonClicked            += HandleClose;
            insideAdvancedBorder.DialogBtnClickEvent   += HandleClose;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the result from the advanced forge child.
        /// </summary>
        /// <returns>
        /// The data currently set on the advanced forge child.
        /// </returns>
        public IxreRia.WPFMessageBoxResult GetResult()
        {
            return insideAdvancedBorder.GetResult();
        }

        public void SetWindowHeader(String text)
        {
            windowHeader.SetTitleLabel(text);
        }

        public void Load(ActionListCollection item)
        {
            insideAdvancedBorder.Load(item);
        }

        public ActionListCollection Create()
        {
            return insideAdvancedBorder.Create();
        }

        public ActionListCollection Save()
        {
            return insideAdvancedBorder.Save();
        }

        public bool IsValid()
        {
            return insideAdvancedBorder.IsValid();
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            // The children are looked up only after base binding, and HandlePostBind comes last
            // because it dereferences windowHeader and insideAdvancedBorder.
            windowHeader           = AddRequiredField<WindowHeader>(document, bound, "WindowHeader", "windowHeader");
            insideAdvancedBorder   = AddRequiredField<WindowContentsPanel>(document, bound, "WindowContentsPanel", "insideAdvancedBorder");
            cornerResize           = AddRequiredField<WindowCornerResize>(document, bound, "WindowCornerResize", "cornerResize");
            HandlePostBind(document);
        }

        #endregion

    }
}
