using System;
using RenmeRia.HtmlControls;
using IxreRia;
using MonoMac.WebKit;

namespace RenmeRia.Controllers.settings
{
	/// <summary>
	/// Body of the settings dialog. The close button in the header and both dialog buttons raise
	/// the single CloseButtonClicked event; the choice is read with GetResult.
	/// </summary>
	public class MainWindowBody : Control
	{
		private WindowHeader windowHeader;
		private WindowContentsPanel insideSettingsBorder;

		public event EventHandler CloseButtonClicked;

		public MainWindowBody(DomElement bound)
			: base(bound)
		{
		}

		public void PrepareForDisplay(string title, string skin, string language, bool runOnStartup)
		{
			insideSettingsBorder.PrepareForDisplay(skin, language, runOnStartup);
			windowHeader.SetTitleLabel(title);
		}

		public void GetRezVals(out string skin, out string language, out bool runOnStartup)
		{
			insideSettingsBorder.GetRezVals(out skin, out language, out runOnStartup);
		}

		public WPFMessageBoxResult GetResult()
		{
			return insideSettingsBorder.GetResult();
		}

		private void HandleClose(object sender, EventArgs e)
		{
			if (CloseButtonClicked != null)
				CloseButtonClicked(sender, e);
		}

		protected override void HandlePostBind(DomDocument document)
		{
			windowHeader.CloseButtonClicked += HandleClose;
			insideSettingsBorder.DialogBtnClickEvent += HandleClose;
		}

		protected override void Bind(DomDocument document)
		{
			base.Bind(document);

			windowHeader = this.AddRequiredField<WindowHeader>(document, bound, "WindowHeader", "windowHeader");
			insideSettingsBorder = this.AddRequiredField<WindowContentsPanel>(document, bound, "WindowContentsPanel", "insideSettingsBorder");

			HandlePostBind(document);
		}
	}
}
