// Stand-in for the game's RoR2.GlobalEventManager: the hit and death events every character goes through.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class GlobalEventManager : MonoBehaviour
    {
        private static GlobalEventManager current;

        /// <summary>The scene's manager; the game always has one, so the stand-in makes it on first use.</summary>
        public static GlobalEventManager instance
        {
            get
            {
                if (!current) current = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
                return current;
            }
        }

        public static event Action<DamageReport> onCharacterDeathGlobal;

        /// <summary>The game's shared prefabs for on-hit and on-kill effects (blank assets here).</summary>
        public static class CommonAssets
        {
            /// <summary>The missile carries its controller (owner, proc chain) and its damage, as the game's prefab does.</summary>
            public static GameObject missilePrefab = Projectile("MissileProjectile");
            public static GameObject explodeOnDeathPrefab = GameObject.CreateAsset("WilloWispDelay");

            private static GameObject Projectile(string name)
            {
                GameObject prefab = GameObject.CreateAsset(name);
                prefab.AddComponent<RoR2.Projectile.ProjectileController>();
                prefab.AddComponent<RoR2.Projectile.ProjectileDamage>();
                return prefab;
            }
        }

        private void Awake() { if (!current) current = this; }

        /// <summary>The game's on-hit item effects are not rebuilt; the hook chain runs.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => On.RoR2.GlobalEventManager.OnHitEnemyChain.Invoke(this, damageInfo, victim);

        /// <summary>The game's on-hit-anything effects are not rebuilt; the hook chain runs.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) => On.RoR2.GlobalEventManager.OnHitAllChain.Invoke(this, damageInfo, hitObject);

        /// <summary>Raises onCharacterDeathGlobal for a death.</summary>
        public void OnCharacterDeath(DamageReport damageReport) => onCharacterDeathGlobal?.Invoke(damageReport);
    }
}
