/*
 * Switches the window body between a notice asking the user to connect a device and the functional
 * contents, so one of the two is visible, and passes the news button's visibility through to the
 * functional contents.
 */
using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class WindowContentsPanel : CustomPanel
    {
        #region "Designer-defined HTML controls"

        private WindowsContentsNotice noticeConnectDevice;

        private WindowsContentsFunctional functionalWindowContents;

        #endregion

        public WindowContentsPanel(DomElement bound) : base(bound)
        {
        }

        public void SetNewsButtonVisible(bool newsButtonVisible)
        {
            functionalWindowContents.SetNewsButtonVisible(newsButtonVisible);
        }

        /// <summary>
        /// true shows the functional contents and hides the notice, and false does the reverse.
        /// </summary>
        public void SetContentsVisible(bool visible)
        {
            noticeConnectDevice.IsVisible = !visible;
            functionalWindowContents.IsVisible = visible;
        }

        protected override void HandlePostBind(DomDocument document)
        {
        }

        #region "Bind and grab fields"

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            noticeConnectDevice = this.AddRequiredField<WindowsContentsNotice>(document, bound, "WindowsContentsNotice", "noticeConnectDevice");
            functionalWindowContents = this.AddRequiredField<WindowsContentsFunctional>(document, bound, "WindowsContentsFunctional", "functionalWindowContents");
            HandlePostBind(document);
        }

        #endregion
    }
}
