/*
 * Holds the active guid-to-text table and a record of the first source text seen for each id, and
 * translates forward by id, falling back to the given text. SetTranslations swaps in a whole table
 * and raises LanguageChanged so listeners can read LString.Translated again. TranslateForward
 * fills _TranslateFrom, which TranslateBackward and IdentifyAllRegisteredObjects read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using System.Runtime.InteropServices;

namespace Localization
{
    public static class Translator
    {
        static Dictionary<System.Guid, string> _Translations = new Dictionary<System.Guid, string>();
        static Dictionary<System.Guid, string> _TranslateFrom = new Dictionary<System.Guid, string>();
        static Dictionary<System.Guid, string> _TranslateTo = new Dictionary<System.Guid, string>();
        static bool isInDesign = false;

        static Translator()
        {
            isInDesign = false;

        }

        public static event System.EventHandler LanguageChanged;

        public static bool IsInDesignMode { get { return isInDesign; } }

        public static string TranslateForward( LString lString )
		{
			if( IsInDesignMode )
				return lString.Original;

			return TranslateForward( lString.TID, lString.Original );
		}

        public static string TranslateForward(System.Guid id, string from)
        {
            if (IsInDesignMode)
                return from;

            // Runs before the lookup so every requested id lands in _TranslateFrom, translated or
            // not.
            StoreOriginal(id, from);

            if (_TranslateTo.ContainsKey(id))
                return _TranslateTo[id];

            return from;
        }

        /// <summary>
        /// Returns the first source text stored for the id, not a search of translated values; ids
        /// never passed forward return from unchanged.
        /// </summary>
        public static string TranslateBackward(System.Guid id, string from)
        {
            if (_TranslateFrom.ContainsKey(id))
                return _TranslateFrom[id];

            return from;
        }

        public static void SetTranslations ( System.Collections.Generic.Dictionary<System.Guid, string> translations )
        {
            // Keeps the caller's dictionary itself, so later edits to it show up in translations.
            _TranslateTo = translations;
            if (LanguageChanged != null)
                LanguageChanged(null, EventArgs.Empty);
        }
        
        static void StoreOriginal(System.Guid id, string text)
        {
            if (!_TranslateFrom.ContainsKey(id))
            {
                _TranslateFrom[id] = text;
            }
        }

        public static Dictionary<Guid, string> IdentifyAllRegisteredObjects()
        {
            // Hands out the live dictionary, which keeps growing as new ids are translated.
            return _TranslateFrom;
        }

        public static System.Guid GetNewValue()
        {
            return System.Guid.NewGuid();
        }
    }
}
