/*
 * Body of a modal dialog, made of a header and a contents panel. Set-up calls are passed to those
 * parts, and closing from either part is reported as one CloseButtonClicked event. The
 * PrepareForDisplay or PrepareForInput calls come before the dialog is shown. GetResult,
 * DoShowNextTime or GetStringRez then read what the user chose or typed.
 */
using System;
using RenmeRia.HtmlControls;
using Localization;
using IxreRia;
using IxreRia.Utils;
using MonoMac.WebKit;
using MonoMac.Foundation;

namespace RenmeRia.Controllers.modal
{
	public class MainWindowBody : Control
	{
		private WindowHeader                      windowHeader;
		private WindowContentsPanel               insideModalBorder;
		
		public event EventHandler CloseButtonClicked;
		
        public MainWindowBody(DomElement bound)
            : base(bound)
        {
        }
		
		#region Modal Interface
		public void PrepareForInput (string initialValue)
		{
			insideModalBorder.PrepareForInput (initialValue);
		}
		public string GetStringRez ()
		{
			return insideModalBorder.GetStringRez ();
		}
		/// <summary>
		/// Passes the original sender and arguments through unchanged, so subscribers can tell
		/// which part closed the dialog.
		/// </summary>
		private void HandleClose (object sender, EventArgs e)
		{
			if (CloseButtonClicked != null) {
				CloseButtonClicked (sender, e);
			}
		}
		#endregion

        #region ControlBase implementation
        protected override void HandlePostBind (DomDocument document)
        {
            // The header's close button and any dialog button both end in HandleClose, so
            // subscribers get one close event either way.
            windowHeader.CloseButtonClicked += HandleClose;
            insideModalBorder.DialogBtnClickEvent += HandleClose;
        }
        #endregion

        #region New Dialog Only
        public WPFMessageBoxResult GetResult()
        {
            return insideModalBorder.GetResult();
        }
        public bool DoShowNextTime()
        {
            return insideModalBorder.DoShowNextTime ();
        }
        
        public void PrepareForDisplay (string title, string text, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            // The shorter overload passes false, so no checkbox is shown.
            PrepareForDisplay(title, text, buttons, image, false);
        }
        public void PrepareForDisplay (string title, string text, WPFMessageBoxButtons buttons, WPFMessageBoxImage image, bool showCheckbox)
        {
            // The text, buttons, icon and checkbox go to the contents panel, and the title goes to
            // the header.
            insideModalBorder.PrepareForDisplay(text, buttons, image, showCheckbox);
            windowHeader.SetTitleLabel(title);
        }
        #endregion

		#region ControlBase implementation
        protected override void Bind(DomDocument document)
        {
            // Child controls are resolved before HandlePostBind, which subscribes to their close
            // events.
            base.Bind (document);

            windowHeader               = this.AddRequiredField<WindowHeader>(document,       bound, "WindowHeader", "windowHeader");
            insideModalBorder          = this.AddRequiredField<WindowContentsPanel>(document,bound, "WindowContentsPanel", "insideModalBorder");

            HandlePostBind(document);
        }
		#endregion
	}
}
