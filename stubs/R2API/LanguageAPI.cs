// Stand-in for R2API's LanguageAPI: adds token text that the game's Language then returns.
namespace R2API
{
    public static class LanguageAPI
    {
        /// <summary>Text for the token in every language that has no text of its own for it.</summary>
        public static void Add(string key, string value) => RoR2.Language.AddString(key, value, null);

        /// <summary>Text for the token in one language, e.g. "ja".</summary>
        public static void Add(string key, string value, string language) => RoR2.Language.AddString(key, value, language);
    }
}
