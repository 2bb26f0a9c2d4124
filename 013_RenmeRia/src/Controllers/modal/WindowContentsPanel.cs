/*
 * Drives the body of a message box rendered in HTML: an icon, a text label, an optional input box,
 * a "do not show again" checkbox and five named buttons. PrepareForDisplay fills in the text,
 * chooses word breaking, shows the buttons for the requested set, sets the icon and resets the
 * stored result to None. A click on any of the five buttons stores a result derived from that
 * button's name and then forwards DialogBtnClickEvent. The caller reads GetResult, DoShowNextTime
 * and GetStringRez afterwards. PrepareForInput has to run after PrepareForDisplay, because
 * PrepareForDisplay hides the input box.
 */
using System;

using MonoMac.AppKit;
using MonoMac.WebKit;
using MonoMac.Foundation;

using RenmeRia.HtmlControls;
using RenmeRia;

using IxreRia.Utils;
using IxreRia;
using Localization;
using System.Text.RegularExpressions;

namespace RenmeRia.Controllers.modal
{
    public class WindowContentsPanel : CustomPanel
    {
        /// <summary>
        /// Longest run of non-whitespace characters allowed before the label switches to breaking
        /// words anywhere.
        /// </summary>
        private const int MaxLength = 70;

        public WindowContentsPanel(DomElement bound) : base (bound) {}

        public event EventHandler<ControlEventHandlerArgs> DialogBtnClickEvent;

        /// <summary>
        /// Turns the panel into a prompt: it shows and focuses the text box with the starting
        /// value, and hides the icon and the checkbox that PrepareForDisplay had set up.
        /// </summary>
        public void PrepareForInput(string initialValue)  {
            inputTextBox.StringValue = initialValue;
            inputTextBox.IsVisible = true;
            inputTextBox.Focus();
            image.IsVisible = false;
            doNotShow.IsVisible = false;
        }

        public string GetStringRez() {
            return inputTextBox.StringValue;
        }

        /// <summary>
        /// Names are compared in lower case, so "Ok" matches a button named "ok". Every matching
        /// button is changed, and a name that matches nothing changes nothing.
        /// </summary>
        public void SetVisibleBtn(string name, bool state) {
            foreach (Control c in GetChildControlsList<Button>("Button", true)) {
                if (c.Name.ToLower() == name.ToLower()) {
                        c.IsVisible = state;
                }
            }
        }

		/// <summary>
		/// Holds the last outcome; PrepareForDisplay resets it to None and a button click
		/// overwrites it.
		/// </summary>
		IxreRia.WPFMessageBoxResult result;
		private void SetResult(string name) {
			// Close maps to None, the same value PrepareForDisplay sets, so closing looks the same
			// to the caller as no choice at all. Any other unknown name throws.
			switch (name.ToLower())
			{
			case "ok":		// response for OK btn
				result = WPFMessageBoxResult.OK;
				break;
				
			case "cancel":		// response for Cancel btn
				result = WPFMessageBoxResult.Cancel;
				break;
				
			case "yes":		// response for Yes btn
				result = WPFMessageBoxResult.Yes;
				break;
				
			case "no":     // response for No btn
				result = WPFMessageBoxResult.No;
				break;
				
			case "close":     // response for Close btn
				result = WPFMessageBoxResult.None;
				break;

			default:
				throw new Exception(new LString("86d06b52-564e-4b5f-bf9a-ef6267a2d177", "Unrecognised result").Translated);
			}
		}
		
		/// <summary>
		/// The result is stored before the event fires, so subscribers that call GetResult see the
		/// button just pressed. If the name is not recognised, SetResult throws and the event is
		/// not raised.
		/// </summary>
		private void HandleDialogBtnClick(object sender, ControlEventHandlerArgs e) {
			SetResult(e.Ctl.Name);
            if (DialogBtnClickEvent != null)
                DialogBtnClickEvent(bound, e);
		}

        /// <summary>
        /// All five buttons share one handler, which tells them apart by control name.
        /// </summary>
        protected override void HandlePostBind(DomDocument document) {
            yes.IsInline = true;
            no.IsInline = true;
            ok.IsInline = true;
            cancel.IsInline = true;
            close.IsInline = true;

			yes.Click += HandleDialogBtnClick;
			no.Click += HandleDialogBtnClick;
			ok.Click += HandleDialogBtnClick;
			cancel.Click += HandleDialogBtnClick;
			close.Click += HandleDialogBtnClick;
        }

		public void ShowImage(WPFMessageBoxImage imageType) {
            // The enum value's name is appended to the class, e.g. Exclamation gives "modalIcon
            // modalIconExclamation", so the skin's CSS decides which picture appears.
            image.Class = "modalIcon modalIcon" + imageType;
            image.IsVisible = true;
		}

		public void HideAllButtons() {
            foreach (Control c in GetChildControlsList<Button>("Button", true)) {
                c.IsVisible = false;
            }
		}

		public void ShowButton(string visible) {
            SetVisibleBtn(visible, true);
		}

		public void ShowButtons(WPFMessageBoxButtons buttons) {
			// Hiding every button first keeps buttons from an earlier call from staying visible.
			// The names below are matched case-insensitively through SetVisibleBtn.
			HideAllButtons();
			switch (buttons)
			{
				case WPFMessageBoxButtons.Close:
				ShowButton("Close");
				break;
				
				case WPFMessageBoxButtons.OK:
				ShowButton("Ok");
				break;
				
				case WPFMessageBoxButtons.OkCancel:
				ShowButton("Ok");
				ShowButton("Cancel");
				break;
				
				case WPFMessageBoxButtons.OkClose:
				ShowButton("Ok");
				ShowButton("Close");
				break;
				
				case WPFMessageBoxButtons.YesNo:
				ShowButton("Yes");
				ShowButton("No");
				break;
				
				case WPFMessageBoxButtons.YesNoCancel:
				ShowButton("Yes");
				ShowButton("No");
				ShowButton("Cancel");
				break;
				
				// Any button set not listed above falls back to a single Ok button.
				default:
				ShowButton("Ok");
				break;
			}
		}

		public WPFMessageBoxResult GetResult() {
			return result;
		}
		
		public bool DoShowNextTime() {
			// The checkbox means "do not show", so its checked state is inverted.
			return !doNotShow.Checkbox.IsChecked;
		}

		public void PrepareForDisplay(string text, WPFMessageBoxButtons buttons, WPFMessageBoxImage image) {
			PrepareForDisplay(text, buttons, image, false);
		}

		/// <summary>
		/// Counts the current run of non-whitespace characters and resets it at each whitespace. It
		/// returns true as soon as a run passes 70. A 71-character token returns true on its 71st
		/// character; a 70-character token, or an empty string, returns false.
		/// </summary>
		private bool HasReallyLongUnspacedText(string all) {
			int currentLength = 0;
			for (int i = 0; i < all.Length; i++) {
				if (Char.IsWhiteSpace(all[i])) {
					currentLength = 0; // reset
				} else {
					currentLength++;
				}

				if (currentLength > MaxLength) {
					return true;
				}
			}
			return false;
		}

		public void PrepareForDisplay(string text, WPFMessageBoxButtons buttons, WPFMessageBoxImage image, bool showCheckBox) {
            inputTextBox.IsVisible = false;
            textLabel.StringValue = text;
            // The text is shown as given; newlines stay as line breaks.
            string escapedText = text;
            string escapedTextPlusNL = escapedText;
			
			bool reallyLongNonSpace = HasReallyLongUnspacedText(escapedTextPlusNL);
		    
			textLabel.SetInnerText(escapedTextPlusNL);
			// Text with an unbroken run longer than 70 characters, such as a long path, gets
			// break-all so it wraps inside the label instead of overflowing.
			if (reallyLongNonSpace) {
				textLabel.SetWordBreak(Label.WordBreak.BreakAll);
			} else {
				textLabel.SetWordBreak(Label.WordBreak.Normal);
			}

            ShowButtons(buttons);
            ShowImage(image);
			result = WPFMessageBoxResult.None;
			// The checkbox is shown only when the caller asks for it, and this also undoes
			// PrepareForInput hiding it.
			doNotShow.IsVisible = showCheckBox;
		}

        private Image image;
        private Label textLabel;
        private TextBox inputTextBox;
        private CheckBox doNotShow;
        private Button ok, cancel, yes, no, close;

        /// <summary>
        /// Every field is looked up before HandlePostBind, which sets properties and subscribes on
        /// all five buttons.
        /// </summary>
        protected override void Bind(DomDocument document) {
            base.Bind(document);
            image = AddRequiredField<Image>(document, bound, "Image", "image");
            textLabel = AddRequiredField<Label>(document, bound, "Label", "textLabel");
            inputTextBox = AddRequiredField<TextBox>(document, bound, "TextBox", "inputTextBox");
            doNotShow = AddRequiredField<CheckBox>(document, bound, "CheckBox", "doNotShow");
            ok = AddRequiredField<Button>(document, bound, "Button", "ok");
            cancel = AddRequiredField<Button>(document, bound, "Button", "cancel");
            yes = AddRequiredField<Button>(document, bound, "Button", "yes");
            no = AddRequiredField<Button>(document, bound, "Button", "no");
            close = AddRequiredField<Button>(document, bound, "Button", "close");
            HandlePostBind (document);
        }
    }
}
