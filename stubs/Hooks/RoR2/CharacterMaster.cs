// Stand-in for MonoMod's generated On.RoR2.CharacterMaster hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class CharacterMaster
    {
        public delegate void orig_OnBodyStart(global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public delegate void hook_OnBodyStart(orig_OnBodyStart orig, global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        internal static readonly HookChain<orig_OnBodyStart> OnBodyStartChain =
            new HookChain<orig_OnBodyStart>(typeof(global::RoR2.CharacterMaster), "OnBodyStart", (self, body) => self.OnBodyStartBody(body));
        /// <summary>
        /// Unlike MonoMod, adding a hook detours nothing; each event here runs its hooks only when
        /// code invokes its chain.
        /// </summary>
        public static event hook_OnBodyStart OnBodyStart { add => OnBodyStartChain.Add(value); remove => OnBodyStartChain.Remove(value); }

        public delegate void orig_OnBodyDeath(global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public delegate void hook_OnBodyDeath(orig_OnBodyDeath orig, global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        internal static readonly HookChain<orig_OnBodyDeath> OnBodyDeathChain =
            new HookChain<orig_OnBodyDeath>(typeof(global::RoR2.CharacterMaster), "OnBodyDeath", (self, body) => self.OnBodyDeathBody(body));
        public static event hook_OnBodyDeath OnBodyDeath { add => OnBodyDeathChain.Add(value); remove => OnBodyDeathChain.Remove(value); }

        public delegate void orig_GiveMoney_uint_bool(global::RoR2.CharacterMaster self, uint amount, bool bypassStatManager);
        public delegate void hook_GiveMoney_uint_bool(orig_GiveMoney_uint_bool orig, global::RoR2.CharacterMaster self, uint amount, bool bypassStatManager);
        internal static readonly HookChain<orig_GiveMoney_uint_bool> GiveMoney_uint_boolChain =
            new HookChain<orig_GiveMoney_uint_bool>(typeof(global::RoR2.CharacterMaster), "GiveMoney", (self, amount, bypassStatManager) => self.GiveMoneyBody(amount));
        public static event hook_GiveMoney_uint_bool GiveMoney_uint_bool { add => GiveMoney_uint_boolChain.Add(value); remove => GiveMoney_uint_boolChain.Remove(value); }

        public delegate void orig_GiveMoneyWithOnLevelUpFreeUnlock(global::RoR2.CharacterMaster self, uint amount);
        public delegate void hook_GiveMoneyWithOnLevelUpFreeUnlock(orig_GiveMoneyWithOnLevelUpFreeUnlock orig, global::RoR2.CharacterMaster self, uint amount);
        internal static readonly HookChain<orig_GiveMoneyWithOnLevelUpFreeUnlock> GiveMoneyWithOnLevelUpFreeUnlockChain =
            new HookChain<orig_GiveMoneyWithOnLevelUpFreeUnlock>(typeof(global::RoR2.CharacterMaster), "GiveMoneyWithOnLevelUpFreeUnlock", (self, amount) => self.GiveMoneyBody(amount));
        public static event hook_GiveMoneyWithOnLevelUpFreeUnlock GiveMoneyWithOnLevelUpFreeUnlock { add => GiveMoneyWithOnLevelUpFreeUnlockChain.Add(value); remove => GiveMoneyWithOnLevelUpFreeUnlockChain.Remove(value); }
    }
}
