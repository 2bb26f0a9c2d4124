/*
 * Maps locale codes to translation file names and display names, chooses a current locale from a
 * preference list, and reads a tab-separated guid-to-text file into a dictionary. The static
 * constructor sets the data folder from the app bundle's resource path and fills both tables
 * before any member runs. LoadLanguage combines that folder, the TranslationFiles subfolder and
 * the mapped file name, and hands the path to LoadTranslationsFromFile. The returned dictionary
 * has the type Translator.SetTranslations accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using System.IO;

namespace Localization
{
    public static class LanguageFilesUtils
    {
        const string defaultLanguageReg = "en";
        static string currentLanguageReg = defaultLanguageReg;

        const string steelSeriesSubfolderInAppData = @"SteelSeries\SteelSeries Engine";
        const string localizationFolder = "TranslationFiles";
        const string localizationFileExt = "*.txt";

        /// <summary>
        /// Its keys decide which codes SetCurrentLocale can pick, which LoadLanguage can open and
        /// what EnumerateLanguages lists.
        /// </summary>
        static Dictionary<string, string> _Localizations = new Dictionary<string, string>(); //language string, file name
        /// <summary>
        /// GetLocaleFromLanguage finds a name's position in Values and reads the key at the same
        /// position in Keys.
        /// </summary>
        static Dictionary<string, string> _LocalizationsFull = new Dictionary<string, string>(); //language string, language name

        static bool isInDesign = false;
        static string currentLocale = defaultLanguageReg;

        static LanguageFilesUtils()
        {
            isInDesign = false;

            currentLocale = defaultLanguageReg;

            isInDesign = false;

			// LoadLanguage reads the folder stored here; a later SetDataFolder call replaces it.
			SetDataFolder( MonoMac.Foundation.NSBundle.MainBundle.ResourcePath );
            
            _Localizations.Add(defaultLanguageReg, "English.txt");
            
            if (isInDesign)
                return;

            _Localizations.Add("de", "German.txt");
            _Localizations.Add("es", "Spanish.txt");
            _Localizations.Add("it", "Italian.txt");
            _Localizations.Add("ru", "Russian.txt");
            _Localizations.Add("ko", "Korean.txt");
            _Localizations.Add("zh", "Simplified Chinese.txt");
            _Localizations.Add("zh-Hant-TW", "Traditional Chinese.txt");
            _Localizations.Add("ja", "Japanese.txt");
            _Localizations.Add("pt-BR", "Portuguese Brasilian.txt");
            _Localizations.Add("pt", "Portuguese European.txt");
            _Localizations.Add("fr", "French.txt");

            _LocalizationsFull.Add(defaultLanguageReg, "English");
            _LocalizationsFull.Add("de", "German");
            _LocalizationsFull.Add("es", "Spanish");
            _LocalizationsFull.Add("it", "Italian");
            _LocalizationsFull.Add("ru", "Russian");
            _LocalizationsFull.Add("ko", "Korean");
            _LocalizationsFull.Add("zh", "Simplified Chinese");
            _LocalizationsFull.Add("zh-Hant-TW", "Traditional Chinese");
            _LocalizationsFull.Add("ja", "Japanese");
            _LocalizationsFull.Add("pt-BR", "Portuguese Brasilian");
            _LocalizationsFull.Add("pt", "Portuguese European");
            _LocalizationsFull.Add("fr", "French");
        }

        public static bool IsInDesignMode { get { return isInDesign;}}

        /// <summary>
        /// Walks the preferred locales in order and compares each case-insensitively with every
        /// known code; the first hit wins and keeps the table's casing. E.g. {"fr-FR","PT-br"}:
        /// "fr-FR" matches nothing because only whole codes compare equal, then "PT-br" matches
        /// "pt-BR". With no match or an empty array the locale stays "en".
        /// </summary>
        public static void SetCurrentLocale(string[] locales)
        {
            currentLocale = defaultLanguageReg;

            foreach (string locale in locales)
                foreach (string knownLocale in _Localizations.Keys)
                    if (knownLocale.ToLowerInvariant() == locale.ToLowerInvariant())
                    {
                        currentLocale = knownLocale;
                        return;
                    }
        }

        public static string GetCurrentLocale()
        {
            if (isInDesign)
                return defaultLanguageReg;

            return currentLocale;
        }
        /// <summary>
        /// Any code not in the table, including a regional variant such as "pt-PT", yields
        /// "English".
        /// </summary>
        public static string GetLanguageFromLocale(string locale)
        {
            List<string> localeList = new List<string>(_LocalizationsFull.Keys);
            if (localeList.Contains(locale))
            {
                return _LocalizationsFull[locale];
            }
            else
            {
                return _LocalizationsFull[defaultLanguageReg];
            }

        }
        /// <summary>
        /// The match on the display name is exact and case-sensitive; an unknown name returns the
        /// first entry of the Keys list.
        /// </summary>
        public static string GetLocaleFromLanguage(string language)
        {
            List<string> languageList = new List<string>(_LocalizationsFull.Values);
            if (languageList.Contains(language))
            {
                int index = languageList.IndexOf(language);
                return new List<string>(_LocalizationsFull.Keys)[index];
            }
            else
            {
                return new List<string>(_LocalizationsFull.Keys)[0];
            }
        }

        public static IEnumerable<string> EnumerateLanguages()
        {
            // Returns a new list, so changes to it leave the table alone.
            return new List<string>(_Localizations.Keys);
        }

        public static Dictionary<System.Guid, string> LoadLanguage(string locale)
        {
            if (isInDesign)
                return new Dictionary<Guid, string>();

            string dataFolder = GetDataFolder();

            if (locale == null)
                locale = defaultLanguageReg;

            // A null locale means "en", but any other code without a file entry makes this lookup
            // throw.
            string fileName = _Localizations[locale];

            string locFolder = Path.Combine( dataFolder, localizationFolder );

            string languageFile = Path.Combine( locFolder, fileName );

            return LoadTranslationsFromFile(languageFile);
        }

        /// <summary>
        /// Expects one "guid&lt;TAB&gt;text" pair per nonblank line. A line without exactly two
        /// tab-separated fields logs and discards the whole file by returning an empty dictionary,
        /// while a line whose guid fails to parse is skipped silently. A missing or unreadable file
        /// is logged and also yields an empty dictionary.
        /// </summary>
        public static Dictionary<System.Guid, string> LoadTranslationsFromFile(string fileName)
        {
            Dictionary<Guid, string> dict = new Dictionary<Guid, string>();
			try
			{
                // FileShare.ReadWrite lets the file open even while another process has it open
                // for writing.
                using( StreamReader sr = new StreamReader( new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) ) )
				{
					// Counts only lines that got through parsing; blank lines and lines with a bad
					// guid do not advance it, so it can differ from the physical line in the file.
					int index = 1;
					while (!sr.EndOfStream)
					{
						try
						{
							string readLine = sr.ReadLine();
							if (readLine == "")
								continue;

							// A translation containing a tab splits into three or more fields and
							// takes the length check below.
							string[] lineWords = readLine.Split("\t".ToCharArray());

							if (lineWords.Length != 2)
							{
								LogWriter.LogSystem(string.Format("Error in translation file \"{0}\" line nr \"{1}\"", fileName, index));
								return new Dictionary<Guid, string>();
							}

							string idText = lineWords[0];
							string tagValue = lineWords[1];
							// A FormatException here lands in the inner catch, dropping just this
							// line.
							System.Guid id = new System.Guid( idText );

							// When an id repeats, the first occurrence is kept.
							if (!dict.ContainsKey(id))
								dict.Add(id, tagValue);

							index++;
						}
						catch
						{
						}
					}
				}
			}
			catch (Exception excp)
			{
				LogWriter.LogSystem( excp.ToString() );
				return new Dictionary<Guid, string>();
			}
			finally
			{
			}

            return dict;
        }

		public static void SetDataFolder( string dataFolder )
		{
			LanguageFilesUtils.dataFolder = dataFolder;
		}

        static string dataFolder;
		static string GetDataFolder()
		{
			return dataFolder;
		}
    }
}
