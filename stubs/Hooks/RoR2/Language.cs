// Stand-in for MonoMod's generated On.RoR2.Language hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// The GetLocalizedStringByToken chain's original returns whatever
    /// GetLocalizedStringByTokenBody gives for the token.
    /// </summary>
    public static class Language
    {
        public delegate string orig_GetLocalizedStringByToken(global::RoR2.Language self, string token);
        public delegate string hook_GetLocalizedStringByToken(orig_GetLocalizedStringByToken orig, global::RoR2.Language self, string token);

        internal static readonly HookChain<orig_GetLocalizedStringByToken> GetLocalizedStringByTokenChain =
            new HookChain<orig_GetLocalizedStringByToken>(typeof(global::RoR2.Language), "GetLocalizedStringByToken", (self, token) => self.GetLocalizedStringByTokenBody(token));

        public static event hook_GetLocalizedStringByToken GetLocalizedStringByToken
        {
            add => GetLocalizedStringByTokenChain.Add(value);
            remove => GetLocalizedStringByTokenChain.Remove(value);
        }
    }
}
