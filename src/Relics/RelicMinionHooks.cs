/*
 * Gives relic holders summoned minions and keeps them behaving as intended. The Specs table maps
 * each relic kind to a master prefab, stat overrides and optional elite, name and summon-blocking
 * settings, and ConfigureMinion applies one spec to a summoned master and its body. Register fills
 * the kind lookup, adds name tokens and installs game hooks; Unregister removes them and restores
 * any colliders still switched off. Most hooks let teams owning a CollectiveBeetleQueenMinions or
 * CollectiveTurretMinions minion, or an EliteAffixCollective holder, shoot through their own
 * Collective shields, using a shield cache rebuilt at most every five frames. Server-side hooks
 * cap or block summons made by marked minions.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2FirstMod.Relics
{
    internal static class RelicMinionHooks
    {
        /// <summary>
        /// Seconds of run fixed time before IsBeforeRunStartSpawn reports false; read by other code
        /// that decides when minions may first spawn.
        /// </summary>
        internal const float RunStartSpawnDelaySeconds = 6f;
        /// <summary>
        /// Beetle guard cap per CollectiveBeetleQueenMinions team. At 0, GuardCapForTeam returns 0,
        /// so every guard or egg summon those queens attempt is refused and any such guard that
        /// starts is killed.
        /// </summary>
        internal const int CollectiveBeetleGuardsPerQueen = 0;

        /// <summary>
        /// One entry per minion relic kind. Register indexes them by Kind, so a later entry with a
        /// repeated Kind would replace an earlier one in SpecsByKind. HasMinionRelic scans this
        /// array in order to decide whether a body needs a director.
        /// </summary>
        internal static readonly RelicMinionDef[] Specs =
        {
            new RelicMinionDef
            {
                // Stats use either absolute values or multipliers. A BaseMaxHealth above zero
                // replaces the prefab's health, otherwise HealthMultiplier scales it; damage
                // follows the same rule with BaseDamage and DamageMultiplier. For this wisp, base
                // and level health are multiplied by 5 and base and level damage by 10.
                Kind = RelicStatKind.LesserWispMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Wisp.WispMaster_prefab,
                HealthMultiplier = 5f,
                DamageMultiplier = 10f,
                IgnoreNodeGraph = true
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.LemurianMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Lemurian.LemurianMaster_prefab,
                BaseMaxHealth = 240f,
                LevelMaxHealth = 72f,
                DamageMultiplier = 1.6f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.BlindVerminMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_Vermin.VerminMaster_prefab,
                BaseMaxHealth = 360f,
                LevelMaxHealth = 108f,
                DamageMultiplier = 3.4f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.HermitCrabMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_HermitCrab.HermitCrabMaster_prefab,
                BaseMaxHealth = 240f,
                LevelMaxHealth = 72f,
                DamageMultiplier = 2f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.ImpMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Imp.ImpMaster_prefab,
                BaseMaxHealth = 480f,
                LevelMaxHealth = 144f,
                DamageMultiplier = 1.4f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.AlloyVultureMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Vulture.VultureMaster_prefab,
                BaseMaxHealth = 600f,
                LevelMaxHealth = 180f,
                BaseDamage = 20f,
                LevelDamage = 4f,
                IgnoreNodeGraph = true
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.ChildMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC2_Child.ChildMaster_prefab,
                BaseMaxHealth = 240f,
                LevelMaxHealth = 72f,
                DamageMultiplier = 1.5f,
                IgnoreNodeGraph = true
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.SolusProspectorMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPaths.Version_1_39_0.RoR2_DLC3_WorkerUnit.WorkerUnitMaster_prefab,
                BaseMaxHealth = 1440f,
                LevelMaxHealth = 432f,
                DamageMultiplier = 21.6f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.MiniMushrumMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_MiniMushroom.MiniMushroomMaster_prefab,
                BaseMaxHealth = 480f,
                LevelMaxHealth = 144f,
                DamageMultiplier = 2f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.BrassContraptionMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Bell.BellMaster_prefab,
                IgnoreNodeGraph = true
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.BighornBisonMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Bison.BisonMaster_prefab,
                BaseMaxHealth = 480f,
                LevelMaxHealth = 144f,
                DamageMultiplier = 18f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.StoneGolemMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Golem.GolemMaster_prefab,
                BaseMaxHealth = 1440f,
                LevelMaxHealth = 432f,
                DamageMultiplier = 5f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.GreaterWispMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_GreaterWisp.GreaterWispMaster_prefab,
                BaseMaxHealth = 900f,
                LevelMaxHealth = 270f,
                DamageMultiplier = 2.4f,
                IgnoreNodeGraph = true
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.ClayApothecaryMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_ClayGrenadier.ClayGrenadierMaster_prefab,
                BaseMaxHealth = 1440f,
                LevelMaxHealth = 432f,
                DamageMultiplier = 2.5f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.GipMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_Gup.GipMaster_prefab,
                BaseMaxHealth = 480f,
                LevelMaxHealth = 144f,
                DamageMultiplier = 50f
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.BlazingLunarWispMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LunarWisp.LunarWispMaster_prefab,
                BaseMaxHealth = 5100f,
                LevelMaxHealth = 1530f,
                BaseDamage = 562.5f,
                LevelDamage = 112.5f,
                IgnoreNodeGraph = true,
                EliteKind = RelicStatKind.EliteAffixBlazing,
                NameToken = "TICK_RELIC_MINION_C01",
                NameEn = "Blazing Lunar Chimera",
                NameJa = "ブレイジング ルナ キメラ"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.GlacialLunarExploderMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LunarExploder.LunarExploderMaster_prefab,
                RespawnSeconds = 5f,
                BaseMaxHealth = 680f,
                LevelMaxHealth = 204f,
                BaseDamage = 132f,
                LevelDamage = 26.4f,
                EliteKind = RelicStatKind.EliteAffixGlacial,
                NameToken = "TICK_RELIC_MINION_C02",
                NameEn = "Glacial Lunar Chimera",
                NameJa = "グレイシャル ルナ キメラ"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.OverloadingLunarGolemMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LunarGolem.LunarGolemMaster_prefab,
                BaseMaxHealth = 24000f,
                LevelMaxHealth = 7200f,
                BaseDamage = 630f,
                LevelDamage = 126f,
                MoveSpeed = 12f,
                EliteKind = RelicStatKind.EliteAffixOverloading,
                NameToken = "TICK_RELIC_MINION_C03",
                NameEn = "Overloading Lunar Chimera",
                NameJa = "オーバーローディング ルナ キメラ"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.MalachiteOverloadingWormMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ElectricWorm.ElectricWormMaster_prefab,
                BaseMaxHealth = 15000f,
                LevelMaxHealth = 4500f,
                BaseDamage = 4000f,
                LevelDamage = 800f,
                IgnoreNodeGraph = true,
                EliteKind = RelicStatKind.EliteAffixMalachite,
                NameToken = "TICK_RELIC_MINION_C04",
                NameEn = "Malachite Overloading Worm",
                NameJa = "マラカイト オーバーローディング ワーム"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.CelestineVagrantMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Vagrant.VagrantMaster_prefab,
                BaseMaxHealth = 6120f,
                LevelMaxHealth = 1836f,
                BaseDamage = 187.5f,
                LevelDamage = 37.5f,
                MoveSpeed = 12f,
                IgnoreNodeGraph = true,
                EliteKind = RelicStatKind.EliteAffixCelestine,
                NameToken = "TICK_RELIC_MINION_C05",
                NameEn = "Celestine Wandering Vagrant",
                NameJa = "セレステイン ワンダリング ベイグラント"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.PerfectedHalcyoniteMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC2_Halcyonite.HalcyoniteMaster_prefab,
                BaseMaxHealth = 28800f,
                LevelMaxHealth = 8640f,
                BaseDamage = 2880f,
                LevelDamage = 576f,
                MoveSpeed = 12f,
                EliteKind = RelicStatKind.EliteAffixPerfected,
                NameToken = "TICK_RELIC_MINION_C06",
                NameEn = "Perfected Halcyonite",
                NameJa = "パーフェクテッド ハルシオナイト"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.MendingGrovetenderMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Gravekeeper.GravekeeperMaster_prefab,
                BaseMaxHealth = 28800f,
                LevelMaxHealth = 8640f,
                BaseDamage = 350f,
                LevelDamage = 70f,
                EliteKind = RelicStatKind.EliteAffixMending,
                NameToken = "TICK_RELIC_MINION_C07",
                NameEn = "Mending Grovetender",
                NameJa = "メンディング 森の番人"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.VoidtouchedClayTemplarMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ClayBruiser.ClayBruiserMaster_prefab,
                BaseMaxHealth = 8160f,
                LevelMaxHealth = 2448f,
                BaseDamage = 175f,
                LevelDamage = 35f,
                EliteKind = RelicStatKind.EliteAffixVoid,
                NameToken = "TICK_RELIC_MINION_C08",
                NameEn = "Voidtouched Clay Templar",
                NameJa = "ヴォイドタッチド 粘土の騎士"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.GildedImpOverlordMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ImpBoss.ImpBossMaster_prefab,
                BaseMaxHealth = 28800f,
                LevelMaxHealth = 8640f,
                BaseDamage = 1152f,
                LevelDamage = 230.4f,
                EliteKind = RelicStatKind.EliteAffixGilded,
                NameToken = "TICK_RELIC_MINION_C09",
                NameEn = "Gilded Imp Overlord",
                NameJa = "ギルデッド インプの王"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.TwistedBlindPestMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_FlyingVermin.FlyingVerminMaster_prefab,
                BaseMaxHealth = 3060f,
                LevelMaxHealth = 918f,
                BaseDamage = 585f,
                LevelDamage = 117f,
                IgnoreNodeGraph = true,
                EliteKind = RelicStatKind.EliteAffixTwisted,
                NameToken = "TICK_RELIC_MINION_C10",
                NameEn = "Twisted Blind Pest",
                NameJa = "ツイステッド 見境なき害虫"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.CollectiveBeetleQueenMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_BeetleQueen.BeetleQueenMaster_prefab,
                BaseMaxHealth = 8160f,
                LevelMaxHealth = 2448f,
                BaseDamage = 412f,
                LevelDamage = 82.4f,
                EliteKind = RelicStatKind.EliteAffixCollective,
                NameToken = "TICK_RELIC_MINION_C11",
                NameEn = "Collective Beetle Queen",
                NameJa = "コレクティブ ビートル クイーン",
                BlockOwnedSummons = true,
                BlockedSkillSlot = SkillSlot.Special,
                BlockedSkillNameFragments = new string[] { "SummonEggs", "SummonBeetle" }
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.BlazingElderLemurianMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBruiserMaster_prefab,
                BaseMaxHealth = 8160f,
                LevelMaxHealth = 2448f,
                BaseDamage = 937.5f,
                LevelDamage = 187.5f,
                EliteKind = RelicStatKind.EliteAffixBlazing,
                NameToken = "TICK_RELIC_MINION_C12A",
                NameEn = "Blazing Elder Lemurian",
                NameJa = "ブレイジング エルダー レムリアン"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.GlacialElderLemurianMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBruiserMaster_prefab,
                BaseMaxHealth = 8160f,
                LevelMaxHealth = 2448f,
                BaseDamage = 937.5f,
                LevelDamage = 187.5f,
                EliteKind = RelicStatKind.EliteAffixGlacial,
                NameToken = "TICK_RELIC_MINION_C12B",
                NameEn = "Glacial Elder Lemurian",
                NameJa = "グレイシャル エルダー レムリアン"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.OverloadingAlloyHunterMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPaths.Version_1_39_0.RoR2_DLC3_VultureHunter.VultureHunterMaster_prefab,
                BaseMaxHealth = 15000f,
                LevelMaxHealth = 4500f,
                BaseDamage = 1000f,
                LevelDamage = 200f,
                IgnoreNodeGraph = true,
                EliteKind = RelicStatKind.EliteAffixOverloading,
                NameToken = "TICK_RELIC_MINION_C13",
                NameEn = "Overloading Alloy Hunter",
                NameJa = "オーバーローディング 合金のハンター"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.MalachiteImpOverlordMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ImpBoss.ImpBossMaster_prefab,
                BaseMaxHealth = 28800f,
                LevelMaxHealth = 8640f,
                BaseDamage = 1152f,
                LevelDamage = 230.4f,
                EliteKind = RelicStatKind.EliteAffixMalachite,
                NameToken = "TICK_RELIC_MINION_C04ALT",
                NameEn = "Malachite Imp Overlord",
                NameJa = "マラカイト インプの王"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.MendingOverloadingWormMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ElectricWorm.ElectricWormMaster_prefab,
                BaseMaxHealth = 15000f,
                LevelMaxHealth = 4500f,
                BaseDamage = 4000f,
                LevelDamage = 800f,
                IgnoreNodeGraph = true,
                EliteKind = RelicStatKind.EliteAffixMending,
                NameToken = "TICK_RELIC_MINION_C07ALT",
                NameEn = "Mending Overloading Worm",
                NameJa = "メンディング オーバーローディング ワーム"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.StygianGrovetenderMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Gravekeeper.GravekeeperMaster_prefab,
                BaseMaxHealth = 28800f,
                LevelMaxHealth = 8640f,
                BaseDamage = 350f,
                LevelDamage = 70f,
                EliteKind = RelicStatKind.EliteAffixStygian,
                NameToken = "TICK_RELIC_MINION_C12STY",
                NameEn = "Stygian Grovetender",
                NameJa = "スティジアン 森の番人"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.GildedShruumMinions,
                MasterPrefabAddress = "RoR2/DLC4/BigMush/BigMushMaster.prefab",
                BaseMaxHealth = 28800f,
                LevelMaxHealth = 8640f,
                BaseDamage = 2304f,
                LevelDamage = 460.8f,
                MoveSpeed = 6f,
                EliteKind = RelicStatKind.EliteAffixGilded,
                NameToken = "TICK_RELIC_MINION_C09ALT",
                NameEn = "Gilded Shruum",
                NameJa = "ギルデッド シュルウム",
                BlockOwnedSummons = true,
                BlockedSkillSlot = SkillSlot.Secondary,
                BlockedSkillNameFragments = new string[] { "MyceliumCage" }
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.CollectiveTurretMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.EngiTurretMaster_prefab,
                EliteKind = RelicStatKind.EliteAffixCollective,
                NameToken = "TICK_RELIC_MINION_A11",
                NameEn = "Collective Turret",
                NameJa = "コレクティブ タレット",
                CopyTurretItems = true,
                PlantOnGround = true
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.LynxDeadeyeMinions,
                MasterPrefabAddress = "RoR2/DLC4/LynxArcher/LynxArcherMaster.prefab",
                BaseMaxHealth = 240f,
                LevelMaxHealth = 72f,
                DamageMultiplier = 4f,
                NameToken = "TICK_RELIC_MINION_SP0A",
                NameEn = "Lynx Deadeye",
                NameJa = "リンクス族のデッドアイ"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.LynxAssassinMinions,
                MasterPrefabAddress = "RoR2/DLC4/LynxAmbusher/LynxAmbusherMaster.prefab",
                BaseMaxHealth = 240f,
                LevelMaxHealth = 72f,
                DamageMultiplier = 4f,
                NameToken = "TICK_RELIC_MINION_SP0B",
                NameEn = "Lynx Assassin",
                NameJa = "リンクス族のアサシン"
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.LynxBerserkerMinions,
                MasterPrefabAddress = "RoR2/DLC4/Lynx2/Lynx2Master.prefab",
                BaseMaxHealth = 240f,
                LevelMaxHealth = 72f,
                DamageMultiplier = 4f,
                NameToken = "TICK_RELIC_MINION_SP0C",
                NameEn = "Lynx Berserker",
                NameJa = "リンクス族のバーサーカー"
            }
        };

        /// <summary>
        /// Kind-to-spec lookup built by Register from Specs and emptied by Unregister; TryGetSpec
        /// returns nothing until Register has run.
        /// </summary>
        private static readonly Dictionary<RelicStatKind, RelicMinionDef> SpecsByKind = new Dictionary<RelicStatKind, RelicMinionDef>();
        /// <summary>
        /// Master prefabs loaded through Addressables, cached per kind so each address is loaded
        /// synchronously only once while the object stays alive.
        /// </summary>
        private static readonly Dictionary<RelicStatKind, GameObject> MasterPrefabs = new Dictionary<RelicStatKind, GameObject>();
        /// <summary>
        /// Every shield collider found in the last rebuild, with the team it belongs to;
        /// BeginAllyShieldPass and projectile ignoring walk this list.
        /// </summary>
        private static readonly List<CachedOrb> CachedOrbs = new List<CachedOrb>();
        /// <summary>
        /// Approximate spheres around each Collective attachment, used for ray-versus-dome tests.
        /// Unlike the collider lists, these are rebuilt every frame the cache is queried so they
        /// follow moving attachments.
        /// </summary>
        private static readonly List<CachedDomeSphere> CachedDomeSpheres = new List<CachedDomeSphere>();
        /// <summary>
        /// Same colliders as CachedOrbs keyed for fast lookup, so a hit collider can be checked
        /// without scanning the list and duplicates are refused.
        /// </summary>
        private static readonly Dictionary<Collider, TeamIndex> CachedOrbTeams = new Dictionary<Collider, TeamIndex>();
        /// <summary>
        /// Teams that currently own a qualifying queen, turret or EliteAffixCollective holder.
        /// Almost every shield hook returns early when the attacker's team is not in this set.
        /// </summary>
        private static readonly HashSet<TeamIndex> CachedQueenTeams = new HashSet<TeamIndex>();
        /// <summary>
        /// Attachments already scanned this rebuild. It stops the recursive walk through collective
        /// members from revisiting one attachment, and RefreshDomeSpherePositions rebuilds the dome
        /// spheres from it.
        /// </summary>
        private static readonly HashSet<AffixCollectiveAttachmentBehaviour> CachedAttachments = new HashSet<AffixCollectiveAttachmentBehaviour>();
        /// <summary>
        /// Bodies already scanned this rebuild; AddBodyOrbs uses it to stop re-entry when
        /// collective members list each other.
        /// </summary>
        private static readonly HashSet<CharacterBody> CachedOrbBodies = new HashSet<CharacterBody>();
        /// <summary>
        /// Bodies of the qualifying masters found by the rebuild; their orbs are collected before
        /// the rest of their teams.
        /// </summary>
        private static readonly List<CharacterBody> CachedQueenBodies = new List<CharacterBody>();
        /// <summary>
        /// Original layer and enabled state of each collider switched off by the outermost ally
        /// pass, restored when that pass ends.
        /// </summary>
        private static readonly List<ShieldColliderState> ActiveShieldPass = new List<ShieldColliderState>();
        /// <summary>
        /// Frame the cache was last brought up to date; -1 forces the next query to rebuild.
        /// </summary>
        private static int shieldCacheFrame = -1;
        /// <summary>
        /// Frame of the last full collider rebuild; -1 means no rebuild has happened since the last
        /// clear.
        /// </summary>
        private static int shieldColliderCacheFrame = -1;
        /// <summary>
        /// Bumped on every clear and full rebuild, including a rebuild that finds no qualifying
        /// team. Dome refreshes between rebuilds do not bump it.
        /// </summary>
        private static int shieldCacheGeneration;
        /// <summary>
        /// Nesting depth of ally passes. Only the outermost Begin switches colliders off and only
        /// the matching outermost End switches them back on.
        /// </summary>
        private static int shieldPassDepth;
        /// <summary>
        /// A rebuild happens once at least this many frames have passed since the last one.
        /// Example: rebuild on frame 100, dome refresh only on frames 101 to 104, full rebuild
        /// again on frame 105.
        /// </summary>
        private const int ShieldColliderRebuildIntervalFrames = 5;

        /// <summary>
        /// Lets other code store the value and later compare it to tell whether the shield collider
        /// cache was cleared or rebuilt in between.
        /// </summary>
        internal static int ShieldCacheGeneration
        {
            get { return shieldCacheGeneration; }
        }

        /// <summary>
        /// Must run before any TryGetSpec call. Each named spec gets an English string and a
        /// Japanese override under the same token, which name hooks and body name tokens later
        /// resolve.
        /// </summary>
        internal static void Register()
        {
            SpecsByKind.Clear();
            foreach (RelicMinionDef spec in Specs)
            {
                SpecsByKind[spec.Kind] = spec;
                if (!string.IsNullOrEmpty(spec.NameToken))
                {
                    R2API.LanguageAPI.Add(spec.NameToken, spec.NameEn);
                    R2API.LanguageAPI.Add(spec.NameToken, spec.NameJa, "ja");
                }
            }

            // Hook order does not matter, but each hook added here has a matching removal in
            // Unregister; a hook added in one place must also be removed in the other.
            On.RoR2.CharacterBody.GetUserName += CharacterBody_GetUserName;
            On.RoR2.Util.GetBestBodyName += Util_GetBestBodyName;
            On.RoR2.Util.GetBestBodyNameColored += Util_GetBestBodyNameColored;
            On.RoR2.CharacterBody.GetDisplayName += CharacterBody_GetDisplayName;
            On.RoR2.BulletAttack.Fire += BulletAttack_Fire;
            On.RoR2.BulletAttack.DefaultFilterCallbackImplementation += BulletAttack_DefaultFilterCallbackImplementation;
            On.RoR2.OverlapAttack.Fire += OverlapAttack_Fire;
            On.RoR2.BlastAttack.Fire += BlastAttack_Fire;
            On.RoR2.Projectile.ProjectileController.OnCollisionEnter += ProjectileController_OnCollisionEnter;
            On.RoR2.Projectile.ProjectileController.Start += ProjectileController_Start;
            On.RoR2.Projectile.ProjectileController.OnEnable += ProjectileController_OnEnable;
            On.RoR2.MasterSummon.Perform += MasterSummon_Perform;
            On.RoR2.DirectorCore.TrySpawnObject += DirectorCore_TrySpawnObject;
            On.RoR2.CharacterMaster.OnBodyStart += CharacterMaster_OnBodyStart;
            On.EntityStates.BeetleQueenMonster.SummonEggs.SummonEgg += SummonEggs_SummonEgg;
            On.RoR2.Util.CharacterRaycast += Util_CharacterRaycast;
            On.RoR2.Util.CharacterSpherecast += Util_CharacterSpherecast;
            On.RoR2.Util.HandleCharacterPhysicsCastResults += Util_HandleCharacterPhysicsCastResults;
            On.RoR2.InputBankTest.GetAimRaycast += InputBankTest_GetAimRaycast;
            On.RoR2.InputBankTest.GetAimRay += InputBankTest_GetAimRay;
            On.EntityStates.BaseState.GetAimRay += BaseState_GetAimRay;
            On.RoR2.CameraRigController.ModifyAimRayIfApplicable += CameraRigController_ModifyAimRayIfApplicable;
            On.RoR2.CameraRigController.Raycast += CameraRigController_Raycast;
            On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo += ProjectileManager_FireProjectile;
            On.RoR2.TrajectoryAimAssist.ProcessPotentialTargets += TrajectoryAimAssist_ProcessPotentialTargets;
            On.RoR2.TrajectoryAimAssist.PerformAimAssistInternal += TrajectoryAimAssist_PerformAimAssistInternal;
        }

        /// <summary>
        /// Removes every hook first, then puts back any colliders a pass left disabled, so no
        /// shield stays switched off after unloading. The caches and specs are cleared last.
        /// </summary>
        internal static void Unregister()
        {
            On.RoR2.CharacterBody.GetUserName -= CharacterBody_GetUserName;
            On.RoR2.Util.GetBestBodyName -= Util_GetBestBodyName;
            On.RoR2.Util.GetBestBodyNameColored -= Util_GetBestBodyNameColored;
            On.RoR2.CharacterBody.GetDisplayName -= CharacterBody_GetDisplayName;
            On.RoR2.BulletAttack.Fire -= BulletAttack_Fire;
            On.RoR2.BulletAttack.DefaultFilterCallbackImplementation -= BulletAttack_DefaultFilterCallbackImplementation;
            On.RoR2.OverlapAttack.Fire -= OverlapAttack_Fire;
            On.RoR2.BlastAttack.Fire -= BlastAttack_Fire;
            On.RoR2.Projectile.ProjectileController.OnCollisionEnter -= ProjectileController_OnCollisionEnter;
            On.RoR2.Projectile.ProjectileController.Start -= ProjectileController_Start;
            On.RoR2.Projectile.ProjectileController.OnEnable -= ProjectileController_OnEnable;
            On.RoR2.MasterSummon.Perform -= MasterSummon_Perform;
            On.RoR2.DirectorCore.TrySpawnObject -= DirectorCore_TrySpawnObject;
            On.RoR2.CharacterMaster.OnBodyStart -= CharacterMaster_OnBodyStart;
            On.EntityStates.BeetleQueenMonster.SummonEggs.SummonEgg -= SummonEggs_SummonEgg;
            On.RoR2.Util.CharacterRaycast -= Util_CharacterRaycast;
            On.RoR2.Util.CharacterSpherecast -= Util_CharacterSpherecast;
            On.RoR2.Util.HandleCharacterPhysicsCastResults -= Util_HandleCharacterPhysicsCastResults;
            On.RoR2.InputBankTest.GetAimRaycast -= InputBankTest_GetAimRaycast;
            On.RoR2.InputBankTest.GetAimRay -= InputBankTest_GetAimRay;
            On.EntityStates.BaseState.GetAimRay -= BaseState_GetAimRay;
            On.RoR2.CameraRigController.ModifyAimRayIfApplicable -= CameraRigController_ModifyAimRayIfApplicable;
            On.RoR2.CameraRigController.Raycast -= CameraRigController_Raycast;
            On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo -= ProjectileManager_FireProjectile;
            On.RoR2.TrajectoryAimAssist.ProcessPotentialTargets -= TrajectoryAimAssist_ProcessPotentialTargets;
            On.RoR2.TrajectoryAimAssist.PerformAimAssistInternal -= TrajectoryAimAssist_PerformAimAssistInternal;
            RestoreActiveShieldPass();
            ClearC11ShieldCache();
            SpecsByKind.Clear();
            MasterPrefabs.Clear();
        }

        /// <summary>
        /// Returns null for unmarked bodies and for specs without a NameToken, so every name hook
        /// falls back to the game's own result in those cases.
        /// </summary>
        private static string NamedRelicMinionName(CharacterBody body)
        {
            RelicMinionDef spec = NamedSpec(body);
            if (spec == null || string.IsNullOrEmpty(spec.NameToken))
                return null;
            return RoR2.Language.GetString(spec.NameToken);
        }

        /// <summary>
        /// Null-coalescing keeps the original name unless NamedRelicMinionName found a localized
        /// spec name.
        /// </summary>
        private static string CharacterBody_GetUserName(On.RoR2.CharacterBody.orig_GetUserName orig, CharacterBody self)
        {
            return NamedRelicMinionName(self) ?? orig(self);
        }

        private static string CharacterBody_GetDisplayName(On.RoR2.CharacterBody.orig_GetDisplayName orig, CharacterBody self)
        {
            return NamedRelicMinionName(self) ?? orig(self);
        }

        /// <summary>
        /// Null and destroyed objects give a null body, which NamedRelicMinionName turns into null,
        /// so the original method handles them.
        /// </summary>
        private static string Util_GetBestBodyName(On.RoR2.Util.orig_GetBestBodyName orig, GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return NamedRelicMinionName(body) ?? orig(bodyObject);
        }

        /// <summary>
        /// The name is colored with the elite color of the body's current equipment when that
        /// equipment maps to an elite, otherwise with the body's own color.
        /// </summary>
        private static string Util_GetBestBodyNameColored(On.RoR2.Util.orig_GetBestBodyNameColored orig, GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            string named = NamedRelicMinionName(body);
            if (named == null)
                return orig(bodyObject);
            Color tint = body ? body.bodyColor : Color.white;
            if (body && body.inventory)
            {
                EliteDef eliteDef = RoR2.EliteCatalog.GetEliteDefFromEquipmentIndex(body.inventory.currentEquipmentIndex);
                if (eliteDef)
                    tint = eliteDef.color;
            }
            return RoR2.Util.GenerateColoredString(named, tint);
        }

        /// <summary>
        /// Looks first at a marker on the body and uses it only if it holds a spec. Otherwise a
        /// marker on the master is returned even if its Spec is null, which callers treat as not
        /// named.
        /// </summary>
        private static RelicMinionDef NamedSpec(CharacterBody body)
        {
            if (!body)
                return null;
            RelicMinionMarker marker = body.GetComponent<RelicMinionMarker>();
            if (marker != null && marker.Spec != null)
                return marker.Spec;
            if (body.master)
            {
                RelicMinionMarker masterMarker = body.master.GetComponent<RelicMinionMarker>();
                if (masterMarker != null)
                    return masterMarker.Spec;
            }
            return null;
        }

        /// <summary>
        /// True when either the body or its master carries a marker. ConfigureMinion puts the
        /// marker on both, so this holds for a minion before and after its body starts.
        /// </summary>
        internal static bool IsRelicMinion(CharacterBody body)
        {
            if (!body)
                return false;
            if (body.GetComponent<RelicMinionMarker>())
                return true;
            return body.master && body.master.GetComponent<RelicMinionMarker>();
        }

        /// <summary>
        /// Null for unmarked bodies and for specs without an elite kind.
        /// </summary>
        internal static RelicStatKind? EliteKindFor(CharacterBody body)
        {
            RelicMinionDef spec = NamedSpec(body);
            return spec?.EliteKind;
        }

        /// <summary>
        /// A body belongs to the family in four ways, tested from cheapest to costliest: a
        /// qualifying queen or turret somewhere up its owner chain, its own EliteAffixCollective
        /// relic effect, its own spec being one of the two Collective kinds, or carrying the
        /// EliteCollective buff while on a team the cache lists. Only the last check touches the
        /// shield cache.
        /// </summary>
        internal static bool IsRelicCollectiveFamily(CharacterBody body)
        {
            if (MasterChainHasCollectiveQueen(body ? body.master : null))
                return true;
            if (body && body.inventory
                && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.EliteAffixCollective) > 0f)
                return true;
            RelicMinionDef namedSpec = NamedSpec(body);
            if (namedSpec != null)
            {
                if (namedSpec.Kind == RelicStatKind.CollectiveBeetleQueenMinions
                    || namedSpec.Kind == RelicStatKind.CollectiveTurretMinions)
                    return true;
            }
            if (!body || !body.HasBuff(RoR2.DLC3Content.Buffs.EliteCollective) || !body.teamComponent)
                return false;
            EnsureC11ShieldCache();
            return CachedQueenTeams.Contains(body.teamComponent.teamIndex);
        }

        /// <summary>
        /// Walks from a master to its owner, the owner's owner and so on, checking at most 8
        /// masters. It stops early when a master has no owner or owns itself, so ownership cycles
        /// cannot loop forever.
        /// </summary>
        private static bool MasterChainHasCollectiveQueen(CharacterMaster master)
        {
            int guard = 0;
            while (master && guard++ < 8)
            {
                RelicMinionMarker marker = master.GetComponent<RelicMinionMarker>();
                if (marker)
                {
                    if (marker.Kind == RelicStatKind.CollectiveBeetleQueenMinions
                        || marker.Kind == RelicStatKind.CollectiveTurretMinions)
                        return true;
                }
                CharacterMaster leader = master.minionOwnership ? master.minionOwnership.ownerMaster : null;
                if (!leader || leader == master)
                    break;
                master = leader;
            }
            return false;
        }

        /// <summary>
        /// Finds the Collective attachment above the hit collider and reports its body through the
        /// out parameter, so callers get the owner even when the result is false.
        /// </summary>
        private static bool IsRelicCollectiveShield(Collider collider, out CharacterBody shieldOwner)
        {
            shieldOwner = null;
            if (!collider)
                return false;
            AffixCollectiveAttachmentBehaviour attach = collider.GetComponentInParent<AffixCollectiveAttachmentBehaviour>();
            if (!attach)
                return false;
            shieldOwner = BodyFromCollectiveAttachment(attach);
            return IsRelicCollectiveFamily(shieldOwner);
        }

        /// <summary>
        /// Tries sources in order: the attachment's own NetworkedBodyAttachment field, one found on
        /// or above the attachment, its attached body, the stored body object, and finally any
        /// CharacterBody above the attachment. A null attachment returns null.
        /// </summary>
        private static CharacterBody BodyFromCollectiveAttachment(AffixCollectiveAttachmentBehaviour attach)
        {
            if (!attach)
                return null;
            NetworkedBodyAttachment net = attach.attachment;
            if (!net)
                net = attach.GetComponent<NetworkedBodyAttachment>() ?? attach.GetComponentInParent<NetworkedBodyAttachment>();
            CharacterBody body = net ? net.attachedBody : null;
            if (!body && attach.myBodyGO)
                body = attach.myBodyGO.GetComponent<CharacterBody>();
            return body ? body : attach.GetComponentInParent<CharacterBody>();
        }

        /// <summary>
        /// Forces a full rebuild on the next query and bumps the generation so stored values
        /// elsewhere no longer match.
        /// </summary>
        private static void ClearC11ShieldCache()
        {
            shieldCacheFrame = -1;
            shieldColliderCacheFrame = -1;
            shieldCacheGeneration++;
            CachedOrbs.Clear();
            CachedDomeSpheres.Clear();
            CachedOrbTeams.Clear();
            CachedQueenTeams.Clear();
            CachedAttachments.Clear();
            CachedOrbBodies.Clear();
            CachedQueenBodies.Clear();
        }

        /// <summary>
        /// At most one update per frame: repeated queries in the same frame return at once. Between
        /// full rebuilds only the dome sphere centers move; colliders added or destroyed in that
        /// time appear at the next rebuild.
        /// </summary>
        private static void EnsureC11ShieldCache()
        {
            int frame = Time.frameCount;
            if (frame == shieldCacheFrame)
                return;
            // Colliders (lossyScales, positions) are expensive to enumerate: rebuild them on a throttled
            // schedule. In between, only the animated dome sphere centers are refreshed cheaply.
            if (shieldColliderCacheFrame >= 0 && frame - shieldColliderCacheFrame < ShieldColliderRebuildIntervalFrames)
            {
                RefreshDomeSpherePositions();
                shieldCacheFrame = frame;
                return;
            }
            shieldCacheFrame = frame;
            shieldColliderCacheFrame = frame;
            RebuildC11ShieldColliders();
        }

        /// <summary>
        /// First collects qualifying masters and their teams from all live masters, then gathers
        /// orbs from those bodies, then from every team member that is in the Collective family or
        /// has the EliteCollective buff.
        /// </summary>
        private static void RebuildC11ShieldColliders()
        {
            CachedOrbs.Clear();
            CachedDomeSpheres.Clear();
            CachedOrbTeams.Clear();
            CachedQueenTeams.Clear();
            CachedAttachments.Clear();
            CachedOrbBodies.Clear();
            CachedQueenBodies.Clear();

            IReadOnlyList<CharacterMaster> masters = CharacterMaster.readOnlyInstancesList;
            for (int i = 0; i < masters.Count; i++)
            {
                CharacterMaster master = masters[i];
                RelicMinionMarker marker = master ? master.GetComponent<RelicMinionMarker>() : null;
                // A master qualifies when its marker is one of the two Collective kinds, or when
                // its body carries an EliteAffixCollective relic effect.
                bool queenMaster = marker != null
                    && (marker.Kind == RelicStatKind.CollectiveBeetleQueenMinions
                        || marker.Kind == RelicStatKind.CollectiveTurretMinions);
                CharacterBody body = master ? master.GetBody() : null;
                if (!queenMaster && !(body && body.inventory
                    && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.EliteAffixCollective) > 0f))
                    continue;
                // A qualifying master without a body or team component adds nothing, so its team
                // only counts once its body exists.
                CharacterBody queenBody = master.GetBody();
                if (queenBody && queenBody.teamComponent)
                {
                    CachedQueenTeams.Add(queenBody.teamComponent.teamIndex);
                    CachedQueenBodies.Add(queenBody);
                }
            }

            // With no qualifying team nothing else needs collecting; the generation is still
            // bumped because the lists were just emptied.
            if (CachedQueenTeams.Count == 0)
            {
                shieldCacheGeneration++;
                return;
            }

            for (int q = 0; q < CachedQueenBodies.Count; q++)
                AddBodyOrbs(CachedQueenBodies[q]);

            foreach (TeamIndex queenTeam in CachedQueenTeams)
            {
                System.Collections.ObjectModel.ReadOnlyCollection<TeamComponent> members = TeamComponent.GetTeamMembers(queenTeam);
                if (members == null)
                    continue;
                foreach (TeamComponent tc in members)
                {
                    CharacterBody member = tc ? tc.body : null;
                    if (!member)
                        continue;
                    // IsRelicCollectiveFamily can call EnsureC11ShieldCache, but the frame numbers
                    // were already set before this rebuild started, so that call returns at once
                    // instead of starting a nested rebuild.
                    if (IsRelicCollectiveFamily(member) || member.HasBuff(RoR2.DLC3Content.Buffs.EliteCollective))
                        AddBodyOrbs(member);
                }
            }

            shieldCacheGeneration++;
        }

        /// <summary>
        /// Recomputes only centers and radii from attachments scanned by the last rebuild;
        /// destroyed attachments are skipped and their colliders stay listed until the next
        /// rebuild.
        /// </summary>
        private static void RefreshDomeSpherePositions()
        {
            CachedDomeSpheres.Clear();
            foreach (AffixCollectiveAttachmentBehaviour attach in CachedAttachments)
            {
                if (!attach)
                    continue;
                CharacterBody owner = BodyFromCollectiveAttachment(attach);
                TeamIndex domeTeam = owner && owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.None;
                AddDomeSphere(attach.transform.position, EstimateAttachmentRadius(attach), domeTeam);
            }
        }

        /// <summary>
        /// A body with a Collective attachment contributes that attachment's colliders and its
        /// members; a body without one contributes only its own sphere colliders whose world radius
        /// is at least 1.5.
        /// </summary>
        private static void AddBodyOrbs(CharacterBody body)
        {
            if (!body || !CachedOrbBodies.Add(body))
                return;

            TeamIndex domeTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            AffixCollectiveAttachmentBehaviour attach = AttachmentFromBody(body);
            if (attach)
            {
                AddAttachmentOrbs(attach, body);
                return;
            }

            AddLargeSphereColliders(body.GetComponentsInChildren<Collider>(true), domeTeam);
        }

        /// <summary>
        /// Collects the dome sphere, the attachment's orb colliders, every collider under the
        /// attachment and the horn VFX colliders, all tagged with the owner's team. It then
        /// recurses into the other collective members; both visited sets keep cycles from
        /// repeating.
        /// </summary>
        private static void AddAttachmentOrbs(AffixCollectiveAttachmentBehaviour attach, CharacterBody body)
        {
            if (!attach || !CachedAttachments.Add(attach))
                return;

            TeamIndex domeTeam = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            AddDomeSphere(attach.transform.position, EstimateAttachmentRadius(attach), domeTeam);
            AddCachedColliders(attach.OrbColliders, domeTeam);
            AddCachedColliders(attach.GetComponentsInChildren<Collider>(true), domeTeam);
            AddDisplayVfxColliders(attach, domeTeam);
            if (attach._collectiveMembersIncludingSelf == null)
                return;
            for (int i = 0; i < attach._collectiveMembersIncludingSelf.Count; i++)
            {
                CharacterBody member = attach._collectiveMembersIncludingSelf[i];
                if (member && member != body)
                    AddBodyOrbs(member);
            }
        }

        /// <summary>
        /// The display component may sit on the attachment or below it. Each horn pair's VFX
        /// instance adds all of its colliders, including inactive ones.
        /// </summary>
        private static void AddDisplayVfxColliders(AffixCollectiveAttachmentBehaviour attach, TeamIndex team)
        {
            AffixCollectiveDisplayBehaviour display = attach.GetComponent<AffixCollectiveDisplayBehaviour>()
                ?? attach.GetComponentInChildren<AffixCollectiveDisplayBehaviour>(true);
            if (display == null || display._hornPairs == null)
                return;
            for (int i = 0; i < display._hornPairs.Count; i++)
            {
                AffixCollectiveDisplayBehaviour.HornPair pair = display._hornPairs[i];
                if (pair.myVFXInstance)
                    AddCachedColliders(pair.myVFXInstance.GetComponentsInChildren<Collider>(true), team);
            }
        }

        /// <summary>
        /// World radius uses the largest absolute axis of the lossy scale. Example: radius 1 with
        /// scale (2, 1, 1) gives 2 and is kept; radius 1 at unit scale gives 1 and is skipped.
        /// </summary>
        private static void AddLargeSphereColliders(Collider[] colliders, TeamIndex team)
        {
            if (colliders == null)
                return;
            for (int i = 0; i < colliders.Length; i++)
            {
                SphereCollider sphere = colliders[i] as SphereCollider;
                if (!sphere)
                    continue;
                Vector3 scale = sphere.transform.lossyScale;
                float worldRadius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                if (worldRadius >= 1.5f)
                    AddCachedCollider(sphere, team);
            }
        }

        private static void AddCachedColliders(Collider[] colliders, TeamIndex team)
        {
            if (colliders == null)
                return;
            for (int i = 0; i < colliders.Length; i++)
                AddCachedCollider(colliders[i], team);
        }

        /// <summary>
        /// The dictionary check keeps CachedOrbs free of duplicates even when several scans find
        /// the same collider.
        /// </summary>
        private static void AddCachedCollider(Collider collider, TeamIndex team)
        {
            if (!collider || CachedOrbTeams.ContainsKey(collider))
                return;
            CachedOrbTeams.Add(collider, team);
            CachedOrbs.Add(new CachedOrb
            {
                Collider = collider,
                Team = team
            });
        }

        /// <summary>
        /// Cached colliders answer by team alone. An uncached collider counts if it is a large
        /// sphere on a same-team Collective body, or sits under an attachment whose owner is
        /// Collective family and on the same team. Either match is cached under the attacker's
        /// team, so later ally passes in the same cache period switch it off too.
        /// </summary>
        private static bool IsRelicCollectiveAimBlocker(Collider collider, TeamIndex attackerTeam)
        {
            if (!collider || attackerTeam == TeamIndex.None)
                return false;

            if (CachedOrbTeams.TryGetValue(collider, out TeamIndex teamIndex))
                return teamIndex == attackerTeam;

            if (collider is SphereCollider sphere)
            {
                Vector3 scale = sphere.transform.lossyScale;
                float worldRadius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                if (worldRadius >= 1.5f)
                {
                    CharacterBody body = collider.GetComponentInParent<CharacterBody>();
                    if (body && body.teamComponent && body.teamComponent.teamIndex == attackerTeam
                        && (IsRelicCollectiveFamily(body) || body.HasBuff(RoR2.DLC3Content.Buffs.EliteCollective)))
                    {
                        AddCachedCollider(collider, attackerTeam);
                        return true;
                    }
                }
            }

            CharacterBody shieldBody = BodyFromCollectiveAttachment(collider.GetComponentInParent<AffixCollectiveAttachmentBehaviour>());
            if (IsRelicCollectiveFamily(shieldBody) && shieldBody.teamComponent && shieldBody.teamComponent.teamIndex == attackerTeam)
            {
                AddCachedCollider(collider, attackerTeam);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prefers the attachment instance referenced by the body's Collective behavior, reading
        /// the private field first and then the property, and falls back to an attachment on the
        /// body itself.
        /// </summary>
        private static AffixCollectiveAttachmentBehaviour AttachmentFromBody(CharacterBody body)
        {
            if (!body)
                return null;
            AffixCollectiveBehavior behavior = body.GetComponent<AffixCollectiveBehavior>();
            if (behavior != null)
            {
                GameObject instance = behavior._attachmentInstance ? behavior._attachmentInstance : behavior.attachmentInstance;
                if (instance)
                {
                    AffixCollectiveAttachmentBehaviour fromInstance = instance.GetComponent<AffixCollectiveAttachmentBehaviour>();
                    if (fromInstance)
                        return fromInstance;
                }
            }
            return body.GetComponent<AffixCollectiveAttachmentBehaviour>();
        }

        /// <summary>
        /// Returns whether this call joined a pass; the caller must hand that value to
        /// EndAllyShieldPass. Nested calls only raise the depth, so colliders are switched off once
        /// by the outermost call, whose attacker team decides which team's colliders are disabled.
        /// </summary>
        private static bool BeginAllyShieldPass(GameObject attacker, TeamIndex teamIndex)
        {
            TeamIndex attackerTeam = ResolveAttackerTeam(attacker, teamIndex);
            if (attackerTeam == TeamIndex.None)
                return false;

            EnsureC11ShieldCache();
            if (!CachedQueenTeams.Contains(attackerTeam))
                return false;

            if (shieldPassDepth++ == 0)
            {
                // Each collider is both disabled and moved to the no-collision layer, with its
                // original state recorded first so it can be restored exactly.
                int noCollisionLayer = LayerIndex.noCollision.intVal;
                for (int i = 0; i < CachedOrbs.Count; i++)
                {
                    CachedOrb orb = CachedOrbs[i];
                    if (!orb.Collider || orb.Team != attackerTeam)
                        continue;
                    ActiveShieldPass.Add(new ShieldColliderState
                    {
                        Collider = orb.Collider,
                        Layer = orb.Collider.gameObject.layer,
                        Enabled = orb.Collider.enabled
                    });
                    orb.Collider.enabled = false;
                    orb.Collider.gameObject.layer = noCollisionLayer;
                }
                // Physics queries read transform data that may lag behind changes made this frame,
                // so syncing here makes the original attack or cast see the disabled shields.
                Physics.SyncTransforms();
            }
            return true;
        }

        /// <summary>
        /// Only a call whose Begin returned true may decrement; colliders come back when the depth
        /// returns to zero.
        /// </summary>
        private static void EndAllyShieldPass(bool began)
        {
            if (!began)
                return;
            if (--shieldPassDepth > 0)
                return;
            shieldPassDepth = 0;
            RestoreActiveShieldPass();
        }

        /// <summary>
        /// Also used by Unregister to recover from a pass that never ended. Destroyed colliders in
        /// the list are skipped.
        /// </summary>
        private static void RestoreActiveShieldPass()
        {
            RestoreColliders(ActiveShieldPass);
            ActiveShieldPass.Clear();
            shieldPassDepth = 0;
        }

        /// <summary>
        /// An explicit team wins. Otherwise the team comes from a body on or above the object, then
        /// from the owner of a projectile on or above it, then from a TeamFilter on or above it.
        /// None means no team could be found.
        /// </summary>
        private static TeamIndex ResolveAttackerTeam(GameObject attackerObject, TeamIndex teamIndex)
        {
            if (teamIndex != TeamIndex.None)
                return teamIndex;
            if (!attackerObject)
                return TeamIndex.None;

            CharacterBody body = attackerObject.GetComponent<CharacterBody>() ?? attackerObject.GetComponentInParent<CharacterBody>();
            if (!body)
            {
                ProjectileController projectile = attackerObject.GetComponent<ProjectileController>()
                    ?? attackerObject.GetComponentInParent<ProjectileController>();
                if (projectile && projectile.owner)
                    body = projectile.owner.GetComponent<CharacterBody>() ?? projectile.owner.GetComponentInParent<CharacterBody>();
            }
            if (body && body.teamComponent)
                return body.teamComponent.teamIndex;

            TeamFilter filter = attackerObject.GetComponent<TeamFilter>() ?? attackerObject.GetComponentInParent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }

        /// <summary>
        /// Layer is put back before enabled so the collider returns with its original layer already
        /// set.
        /// </summary>
        private static void RestoreColliders(List<ShieldColliderState> disabled)
        {
            if (disabled == null)
                return;
            for (int i = 0; i < disabled.Count; i++)
            {
                ShieldColliderState state = disabled[i];
                if (!state.Collider)
                    continue;
                state.Collider.gameObject.layer = state.Layer;
                state.Collider.enabled = state.Enabled;
            }
        }

        private static void IgnoreAllyProjectileAgainstRelicCollectiveShields(ProjectileController projectile)
        {
            RelicProjectileFlightHold.Ensure(projectile);
        }

        /// <summary>
        /// Works only when the projectile's team owns a qualifying queen. It ignores whole
        /// attachment objects belonging to that team, then pairs each of the projectile's colliders
        /// with each same-team cached orb collider.
        /// </summary>
        internal static void IgnoreProjectileVsRelicCollectiveShields(ProjectileController projectile)
        {
            if (!projectile)
                return;
            TeamIndex rawAttacker = projectile.teamFilter ? projectile.teamFilter.teamIndex : TeamIndex.None;
            TeamIndex attackerTeam = ResolveAttackerTeam(projectile.owner, rawAttacker);
            if (attackerTeam == TeamIndex.None)
                return;

            EnsureC11ShieldCache();
            if (!CachedQueenTeams.Contains(attackerTeam))
                return;

            Collider[] mine = ProjectileColliders(projectile);
            foreach (AffixCollectiveAttachmentBehaviour attach in CachedAttachments)
            {
                CharacterBody owner = BodyFromCollectiveAttachment(attach);
                if (!owner || !owner.teamComponent || owner.teamComponent.teamIndex != attackerTeam)
                    continue;
                projectile.IgnoreCollisionsWithBody(attach.gameObject, true);
            }
            for (int i = 0; i < CachedOrbs.Count; i++)
            {
                CachedOrb orb = CachedOrbs[i];
                if (!orb.Collider || orb.Team != attackerTeam)
                    continue;
                IgnoreProjectileAgainstCollider(mine, orb.Collider);
            }
        }

        /// <summary>
        /// Uses the controller's collider array when it has entries, otherwise a single collider on
        /// the projectile, otherwise an empty array so callers can loop without null checks.
        /// </summary>
        private static Collider[] ProjectileColliders(ProjectileController projectile)
        {
            if (projectile.myColliders != null && projectile.myColliders.Length > 0)
                return projectile.myColliders;
            Collider single = projectile.GetComponent<Collider>();
            return single ? new Collider[] { single } : Array.Empty<Collider>();
        }

        /// <summary>
        /// Sets ignore for every pairing of the projectile's colliders with one shield collider;
        /// destroyed colliders are skipped.
        /// </summary>
        private static void IgnoreProjectileAgainstCollider(Collider[] mine, Collider shield)
        {
            if (!shield || mine == null)
                return;
            for (int i = 0; i < mine.Length; i++)
            {
                if (!mine[i])
                    continue;
                Physics.IgnoreCollision(mine[i], shield, true);
            }
        }

        /// <summary>
        /// Only projectiles that already have a flight hold are touched.
        /// </summary>
        private static void RestoreProjectileFlight(ProjectileController projectile)
        {
            RelicProjectileFlightHold hold = projectile ? projectile.GetComponent<RelicProjectileFlightHold>() : null;
            if (hold)
                hold.RestoreIfDeflected();
        }

        /// <summary>
        /// Like ResolveAttackerTeam but always derives the team from the object and reads a
        /// TeamFilter only on the object itself, not its parents. Both sides must have a real team
        /// for the result to be true.
        /// </summary>
        private static bool IsAllyOf(GameObject attackerObject, CharacterBody shieldOwner)
        {
            if (!attackerObject || !shieldOwner || !shieldOwner.teamComponent)
                return false;

            CharacterBody body = attackerObject.GetComponent<CharacterBody>() ?? attackerObject.GetComponentInParent<CharacterBody>();
            if (!body)
            {
                ProjectileController projectile = attackerObject.GetComponent<ProjectileController>()
                    ?? attackerObject.GetComponentInParent<ProjectileController>();
                if (projectile && projectile.owner)
                    body = projectile.owner.GetComponent<CharacterBody>() ?? projectile.owner.GetComponentInParent<CharacterBody>();
            }

            TeamIndex attackerTeam = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            if (attackerTeam == TeamIndex.None)
            {
                TeamFilter filter = attackerObject.GetComponent<TeamFilter>();
                if (filter)
                    attackerTeam = filter.teamIndex;
            }
            return attackerTeam != TeamIndex.None && attackerTeam == shieldOwner.teamComponent.teamIndex;
        }

        /// <summary>
        /// Cached colliders are answered by comparing teams. Any other collider passes only if it
        /// sits under an attachment whose owner is Collective family and on the attacker's team.
        /// </summary>
        private static bool AllyShouldPassRelicCollectiveShield(GameObject attackerObject, Collider collider)
        {
            if (!collider)
                return false;
            EnsureC11ShieldCache();
            TeamIndex attackerTeam = ResolveAttackerTeam(attackerObject, TeamIndex.None);
            if (attackerTeam == TeamIndex.None)
                return false;
            if (CachedOrbTeams.TryGetValue(collider, out TeamIndex orbTeam))
                return attackerTeam == orbTeam;
            CharacterBody shieldBody = BodyFromCollectiveAttachment(collider.GetComponentInParent<AffixCollectiveAttachmentBehaviour>());
            return IsRelicCollectiveFamily(shieldBody)
                && shieldBody.teamComponent
                && shieldBody.teamComponent.teamIndex == attackerTeam;
        }

        /// <summary>
        /// The attacker is the owner, or the weapon when there is no owner. Queen-team bullets lose
        /// trajectory aim assist so the assist cannot steer them into their own shields.
        /// </summary>
        private static void BulletAttack_Fire(
            On.RoR2.BulletAttack.orig_Fire orig,
            BulletAttack self)
        {
            GameObject attacker = self != null ? (self.owner ? self.owner : self.weapon) : null;
            TeamIndex attackerTeam = ResolveAttackerTeam(attacker, TeamIndex.None);
            EnsureC11ShieldCache();
            if (self != null && attackerTeam != TeamIndex.None && CachedQueenTeams.Contains(attackerTeam))
                self.allowTrajectoryAimAssist = false;
            // The pass spans the whole original call; finally ends it even when the original
            // throws, so colliders are never left disabled.
            bool began = BeginAllyShieldPass(attacker, TeamIndex.None);
            try
            {
                orig(self);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// Overlap attacks carry an explicit team, which BeginAllyShieldPass prefers over the
        /// attacker object.
        /// </summary>
        private static bool OverlapAttack_Fire(
            On.RoR2.OverlapAttack.orig_Fire orig,
            OverlapAttack self,
            List<HurtBox> hitResults)
        {
            GameObject attacker = self != null ? self.attacker : null;
            TeamIndex teamIndex = self != null ? self.teamIndex : TeamIndex.None;
            bool began = BeginAllyShieldPass(attacker, teamIndex);
            try
            {
                return orig(self, hitResults);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        private static BlastAttack.Result BlastAttack_Fire(
            On.RoR2.BlastAttack.orig_Fire orig,
            BlastAttack self)
        {
            GameObject attacker = self != null ? self.attacker : null;
            TeamIndex teamIndex = self != null ? self.teamIndex : TeamIndex.None;
            bool began = BeginAllyShieldPass(attacker, teamIndex);
            try
            {
                return orig(self);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// Runs after the original Start so the controller is set up before the flight hold is
        /// attached; the OnEnable hook below does the same on that entry point.
        /// </summary>
        private static void ProjectileController_Start(
            On.RoR2.Projectile.ProjectileController.orig_Start orig,
            ProjectileController self)
        {
            orig(self);
            RelicProjectileFlightHold.Ensure(self);
        }

        private static void ProjectileController_OnEnable(
            On.RoR2.Projectile.ProjectileController.orig_OnEnable orig,
            ProjectileController self)
        {
            orig(self);
            RelicProjectileFlightHold.Ensure(self);
        }

        /// <summary>
        /// Character ray and sphere casts run inside an ally pass, so a body never finds its own
        /// team's shield as the first hit.
        /// </summary>
        private static bool Util_CharacterRaycast(
            On.RoR2.Util.orig_CharacterRaycast orig,
            GameObject bodyObject,
            Ray ray,
            out RaycastHit hitInfo,
            float maxDistance,
            LayerMask layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            bool began = BeginAllyShieldPass(bodyObject, TeamIndex.None);
            try
            {
                return orig(bodyObject, ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        private static bool Util_CharacterSpherecast(
            On.RoR2.Util.orig_CharacterSpherecast orig,
            GameObject bodyObject,
            Ray ray,
            float radius,
            out RaycastHit hitInfo,
            float maxDistance,
            LayerMask layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            bool began = BeginAllyShieldPass(bodyObject, TeamIndex.None);
            try
            {
                return orig(bodyObject, ray, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// Instead of disabling colliders this removes blocker hits from the hit buffer before the
        /// original picks a result. Example: hits [wall, shield, enemy] with the shield a blocker
        /// become [wall, enemy] with numHits 2; slots past numHits are left as they were.
        /// </summary>
        private static bool Util_HandleCharacterPhysicsCastResults(
            On.RoR2.Util.orig_HandleCharacterPhysicsCastResults orig,
            GameObject bodyObject,
            Ray ray,
            int numHits,
            RaycastHit[] hits,
            out RaycastHit hitInfo)
        {
            TeamIndex attackerTeam = ResolveAttackerTeam(bodyObject, TeamIndex.None);
            if (attackerTeam != TeamIndex.None && hits != null)
            {
                EnsureC11ShieldCache();
                if (CachedQueenTeams.Contains(attackerTeam))
                {
                    int write = 0;
                    for (int i = 0; i < numHits && i < hits.Length; i++)
                    {
                        if (IsRelicCollectiveAimBlocker(hits[i].collider, attackerTeam))
                            continue;
                        if (write != i)
                            hits[write] = hits[i];
                        write++;
                    }
                    numHits = write;
                }
            }
            return orig(bodyObject, ray, numHits, hits, out hitInfo);
        }

        /// <summary>
        /// The body's object is preferred so team lookup succeeds; the input bank's own object is
        /// the fallback.
        /// </summary>
        private static bool InputBankTest_GetAimRaycast(
            On.RoR2.InputBankTest.orig_GetAimRaycast orig,
            InputBankTest self,
            float maxDistance,
            out RaycastHit hitInfo)
        {
            GameObject obj = self && self.characterBody ? self.characterBody.gameObject : (self ? self.gameObject : null);
            bool began = BeginAllyShieldPass(obj, TeamIndex.None);
            try
            {
                return orig(self, maxDistance, out hitInfo);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// The aim ray is bent only when the camera or the aim path meets the attacker's own dome;
        /// otherwise the original ray is returned unchanged.
        /// </summary>
        private static Ray InputBankTest_GetAimRay(On.RoR2.InputBankTest.orig_GetAimRay orig, InputBankTest self)
        {
            GameObject obj = self && self.characterBody ? self.characterBody.gameObject : (self ? self.gameObject : null);
            return RedirectAimThroughRelicCollectiveDome(orig(self), obj);
        }

        private static Ray BaseState_GetAimRay(On.EntityStates.BaseState.orig_GetAimRay orig, EntityStates.BaseState self)
        {
            GameObject obj = self != null && self.characterBody ? self.characterBody.gameObject : self != null ? self.gameObject : null;
            return RedirectAimThroughRelicCollectiveDome(orig(self), obj);
        }

        /// <summary>
        /// When the look-through case applies the original is skipped: the camera ray is returned
        /// and the extra raycast distance is the gap from the original origin to the camera.
        /// Otherwise the original runs inside an ally pass.
        /// </summary>
        private static Ray CameraRigController_ModifyAimRayIfApplicable(
            On.RoR2.CameraRigController.orig_ModifyAimRayIfApplicable orig,
            Ray originalAimRay,
            GameObject target,
            out float extraRaycastDistance)
        {
            if (TryGetRelicCollectiveLookThrough(originalAimRay, target, out Vector3 camPos, out Vector3 camFwd))
            {
                extraRaycastDistance = Vector3.Distance(originalAimRay.origin, camPos);
                return new Ray(camPos, camFwd);
            }
            bool began = BeginAllyShieldPass(target, TeamIndex.None);
            try
            {
                return orig(originalAimRay, target, out extraRaycastDistance);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// The target body's object is preferred for team lookup; the rig's plain target is used
        /// when there is no body.
        /// </summary>
        private static float CameraRigController_Raycast(
            On.RoR2.CameraRigController.orig_Raycast orig,
            CameraRigController self,
            Ray ray,
            float maxDistance,
            float wallCushion)
        {
            GameObject target = null;
            if (self)
                target = self.targetBody ? self.targetBody.gameObject : self.target;
            bool began = BeginAllyShieldPass(target, TeamIndex.None);
            try
            {
                return orig(self, ray, maxDistance, wallCushion);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// Removes assist candidates that are the attacker team's own shields, iterating backwards
        /// so RemoveAt does not shift unvisited entries.
        /// </summary>
        private static bool TrajectoryAimAssist_ProcessPotentialTargets(
            On.RoR2.TrajectoryAimAssist.orig_ProcessPotentialTargets orig,
            List<TrajectoryAimAssist.AimAssistHit> hits,
            ref Vector3 targetPosition,
            List<GameObject> ignoreList,
            GameObject owner)
        {
            TeamIndex attackerTeam = ResolveAttackerTeam(owner, TeamIndex.None);
            if (hits != null && attackerTeam != TeamIndex.None)
            {
                EnsureC11ShieldCache();
                if (CachedQueenTeams.Contains(attackerTeam))
                {
                    for (int i = hits.Count - 1; i >= 0; i--)
                    {
                        if (IsRelicCollectiveAimAssistHit(hits[i], attackerTeam))
                            hits.RemoveAt(i);
                    }
                }
            }
            return orig(hits, ref targetPosition, ignoreList, owner);
        }

        /// <summary>
        /// Runs the original first and keeps its result unless the attacker's team owns a
        /// qualifying queen and the assisted direction ray meets one of that team's dome spheres,
        /// in which case the unassisted aim vector is returned.
        /// </summary>
        private static Vector3 TrajectoryAimAssist_PerformAimAssistInternal(
            On.RoR2.TrajectoryAimAssist.orig_PerformAimAssistInternal orig,
            Vector3 aimVector,
            Vector3 origin,
            float maxDistance,
            GameObject owner,
            GameObject weapon,
            float radiusMultiplier)
        {
            Vector3 result = orig(aimVector, origin, maxDistance, owner, weapon, radiusMultiplier);
            TeamIndex attackerTeam = ResolveAttackerTeam(owner, TeamIndex.None);
            if (attackerTeam == TeamIndex.None)
                return result;
            EnsureC11ShieldCache();
            if (!CachedQueenTeams.Contains(attackerTeam))
                return result;
            // Trajectory-solver snap may redirect shots toward the queen dome or collective orbs.
            if (result.sqrMagnitude < 0.0001f)
                return result;
            if (RayHitsRelicCollectiveDome(origin, result, attackerTeam))
                return aimVector;
            return result;
        }

        /// <summary>
        /// A hit counts if its collider or its hurt box's collider is a blocker; the hurt box falls
        /// back to a collider component on its own object.
        /// </summary>
        private static bool IsRelicCollectiveAimAssistHit(TrajectoryAimAssist.AimAssistHit hit, TeamIndex team)
        {
            if (IsRelicCollectiveAimBlocker(hit.collider, team))
                return true;
            HurtBox hurtBox = hit.hitHurtBox;
            if (!hurtBox)
                return false;
            return IsRelicCollectiveAimBlocker(hurtBox.collider ? hurtBox.collider : hurtBox.GetComponent<Collider>(), team);
        }

        /// <summary>
        /// Projectile spawning runs inside an ally pass so spawn-time physics checks do not meet
        /// the owner's own shields.
        /// </summary>
        private static void ProjectileManager_FireProjectile(
            On.RoR2.Projectile.ProjectileManager.orig_FireProjectile_FireProjectileInfo orig,
            ProjectileManager self,
            FireProjectileInfo info)
        {
            bool began = BeginAllyShieldPass(info.owner, TeamIndex.None);
            try
            {
                orig(self, info);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// Keeps the original origin but aims at a point 1000 units along the camera's forward ray.
        /// Example: camera at (0, 10, 0) looking along +z and origin (0, 2, 0) give a direction
        /// toward (0, 10, 1000), normalized.
        /// </summary>
        private static Ray RedirectAimThroughRelicCollectiveDome(Ray aimRay, GameObject attacker)
        {
            if (!TryGetRelicCollectiveLookThrough(aimRay, attacker, out Vector3 camPos, out Vector3 camFwd))
                return aimRay;

            Vector3 aimPoint = camPos + camFwd * 1000f;
            Vector3 dir = aimPoint - aimRay.origin;
            if (dir.sqrMagnitude < 0.0001f)
                return aimRay;
            return new Ray(aimRay.origin, dir.normalized);
        }

        /// <summary>
        /// Requires a qualifying team and a resolvable camera. Then either the camera ray meets a
        /// same-team dome sphere, or the first thing the aim ray meets within 400 units is a
        /// blocker.
        /// </summary>
        private static bool TryGetRelicCollectiveLookThrough(
            Ray aimRay,
            GameObject attacker,
            out Vector3 camPos,
            out Vector3 camFwd)
        {
            camPos = Vector3.zero;
            camFwd = Vector3.zero;
            TeamIndex attackerTeam = ResolveAttackerTeam(attacker, TeamIndex.None);
            EnsureC11ShieldCache();
            if (attackerTeam == TeamIndex.None || !CachedQueenTeams.Contains(attackerTeam))
                return false;

            if (!TryGetAimCamera(attacker, out camPos, out camFwd))
                return false;

            return RayHitsRelicCollectiveDome(camPos, camFwd, attackerTeam)
                || RaycastNearestIsRelicCollectiveDome(aimRay.origin, aimRay.direction, 400f, attacker, attackerTeam);
        }

        /// <summary>
        /// RaycastAll returns hits in no fixed order, so the loop keeps the nearest hit that is not
        /// the attacker's own body and reports whether that hit is a blocker. Nearer self hits are
        /// skipped without becoming the nearest.
        /// </summary>
        private static bool RaycastNearestIsRelicCollectiveDome(
            Vector3 origin,
            Vector3 direction,
            float maxDistance,
            GameObject attacker,
            TeamIndex team)
        {
            if (direction.sqrMagnitude < 0.0001f)
                return false;
            RaycastHit[] hits = Physics.RaycastAll(
                origin,
                direction,
                Mathf.Max(1f, maxDistance),
                LayerIndex.CommonMasks.bullet,
                QueryTriggerInteraction.Collide);
            if (hits == null || hits.Length == 0)
                return false;
            float nearest = float.PositiveInfinity;
            bool blocked = false;
            for (int i = 0; i < hits.Length; i++)
            {
                Collider collider = hits[i].collider;
                if (!collider || hits[i].distance >= nearest)
                    continue;
                CharacterBody attackBody = attacker ? (attacker.GetComponent<CharacterBody>() ?? attacker.GetComponentInParent<CharacterBody>()) : null;
                CharacterBody hitBody = collider.GetComponentInParent<CharacterBody>();
                if (attackBody && hitBody && attackBody == hitBody)
                    continue;
                nearest = hits[i].distance;
                blocked = IsRelicCollectiveAimBlocker(collider, team);
            }
            return blocked;
        }

        /// <summary>
        /// Starts from the attachment radius scaled by its largest lossy axis, with the scale
        /// factor floored at 1, then grows to the largest orb sphere radius or collider bounds
        /// half-extent. Example: radius 3 at scale 0.5 stays 3; an orb sphere of world radius 5
        /// raises it to 5.
        /// </summary>
        private static float EstimateAttachmentRadius(AffixCollectiveAttachmentBehaviour attach)
        {
            if (!attach)
                return 0f;
            float radius = attach.radius;
            Vector3 scale = attach.transform.lossyScale;
            radius *= Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z), 1f);
            Collider[] colliders = attach.OrbColliders;
            if (colliders != null)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    SphereCollider sphere = colliders[i] as SphereCollider;
                    if (sphere != null)
                    {
                        Vector3 colliderScale = sphere.transform.lossyScale;
                        float colliderRadius = sphere.radius * Mathf.Max(
                            Mathf.Abs(colliderScale.x),
                            Mathf.Abs(colliderScale.y),
                            Mathf.Abs(colliderScale.z));
                        if (colliderRadius > radius)
                            radius = colliderRadius;
                    }
                    else if (colliders[i])
                    {
                        Bounds bounds = colliders[i].bounds;
                        float extent = Mathf.Max(bounds.extents.x, bounds.extents.y, bounds.extents.z);
                        if (extent > radius)
                            radius = extent;
                    }
                }
            }
            return radius;
        }

        /// <summary>
        /// Spheres without a team or smaller than 1.5 are dropped, so small attachments never
        /// redirect aim.
        /// </summary>
        private static void AddDomeSphere(Vector3 center, float radius, TeamIndex team)
        {
            if (team == TeamIndex.None || radius < 1.5f)
                return;
            CachedDomeSpheres.Add(new CachedDomeSphere
            {
                Center = center,
                Radius = radius,
                Team = team
            });
        }

        /// <summary>
        /// The 0.5 padding widens each dome slightly so rays grazing the edge still count.
        /// </summary>
        private static bool RayHitsRelicCollectiveDome(Vector3 origin, Vector3 direction, TeamIndex team)
        {
            if (direction.sqrMagnitude < 0.0001f)
                return false;
            direction.Normalize();
            for (int i = 0; i < CachedDomeSpheres.Count; i++)
            {
                CachedDomeSphere sphere = CachedDomeSpheres[i];
                if (sphere.Team != team)
                    continue;
                if (RayIntersectsSphere(origin, direction, sphere.Center, sphere.Radius + 0.5f))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the forward half-line with unlimited length and needs a normalized direction.
        /// Example: origin (0, 0, -10), direction +z, center at 0, radius 2 give b = -10, c = 96,
        /// discriminant 4, so it hits; with direction -z, b = 10 and c &gt; 0, so it misses at
        /// once.
        /// </summary>
        private static bool RayIntersectsSphere(Vector3 origin, Vector3 direction, Vector3 center, float radius)
        {
            Vector3 offset = origin - center;
            float b = Vector3.Dot(offset, direction);
            float c = Vector3.Dot(offset, offset) - radius * radius;
            if (c > 0f && b > 0f)
                return false;
            float discriminant = b * b - c;
            return discriminant >= 0f;
        }

        /// <summary>
        /// The camera comes from the owner's player network user, or from the first local user when
        /// that user's cached body is the owner. Bodies without either, such as AI minions, get
        /// false.
        /// </summary>
        private static bool TryGetAimCamera(GameObject owner, out Vector3 position, out Vector3 forward)
        {
            position = Vector3.zero;
            forward = Vector3.zero;

            CameraRigController cameraRig = null;
            CharacterBody ownerBody = owner ? (owner.GetComponent<CharacterBody>() ?? owner.GetComponentInParent<CharacterBody>()) : null;
            if (ownerBody && ownerBody.master && ownerBody.master.playerCharacterMasterController
                && ownerBody.master.playerCharacterMasterController.networkUser)
                cameraRig = ownerBody.master.playerCharacterMasterController.networkUser.cameraRigController;
            if (!cameraRig)
            {
                LocalUser user = LocalUserManager.GetFirstLocalUser();
                if (user != null && user.cachedBody && ownerBody && user.cachedBody == ownerBody)
                    cameraRig = user.cameraRigController;
            }
            if (!cameraRig || !cameraRig.sceneCam)
                return false;

            Camera cam = cameraRig.sceneCam;
            // The ray through the viewport center is the crosshair ray; the camera transform is
            // the fallback when that ray has no direction.
            Ray viewportRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            position = viewportRay.origin;
            forward = viewportRay.direction;
            if (forward.sqrMagnitude < 0.0001f)
            {
                position = cam.transform.position;
                forward = cam.transform.forward;
            }
            return forward.sqrMagnitude > 0.0001f;
        }

        /// <summary>
        /// Returning false before the original filter drops bullet hits on the owner's own team
        /// shields, so the bullet continues to targets behind them.
        /// </summary>
        private static bool BulletAttack_DefaultFilterCallbackImplementation(
            On.RoR2.BulletAttack.orig_DefaultFilterCallbackImplementation orig,
            BulletAttack self,
            ref BulletAttack.BulletHit hitInfo)
        {
            if (self != null && AllyShouldPassRelicCollectiveShield(self.owner, hitInfo.collider))
                return false;
            return orig(self, ref hitInfo);
        }

        /// <summary>
        /// On hitting an allied shield the projectile ignores that collider from now on, its flight
        /// is restored through the hold, and the original handler is skipped so no impact is
        /// processed.
        /// </summary>
        private static void ProjectileController_OnCollisionEnter(
            On.RoR2.Projectile.ProjectileController.orig_OnCollisionEnter orig,
            ProjectileController self,
            Collision collision)
        {
            Collider shieldCollider = collision != null ? collision.collider : null;
            if (self && AllyShouldPassRelicCollectiveShield(self.owner, shieldCollider))
            {
                IgnoreProjectileShieldCollision(self, shieldCollider);
                RestoreProjectileFlight(self);
                return;
            }
            orig(self, collision);
        }

        private static void IgnoreProjectileShieldCollision(ProjectileController projectile, Collider shield)
        {
            if (!projectile || !shield)
                return;
            IgnoreProjectileAgainstCollider(ProjectileColliders(projectile), shield);
        }

        /// <summary>
        /// Returning null blocks the summon entirely. Both the queen guard cap and the owned-summon
        /// block are checked.
        /// </summary>
        private static CharacterMaster MasterSummon_Perform(On.RoR2.MasterSummon.orig_Perform orig, MasterSummon self)
        {
            if (self != null
                && (ShouldBlockRelicQueenGuardSummon(self.summonerBodyObject, self.masterPrefab)
                || ShouldBlockRelicOwnedSummon(self.summonerBodyObject)))
                return null;
            return orig(self);
        }

        /// <summary>
        /// Director spawns are checked the same way using the spawn card's prefab and the request's
        /// summoner.
        /// </summary>
        private static GameObject DirectorCore_TrySpawnObject(
            On.RoR2.DirectorCore.orig_TrySpawnObject orig,
            DirectorCore self,
            DirectorSpawnRequest request)
        {
            GameObject prefab = request != null && request.spawnCard ? request.spawnCard.prefab : null;
            GameObject summoner = request != null ? request.summonerBodyObject : null;
            if (ShouldBlockRelicQueenGuardSummon(summoner, prefab) || ShouldBlockRelicOwnedSummon(summoner))
                return null;
            return orig(self, request);
        }

        /// <summary>
        /// For a CollectiveBeetleQueenMinions queen, reaching the guard count or hitting the cap
        /// sets the summon count to the maximum so the state stops summoning. With the constant at
        /// 0, any non-negative summon count already meets it.
        /// </summary>
        private static void SummonEggs_SummonEgg(
            On.EntityStates.BeetleQueenMonster.SummonEggs.orig_SummonEgg orig,
            EntityStates.BeetleQueenMonster.SummonEggs self)
        {
            CharacterBody body = self != null ? self.characterBody : null;
            GameObject prefab = EntityStates.BeetleQueenMonster.SummonEggs.spawnCard ? EntityStates.BeetleQueenMonster.SummonEggs.spawnCard.prefab : null;
            if (IsRelicCollectiveQueen(body))
            {
                if (self.summonCount >= CollectiveBeetleGuardsPerQueen
                    || ShouldBlockRelicQueenGuardSummon(body.gameObject, prefab))
                {
                    self.summonCount = EntityStates.BeetleQueenMonster.SummonEggs.maxSummonCount;
                    return;
                }
            }
            orig(self);
        }

        /// <summary>
        /// Runs after the original so the body is fully started, and only on the server, where
        /// killing masters takes effect.
        /// </summary>
        private static void CharacterMaster_OnBodyStart(
            On.RoR2.CharacterMaster.orig_OnBodyStart orig,
            CharacterMaster self,
            CharacterBody body)
        {
            orig(self, body);
            if (UnityEngine.Networking.NetworkServer.active)
            {
                EnforceRelicCollectiveGuardCap(self, body);
                EnforceBlockOwnedSummons(self);
            }
        }

        /// <summary>
        /// Looks up the spec of the summoner's body or its master; only specs with
        /// BlockOwnedSummons block.
        /// </summary>
        private static bool ShouldBlockRelicOwnedSummon(GameObject summonerObject)
        {
            CharacterBody body = BodyFromObject(summonerObject);
            RelicMinionDef spec = NamedSpec(body);
            return spec != null && spec.BlockOwnedSummons;
        }

        /// <summary>
        /// Catches minions that escaped the summon hooks: an unmarked master whose owner's body has
        /// a BlockOwnedSummons spec is killed once its body starts. Marked relic minions are never
        /// killed here.
        /// </summary>
        private static void EnforceBlockOwnedSummons(CharacterMaster master)
        {
            if (!master || master.GetComponent<RelicMinionMarker>())
                return;
            CharacterMaster owner = master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            RelicMinionDef spec = NamedSpec(owner ? owner.GetBody() : null);
            if (spec != null && spec.BlockOwnedSummons)
                master.TrueKill();
        }

        /// <summary>
        /// Only beetle guard or egg prefabs summoned by a CollectiveBeetleQueenMinions queen with a
        /// team are blocked, and only once live guards on that team reach the cap.
        /// </summary>
        private static bool ShouldBlockRelicQueenGuardSummon(GameObject summonerObject, GameObject prefab)
        {
            if (!IsBeetleGuardOrEggPrefab(prefab))
                return false;
            CharacterBody body = BodyFromObject(summonerObject);
            if (!IsRelicCollectiveQueen(body) || !body.teamComponent)
                return false;
            return CountLiveC11BeetleGuards(body.teamComponent.teamIndex) >= GuardCapForTeam(body.teamComponent.teamIndex);
        }

        /// <summary>
        /// Accepts the marker on the body or on its master; only the beetle queen kind counts, not
        /// the turret.
        /// </summary>
        private static bool IsRelicCollectiveQueen(CharacterBody body)
        {
            if (!body)
                return false;
            RelicMinionMarker marker = body.GetComponent<RelicMinionMarker>();
            if (marker != null && marker.Kind == RelicStatKind.CollectiveBeetleQueenMinions)
                return true;
            RelicMinionMarker masterMarker = body.master ? body.master.GetComponent<RelicMinionMarker>() : null;
            return masterMarker != null && masterMarker.Kind == RelicStatKind.CollectiveBeetleQueenMinions;
        }

        private static bool IsBeetleGuardOrEggPrefab(GameObject prefab)
        {
            if (!prefab)
                return false;
            return IsBeetleGuardOrEggName(prefab.name);
        }

        /// <summary>
        /// Case-insensitive. Names containing BeetleQueen or Ally are excluded first. Example:
        /// BeetleGuardMaster is true, BeetleGuardAllyMaster false, and a name with both Beetle and
        /// Egg true.
        /// </summary>
        private static bool IsBeetleGuardOrEggName(string name)
        {
            if (string.IsNullOrEmpty(name)
                || name.IndexOf("BeetleQueen", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Ally", StringComparison.OrdinalIgnoreCase) >= 0)
                return false;
            bool isGuard = name.IndexOf("BeetleGuard", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isEgg = name.IndexOf("Beetle", StringComparison.OrdinalIgnoreCase) >= 0
                && name.IndexOf("Egg", StringComparison.OrdinalIgnoreCase) >= 0;
            return isGuard || isEgg;
        }

        private static CharacterBody BodyFromObject(GameObject obj)
        {
            if (!obj)
                return null;
            return obj.GetComponent<CharacterBody>() ?? obj.GetComponentInParent<CharacterBody>();
        }

        /// <summary>
        /// Floors the constant at 0, so a negative setting still means no guards.
        /// </summary>
        private static int GuardCapForTeam(TeamIndex team)
        {
            int result = CollectiveBeetleGuardsPerQueen;
            CountLiveC11Queens(team);
            return Mathf.Max(result, 0);
        }

        /// <summary>
        /// Counts live CollectiveBeetleQueenMinions queens on the given team across all masters.
        /// </summary>
        private static int CountLiveC11Queens(TeamIndex team)
        {
            int count = 0;
            IReadOnlyList<CharacterMaster> masters = CharacterMaster.readOnlyInstancesList;
            for (int i = 0; i < masters.Count; i++)
            {
                CharacterMaster master = masters[i];
                CharacterBody body = master ? master.GetBody() : null;
                if (!IsRelicCollectiveQueen(body) || !body.teamComponent || body.teamComponent.teamIndex != team)
                    continue;
                if (!IsAlive(master, body))
                    continue;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Counts live beetle guards on the given team across all masters, using the same guard
        /// test as the cap enforcement.
        /// </summary>
        private static int CountLiveC11BeetleGuards(TeamIndex team)
        {
            int count = 0;
            IReadOnlyList<CharacterMaster> masters = CharacterMaster.readOnlyInstancesList;
            for (int i = 0; i < masters.Count; i++)
            {
                CharacterMaster master = masters[i];
                CharacterBody body = master ? master.GetBody() : null;
                if (!IsC11BeetleGuard(master, body) || !body.teamComponent || body.teamComponent.teamIndex != team)
                    continue;
                if (!IsAlive(master, body))
                    continue;
                count++;
            }
            return count;
        }

        /// <summary>
        /// A master that is dead with no lives left is never alive. Otherwise a missing body or
        /// health component counts as alive, so guards between bodies still count toward the cap.
        /// </summary>
        private static bool IsAlive(CharacterMaster master, CharacterBody body)
        {
            if (master && master.IsDeadAndOutOfLivesServer())
                return false;
            return !body || !body.healthComponent || body.healthComponent.alive;
        }

        /// <summary>
        /// A body is a guard if its body prefab name, master object name or body name matches the
        /// guard or egg rule and its team owns a qualifying queen. Queens themselves are excluded.
        /// </summary>
        private static bool IsC11BeetleGuard(CharacterMaster master, CharacterBody body)
        {
            if (IsRelicCollectiveQueen(body))
                return false;
            string bodyName = master && master.bodyPrefab ? master.bodyPrefab.name : null;
            string masterName = master ? master.gameObject.name : (body ? body.gameObject.name : null);
            if (!IsBeetleGuardOrEggName(bodyName) && !IsBeetleGuardOrEggName(masterName)
                && (!body || !IsBeetleGuardOrEggName(body.name)))
                return false;
            EnsureC11ShieldCache();
            TeamIndex team = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            return team != TeamIndex.None && CachedQueenTeams.Contains(team);
        }

        /// <summary>
        /// Called when a body starts. If live guards on the team exceed the cap, the guard that
        /// just started is the one killed.
        /// </summary>
        private static void EnforceRelicCollectiveGuardCap(CharacterMaster master, CharacterBody body)
        {
            if (!IsC11BeetleGuard(master, body) || !body || !body.teamComponent)
                return;
            TeamIndex team = body.teamComponent.teamIndex;
            int cap = GuardCapForTeam(team);
            if (CountLiveC11BeetleGuards(team) <= cap)
                return;
            if (master)
                master.TrueKill();
        }

        /// <summary>
        /// True with no run at all, so callers treat the menu and loading as before the spawn
        /// window too.
        /// </summary>
        internal static bool IsBeforeRunStartSpawn()
        {
            return !Run.instance || Run.instance.fixedTime < RunStartSpawnDelaySeconds;
        }

        internal static bool TryGetSpec(RelicStatKind kind, out RelicMinionDef spec)
        {
            return SpecsByKind.TryGetValue(kind, out spec);
        }

        /// <summary>
        /// Server only. Adds a director when the body may host one and holds any minion relic,
        /// removes it when not, and otherwise refreshes its caps so relic count changes take
        /// effect.
        /// </summary>
        internal static void Sync(CharacterBody body)
        {
            if (!body || !UnityEngine.Networking.NetworkServer.active)
                return;
            bool should = CanHostRelicMinionDirector(body) && HasMinionRelic(body);
            RelicMinionDirector existing = body.GetComponent<RelicMinionDirector>();
            if (should && !existing)
                body.gameObject.AddComponent<RelicMinionDirector>();
            else if (!should && existing)
                UnityEngine.Object.Destroy(existing);
            else if (should && existing)
                existing.RefreshCaps();
        }

        /// <summary>
        /// Only top-level bodies host directors: not relic minions, with a master, and that master
        /// not owned by another master.
        /// </summary>
        internal static bool CanHostRelicMinionDirector(CharacterBody body)
        {
            if (!body || IsRelicMinion(body))
                return false;
            CharacterMaster master = body.master;
            if (!master)
                return false;
            MinionOwnership ownership = master.minionOwnership;
            return !ownership || !ownership.ownerMaster;
        }

        /// <summary>
        /// Definitions are collected first and reset afterwards so the inventory is not changed
        /// while ForEachOwned walks it. Both temporary and permanent counts are cleared.
        /// </summary>
        internal static void StripRelicItems(Inventory inventory)
        {
            if (!inventory)
                return;
            List<ItemDef> relicDefs = new List<ItemDef>();
            RelicCatalog.ForEachOwned(inventory, (relic, count) =>
            {
                if (relic == null || !relic.ItemDef)
                    return;
                relicDefs.Add(relic.ItemDef);
            });
            for (int i = 0; i < relicDefs.Count; i++)
            {
                inventory.ResetItem(relicDefs[i]);
                inventory.ResetItemPermanent(relicDefs[i]);
            }
        }

        /// <summary>
        /// True as soon as any spec's relic kind has a positive effect total in the body's
        /// inventory.
        /// </summary>
        private static bool HasMinionRelic(CharacterBody body)
        {
            if (!body || !body.inventory)
                return false;
            foreach (RelicMinionDef spec in Specs)
            {
                if (RelicCatalog.GetEffectTotal(body.inventory, spec.Kind) > 0f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A cached entry is reused only while the object is alive; a destroyed or missing prefab
        /// is loaded again. WaitForCompletion blocks the caller until the load finishes.
        /// </summary>
        internal static GameObject MasterPrefab(RelicMinionDef spec)
        {
            if (spec == null)
                return null;
            GameObject cached;
            if (MasterPrefabs.TryGetValue(spec.Kind, out cached) && cached)
                return cached;
            GameObject loaded = Addressables.LoadAssetAsync<GameObject>(spec.MasterPrefabAddress).WaitForCompletion();
            MasterPrefabs[spec.Kind] = loaded;
            return loaded;
        }

        /// <summary>
        /// Default copy filter for relic minions: relic items and items refused by the game's
        /// default copy filter are excluded, and of the rest only untiered items or items whose
        /// name contains DroneWeapons are copied.
        /// </summary>
        internal static bool AllowCopiedItem(ItemIndex index)
        {
            if (index == ItemIndex.None)
                return false;
            ItemDef def = ItemCatalog.GetItemDef(index);
            if (!def || RelicCatalog.IsRelicItem(def))
                return false;
            if (Inventory.defaultItemCopyFilterDelegate != null && !Inventory.defaultItemCopyFilterDelegate(index))
                return false;
            if (def.tier == ItemTier.NoTier)
                return true;
            string name = def.name;
            return !string.IsNullOrEmpty(name) && name.IndexOf("DroneWeapons", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Turret filter: every non-relic item that the game's default copy filter accepts, or
        /// every non-relic item when that filter is not set.
        /// </summary>
        internal static bool AllowTurretCopiedItem(ItemIndex index)
        {
            if (index == ItemIndex.None)
                return false;
            ItemDef def = ItemCatalog.GetItemDef(index);
            if (!def || RelicCatalog.IsRelicItem(def))
                return false;
            return Inventory.defaultItemCopyFilterDelegate == null
                || Inventory.defaultItemCopyFilterDelegate(index);
        }

        /// <summary>
        /// Specs with CopyTurretItems get the broad turret filter; all others, and a null spec, get
        /// the narrow default.
        /// </summary>
        internal static Func<ItemIndex, bool> CopyFilterFor(RelicMinionDef spec)
        {
            return spec != null && spec.CopyTurretItems
                ? (Func<ItemIndex, bool>)AllowTurretCopiedItem
                : AllowCopiedItem;
        }

        /// <summary>
        /// Marks the master, removes its start-up item grant, strips relics, adds leash and
        /// ambient-level items, applies elite equipment, adds follow AI and owner sense unless
        /// planted, then recall and inventory sync. Body stats are applied now if the body exists,
        /// or when it starts.
        /// </summary>
        internal static void ConfigureMinion(CharacterMaster summoned, RelicMinionDef spec, CharacterBody owner)
        {
            if (!summoned || spec == null)
                return;
            RelicMinionMarker marker = summoned.GetComponent<RelicMinionMarker>();
            if (!marker)
                marker = summoned.gameObject.AddComponent<RelicMinionMarker>();
            marker.Kind = spec.Kind;
            marker.Spec = spec;
            // The prefab's GivePickupsOnStart is removed so the minion starts only with what this
            // method and the inventory sync give it.
            GivePickupsOnStart givePickups = summoned.GetComponent<GivePickupsOnStart>();
            if (givePickups)
                UnityEngine.Object.Destroy(givePickups);
            if (summoned.inventory)
            {
                StripRelicItems(summoned.inventory);
                // Planted minions get no leash item and no follow drivers or owner sense, so they
                // stay where they spawn.
                if (!spec.PlantOnGround && RoR2Content.Items.MinionLeash)
                    summoned.inventory.GiveItem(RoR2Content.Items.MinionLeash, 1);
                if (RoR2Content.Items.UseAmbientLevel)
                    summoned.inventory.GiveItem(RoR2Content.Items.UseAmbientLevel, 1);
                ApplyEliteEquipment(summoned.inventory, spec);
            }
            if (!spec.PlantOnGround)
            {
                AddFollowDrivers(summoned, spec);
                RelicMinionOwnerSense ownerSense = summoned.GetComponent<RelicMinionOwnerSense>();
                if (!ownerSense)
                    ownerSense = summoned.gameObject.AddComponent<RelicMinionOwnerSense>();
                ownerSense.Owner = owner;
                ownerSense.Radius = spec.OwnerSenseRadius;
            }
            RelicMinionRecall recall = summoned.GetComponent<RelicMinionRecall>();
            if (!recall)
                recall = summoned.gameObject.AddComponent<RelicMinionRecall>();
            recall.Owner = owner;
            recall.Distance = spec.RecallDistance;
            RelicMinionInventorySync sync = summoned.GetComponent<RelicMinionInventorySync>();
            if (!sync)
                sync = summoned.gameObject.AddComponent<RelicMinionInventorySync>();
            sync.Owner = owner;
            sync.Spec = spec;
            CharacterBody body = summoned.GetBody();
            if (body)
            {
                ApplyMinionBody(body, spec);
            }
            else
            {
                RelicMinionDef captured = spec;
                // The subscription stays on the master, so each later body also gets the spec; the
                // applied-marker check in ApplyMinionBody keeps one body from being processed
                // twice.
                summoned.onBodyStart += _body => ApplyMinionBody(_body, captured);
            }
        }

        /// <summary>
        /// Runs once per body thanks to the RelicMinionStatsApplied component. Stat fields are set
        /// before RecalculateStats so the new values take effect, and skills are blocked last so
        /// the elite aspect setup sees the body first.
        /// </summary>
        private static void ApplyMinionBody(CharacterBody body, RelicMinionDef spec)
        {
            if (!body || spec == null)
                return;
            if (body.GetComponent<RelicMinionStatsApplied>())
                return;
            body.gameObject.AddComponent<RelicMinionStatsApplied>();
            RelicMinionMarker marker = body.GetComponent<RelicMinionMarker>();
            if (!marker)
                marker = body.gameObject.AddComponent<RelicMinionMarker>();
            marker.Kind = spec.Kind;
            marker.Spec = spec;
            // Marked mechanical and not a champion; death rewards are zeroed so killing the minion
            // gives no gold, experience or boss drop.
            body.bodyFlags |= CharacterBody.BodyFlags.Mechanical;
            body.isChampion = false;
            DeathRewards rewards = body.GetComponent<DeathRewards>();
            if (rewards)
            {
                rewards.goldReward = 0u;
                rewards.expReward = 0u;
                rewards.bossDropTable = null;
            }
            // Example: the Lemurian spec sets base health 240 and level health 72 outright, while
            // the wisp spec, with no BaseMaxHealth, multiplies the prefab's values by 5. A
            // multiplier of 1, or none, leaves the prefab's stats alone.
            if (spec.BaseMaxHealth > 0f)
            {
                body.baseMaxHealth = spec.BaseMaxHealth;
                body.levelMaxHealth = spec.LevelMaxHealth;
            }
            else if (spec.HealthMultiplier > 0f && !Mathf.Approximately(spec.HealthMultiplier, 1f))
            {
                body.baseMaxHealth *= spec.HealthMultiplier;
                body.levelMaxHealth *= spec.HealthMultiplier;
            }
            if (spec.BaseDamage > 0f)
            {
                body.baseDamage = spec.BaseDamage;
                body.levelDamage = spec.LevelDamage;
            }
            else if (spec.DamageMultiplier > 0f && !Mathf.Approximately(spec.DamageMultiplier, 1f))
            {
                body.baseDamage *= spec.DamageMultiplier;
                body.levelDamage *= spec.DamageMultiplier;
            }
            if (spec.MoveSpeed > 0f)
                body.baseMoveSpeed = spec.MoveSpeed;
            if (body.inventory)
            {
                // Removes any InvadingDoppelganger item from the body's inventory before the elite
                // equipment is applied again on the body side.
                body.inventory.ResetItem(RoR2Content.Items.InvadingDoppelganger);
                ApplyEliteEquipment(body.inventory, spec);
            }
            if (!string.IsNullOrEmpty(spec.NameToken))
            {
                // Setting the base name token makes the game's own name lookup use the spec name,
                // and the subtitle is cleared.
                body.baseNameToken = spec.NameToken;
                body.subtitleNameToken = string.Empty;
            }
            body.RecalculateStats();
            RelicEliteAspect.AfterMinionEliteApplied(body);
            DisableBlockedSkills(body, spec);
        }

        /// <summary>
        /// The spec's blocked slot is disabled unconditionally; then each of the four slots is
        /// disabled only when its skill matches a blocked name fragment. Example: the Collective
        /// Beetle Queen loses its special slot and any skill matching SummonEggs or SummonBeetle.
        /// </summary>
        private static void DisableBlockedSkills(CharacterBody body, RelicMinionDef spec)
        {
            if (!body || !body.skillLocator || spec == null)
                return;
            DisableGenericSkill(SkillForSlot(body.skillLocator, spec.BlockedSkillSlot));
            DisableGenericSkill(body.skillLocator.primary, spec);
            DisableGenericSkill(body.skillLocator.secondary, spec);
            DisableGenericSkill(body.skillLocator.utility, spec);
            DisableGenericSkill(body.skillLocator.special, spec);
        }

        private static GenericSkill SkillForSlot(SkillLocator locator, SkillSlot slot)
        {
            if (!locator)
                return null;
            switch (slot)
            {
                case SkillSlot.Primary:
                    return locator.primary;
                case SkillSlot.Secondary:
                    return locator.secondary;
                case SkillSlot.Utility:
                    return locator.utility;
                case SkillSlot.Special:
                    return locator.special;
                default:
                    return null;
            }
        }

        /// <summary>
        /// With a spec, the skill is disabled only on a name match; without one it is always
        /// disabled. Stocks are removed as well.
        /// </summary>
        private static void DisableGenericSkill(GenericSkill skill, RelicMinionDef spec = null)
        {
            if (!skill)
                return;
            if (spec != null && !SkillNameIsBlocked(skill.skillDef, spec.BlockedSkillNameFragments))
                return;
            skill.enabled = false;
            skill.RemoveAllStocks();
        }

        /// <summary>
        /// A fragment blocks when it appears, ignoring case, in the skill name, its name token or
        /// its activation state text. Null or empty fragment lists block nothing, and empty
        /// fragments are skipped.
        /// </summary>
        private static bool SkillNameIsBlocked(SkillDef def, string[] fragments)
        {
            if (!def || fragments == null || fragments.Length == 0)
                return false;
            string itemName = def.skillName ?? string.Empty;
            string token = def.skillNameToken ?? string.Empty;
            string state = def.activationState.ToString() ?? string.Empty;
            for (int i = 0; i < fragments.Length; i++)
            {
                string fragment = fragments[i];
                if (string.IsNullOrEmpty(fragment))
                    continue;
                if (itemName.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0
                    || token.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0
                    || state.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A driver is blocked when it uses the blocked slot, unless that slot is None, or requires
        /// a skill whose name matches a fragment.
        /// </summary>
        private static bool DriverUsesBlockedSkill(AISkillDriver driver, RelicMinionDef spec)
        {
            if (!driver || spec == null)
                return false;
            if (spec.BlockedSkillSlot != SkillSlot.None && driver.skillSlot == spec.BlockedSkillSlot)
                return true;
            return SkillNameIsBlocked(driver.requiredSkill, spec.BlockedSkillNameFragments);
        }

        /// <summary>
        /// The equipment comes from the elite aspect lookup, then for the void elite from the
        /// game's void elite or void equipment, then from the elite definition. Nothing changes
        /// when no equipment is found or it is already active; otherwise it goes into slot 0 of set
        /// 0, which becomes active.
        /// </summary>
        internal static void ApplyEliteEquipment(Inventory inventory, RelicMinionDef spec)
        {
            if (!inventory || spec == null || !spec.EliteKind.HasValue)
                return;
            EquipmentDef equipment = RelicEliteAspect.EquipmentFor(spec.EliteKind);
            if (!equipment && spec.EliteKind == RelicStatKind.EliteAffixVoid)
            {
                EliteDef voidElite = RoR2.DLC1Content.Elites.Void;
                equipment = voidElite && voidElite.eliteEquipmentDef ? voidElite.eliteEquipmentDef : RoR2.DLC1Content.Equipment.EliteVoidEquipment;
            }
            if (!equipment)
            {
                EliteDef elite = RelicEliteAspect.EliteDefFor(spec.EliteKind);
                equipment = elite ? elite.eliteEquipmentDef : null;
            }
            if (equipment)
            {
                // Avoid writing the same equipment back through the inventory on every summon.
                if (inventory.currentEquipmentIndex == equipment.equipmentIndex)
                    return;
                inventory.SetEquipmentIndexForSlot(equipment.equipmentIndex, 0u, 0u);
                inventory.SetActiveEquipmentSlot(0);
                inventory.SetActiveEquipmentSet(0);
            }
        }

        /// <summary>
        /// Brings dest to exact target counts for every non-relic item. The leash is 1 only when
        /// allowed, ambient level is always 1, filtered items match the source and the rest drop to
        /// 0. Example: source 3, dest 1 gives 2; source 0, dest 2 removes 2.
        /// </summary>
        internal static void SyncCopiedItems(Inventory dest, Inventory source, RelicMinionDef spec, bool allowLeash)
        {
            if (!dest || !source)
                return;
            Func<ItemIndex, bool> copyFilter = CopyFilterFor(spec);
            int itemCount = ItemCatalog.itemCount;
            for (int i = 0; i < itemCount; i++)
            {
                ItemIndex index = (ItemIndex)i;
                ItemDef def = ItemCatalog.GetItemDef(index);
                if (!def || RelicCatalog.IsRelicItem(def))
                    continue;
                bool isLeash = RoR2Content.Items.MinionLeash && def == RoR2Content.Items.MinionLeash;
                bool isAmbient = RoR2Content.Items.UseAmbientLevel && def == RoR2Content.Items.UseAmbientLevel;
                int want;
                if (isLeash)
                    want = allowLeash ? 1 : 0;
                else if (isAmbient)
                    want = 1;
                else if (copyFilter(index))
                    want = source.GetItemCount(def);
                else
                    want = 0;
                int have = dest.GetItemCount(def);
                int delta = want - have;
                if (delta > 0)
                    dest.GiveItem(def, delta);
                else if (delta < 0)
                    dest.RemoveItem(index, -delta);
            }
        }

        /// <summary>
        /// Rebuilds the AI driver list as leash first, then the prefab's drivers minus those using
        /// blocked skills, then follow last. The leash outranks everything once the leader is at
        /// least HardLeashMinDistance away, and follow catches the rest beyond FollowMinDistance.
        /// </summary>
        private static void AddFollowDrivers(CharacterMaster master, RelicMinionDef spec)
        {
            if (!master)
                return;
            RoR2.CharacterAI.BaseAI ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
            if (!ai)
                return;
            // Minions take their leader's target so they attack what the owner is fighting.
            ai.copyLeaderTarget = true;

            RoR2.CharacterAI.AISkillDriver leash = master.gameObject.AddComponent<RoR2.CharacterAI.AISkillDriver>();
            leash.customName = "RelicHardLeashToLeader";
            leash.skillSlot = SkillSlot.None;
            leash.minDistance = spec.HardLeashMinDistance;
            leash.maxDistance = float.PositiveInfinity;
            leash.moveTargetType = RoR2.CharacterAI.AISkillDriver.TargetType.CurrentLeader;
            leash.movementType = RoR2.CharacterAI.AISkillDriver.MovementType.ChaseMoveTarget;
            leash.aimType = RoR2.CharacterAI.AISkillDriver.AimType.AtMoveTarget;
            leash.shouldSprint = true;
            leash.ignoreNodeGraph = spec.IgnoreNodeGraph;
            // The leash keeps the current enemy so combat resumes after catching up; follow resets
            // it, so the next driver choice picks a fresh enemy.
            leash.resetCurrentEnemyOnNextDriverSelection = false;
            leash.driverUpdateTimerOverride = 2f;

            RoR2.CharacterAI.AISkillDriver follow = master.gameObject.AddComponent<RoR2.CharacterAI.AISkillDriver>();
            follow.customName = "RelicReturnToLeader";
            follow.skillSlot = SkillSlot.None;
            follow.minDistance = spec.FollowMinDistance;
            follow.maxDistance = float.PositiveInfinity;
            follow.moveTargetType = RoR2.CharacterAI.AISkillDriver.TargetType.CurrentLeader;
            follow.movementType = RoR2.CharacterAI.AISkillDriver.MovementType.ChaseMoveTarget;
            follow.aimType = RoR2.CharacterAI.AISkillDriver.AimType.AtCurrentLeader;
            follow.shouldSprint = true;
            follow.ignoreNodeGraph = spec.IgnoreNodeGraph;
            follow.resetCurrentEnemyOnNextDriverSelection = true;
            follow.driverUpdateTimerOverride = 3f;

            // GetComponents returns every driver on the master including the two just added, so
            // they are skipped here and placed explicitly at the ends.
            RoR2.CharacterAI.AISkillDriver[] drivers = master.GetComponents<RoR2.CharacterAI.AISkillDriver>();
            List<RoR2.CharacterAI.AISkillDriver> ordered = new List<RoR2.CharacterAI.AISkillDriver>(drivers.Length);
            ordered.Add(leash);
            for (int i = 0; i < drivers.Length; i++)
            {
                RoR2.CharacterAI.AISkillDriver driver = drivers[i];
                if (driver == leash || driver == follow)
                    continue;
                // Blocked drivers are disabled and left out of the list, so the AI never picks a
                // skill that DisableBlockedSkills turned off.
                if (DriverUsesBlockedSkill(driver, spec))
                {
                    driver.enabled = false;
                    continue;
                }
                ordered.Add(driver);
            }
            ordered.Add(follow);
            ai.skillDrivers = ordered.ToArray();
        }

        /// <summary>
        /// Casts down from 8 units above the given point for up to 400 units against world geometry
        /// only; with no hit the given point is used as the foot.
        /// </summary>
        internal static void TeleportBodyToGround(CharacterBody body, Vector3 approximate)
        {
            Vector3 foot = approximate;
            if (Physics.Raycast(approximate + Vector3.up * 8f, Vector3.down, out RaycastHit hit, 400f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                foot = hit.point;
            TeleportBodyFoot(body, foot);
        }

        /// <summary>
        /// Keeps the body's own height above its feet. An offset under 0.05 is replaced by the body
        /// radius, at least 0.5, so the body is not placed into the ground.
        /// </summary>
        internal static void TeleportBodyFoot(CharacterBody body, Vector3 foot)
        {
            if (!body)
                return;
            Vector3 coreOffset = body.corePosition - body.footPosition;
            if (coreOffset.y < 0.05f)
                coreOffset.y = Mathf.Max(body.radius, 0.5f);
            TeleportHelper.TeleportBody(body, foot + coreOffset);
        }

        /// <summary>
        /// Dome test sphere: world center, padded radius source and owning team, rebuilt each frame
        /// the cache is queried.
        /// </summary>
        private struct CachedDomeSphere
        {
            public Vector3 Center;
            public float Radius;
            public TeamIndex Team;
        }

        /// <summary>
        /// One shield collider and the team allowed to pass it.
        /// </summary>
        private struct CachedOrb
        {
            public Collider Collider;
            public TeamIndex Team;
        }

        /// <summary>
        /// Saved collider state for restoring after an ally pass.
        /// </summary>
        private struct ShieldColliderState
        {
            public Collider Collider;
            public int Layer;
            public bool Enabled;
        }
    }
}
