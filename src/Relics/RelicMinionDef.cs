/*
 * Holds the configuration for one relic-summoned ally as plain mutable fields with no behavior. It
 * covers the relic kind, the respawn, follow, leash and spawn distances, stat scaling, the master
 * prefab address, names and tokens, skill blocking and placement flags.
 */
using R2API;
using RoR2;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// 味方(直接雇用)として召喚するレリックのミニオン定義。
    /// </summary>
    internal sealed class RelicMinionDef
    {
        /// <summary>対応する Relic の Kind。</summary>
        internal RelicStatKind Kind;

        internal float RespawnSeconds = 30f;
        internal float OwnerSenseRadius = 40f;
        internal float RecallDistance = 100f;
        internal float FollowMinDistance = 12f;
        internal float HardLeashMinDistance = 80f;
        internal float SpawnRadius = 4f;

        internal float HealthMultiplier = 1f;
        internal float DamageMultiplier = 1f;

        internal string MasterPrefabAddress;
        internal float BaseMaxHealth;
        internal float LevelMaxHealth;
        internal float BaseDamage;
        internal float LevelDamage;
        internal float MoveSpeed;
        internal bool IgnoreNodeGraph;
        /// <summary>
        /// Null means no elite kind is set.
        /// </summary>
        internal RelicStatKind? EliteKind;

        internal string NameToken;
        internal string NameEn;
        internal string NameJa;

        internal bool BlockOwnedSummons;
        internal string[] BlockedSkillNameFragments;
        /// <summary>
        /// Defaults to SkillSlot.None, while the fragment array stays null until assigned.
        /// </summary>
        internal SkillSlot BlockedSkillSlot = SkillSlot.None;

        internal bool CopyTurretItems;
        internal bool PlantOnGround;
    }
}
