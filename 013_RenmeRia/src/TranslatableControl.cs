/*
 * Base class for controls whose text is translated by a GUID kept in the element's data-TID
 * attribute. Each instance subscribes to Translator.LanguageChanged in its constructor. On Bind,
 * and on every language change, a non-empty TID replaces LocalizedValue with its translation, and
 * a null translation becomes an empty string. Subclasses choose which text LocalizedValue reads
 * and writes.
 */
using System;
using MonoMac.WebKit;
using Localization;
using RenmeRia.HtmlControls;
using Utilities;
using MonoMac.WebKit;

namespace RenmeRia
{
	public abstract class TranslatableControl : Control
	{
		public const string TranslatorIdString = "data-TID";
		public TranslatableControl(DomElement bound)
			: base(bound)
		{
			Translator.LanguageChanged += HandleTranslatorLanguageChanged;
		}

		protected override void Bind(DomDocument document)
		{
			base.Bind(document);

			if (!String.IsNullOrEmpty(TranslatorId) && TID != Guid.Empty)
			{
				string translatedVal = Translator.TranslateForward(TID, LocalizedValue);
				// A null translation is stored as an empty string, so the text never becomes null.
				LocalizedValue = translatedVal ?? String.Empty;
			}
		}

		private void HandleTranslatorLanguageChanged(object sender, EventArgs e)
		{
			if (!String.IsNullOrEmpty(TranslatorId) && TID != Guid.Empty)
			{
				string translatedVal = Translator.TranslateForward(TID, LocalizedValue);
				LocalizedValue = translatedVal ?? String.Empty;
			}
		}

		protected abstract string LocalizedValue { get; set; }

		public string TranslatorId
		{
			get
			{
				// Never null or empty, because an empty Guid still prints as all zeros.
				return TID.ToString();
			}
			set
			{
				// new Guid throws on null or badly formatted input.
				TID = new Guid(value);
			}
		}

		public virtual Guid TID
		{
			get
			{
				string value = GetAttribute(TranslatorIdString);

				Guid TID;
				// A missing or unparsable attribute yields Guid.Empty, which turns translation
				// off.
				if (String.IsNullOrEmpty(value) || !Guid.TryParse(value, out TID))
				{
					TID = Guid.Empty;
				}

				return TID;
			}
			set
			{
				SetAttribute(TranslatorIdString, value.ToString());
			}
		}
	}
}
