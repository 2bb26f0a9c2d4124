using System;
using System.IO;
using Localization;
using Xunit;

namespace Device.Tests
{
	public class LocalizationTests
	{
		[Fact]
		public void LanguageFileTranslatesStringsAndABadLineDropsTheFile()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(Path.Combine(folder, "TranslationFiles"));
			Guid id = Guid.NewGuid();
			File.WriteAllText(Path.Combine(folder, "TranslationFiles", "German.txt"), "{" + id + "}\tSpeichern\n\nnot-a-guid\tx\n");
			File.WriteAllText(Path.Combine(folder, "TranslationFiles", "French.txt"), id + "\tA\tB\n");
			LanguageFilesUtils.SetDataFolder(folder);

			LanguageFilesUtils.SetCurrentLocale(new[] { "en-US", "DE" });
			Assert.Equal("de", LanguageFilesUtils.GetCurrentLocale());
			Translator.SetTranslations(LanguageFilesUtils.LoadLanguage(LanguageFilesUtils.GetCurrentLocale()));
			LString save = new LString(id, "Save");
			Assert.Equal("Speichern", save.Translated);

			Translator.SetTranslations(LanguageFilesUtils.LoadLanguage("fr"));
			Assert.Equal("Save", save.Translated);
			Translator.SetTranslations(LanguageFilesUtils.LoadLanguage("en"));
			Assert.Equal("Save", save.Translated);
		}
	}
}
