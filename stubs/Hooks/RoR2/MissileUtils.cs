// Stand-in for MonoMod's generated On.RoR2.MissileUtils hook chains (the mod joins them through MonoMod.RuntimeDetour.Hook).
using HostStandIn;
using UnityEngine;

namespace On.RoR2
{
    /// <summary>
    /// HookChains are kept for two FireMissile overloads, told apart only by delegate signature
    /// since both name FireMissile, and for GetMoreMissileDamageMultiplier; no events are declared.
    /// </summary>
    public static class MissileUtils
    {
        public delegate void orig_FireMissile_9(Vector3 position, global::RoR2.CharacterBody attackerBody, global::RoR2.ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, global::RoR2.DamageColorIndex damageColorIndex, bool addMissileProc);
        internal static readonly HookChain<orig_FireMissile_9> FireMissile_9Chain =
            new HookChain<orig_FireMissile_9>(typeof(global::RoR2.MissileUtils), "FireMissile", global::RoR2.MissileUtils.FireMissile9Body);

        public delegate void orig_FireMissile_11(Vector3 position, global::RoR2.CharacterBody attackerBody, global::RoR2.ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, global::RoR2.DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc);
        internal static readonly HookChain<orig_FireMissile_11> FireMissile_11Chain =
            new HookChain<orig_FireMissile_11>(typeof(global::RoR2.MissileUtils), "FireMissile", global::RoR2.MissileUtils.FireMissile11Body);

        public delegate float orig_GetMoreMissileDamageMultiplier(int moreMissileCount);
        internal static readonly HookChain<orig_GetMoreMissileDamageMultiplier> GetMoreMissileDamageMultiplierChain =
            new HookChain<orig_GetMoreMissileDamageMultiplier>(typeof(global::RoR2.MissileUtils), "GetMoreMissileDamageMultiplier", global::RoR2.MissileUtils.GetMoreMissileDamageMultiplierBody);
    }
}
