// Stand-in for MonoMod's generated On.RoR2.GlobalEventManager hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// OnHitEnemy and OnHitAll run through HookChains whose originals are empty, so calling orig
    /// does nothing here, unlike HookGen, where orig runs the game's method.
    /// </summary>
    public static class GlobalEventManager
    {
        public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        internal static readonly HookChain<orig_OnHitEnemy> OnHitEnemyChain =
            new HookChain<orig_OnHitEnemy>(typeof(global::RoR2.GlobalEventManager), "OnHitEnemy", (self, damageInfo, victim) => { });
        public static event hook_OnHitEnemy OnHitEnemy { add => OnHitEnemyChain.Add(value); remove => OnHitEnemyChain.Remove(value); }

        public delegate void orig_OnHitAll(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject hitObject);
        public delegate void hook_OnHitAll(orig_OnHitAll orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject hitObject);
        internal static readonly HookChain<orig_OnHitAll> OnHitAllChain =
            new HookChain<orig_OnHitAll>(typeof(global::RoR2.GlobalEventManager), "OnHitAll", (self, damageInfo, hitObject) => { });
        public static event hook_OnHitAll OnHitAll { add => OnHitAllChain.Add(value); remove => OnHitAllChain.Remove(value); }
    }
}
