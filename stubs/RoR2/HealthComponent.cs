// Stand-in for the game's RoR2.HealthComponent: health, shield and barrier, damage, healing and death.
using System;
using System.Runtime.CompilerServices;
using HostStandIn;
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        /// <summary>The item counts the game's damage code reads; the mod's IL patches look its fields up by name.</summary>
        public struct ItemCounts
        {
            public int bear;
            public int armorPlate;
        }

        /// <summary>The game's shared effect prefabs for damage reactions.</summary>
        public static class AssetReferences
        {
            public static GameObject bearEffectPrefab = GameObject.CreateAsset("BearProc");
        }

        /// <summary>Barrier drains from full to empty over this many seconds.</summary>
        private const float BarrierDrainSeconds = 30f;

        public float health;
        public float shield;
        public float barrier;
        public float Networkshield { get => shield; set => shield = value; }
        public bool isInFrozenState { get; set; }
        private bool dead;

        private CharacterBody bodyCache;
        public CharacterBody body => bodyCache ? bodyCache : (bodyCache = GetComponent<CharacterBody>());
        public bool alive => !dead;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullBarrier => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;

        /// <summary>Regeneration heals, and barrier drains, every frame.</summary>
        private void FixedUpdate()
        {
            if (!alive) return;
            float dt = Time.fixedDeltaTime;
            if (body && body.regen > 0f && health < fullHealth) Heal(body.regen * dt, default, false);
            if (barrier > 0f) barrier = Mathf.Max(0f, barrier - GetBarrierDecayRate() * dt);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBarrierDecayRate() => On.RoR2.HealthComponent.GetBarrierDecayRateChain.Invoke(this);

        internal float GetBarrierDecayRateBody() => fullBarrier / BarrierDrainSeconds;

        public void AddBarrier(float value)
        {
            if (!alive) return;
            barrier = Mathf.Clamp(barrier + value, 0f, fullBarrier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true) => On.RoR2.HealthComponent.HealChain.Invoke(this, amount, procChainMask, nonRegen);

        internal float HealBody(float amount)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(health + amount, fullHealth);
            return Mathf.Max(0f, health - before);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float HealFraction(float fraction, ProcChainMask procChainMask) => On.RoR2.HealthComponent.HealFractionChain.Invoke(this, fraction, procChainMask);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.TakeDamageChain.Invoke(this, damageInfo);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamageProcess(DamageInfo damageInfo) => On.RoR2.HealthComponent.TakeDamageProcessChain.Invoke(this, damageInfo);

        /// <summary>Skips a rejected hit; otherwise takes barrier, then shield, then health; at zero the body dies.</summary>
        internal void TakeDamageProcessBody(DamageInfo damageInfo)
        {
            if (!alive || damageInfo == null) return;
            if (IsParrying()) ProcParry(damageInfo);
            if (body && RoR2Content.Buffs.HiddenInvincibility && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                damageInfo.rejected = true;
            if (damageInfo.rejected) return;

            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            float amount = damageInfo.damage;
            if (damageInfo.crit) amount *= attackerBody ? attackerBody.critMultiplier : 2f;
            if (amount <= 0f) return;

            float before = combinedHealth;
            float rest = amount;
            float fromBarrier = Mathf.Min(barrier, rest); barrier -= fromBarrier; rest -= fromBarrier;
            float fromShield = Mathf.Min(shield, rest); shield -= fromShield; rest -= fromShield;
            health = Mathf.Max(0f, health - rest);
            if (health <= 0f) Die(new DamageReport(damageInfo, this, amount, before));
        }

        /// <summary>The game's parry window: a hit on a body holding the parrying buff is handed to ProcParry.</summary>
        private bool IsParrying()
        {
            if (!body) return false;
            for (int i = 0; i < BuffCatalog.buffCount; i++)
            {
                BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (def && body.HasBuff(def) && def.name.IndexOf("Parrying", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>The game's own parry; the stand-in only turns the hit away.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcParry(DamageInfo damageInfo)
        {
            if (damageInfo != null) damageInfo.rejected = true;
        }

        /// <summary>Kills the body at once, credited to the given killer.</summary>
        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!alive) return;
            var info = new DamageInfo
            {
                attacker = killerOverride,
                inflictor = inflictorOverride,
                damage = combinedHealth,
                damageType = damageType,
                position = transform.position,
                procCoefficient = 0f
            };
            float before = combinedHealth;
            health = shield = barrier = 0f;
            Die(new DamageReport(info, this, before, before));
        }

        /// <summary>Death: the global death event, then the master's OnBodyDeath; the body object goes at the end of the frame.</summary>
        private void Die(DamageReport report)
        {
            dead = true;
            health = shield = barrier = 0f;
            GlobalEventManager.instance.OnCharacterDeath(report);
            CharacterMaster master = body ? body.master : null;
            if (master) master.OnBodyDeath(body);
            Destroy(gameObject, Host.FrameTime);
        }
    }
}
