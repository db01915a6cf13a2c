/*
 * Spawns a vanilla effect prefab at a point, unrotated, and reports whether it spawned.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.RelicRuntime
{
    /// バニラ EffectManager でエフェクトを出す共通処理。
    internal static class RelicVfx
    {
        /// <summary>
        /// Returns false without spawning when the prefab is null or lacks EffectComponent; the
        /// true argument transmits the effect over the network.
        /// </summary>
        internal static bool Play(GameObject prefab, Vector3 origin, float scale = 1f)
        {
            if (!prefab)
            {
                return false;
            }

            if (!prefab.GetComponent<EffectComponent>())
            {
                return false;
            }

            EffectManager.SpawnEffect(prefab, new EffectData
            {
                origin = origin,
                scale = scale,
                rotation = Quaternion.identity
            }, true);
            return true;
        }
    }

}
