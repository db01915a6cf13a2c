/*
 * Holds the settings for one relic-summoned minion: its relic kind, master prefab address, base
 * and per-level health and damage, movement and respawn timing, and the distances for following,
 * sensing and leashing. It also sets spawn placement, display names, and flags for elite kind,
 * skill blocking, item copying and ground planting. The fields are plain and mutable, and the
 * defaults below apply unless the code that builds the definition sets them.
 */
using System;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicMinionDef
    {
        internal RelicStatKind Kind;
        internal string MasterPrefabAddress;
        internal float BaseMaxHealth;
        internal float LevelMaxHealth;
        internal float BaseDamage;
        internal float LevelDamage;
        internal float MoveSpeed;
        internal float RespawnSeconds = 30f;
        /// <summary>
        /// 停止時の索敵半径（オーナーからの距離）。
        /// </summary>
        internal float OwnerSenseRadius = 40f;
        /// <summary>リーシュ・リコール距離。</summary>
        internal float RecallDistance = 100f;
        /// <summary>
        /// オーナーへの追従距離。
        /// </summary>
        internal float FollowMinDistance = 12f;
        /// <summary>
        /// 強制リーシュの距離。
        /// </summary>
        internal float HardLeashMinDistance = 80f;
        internal float SpawnRadius = 4f;
        /// <summary>HP 倍率。</summary>
        internal float HealthMultiplier = 1f;
        /// <summary>ダメージ倍率。</summary>
        internal float DamageMultiplier = 1f;
        internal bool IgnoreNodeGraph;
        /// <summary>
        /// Null means no elite kind is set for this minion.
        /// </summary>
        internal RelicStatKind? EliteKind;
        internal string NameToken;
        internal string NameEn;
        internal string NameJa;
        /// <summary>所有する召喚を封じる。</summary>
        internal bool BlockOwnedSummons;
        internal string[] BlockedSkillNameFragments;
        /// <summary>タレット用にアイテムをコピーする。</summary>
        internal bool CopyTurretItems;
        /// <summary>地面に据え置く（タレット系）。</summary>
        internal bool PlantOnGround;
        internal SkillSlot BlockedSkillSlot = SkillSlot.None;
    }
}
