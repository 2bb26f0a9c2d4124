/*
 * Panel for a notice screen: its Bind resolves a single label, noticeMessage, from the page and
 * then runs the post-bind step.
 */
using RenmeRia.HtmlControls;
using System.Timers;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using Localization;
using IxreRia.Utils;
using MonoMac.WebKit;
using MonoMac.Foundation;

namespace RenmeRia.Controllers.index
{
    public class WindowsContentsNotice : CustomPanel
    {
        Label                   noticeMessage;

        public WindowsContentsNotice(DomElement bound) :
            base(bound)
        {
        }

        #region ControlBase implementation
        protected override void Bind(DomDocument document)
        {
            // The base bind runs before the label is resolved, and HandlePostBind comes last.
            base.Bind (document);

            noticeMessage              = this.AddRequiredField<Label>(document,              bound, "Label", "noticeMessage");
            HandlePostBind(document);
        }
        #endregion
    }
}
