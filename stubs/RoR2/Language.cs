// Stand-in for the game's Language: looks up text by token for a language (the text comes from LanguageAPI.Add).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RoR2
{
    public class Language
    {
        private static readonly Dictionary<string, Language> languages = new Dictionary<string, Language>();
        /// <summary>Text added for one language, by language name, then token.</summary>
        private static readonly Dictionary<string, Dictionary<string, string>> byLanguage = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>Text added without a language, used by every language that lacks its own.</summary>
        private static readonly Dictionary<string, string> anyLanguage = new Dictionary<string, string>();

        private Language(string name) { this.name = name; }

        public readonly string name;

        /// <summary>The current language's name, "en" by default; settable.</summary>
        public static string currentLanguageName { get; set; } = "en";

        public static Language currentLanguage => Find(currentLanguageName);

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLocalizedStringByToken(string token) => On.RoR2.Language.GetLocalizedStringByTokenChain.Invoke(this, token);

        /// <summary>This language's text for the token, else text added for any language, else the token itself.</summary>
        internal string GetLocalizedStringByTokenBody(string token)
        {
            if (token == null) return null;
            if (byLanguage.TryGetValue(name, out Dictionary<string, string> own) && own.TryGetValue(token, out string text)) return text;
            return anyLanguage.TryGetValue(token, out text) ? text : token;
        }

        /// <summary>Stores text for a token; a null language means every language.</summary>
        internal static void AddString(string token, string text, string language)
        {
            if (language == null) { anyLanguage[token] = text; return; }
            if (!byLanguage.TryGetValue(language, out Dictionary<string, string> own))
                byLanguage[language] = own = new Dictionary<string, string>();
            own[token] = text;
        }

        private static Language Find(string languageName)
        {
            languageName = languageName ?? "en";
            if (!languages.TryGetValue(languageName, out Language language))
                languages[languageName] = language = new Language(languageName);
            return language;
        }
    }
}
