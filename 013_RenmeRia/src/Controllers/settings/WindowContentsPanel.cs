/*
 * Holds the contents of a settings dialog: skin and language drop-downs, a start-on-launch
 * checkbox and OK/Cancel buttons. PrepareForDisplay fills the skin list, clears the result and
 * loads the given values into the controls. GetRezVals reads them back, turning the chosen
 * language name back into a locale. A click on OK or Cancel records a result from the button's
 * name and forwards the click as DialogBtnClickEvent, with Bound as the sender.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;
using RenmeRia.HtmlControls;
using MonoMac.WebKit;
using System;
using System.Collections.Generic;
using RenmeRia.HtmlControls;
using Utilities;
using MonoMac.AppKit;
using IxreRia;


namespace RenmeRia.Controllers.settings
{
	public class WindowContentsPanel : CustomPanel
	{
		private Label textLabel;
		private DropDownButtonCMB skin;

		private Label labelLanguage;
		private DropDownButtonCMB language;
		private Checkbox startOnLaunch;

		private Label textLabel2;
		private Button ok;
		private Button cancel;
		private WPFMessageBoxResult result;

		public event EventHandler<ControlEventHandlerArgs> DialogBtnClickEvent;

		public WindowContentsPanel(DomElement bound) : base(bound)
		{

		}

		protected override void Bind(DomDocument document)
		{
			base.Bind(document);
			textLabel = AddRequiredField<Label>(document, bound, "Label", "textLabel");
			skin = AddRequiredField<DropDownButtonCMB>(document, bound, "DropDownButtonCMB", "skin");
			labelLanguage = AddRequiredField<Label>(document, bound, "Label", "labelLanguage");
			language = AddRequiredField<DropDownButtonCMB>(document, bound, "DropDownButtonCMB", "language");
			startOnLaunch = AddRequiredField<Checkbox>(document, bound, "Checkbox", "startOnLaunch");
			textLabel2 = AddRequiredField<Label>(document, bound, "Label", "textLabel2");
			ok = AddRequiredField<Button>(document, bound, "Button", "ok");
			cancel = AddRequiredField<Button>(document, bound, "Button", "cancel");
			HandlePostBind(document);
		}

		public void PrepareForDisplay(string skinVal, string language, bool runOnStartup)
		{
			ShowButton("Ok");
			ShowButton("Cancel");

			// Must run before GetValueIndex, because the index is looked up among the items this
			// loads.
			CreateSkinsList();
			this.result = WPFMessageBoxResult.None;

			int skinIndex = skin.GetValueIndex(skinVal);

			startOnLaunch.IsChecked = runOnStartup;

			// Goes through the Value setter, so each drop-down also raises its OnChange here.
			skin.Value = skinIndex;

			this.language.Value = this.language.GetValueIndex(Localization.LanguageFilesUtils.GetLanguageFromLocale(language));
		}

		public void SetVisibleBtn(string name, bool state)
		{
			foreach (Control control in GetChildControlsList<Button>("Button", true))
			{
				// Compared without case, so "Ok" matches a button named "ok". Every match is
				// changed, not just the first.
				if (control.Name.ToLower() == name.ToLower())
				{
					control.IsVisible = state;
				}
			}
		}

		private void SetResult(string name)
		{
			switch (name.ToLower())
			{
				case "ok":
					result = WPFMessageBoxResult.OK;
					return;
				case "cancel":
					result = WPFMessageBoxResult.Cancel;
					return;
				case "yes":
					result = WPFMessageBoxResult.Yes;
					return;
				case "no":
					result = WPFMessageBoxResult.No;
					return;
				// "close" maps to None, the same value PrepareForDisplay resets to.
				case "close":
					result = WPFMessageBoxResult.None;
					return;
				default:
					// Any other button name throws, with a translated message.
					throw new Exception(new Localization.LString("86d06b52-564e-4b5f-bf9a-ef6267a2d177", "Unrecognised result").Translated);
			}
		}

		private void HandleDialogBtnClick(object sender, ControlEventHandlerArgs e)
		{
			SetResult(e.Ctl.Name);
			if (DialogBtnClickEvent != null)
			{
				DialogBtnClickEvent(Bound, e);
			}
		}

		protected override void HandlePostBind(DomDocument document)
		{
			ok.IsInline = true;
			cancel.IsInline = true;

			ok.Click += HandleDialogBtnClick;
			cancel.Click += HandleDialogBtnClick;
		}

		protected void CreateSkinsList()
		{
			// Each entry added below is an identifier, '=', and a skin name, ended by ';', the
			// separator that LoadDataFromTags splits on. Only skins present in the available list
			// are added, always in this fixed order.
			List<string> skins = SkinsController.GetAvailableSkinsDB();
			string skinTags = string.Empty;
			string selectedSkin = string.Empty;

			if (skins.Contains("Diablo III Skin"))
			{
				skinTags += "b3999d98-7d18-436f-89be-c3ca691316c2=Diablo III Skin;";
			}

			if (skins.Contains("WoW Skin"))
			{
				skinTags += "15e4ffee-daf9-4220-b227-fb9a67cb11b3=WoW Skin;";
			}

			if (skins.Contains("SSE Skin"))
			{
				skinTags += "fd81b529-831a-4f92-bfc0-4bbc0b38557d=SSE Skin;";
			}

			selectedSkin = SkinsController.CurrentSkin;

			// Falls back to the first available skin when the current one is not available. The
			// value is a skin name, which SelectItemByVal matches.
			if (!skins.Contains(selectedSkin))
			{
				selectedSkin = skins[0];
			}

			skin.LoadDataFromTags(skinTags, selectedSkin);
		}

		public void HideAllButtons()
		{
			foreach (HtmlControls.Control control in GetChildControlsList<Button>("Button", true))
			{
				control.IsVisible = false;
			}
		}

		public void ShowButton(string visible)
		{
			SetVisibleBtn(visible, true);
		}

		public WPFMessageBoxResult GetResult()
		{
			return result;
		}

		public void GetRezVals(out string skinVal, out string language, out bool runOnStartup)
		{
			runOnStartup = startOnLaunch.IsChecked;
			// Turns the stored index back into the item's value string.
			skinVal = skin.GetIndexValue(skin.Value);
			language = this.language.GetIndexValue(this.language.Value);
			language = Localization.LanguageFilesUtils.GetLocaleFromLanguage(language);
		}
	}
}
