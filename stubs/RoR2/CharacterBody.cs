// Stand-in for the game's RoR2.CharacterBody: a character's stats, buffs, items (through its master) and life cycle.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instancesList);

        [Flags]
        public enum BodyFlags : uint
        {
            None = 0,
            Mechanical = 1u << 0
        }

        /// <summary>A buff that falls off when its timer runs out; each entry holds one stack.</summary>
        private class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
            public float totalDuration;
        }

        public string baseNameToken;
        public string subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public BodyIndex bodyIndex = BodyIndex.None;
        public BodyFlags bodyFlags;
        public bool isPlayerControlled;
        public bool isChampion;
        public bool isBoss;

        // Base stats and their growth per level above 1.
        public float baseMaxHealth = 100f, levelMaxHealth;
        public float baseRegen = 1f, levelRegen;
        public float baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7f, levelMoveSpeed;
        public float baseDamage = 12f, levelDamage;
        public float baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseCrit = 1f, levelCrit;
        public float baseArmor, levelArmor;
        public int baseJumpCount = 1;

        // Computed by RecalculateStats.
        public float level { get; set; } = 1f;
        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float maxShield { get; set; }
        public float moveSpeed { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float critMultiplier { get; set; } = 2f;
        public float armor { get; set; }
        public int maxJumpCount { get; set; }
        public float cursePenalty { get; set; } = 1f;

        private int[] buffs = new int[0];
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        internal bool statsDirty;
        private bool statsCalculated;

        private GameObject masterObjectValue;
        private Inventory subscribedInventory;

        public GameObject masterObject
        {
            get => masterObjectValue;
            set
            {
                masterObjectValue = value;
                Subscribe(value ? value.GetComponent<Inventory>() : null);
            }
        }

        public CharacterMaster master => masterObjectValue ? masterObjectValue.GetComponent<CharacterMaster>() : null;
        public Inventory inventory => masterObjectValue ? masterObjectValue.GetComponent<Inventory>() : null;
        public HealthComponent healthComponent => Find(ref healthComponentCache);
        public TeamComponent teamComponent => Find(ref teamComponentCache);
        public CharacterMotor characterMotor => Find(ref characterMotorCache);
        public SkillLocator skillLocator => Find(ref skillLocatorCache);
        public ModelLocator modelLocator => Find(ref modelLocatorCache);
        public InputBankTest inputBank => Find(ref inputBankCache);
        public CharacterDirection characterDirection => Find(ref characterDirectionCache);
        private CharacterDirection characterDirectionCache;
        private HealthComponent healthComponentCache;
        private TeamComponent teamComponentCache;
        private CharacterMotor characterMotorCache;
        private SkillLocator skillLocatorCache;
        private ModelLocator modelLocatorCache;
        private InputBankTest inputBankCache;

        /// <summary>A sibling component, found once it exists.</summary>
        private T Find<T>(ref T cache) where T : Component => cache ? cache : (cache = GetComponent<T>());
        /// <summary>The body's main hurt box; a body without one gets one on its own object.</summary>
        public HurtBox mainHurtBox => mainHurtBoxCache ? mainHurtBoxCache : (mainHurtBoxCache = GetComponentInChildren<HurtBox>() ?? gameObject.AddComponent<HurtBox>());
        private HurtBox mainHurtBoxCache;
        /// <summary>
        /// Both positions are the object's own position here, whereas the game gives a body
        /// distinct core and foot points.
        /// </summary>
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;
        public float radius { get; set; } = 1f;

        private void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        private void OnDisable() => instancesList.Remove(this);
        private void OnDestroy() => Subscribe(null);

        private void Subscribe(Inventory inv)
        {
            if (subscribedInventory == inv) return;
            if (subscribedInventory != null) subscribedInventory.onInventoryChanged -= OnInventoryChanged;
            subscribedInventory = inv;
            if (inv != null) inv.onInventoryChanged += OnInventoryChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start() => On.RoR2.CharacterBody.StartChain.Invoke(this);

        internal void StartBody()
        {
            RecalculateStats();
            CharacterMaster m = master;
            if (m) m.OnBodyStart(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FixedUpdate() => On.RoR2.CharacterBody.FixedUpdateChain.Invoke(this);

        /// <summary>
        /// This tick does much less than the game's FixedUpdate, which also keeps the body's combat
        /// stopwatches and other per-tick upkeep running.
        /// </summary>
        internal void FixedUpdateBody()
        {
            float dt = Time.fixedDeltaTime;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (i >= timedBuffs.Count) continue;
                TimedBuff t = timedBuffs[i];
                t.timer -= dt;
                if (t.timer > 0f) continue;
                timedBuffs.Remove(t);
                RemoveBuff(t.buffIndex);
            }
            // The gilded elite's behaviour stays on the body while it has that elite's buff.
            AddItemBehavior<AffixAurelioniteBehavior>(HasBuff(DLC2Content.Buffs.EliteAurelionite) ? 1 : 0);
            UpdateAffixLunar(dt);
            UpdateAllTemporaryVisualEffects();
            if (statsDirty) RecalculateStats();
        }

        /// <summary>How long the lunar elite's shard attack has run (see UpdateAffixLunar).</summary>
        public float affixLunarTime;

        /// <summary>The lunar elite's shard attack; the game's attack is not rebuilt, so this only keeps time while the body has the lunar aspect.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAffixLunar(float deltaTime)
        {
            if (HasBuff(RoR2Content.Buffs.AffixLunar)) affixLunarTime += deltaTime;
        }

        /// <summary>A behaviour that a body keeps for an item or aspect it has, with its stack.</summary>
        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }

        /// <summary>Keeps a behaviour of the type with the given stack on the body; a stack of 0 or less removes it.</summary>
        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            T behavior = GetComponent<T>();
            if (stack <= 0)
            {
                if (behavior) Destroy(behavior);
                return null;
            }
            if (!behavior)
            {
                behavior = gameObject.AddComponent<T>();
                behavior.body = this;
            }
            behavior.stack = stack;
            return behavior;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAllTemporaryVisualEffects() => On.RoR2.CharacterBody.UpdateAllTemporaryVisualEffectsChain.Invoke(this);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInventoryChanged() => On.RoR2.CharacterBody.OnInventoryChangedChain.Invoke(this);

        internal void OnInventoryChangedBody() => RecalculateStats();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RecalculateStats() => On.RoR2.CharacterBody.RecalculateStatsChain.Invoke(this);

        /// <summary>One plain formula per stat: (base + level growth) × (1 + mult adds) + flat adds.</summary>
        internal void RecalculateStatsBody()
        {
            statsDirty = false;
            var args = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            R2API.RecalculateStatsAPI.RaiseGetStatCoefficients(this, args);
            float lv = level - 1f;

            float oldMaxHealth = maxHealth, oldMaxShield = maxShield;
            cursePenalty = 1f + Mathf.Max(0f, args.baseCurseAdd);
            maxHealth = (baseMaxHealth + levelMaxHealth * lv) * (1f + args.healthMultAdd) / cursePenalty;
            maxShield = baseMaxShield + levelMaxShield * lv + args.baseShieldAdd;
            regen = baseRegen + levelRegen * lv + args.baseRegenAdd;
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv) * (1f + args.moveSpeedMultAdd);
            damage = (baseDamage + levelDamage * lv) * (1f + args.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv) * (1f + args.attackSpeedMultAdd);
            crit = baseCrit + levelCrit * lv + args.critAdd;
            critMultiplier = 2f * (1f + args.critDamageMultAdd);
            armor = baseArmor + levelArmor * lv + args.armorAdd;
            maxJumpCount = baseJumpCount + args.jumpCountAdd;

            if (skillLocator)
            {
                ApplySkill(skillLocator.primary, args.primarySkill);
                ApplySkill(skillLocator.secondary, args.secondarySkill);
                ApplySkill(skillLocator.utility, args.utilitySkill);
                ApplySkill(skillLocator.special, args.specialSkill);
            }

            if (healthComponent && healthComponent.alive)
            {
                // The first calculation fills the body; later growth in a maximum fills the new room.
                if (!statsCalculated) { healthComponent.health = maxHealth; healthComponent.shield = maxShield; }
                else
                {
                    if (maxHealth > oldMaxHealth) healthComponent.health += maxHealth - oldMaxHealth;
                    if (maxShield > oldMaxShield) healthComponent.shield += maxShield - oldMaxShield;
                }
                healthComponent.health = Mathf.Min(healthComponent.health, maxHealth);
                healthComponent.shield = Mathf.Min(healthComponent.shield, maxShield);
            }
            statsCalculated = true;
        }

        private static void ApplySkill(GenericSkill skill, R2API.RecalculateStatsAPI.SkillSlotStatModifiers mods)
        {
            if (!skill) return;
            skill.cooldownScale = mods.cooldownMultiplier;
            skill.bonusStockFromBody = mods.bonusStockAdd;
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);

        /// <summary>Shows the effect while active (made from the prefab on first need) and removes it when not.</summary>
        public void UpdateSingleTemporaryVisualEffect(ref TemporaryVisualEffect tempEffect, GameObject effectPrefab, float effectRadius, bool active, string childLocatorOverride = "")
        {
            if (active && !tempEffect && effectPrefab)
            {
                GameObject go = Instantiate(effectPrefab, transform.position, Quaternion.identity);
                go.transform.SetParent(transform);
                tempEffect = go.GetComponent<TemporaryVisualEffect>() ?? go.AddComponent<TemporaryVisualEffect>();
            }
            else if (!active && tempEffect)
            {
                Destroy(tempEffect.gameObject);
                tempEffect = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDisplayName() => On.RoR2.CharacterBody.GetDisplayNameChain.Invoke(this);

        internal string GetDisplayNameBody() => Language.GetString(baseNameToken);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUserName() => On.RoR2.CharacterBody.GetUserNameChain.Invoke(this);

        /// <summary>
        /// This always gives the display name. The game gives the player's own name for a body
        /// controlled by a player.
        /// </summary>
        internal string GetUserNameBody() => GetDisplayName();

        // ---- buffs ----

        private void EnsureBuffRoom(BuffIndex buffIndex)
        {
            if ((int)buffIndex >= buffs.Length) Array.Resize(ref buffs, Math.Max((int)buffIndex + 1, BuffCatalog.buffCount));
        }

        public int GetBuffCount(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public bool HasBuff(BuffDef buffDef) => buffDef && HasBuff(buffDef.buffIndex);

        /// <summary>Adds one stack (only the first of a buff that does not stack).</summary>
        public void AddBuff(BuffIndex buffIndex)
        {
            if (buffIndex < 0) return;
            EnsureBuffRoom(buffIndex);
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (def && !def.canStack && buffs[(int)buffIndex] > 0) return;
            buffs[(int)buffIndex]++;
            statsDirty = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddBuff(BuffDef buffDef) => On.RoR2.CharacterBody.AddBuff_BuffDefChain.Invoke(this, buffDef);

        internal void AddBuffBody(BuffDef buffDef) { if (buffDef) AddBuff(buffDef.buffIndex); }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            if (!HasBuff(buffIndex)) return;
            buffs[(int)buffIndex]--;
            statsDirty = true;
        }

        public void RemoveBuff(BuffDef buffDef) { if (buffDef) RemoveBuff(buffDef.buffIndex); }

        public void SetBuffCount(BuffIndex buffIndex, int newCount)
        {
            if (buffIndex < 0) return;
            while (GetBuffCount(buffIndex) > newCount) RemoveBuff(buffIndex);
            while (GetBuffCount(buffIndex) < newCount) AddBuff(buffIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTimedBuff(BuffDef buffDef, float duration) => On.RoR2.CharacterBody.AddTimedBuff_BuffDef_floatChain.Invoke(this, buffDef, duration);

        public void AddTimedBuff(BuffIndex buffIndex, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(buffIndex), duration);

        /// <summary>A buff that does not stack gets its timer refreshed; one that stacks gets another timed stack.</summary>
        internal void AddTimedBuffBody(BuffDef buffDef, float duration)
        {
            if (!buffDef || buffDef.buffIndex < 0) return;
            BuffIndex index = buffDef.buffIndex;
            if (!buffDef.canStack && HasBuff(index))
            {
                TimedBuff existing = timedBuffs.Find(t => t.buffIndex == index);
                if (existing != null)
                {
                    existing.timer = Mathf.Max(existing.timer, duration);
                    existing.totalDuration = Mathf.Max(existing.totalDuration, duration);
                }
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration, totalDuration = duration });
            AddBuff(buffDef);
        }

    }
}
