using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxnoNix.Core;

namespace IxnoNix.Services
{
    /// <summary>
    /// The game's texts in every language. Each language is one UTF-8 file "assets/texts/&lt;lang&gt;.txt" (eng, spa, ...)
    /// with a "key=value" line per text: the key runs up to the first '=', the value to the end of the line, and
    /// "\n" in a value stands for a line break. Lines without '=' are ignored.
    /// Callers write keys either as codes (SHOP_EXIT) or as the English text itself ("Music by", "#Arcade Mode",
    /// '#' marking a menu entry), so a key missing from the selected language falls back to the English file and
    /// then to the key itself, less a leading '#'.
    /// </summary>
    public class LocalizableTextManager
    {
        public const string TEXTS_FOLDER = "assets/texts";
        public const string DEFAULT_LANGUAGE = "eng";

        private static LocalizableTextManager mInst;

        /// <summary>
        /// Created on first use; the private constructor makes this the only instance.
        /// </summary>
        public static LocalizableTextManager Inst
        {
            get
            {
                if (mInst == null)
                    mInst = new LocalizableTextManager();
                return mInst;
            }
        }

        /// <summary>
        /// Parsed files by language code, loaded on first request. A missing file is not cached, so
        /// it is looked for again on every call.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> mLanguages = new Dictionary<string, Dictionary<string, string>>();

        private LocalizableTextManager()
        {
            SelectedLang = DEFAULT_LANGUAGE;
        }

        public string SelectedLang { get; private set; }

        public string[] GetLanguages()
        {
            if (!Directory.Exists(TEXTS_FOLDER))
                return new string[0];

            // Language codes are the file names without extension, sorted, e.g. "eng" for eng.txt.
            return Directory.GetFiles(TEXTS_FOLDER, "*.txt").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(l => l).ToArray();
        }

        public bool TrySelectLanguage(string aLang)
        {
            // Loads the file, so a language without a file is refused and the current selection
            // kept.
            if (GetTexts(aLang) == null)
                return false;

            SelectedLang = aLang;
            return true;
        }

        public bool HasText(string aKey)
        {
            Dictionary<string, string> lTexts = GetTexts(SelectedLang);
            // Checks only the selected language, not the English fallback that GetText uses.
            return lTexts != null && lTexts.ContainsKey(aKey);
        }

        public string GetText(string aKey)
        {
            return GetText(SelectedLang, aKey);
        }

        public string GetText(string aLang, string aKey)
        {
            string lText;
            Dictionary<string, string> lTexts = GetTexts(aLang);
            if (lTexts != null && lTexts.TryGetValue(aKey, out lText))
                return lText;

            lTexts = GetTexts(DEFAULT_LANGUAGE);
            if (lTexts != null && lTexts.TryGetValue(aKey, out lText))
                return lText;

            // Last fallback: "#Arcade Mode" becomes "Arcade Mode"; a key without '#' comes back
            // unchanged.
            return aKey.StartsWith("#") ? aKey.Substring(1) : aKey;
        }

        public void Translate(ref string aText)
        {
            aText = GetText(aText);
        }

        private Dictionary<string, string> GetTexts(string aLang)
        {
            Dictionary<string, string> lTexts;
            if (mLanguages.TryGetValue(aLang, out lTexts))
                return lTexts;

            string lPath = PathIndexer.GetPath(TEXTS_FOLDER + "/" + aLang + ".txt");
            if (!File.Exists(lPath))
                return null;

            lTexts = new Dictionary<string, string>();
            foreach (string lLine in PathIndexer.ReadAllText(lPath).Split('\n'))
            {
                int lSeparator = lLine.IndexOf('=');
                // Index 0 would give an empty key; such lines are skipped like those without '='.
                if (lSeparator <= 0)
                    continue;

                // A later duplicate key overwrites an earlier one. TrimEnd drops the '\r' of CRLF
                // files.
                lTexts[lLine.Substring(0, lSeparator)] = lLine.Substring(lSeparator + 1).TrimEnd('\r').Replace("\\n", "\n");
            }

            mLanguages[aLang] = lTexts;
            return lTexts;
        }
    }
}
