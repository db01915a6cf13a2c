// Stand-in for MonoMod's generated On.RoR2.HealthComponent hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// Five HealthComponent methods get HookChains; TakeDamage's original forwards to
    /// TakeDamageProcess, and HealFraction's calls Heal with fraction times fullHealth.
    /// </summary>
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        internal static readonly HookChain<orig_TakeDamage> TakeDamageChain =
            new HookChain<orig_TakeDamage>(typeof(global::RoR2.HealthComponent), "TakeDamage", (self, damageInfo) => self.TakeDamageProcess(damageInfo));
        public static event hook_TakeDamage TakeDamage { add => TakeDamageChain.Add(value); remove => TakeDamageChain.Remove(value); }

        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        internal static readonly HookChain<orig_TakeDamageProcess> TakeDamageProcessChain =
            new HookChain<orig_TakeDamageProcess>(typeof(global::RoR2.HealthComponent), "TakeDamageProcess", (self, damageInfo) => self.TakeDamageProcessBody(damageInfo));
        public static event hook_TakeDamageProcess TakeDamageProcess { add => TakeDamageProcessChain.Add(value); remove => TakeDamageProcessChain.Remove(value); }

        public delegate float orig_Heal(global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
        public delegate float hook_Heal(orig_Heal orig, global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
        /// <summary>
        /// The original passes only amount to HealBody and drops procChainMask and nonRegen,
        /// whereas a HookGen orig forwards every argument to the game method.
        /// </summary>
        internal static readonly HookChain<orig_Heal> HealChain =
            new HookChain<orig_Heal>(typeof(global::RoR2.HealthComponent), "Heal", (self, amount, procChainMask, nonRegen) => self.HealBody(amount));
        public static event hook_Heal Heal { add => HealChain.Add(value); remove => HealChain.Remove(value); }

        public delegate float orig_HealFraction(global::RoR2.HealthComponent self, float fraction, global::RoR2.ProcChainMask procChainMask);
        public delegate float hook_HealFraction(orig_HealFraction orig, global::RoR2.HealthComponent self, float fraction, global::RoR2.ProcChainMask procChainMask);
        internal static readonly HookChain<orig_HealFraction> HealFractionChain =
            new HookChain<orig_HealFraction>(typeof(global::RoR2.HealthComponent), "HealFraction", (self, fraction, procChainMask) => self.Heal(fraction * self.fullHealth, procChainMask, true));
        public static event hook_HealFraction HealFraction { add => HealFractionChain.Add(value); remove => HealFractionChain.Remove(value); }

        public delegate float orig_GetBarrierDecayRate(global::RoR2.HealthComponent self);
        public delegate float hook_GetBarrierDecayRate(orig_GetBarrierDecayRate orig, global::RoR2.HealthComponent self);
        internal static readonly HookChain<orig_GetBarrierDecayRate> GetBarrierDecayRateChain =
            new HookChain<orig_GetBarrierDecayRate>(typeof(global::RoR2.HealthComponent), "GetBarrierDecayRate", self => self.GetBarrierDecayRateBody());
        public static event hook_GetBarrierDecayRate GetBarrierDecayRate { add => GetBarrierDecayRateChain.Add(value); remove => GetBarrierDecayRateChain.Remove(value); }
    }
}
