/*
 * Defines the table of relic minion kinds and the setup applied to each summoned minion master and
 * body: marker components, relic stripping, elite equipment, stat overrides, follow AI drivers and
 * blocked skills. Register builds the kind lookup, adds localized names and installs hooks on
 * naming, attacks, physics casts, aiming, projectiles and summoning; Unregister removes them and
 * restores any colliders still switched off. The attack and aim hooks share one per-frame cache of
 * shield colliders and dome spheres belonging to teams that field a Collective source. They either
 * switch those colliders off around the original call or filter hits on them, so allies shoot
 * through their own dome. Summon hooks cap beetle guards and eggs around Collective queens, and
 * block or kill summons made by minions whose spec forbids them.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using BaseAIComponent = RoR2.CharacterAI.BaseAI;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Holds only static state shared by every hook. The shield caches are rebuilt lazily on first
    /// use each frame, and Unregister resets them together with the kind lookup and the prefab
    /// cache.
    /// </summary>
    internal static class RelicMinionHooks
    {
        #region Constants
        /// <summary>
        /// Seconds of Run.fixedTime before which IsBeforeRunStartSpawn reports true; for example it
        /// is true at a fixedTime of 4.2 and false at 6.0.
        /// </summary>
        internal const float RunStartSpawnDelaySeconds = 6f;
        /// <summary>
        /// Multiplies the queen count in GuardCapForTeam; at 0 the cap is 0, so any live beetle
        /// guard or egg on a Collective team is over the cap.
        /// </summary>
        internal const int CollectiveBeetleGuardsPerQueen = 0;
        #endregion

        #region Spec Registry
        /// <summary>
        /// One entry per minion kind, keyed by Kind in SpecsByKind. Stats are either absolute
        /// (BaseMaxHealth/LevelMaxHealth, BaseDamage/LevelDamage), which replace the prefab's
        /// values, or multipliers, which ApplyMinionBody uses only when no absolute value above
        /// zero is given. Entries with a NameToken get localized names in Register, and EliteKind
        /// selects the equipment that ApplyEliteEquipment puts on the minion.
        /// </summary>
        internal static readonly RelicMinionDef[] Specs =
        {
            new RelicMinionDef
            {
                // IgnoreNodeGraph is copied onto the two follow drivers that AddFollowDrivers
                // adds, so those drivers chase the leader without node graph routing.
                Kind = RelicStatKind.LesserWispMinions,
                MasterPrefabAddress = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Wisp.WispMaster_prefab,
                HealthMultiplier = 5f,
                DamageMultiplier = 10f,
                IgnoreNodeGraph = true
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.LemurianMinions,
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Lemurian.LemurianMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_MiniMushroom.MiniMushroomMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_GreaterWisp.GreaterWispMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LunarExploder.LunarExploderMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ElectricWorm.ElectricWormMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Gravekeeper.GravekeeperMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_FlyingVermin.FlyingVerminMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_BeetleQueen.BeetleQueenMaster_prefab,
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
                BlockedSkillNameFragments = new[] { "SummonEggs", "SummonBeetle" }
            },
            new RelicMinionDef
            {
                Kind = RelicStatKind.BlazingElderLemurianMinions,
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBruiserMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBruiserMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPaths.Version_1_39_0.RoR2_DLC3_VultureHunter.VultureHunterMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ElectricWorm.ElectricWormMaster_prefab,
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
                MasterPrefabAddress =
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Gravekeeper.GravekeeperMaster_prefab,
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
                BlockedSkillNameFragments = new[] { "MyceliumCage" }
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
        /// Kind-to-spec lookup filled by Register and read by TryGetSpec; it is empty again after
        /// Unregister.
        /// </summary>
        private static readonly Dictionary<RelicStatKind, RelicMinionDef> SpecsByKind = new();
        /// <summary>
        /// Master prefabs loaded by MasterPrefab, keyed by kind so each address is loaded once.
        /// </summary>
        private static readonly Dictionary<RelicStatKind, GameObject> MasterPrefabs = new();
        /// <summary>
        /// Every cached shield collider with its team; iterated when a shield pass switches
        /// colliders off and when projectiles are told to ignore shields.
        /// </summary>
        private static readonly List<CachedOrb> CachedOrbs = new();
        /// <summary>
        /// Ray-test spheres, one per cached attachment, refilled every frame between full collider
        /// rebuilds.
        /// </summary>
        private static readonly List<CachedDomeSphere> CachedDomeSpheres = new();
        /// <summary>
        /// Collider-to-team index over CachedOrbs for constant-time lookups; it also serves as the
        /// duplicate guard in AddCachedCollider.
        /// </summary>
        private static readonly Dictionary<Collider, TeamIndex> CachedOrbTeams = new();
        /// <summary>
        /// Teams with at least one Collective source body; shield passes, aim redirects and
        /// cast-hit filters return early for any team not in this set.
        /// </summary>
        private static readonly HashSet<TeamIndex> CachedQueenTeams = new();
        /// <summary>
        /// Attachments already cached; the dedup set for AddAttachmentOrbs and the input for the
        /// per-frame sphere refresh.
        /// </summary>
        private static readonly HashSet<AffixCollectiveAttachmentBehaviour> CachedAttachments = new();
        /// <summary>
        /// Bodies already visited in the current rebuild; this set ends recursion through
        /// collective member lists.
        /// </summary>
        private static readonly HashSet<CharacterBody> CachedOrbBodies = new();
        /// <summary>
        /// Source bodies found in the first rebuild step; their orbs are cached before those of
        /// other team members.
        /// </summary>
        private static readonly List<CharacterBody> CachedQueenBodies = new();
        /// <summary>
        /// Frame of the last EnsureC11ShieldCache call; -1 forces work on the next call.
        /// </summary>
        private static int shieldCacheFrame = -1;
        /// <summary>
        /// Frame of the last full collider rebuild; -1 forces a rebuild.
        /// </summary>
        private static int shieldColliderCacheFrame = -1;
        /// <summary>
        /// Bumped on every rebuild and every clear.
        /// </summary>
        private static int shieldCacheGeneration;
        /// <summary>
        /// Nesting depth of open shield passes; colliders are switched off when it goes from 0 to 1
        /// and restored when it drops back to 0.
        /// </summary>
        private static int shieldPassDepth;
        /// <summary>
        /// Saved layer and enabled state of every collider switched off by the current outermost
        /// pass.
        /// </summary>
        private static readonly List<ShieldColliderState> ActiveShieldPass = new();
        /// <summary>
        /// Frames between full collider rebuilds; only the dome sphere positions are refreshed on
        /// the frames in between.
        /// </summary>
        private const int ShieldColliderRebuildIntervalFrames = 5;

        /// <summary>
        /// A cached shield collider and the team whose attacks pass through it.
        /// </summary>
        private struct CachedOrb
        {
            public Collider Collider;
            public TeamIndex Team;
        }

        /// <summary>
        /// A world-space sphere that approximates a Collective dome for cheap ray tests.
        /// </summary>
        private struct CachedDomeSphere
        {
            public Vector3 Center;
            public float Radius;
            public TeamIndex Team;
        }

        /// <summary>
        /// A collider's layer and enabled flag as they were before a shield pass changed them.
        /// </summary>
        private struct ShieldColliderState
        {
            public Collider Collider;
            public int Layer;
            public bool Enabled;
        }

        /// <summary>
        /// Exposed so other code can detect a rebuild or a clear by comparing with a value it
        /// stored earlier.
        /// </summary>
        internal static int ShieldCacheGeneration => shieldCacheGeneration;
        #endregion

        #region Registration
        /// <summary>
        /// Fills SpecsByKind from Specs, where a later entry with the same Kind would replace an
        /// earlier one. Each NameToken is registered in English and, under "ja", in Japanese. Then
        /// every hook is subscribed; Unregister must remove exactly the same set.
        /// </summary>
        internal static void Register()
        {
            SpecsByKind.Clear();
            foreach (var spec in Specs)
            {
                SpecsByKind[spec.Kind] = spec;
                // Kinds without a NameToken keep the prefab's own name, because
                // NamedRelicMinionName returns null for them.
                if (string.IsNullOrEmpty(spec.NameToken))
                    continue;
                LanguageAPI.Add(spec.NameToken, spec.NameEn);
                LanguageAPI.Add(spec.NameToken, spec.NameJa, "ja");
            }

            // The four name hooks make a named relic minion show its token's text through each of
            // these name entry points.
            On.RoR2.CharacterBody.GetUserName += CharacterBody_GetUserName;
            On.RoR2.Util.GetBestBodyName += Util_GetBestBodyName;
            On.RoR2.Util.GetBestBodyNameColored += Util_GetBestBodyNameColored;
            On.RoR2.CharacterBody.GetDisplayName += CharacterBody_GetDisplayName;
            // Attack, cast and aim hooks: each one either switches the caster team's shield
            // colliders off around the original call, or strips shield hits from its inputs or
            // results.
            On.RoR2.BulletAttack.Fire += BulletAttack_Fire;
            On.RoR2.BulletAttack.DefaultFilterCallbackImplementation += BulletAttack_DefaultFilterCallbackImplementation;
            On.RoR2.OverlapAttack.Fire += OverlapAttack_Fire;
            On.RoR2.BlastAttack.Fire += BlastAttack_Fire;
            On.RoR2.Projectile.ProjectileController.OnCollisionEnter += ProjectileController_OnCollisionEnter;
            On.RoR2.Projectile.ProjectileController.Start += ProjectileController_Start;
            On.RoR2.Projectile.ProjectileController.OnEnable += ProjectileController_OnEnable;
            // Summon hooks: these block summons by minions whose spec forbids them and enforce the
            // beetle guard cap.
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
        /// Removes the same hooks Register added. Colliders still switched off by an unfinished
        /// shield pass are put back before the caches are cleared. Clearing also bumps
        /// ShieldCacheGeneration, so anything comparing against it sees a change.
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
            // Dropping the prefab cache means MasterPrefab loads each prefab again after a later
            // Register.
            MasterPrefabs.Clear();
        }
        #endregion

        #region Display Name Hooks
        /// <summary>
        /// Returns the localized display name for named relic minions, or null when the body
        /// is not a named relic minion.
        /// </summary>
        private static string NamedRelicMinionName(CharacterBody body)
        {
            var spec = NamedSpec(body);
            if (spec == null || string.IsNullOrEmpty(spec.NameToken))
                return null;
            // Language.GetString resolves the token in the current language, which picks up the
            // English or Japanese text that Register added.
            return Language.GetString(spec.NameToken);
        }

        private static string CharacterBody_GetUserName(On.RoR2.CharacterBody.orig_GetUserName orig, CharacterBody self)
        {
            var name = NamedRelicMinionName(self);
            // A null name falls through to the game's own result, so non-minions and unnamed kinds
            // are unaffected; for named minions the original is never called.
            return name ?? orig(self);
        }

        private static string CharacterBody_GetDisplayName(On.RoR2.CharacterBody.orig_GetDisplayName orig, CharacterBody self)
        {
            var name = NamedRelicMinionName(self);
            return name ?? orig(self);
        }

        private static string Util_GetBestBodyName(On.RoR2.Util.orig_GetBestBodyName orig, GameObject bodyObject)
        {
            // A missing or destroyed object yields a null body, and NamedRelicMinionName treats a
            // null body as not a minion.
            var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            var name = NamedRelicMinionName(body);
            return name ?? orig(bodyObject);
        }

        /// <summary>
        /// Colored variant of GetBestBodyName: unnamed bodies use the original, and named ones are
        /// wrapped in a color by Util.GenerateColoredString.
        /// </summary>
        private static string Util_GetBestBodyNameColored(On.RoR2.Util.orig_GetBestBodyNameColored orig, GameObject bodyObject)
        {
            var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            var name = NamedRelicMinionName(body);
            if (name == null)
                return orig(bodyObject);

            // Color order: the elite def of the body's current equipment wins, else the body's own
            // bodyColor, else white when the body is gone. A named elite minion therefore shows
            // its elite's color once ApplyEliteEquipment has set the equipment.
            var color = body ? body.bodyColor : Color.white;
            if (body && body.inventory)
            {
                var eliteDef = EliteCatalog.GetEliteDefFromEquipmentIndex(body.inventory.currentEquipmentIndex);
                if (eliteDef)
                    color = eliteDef.color;
            }

            return Util.GenerateColoredString(name, color);
        }
        #endregion

        #region Relic Minion Queries
        /// <summary>
        /// The body's marker wins when it carries a Spec; otherwise the master's marker is used.
        /// ConfigureMinion writes the master marker before the body exists, so the spec still
        /// resolves before ApplyMinionBody marks the body.
        /// </summary>
        private static RelicMinionDef NamedSpec(CharacterBody body)
        {
            if (!body)
                return null;
            var direct = body.GetComponent<RelicMinionMarker>();
            if (direct != null && direct.Spec != null)
                return direct.Spec;
            if (!body.master)
                return null;
            var master = body.master.GetComponent<RelicMinionMarker>();
            return master != null ? master.Spec : null;
        }

        /// <summary>
        /// A marker on the body or on the master is enough, even one with a null Spec; NamedSpec,
        /// by contrast, needs a Spec.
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
        /// Elite kind configured for this relic minion, or null when it has none.
        /// </summary>
        internal static RelicStatKind? EliteKindFor(CharacterBody body)
        {
            // Returns null both for non-minions and for kinds whose spec has no EliteKind.
            var spec = NamedSpec(body);
            return spec == null ? (RelicStatKind?)null : spec.EliteKind;
        }

        /// <summary>
        /// A11 turret proxy: counts as a C11 beetle for Collective dome/shield bonuses.
        /// Uses the family marker, owner chain, or player A11 stack from building the turret.
        /// </summary>
        internal static bool IsRelicCollectiveFamily(CharacterBody body)
        {
            // The checks run in this order: an owner chain reaching a Collective queen or turret
            // marker, the body's own EliteAffixCollective relic effect, its own spec kind, and
            // finally the Collective elite buff on a team already cached as having a source.
            if (MasterChainHasCollectiveQueen(body ? body.master : null))
                return true;
            if (body && body.inventory
                     && RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.EliteAffixCollective) > 0f)
                return true;
            var spec = NamedSpec(body);
            if (spec != null
                && (spec.Kind == RelicStatKind.CollectiveBeetleQueenMinions
                    || spec.Kind == RelicStatKind.CollectiveTurretMinions))
                return true;
            // Collective-buffed bodies on a team that has a C11 source count as family too.
            if (body && body.HasBuff(DLC3Content.Buffs.EliteCollective) && body.teamComponent)
            {
                // When this runs inside RebuildC11ShieldColliders the frame stamp is already set,
                // so EnsureC11ShieldCache returns at once, and CachedQueenTeams then holds the
                // teams found so far in that rebuild.
                EnsureC11ShieldCache();
                if (CachedQueenTeams.Contains(body.teamComponent.teamIndex))
                    return true;
            }
            return false;
        }

        private static bool MasterChainHasCollectiveQueen(CharacterMaster master)
        {
            // Walks from the master up through minionOwnership.ownerMaster and examines at most 8
            // masters. It stops early at a master with no owner or one that owns itself, so an
            // ownership loop cannot spin forever. Example: a drone owned by a Collective turret
            // minion matches at the second step.
            var depth = 0;
            while (master && depth++ < 8)
            {
                var marker = master.GetComponent<RelicMinionMarker>();
                if (marker && (marker.Kind == RelicStatKind.CollectiveBeetleQueenMinions
                               || marker.Kind == RelicStatKind.CollectiveTurretMinions))
                    return true;
                var owner = master.minionOwnership ? master.minionOwnership.ownerMaster : null;
                if (!owner || owner == master)
                    break;
                master = owner;
            }
            return false;
        }

        /// <summary>
        /// Finds the Collective attachment above the collider, resolves its body, and returns true
        /// only when that body counts as Collective family. shieldOwner is set whenever an
        /// attachment is found, even when the result is false.
        /// </summary>
        private static bool IsRelicCollectiveShield(Collider collider, out CharacterBody shieldOwner)
        {
            shieldOwner = null;
            if (!collider)
                return false;
            var attachment = collider.GetComponentInParent<AffixCollectiveAttachmentBehaviour>();
            if (!attachment)
                return false;
            shieldOwner = BodyFromCollectiveAttachment(attachment);
            return IsRelicCollectiveFamily(shieldOwner);
        }

        /// <summary>
        /// Tries these sources in order: the attachment's NetworkedBodyAttachment (its own field,
        /// then a component on it or on a parent) and that attachment's attachedBody, then the
        /// CharacterBody on myBodyGO, then any CharacterBody above the attachment. A null
        /// attachment yields null.
        /// </summary>
        private static CharacterBody BodyFromCollectiveAttachment(AffixCollectiveAttachmentBehaviour attach)
        {
            if (!attach)
                return null;
            var net = attach.attachment;
            if (!net)
                net = attach.GetComponent<NetworkedBodyAttachment>()
                      ?? attach.GetComponentInParent<NetworkedBodyAttachment>();
            var body = net ? net.attachedBody : null;
            if (!body && attach.myBodyGO)
                body = attach.myBodyGO.GetComponent<CharacterBody>();
            return body ? body : attach.GetComponentInParent<CharacterBody>();
        }

        /// <summary>
        /// Setting both frame stamps to -1 forces the next EnsureC11ShieldCache call to do a full
        /// collider rebuild.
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
        /// Does its work at most once per Unity frame. A full rebuild runs on the first call after
        /// a clear and then every ShieldColliderRebuildIntervalFrames frames; the frames between
        /// only recompute dome sphere positions. Example: a rebuild at frame 100 is followed by
        /// refreshes at frames 101 to 104 and a rebuild at 105, since 105 − 100 = 5.
        /// </summary>
        private static void EnsureC11ShieldCache()
        {
            var frame = Time.frameCount;
            if (frame == shieldCacheFrame)
                return;

            var rebuildColliders = shieldColliderCacheFrame < 0
                                   || frame - shieldColliderCacheFrame >= ShieldColliderRebuildIntervalFrames;
            if (!rebuildColliders)
            {
                RefreshDomeSpherePositions();
                shieldCacheFrame = frame;
                return;
            }

            // The frame stamp is set before rebuilding. IsRelicCollectiveFamily calls made during
            // the rebuild therefore reenter this method and return immediately, instead of
            // starting a nested rebuild.
            shieldCacheFrame = frame;
            shieldColliderCacheFrame = frame;
            RebuildC11ShieldColliders();
        }

        /// <summary>
        /// Rebuilds every shield cache from scratch in three steps: find source bodies and their
        /// teams, cache orbs for those bodies, then cache orbs for each team member that is
        /// Collective family or carries the Collective elite buff. ShieldCacheGeneration is bumped
        /// on both the empty path and the full path.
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

            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                var rawMarker = master ? master.GetComponent<RelicMinionMarker>() : null;
                // A source is a master marked as a Collective queen or turret minion, or a master
                // whose body holds a positive EliteAffixCollective relic effect.
                var collectiveSource = rawMarker != null
                                       && (rawMarker.Kind == RelicStatKind.CollectiveBeetleQueenMinions
                                           || rawMarker.Kind == RelicStatKind.CollectiveTurretMinions);
                var containerBody = master ? master.GetBody() : null;
                var ownerA11 = containerBody && containerBody.inventory
                               && RelicCatalog.GetEffectTotal(containerBody.inventory,
                                   RelicStatKind.EliteAffixCollective) > 0f;
                if (!collectiveSource && !ownerA11)
                    continue;
                var body = master.GetBody();
                if (!body || !body.teamComponent)
                    continue;
                CachedQueenTeams.Add(body.teamComponent.teamIndex);
                CachedQueenBodies.Add(body);
            }

            // Without any source team the orb and dome caches stay empty, so later shield passes,
            // redirects and filters find nothing to act on.
            if (CachedQueenTeams.Count == 0)
            {
                shieldCacheGeneration++;
                return;
            }

            foreach (var body in CachedQueenBodies)
                AddBodyOrbs(body);

            // Team members are visited after the sources, so IsRelicCollectiveFamily's buff check
            // can already see the source teams in CachedQueenTeams.
            foreach (var queenTeam in CachedQueenTeams)
            {
                var members = TeamComponent.GetTeamMembers(queenTeam);
                if (members == null)
                    continue;
                foreach (var tc in members)
                {
                    var body = tc ? tc.body : null;
                    if (!body)
                        continue;
                    if (!IsRelicCollectiveFamily(body)
                        && !body.HasBuff(DLC3Content.Buffs.EliteCollective))
                        continue;
                    AddBodyOrbs(body);
                }
            }

            shieldCacheGeneration++;
        }

        /// <summary>
        /// Cheap per-frame update: track minion movement without re-scanning all masters or
        /// re-running GetComponentsInChildren on every orb.
        /// </summary>
        private static void RefreshDomeSpherePositions()
        {
            // Only attachments produce dome spheres. Bodies cached through bare large sphere
            // colliders contribute colliders but no sphere, both here and in a rebuild.
            CachedDomeSpheres.Clear();
            foreach (var attach in CachedAttachments)
            {
                if (!attach)
                    continue;
                var ownerBody = BodyFromCollectiveAttachment(attach);
                // An owner that is gone or has no team gives team -1, and AddDomeSphere drops such
                // spheres, so a destroyed owner stops blocking aim without waiting for the next
                // rebuild.
                var team = ownerBody && ownerBody.teamComponent
                    ? ownerBody.teamComponent.teamIndex
                    : (TeamIndex)(-1);
                AddDomeSphere(attach.transform.position, EstimateAttachmentRadius(attach), team);
            }
        }

        /// <summary>
        /// CachedOrbBodies.Add doubles as a visited check: a body already seen returns at once.
        /// This ends the mutual recursion with AddAttachmentOrbs across a Collective group.
        /// </summary>
        private static void AddBodyOrbs(CharacterBody body)
        {
            if (!body || !CachedOrbBodies.Add(body))
                return;

            var team = body.teamComponent ? body.teamComponent.teamIndex : (TeamIndex)(-1);

            // A body with an attachment is cached through that attachment; only bodies without one
            // fall back to scanning their own colliders.
            var attach = AttachmentFromBody(body);
            if (attach)
            {
                AddAttachmentOrbs(attach, body);
                return;
            }

            // Without an attachment, still cache the body's large sphere colliders.
            AddLargeSphereColliders(body.GetComponentsInChildren<Collider>(true),
                team);
        }

        /// <summary>
        /// Caches one dome sphere for the attachment, then its OrbColliders, every collider under
        /// it (inactive ones included) and the colliders in its horn VFX, all tagged with the
        /// body's team. It then recurses into each other member of the attachment's collective, so
        /// members not reached yet are cached too.
        /// </summary>
        private static void AddAttachmentOrbs(AffixCollectiveAttachmentBehaviour attach, CharacterBody body)
        {
            if (!attach || !CachedAttachments.Add(attach))
                return;

            var team = body && body.teamComponent ? body.teamComponent.teamIndex : (TeamIndex)(-1);
            AddDomeSphere(attach.transform.position, EstimateAttachmentRadius(attach), team);

            AddCachedColliders(attach.OrbColliders, team);
            AddCachedColliders(attach.GetComponentsInChildren<Collider>(true), team);
            AddDisplayVfxColliders(attach, team);
            // A null member list ends the walk after this attachment's own colliders.
            if (attach._collectiveMembersIncludingSelf == null)
                return;

            for (var i = 0; i < attach._collectiveMembersIncludingSelf.Count; i++)
            {
                var member = attach._collectiveMembersIncludingSelf[i];
                if (member && member != body)
                    AddBodyOrbs(member);
            }
        }

        /// <summary>
        /// Looks up the display behaviour on the attachment, then in its children, inactive ones
        /// included. Each horn pair with a live VFX instance adds every collider beneath that
        /// instance, and pairs without an instance are skipped.
        /// </summary>
        private static void AddDisplayVfxColliders(AffixCollectiveAttachmentBehaviour attach, TeamIndex team)
        {
            var display = attach.GetComponent<AffixCollectiveDisplayBehaviour>()
                          ?? attach.GetComponentInChildren<AffixCollectiveDisplayBehaviour>(true);
            if (display == null || display._hornPairs == null)
                return;
            for (var i = 0; i < display._hornPairs.Count; i++)
            {
                var horn = display._hornPairs[i];
                if (!horn.myVFXInstance)
                    continue;
                AddCachedColliders(horn.myVFXInstance.GetComponentsInChildren<Collider>(true), team);
            }
        }

        /// <summary>
        /// Keeps only SphereColliders whose world radius (radius times the largest absolute lossy
        /// scale axis) is at least 1.5. Example: radius 0.5 at scale (2, 4, −3) gives 0.5 × 4 = 2,
        /// which is kept; radius 1 at scale 1 gives 1, which is skipped. Other collider types are
        /// ignored.
        /// </summary>
        private static void AddLargeSphereColliders(Collider[] colliders, TeamIndex team)
        {
            if (colliders == null)
                return;
            for (var i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] is not SphereCollider sphere || !sphere)
                    continue;
                var scale = sphere.transform.lossyScale;
                var radius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                if (radius >= 1.5f)
                    AddCachedCollider(sphere, team);
            }
        }

        private static void AddCachedColliders(Collider[] colliders, TeamIndex team)
        {
            if (colliders == null)
                return;
            for (var i = 0; i < colliders.Length; i++)
                AddCachedCollider(colliders[i], team);
        }

        /// <summary>
        /// The first team recorded for a collider wins. Later adds of the same collider, even with
        /// another team, are ignored, which keeps CachedOrbs free of duplicates and in step with
        /// CachedOrbTeams.
        /// </summary>
        private static void AddCachedCollider(Collider collider, TeamIndex team)
        {
            if (!collider || CachedOrbTeams.ContainsKey(collider))
                return;
            CachedOrbTeams[collider] = team;
            CachedOrbs.Add(new CachedOrb { Collider = collider, Team = team });
        }

        /// <summary>
        /// Decides whether a hit collider is a shield of the attacker's own team. A cached collider
        /// answers by its cached team alone. Otherwise two slower checks run: a large sphere
        /// collider on a same-team Collective body, or a collider under a Collective attachment
        /// whose owner is family and on the same team. A positive result is added to the cache and
        /// stays there until the next rebuild clears it.
        /// </summary>
        private static bool IsRelicCollectiveAimBlocker(Collider collider, TeamIndex attackerTeam)
        {
            if (!collider || attackerTeam == (TeamIndex)(-1))
                return false;
            if (CachedOrbTeams.TryGetValue(collider, out var cachedTeam))
                return cachedTeam == attackerTeam;

            if (collider is SphereCollider sphere && sphere)
            {
                var scale = sphere.transform.lossyScale;
                var radius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                if (radius >= 1.5f)
                {
                    var body = collider.GetComponentInParent<CharacterBody>();
                    if (body && body.teamComponent && body.teamComponent.teamIndex == attackerTeam
                             && (IsRelicCollectiveFamily(body) || body.HasBuff(DLC3Content.Buffs.EliteCollective)))
                    {
                        AddCachedCollider(collider, attackerTeam);
                        return true;
                    }
                }
            }

            var attach = collider.GetComponentInParent<AffixCollectiveAttachmentBehaviour>();
            var shieldOwner = BodyFromCollectiveAttachment(attach);
            // A null owner fails the family check, so the team test below only runs with a real
            // owner.
            if (!IsRelicCollectiveFamily(shieldOwner))
                return false;
            if (!shieldOwner.teamComponent || shieldOwner.teamComponent.teamIndex != attackerTeam)
                return false;
            AddCachedCollider(collider, attackerTeam);
            return true;
        }

        /// <summary>
        /// Prefers the attachment instance held by the body's AffixCollectiveBehavior, reading the
        /// backing field first and the property second. It falls back to an attachment component on
        /// the body itself and returns null when neither exists.
        /// </summary>
        private static AffixCollectiveAttachmentBehaviour AttachmentFromBody(CharacterBody body)
        {
            if (!body)
                return null;
            var behavior = body.GetComponent<AffixCollectiveBehavior>();
            if (behavior)
            {
                var instance = behavior._attachmentInstance
                    ? behavior._attachmentInstance
                    : behavior.attachmentInstance;
                if (instance)
                {
                    var attach = instance.GetComponent<AffixCollectiveAttachmentBehaviour>();
                    if (attach)
                        return attach;
                }
            }
            return body.GetComponent<AffixCollectiveAttachmentBehaviour>();
        }

        /// <summary>
        /// Returns true when a pass was entered; the caller must hand that value to
        /// EndAllyShieldPass in a finally block. Only the outermost pass switches colliders off.
        /// Nested calls only raise the depth, so the colliders switched off are those of the team
        /// that opened the outermost pass.
        /// </summary>
        private static bool BeginAllyShieldPass(GameObject attacker, TeamIndex teamIndex)
        {
            var attackerTeam = ResolveAttackerTeam(attacker, teamIndex);
            if (attackerTeam == (TeamIndex)(-1))
                return false;
            EnsureC11ShieldCache();
            if (!CachedQueenTeams.Contains(attackerTeam))
                return false;

            if (shieldPassDepth++ == 0)
            {
                // Temporarily disable the attacker team's shield colliders for the duration of the pass.
                var disabled = LayerIndex.noCollision.intVal;
                for (var i = 0; i < CachedOrbs.Count; i++)
                {
                    var entry = CachedOrbs[i];
                    if (!entry.Collider || entry.Team != attackerTeam)
                        continue;
                    ActiveShieldPass.Add(new ShieldColliderState
                    {
                        Collider = entry.Collider,
                        Layer = entry.Collider.gameObject.layer,
                        Enabled = entry.Collider.enabled
                    });
                    entry.Collider.enabled = false;
                    entry.Collider.gameObject.layer = disabled;
                }
                // Pushes transform state into the physics scene, so that queries made by the
                // wrapped original call run against the current state.
                Physics.SyncTransforms();
            }
            return true;
        }

        /// <summary>
        /// Ignores calls for passes that were never entered. The colliders come back only when the
        /// depth returns to zero, so an inner End leaves the outer pass's colliders off.
        /// </summary>
        private static void EndAllyShieldPass(bool began)
        {
            if (!began)
                return;
            if (--shieldPassDepth > 0)
                return;
            // The depth is pinned to zero here, so it cannot go negative before the restore.
            shieldPassDepth = 0;
            RestoreActiveShieldPass();
        }

        /// <summary>
        /// Also called by Unregister, so a pass left open at unload does not leave shields
        /// disabled.
        /// </summary>
        private static void RestoreActiveShieldPass()
        {
            RestoreColliders(ActiveShieldPass);
            ActiveShieldPass.Clear();
            shieldPassDepth = 0;
        }

        /// <summary>
        /// An explicit team other than -1 wins. Otherwise the team comes from a CharacterBody on or
        /// above the object, then from the owner body of a projectile on or above it, then from a
        /// TeamFilter on or above it. A result of -1 means no team was found, and every caller then
        /// treats the attacker as unrelated to any shield.
        /// </summary>
        private static TeamIndex ResolveAttackerTeam(GameObject attackerObject, TeamIndex teamIndex)
        {
            if (teamIndex != (TeamIndex)(-1))
                return teamIndex;
            if (!attackerObject)
                return (TeamIndex)(-1);
            var body = attackerObject.GetComponent<CharacterBody>() ?? attackerObject.GetComponentInParent<CharacterBody>();
            if (!body)
            {
                var projectile = attackerObject.GetComponent<ProjectileController>()
                                 ?? attackerObject.GetComponentInParent<ProjectileController>();
                if (projectile && projectile.owner)
                    body = projectile.owner.GetComponent<CharacterBody>() ?? projectile.owner.GetComponentInParent<CharacterBody>();
            }
            if (body && body.teamComponent)
                return body.teamComponent.teamIndex;
            var filter = attackerObject.GetComponent<TeamFilter>() ?? attackerObject.GetComponentInParent<TeamFilter>();
            if (filter)
                return filter.teamIndex;
            return (TeamIndex)(-1);
        }

        /// <summary>
        /// Entries whose collider was destroyed during the pass are skipped.
        /// </summary>
        private static void RestoreColliders(List<ShieldColliderState> disabled)
        {
            if (disabled == null)
                return;
            for (var i = 0; i < disabled.Count; i++)
            {
                var state = disabled[i];
                if (!state.Collider)
                    continue;
                state.Collider.gameObject.layer = state.Layer;
                state.Collider.enabled = state.Enabled;
            }
        }

        /// <summary>
        /// Delegates to RelicProjectileFlightHold.Ensure, the same call that the Start and OnEnable
        /// hooks make.
        /// </summary>
        private static void IgnoreAllyProjectileAgainstRelicCollectiveShields(ProjectileController projectile)
        {
            RelicProjectileFlightHold.Ensure(projectile);
        }

        /// <summary>
        /// Physics-pair ignores persist for a projectile's lifetime.
        /// </summary>
        internal static void IgnoreProjectileVsRelicCollectiveShields(ProjectileController projectile)
        {
            if (!projectile)
                return;
            var attacker = ResolveAttackerTeam(projectile.owner,
                projectile.teamFilter ? projectile.teamFilter.teamIndex : (TeamIndex)(-1));
            if (attacker == (TeamIndex)(-1))
                return;
            // Projectiles of teams without a Collective source return here, and their collisions
            // are left untouched.
            EnsureC11ShieldCache();
            if (!CachedQueenTeams.Contains(attacker))
                return;

            // Applies two layers of ignoring: IgnoreCollisionsWithBody against each same-team
            // attachment object, then Physics.IgnoreCollision between every projectile collider
            // and every cached same-team shield collider.
            var myCols = ProjectileColliders(projectile);
            foreach (var attach in CachedAttachments)
            {
                var owner = BodyFromCollectiveAttachment(attach);
                if (!owner || !owner.teamComponent
                    || owner.teamComponent.teamIndex != attacker)
                    continue;
                projectile.IgnoreCollisionsWithBody(attach.gameObject, true);
            }
            for (var i = 0; i < CachedOrbs.Count; i++)
            {
                var shield = CachedOrbs[i].Collider;
                if (!shield || CachedOrbs[i].Team != attacker)
                    continue;
                IgnoreProjectileAgainstCollider(myCols, shield);
            }
        }

        /// <summary>
        /// Uses the controller's myColliders when it has any, otherwise a single Collider on the
        /// projectile object, otherwise an empty array, so callers can loop without null checks.
        /// </summary>
        private static Collider[] ProjectileColliders(ProjectileController projectile)
        {
            if (projectile.myColliders != null && projectile.myColliders.Length > 0)
                return projectile.myColliders;
            var col = projectile.GetComponent<Collider>();
            return col ? new[] { col } : Array.Empty<Collider>();
        }

        private static void IgnoreProjectileAgainstCollider(Collider[] mine, Collider shield)
        {
            if (!shield || mine == null)
                return;
            for (var i = 0; i < mine.Length; i++)
            {
                if (mine[i])
                    Physics.IgnoreCollision(mine[i], shield, true);
            }
        }

        /// <summary>
        /// Does nothing when the projectile has no RelicProjectileFlightHold; otherwise it asks the
        /// hold to restore flight through RestoreIfDeflected.
        /// </summary>
        private static void RestoreProjectileFlight(ProjectileController projectile)
        {
            var hold = projectile ? projectile.GetComponent<RelicProjectileFlightHold>() : null;
            if (hold)
                hold.RestoreIfDeflected();
        }

        /// <summary>True when the attacker resolves to the shield owner's team.</summary>
        private static bool IsAllyOf(GameObject attackerObject, CharacterBody shieldOwner)
        {
            // Team resolution mirrors ResolveAttackerTeam, except that the TeamFilter fallback
            // looks only on the object itself and not on its parents.
            if (!attackerObject || !shieldOwner || !shieldOwner.teamComponent)
                return false;
            var attackerBody = attackerObject.GetComponent<CharacterBody>()
                               ?? attackerObject.GetComponentInParent<CharacterBody>();
            if (!attackerBody)
            {
                var proj = attackerObject.GetComponent<ProjectileController>()
                           ?? attackerObject.GetComponentInParent<ProjectileController>();
                if (proj && proj.owner)
                    attackerBody = proj.owner.GetComponent<CharacterBody>()
                                   ?? proj.owner.GetComponentInParent<CharacterBody>();
            }
            var attackerTeam = attackerBody && attackerBody.teamComponent
                ? attackerBody.teamComponent.teamIndex
                : (TeamIndex)(-1);
            if (attackerTeam == (TeamIndex)(-1))
            {
                var filter = attackerObject.GetComponent<TeamFilter>();
                if (filter)
                    attackerTeam = filter.teamIndex;
            }
            return attackerTeam != (TeamIndex)(-1) && attackerTeam == shieldOwner.teamComponent.teamIndex;
        }

        /// <summary>
        /// Used by the bullet filter and projectile collision hooks. A cached collider answers by
        /// team equality alone; an uncached one is checked through its Collective attachment and
        /// the owner's family and team. Unlike IsRelicCollectiveAimBlocker, no large-sphere check
        /// runs and nothing is added to the cache.
        /// </summary>
        private static bool AllyShouldPassRelicCollectiveShield(GameObject attackerObject, Collider collider)
        {
            if (!collider)
                return false;
            EnsureC11ShieldCache();

            var attackerTeam = ResolveAttackerTeam(attackerObject, (TeamIndex)(-1));
            if (attackerTeam == (TeamIndex)(-1))
                return false;

            if (CachedOrbTeams.TryGetValue(collider, out var cachedTeam))
                return attackerTeam == cachedTeam;

            var attach = collider.GetComponentInParent<AffixCollectiveAttachmentBehaviour>();
            var shieldOwner = BodyFromCollectiveAttachment(attach);
            return IsRelicCollectiveFamily(shieldOwner)
                && shieldOwner.teamComponent
                && shieldOwner.teamComponent.teamIndex == attackerTeam;
        }
        #endregion

        #region Attack Hooks
        /// <summary>
        /// The attacker is the bullet's owner, falling back to its weapon object. For a team with a
        /// Collective source, trajectory aim assist is turned off on this bullet. The original Fire
        /// then runs inside a shield pass, so its casts pass through the team's own shields.
        /// </summary>
        private static void BulletAttack_Fire(On.RoR2.BulletAttack.orig_Fire orig, BulletAttack self)
        {
            var attacker = self != null && self.owner ? self.owner : self?.weapon;
            var attackerTeam = ResolveAttackerTeam(attacker, (TeamIndex)(-1));
            EnsureC11ShieldCache();
            if (self != null && attackerTeam != (TeamIndex)(-1)
                             && CachedQueenTeams.Contains(attackerTeam))
            {
                self.allowTrajectoryAimAssist = false;
            }
            var began = BeginAllyShieldPass(attacker, (TeamIndex)(-1));
            try { orig(self); }
            finally { EndAllyShieldPass(began); }
        }

        /// <summary>
        /// Overlap attacks carry their own team, which ResolveAttackerTeam uses directly when it is
        /// not -1. The original always runs, and the finally block closes the pass even if the
        /// original throws.
        /// </summary>
        private static bool OverlapAttack_Fire(On.RoR2.OverlapAttack.orig_Fire orig, OverlapAttack self, System.Collections.Generic.List<HurtBox> hitResults)
        {
            var attacker = self != null ? self.attacker : null;
            var team = self != null ? self.teamIndex : (TeamIndex)(-1);
            var began = BeginAllyShieldPass(attacker, team);
            try { return orig(self, hitResults); }
            finally { EndAllyShieldPass(began); }
        }

        /// <summary>
        /// Same pattern as OverlapAttack_Fire; the blast result is returned unchanged.
        /// </summary>
        private static BlastAttack.Result BlastAttack_Fire(On.RoR2.BlastAttack.orig_Fire orig, BlastAttack self)
        {
            var attacker = self != null ? self.attacker : null;
            var team = self != null ? self.teamIndex : (TeamIndex)(-1);
            var began = BeginAllyShieldPass(attacker, team);
            try { return orig(self); }
            finally { EndAllyShieldPass(began); }
        }

        /// <summary>
        /// RelicProjectileFlightHold.Ensure runs after the original Start and again after every
        /// OnEnable, so re-enabled projectiles get it as well.
        /// </summary>
        private static void ProjectileController_Start(On.RoR2.Projectile.ProjectileController.orig_Start orig, ProjectileController self)
        {
            orig(self);
            RelicProjectileFlightHold.Ensure(self);
        }

        private static void ProjectileController_OnEnable(On.RoR2.Projectile.ProjectileController.orig_OnEnable orig, ProjectileController self)
        {
            orig(self);
            RelicProjectileFlightHold.Ensure(self);
        }

        /// <summary>
        /// Wraps the original single-hit character raycast in a shield pass keyed on the casting
        /// body's team; the out hit comes straight from the original.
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
            var began = BeginAllyShieldPass(bodyObject, (TeamIndex)(-1));
            try
            {
                return orig(bodyObject, ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
            }
            finally
            {
                EndAllyShieldPass(began);
            }
        }

        /// <summary>
        /// Spherecast counterpart of Util_CharacterRaycast, with the same pass handling.
        /// </summary>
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
            var began = BeginAllyShieldPass(bodyObject, (TeamIndex)(-1));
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
        /// Drops hits on the caster team's own collective shields before the physics cast
        /// results are handled.
        /// </summary>
        private static bool Util_HandleCharacterPhysicsCastResults(
            On.RoR2.Util.orig_HandleCharacterPhysicsCastResults orig,
            GameObject bodyObject,
            Ray ray,
            int numHits,
            RaycastHit[] hits,
            out RaycastHit hitInfo)
        {
            // Compacts the hits array in place, keeping survivors in order, and lowers numHits so
            // the original only sees hits that are not the caster team's own shields. Example:
            // numHits 4 with hits [A, shield, B, shield] becomes [A, B, …] with numHits 2. Slots
            // past the new count keep stale values, which the original does not read.
            var attackerTeam = ResolveAttackerTeam(bodyObject, (TeamIndex)(-1));
            if (attackerTeam != (TeamIndex)(-1) && hits != null)
            {
                EnsureC11ShieldCache();
                if (CachedQueenTeams.Contains(attackerTeam))
                {
                    var kept = 0;
                    // The loop is bounded by both numHits and hits.Length, so a count larger than
                    // the array cannot index past it.
                    for (var i = 0; i < numHits && i < hits.Length; i++)
                    {
                        var c = hits[i].collider;
                        if (IsRelicCollectiveAimBlocker(c, attackerTeam))
                            continue;
                        if (kept != i)
                            hits[kept] = hits[i];
                        kept++;
                    }
                    numHits = kept;
                }
            }
            return orig(bodyObject, ray, numHits, hits, out hitInfo);
        }

        /// <summary>
        /// The caster is the input bank's body object when it has one, else the input bank's own
        /// object.
        /// </summary>
        private static bool InputBankTest_GetAimRaycast(
            On.RoR2.InputBankTest.orig_GetAimRaycast orig,
            InputBankTest self,
            float maxDistance,
            out RaycastHit hitInfo)
        {
            var owner = self && self.characterBody
                ? self.characterBody.gameObject
                : (self ? self.gameObject : null);
            var began = BeginAllyShieldPass(owner, (TeamIndex)(-1));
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
        /// Post-processes the original aim ray. When the caster's team owns a blocking dome, the
        /// ray keeps its origin but is turned toward the camera's view point.
        /// </summary>
        private static Ray InputBankTest_GetAimRay(On.RoR2.InputBankTest.orig_GetAimRay orig, InputBankTest self)
        {
            var owner = self && self.characterBody
                ? self.characterBody.gameObject
                : (self ? self.gameObject : null);
            return RedirectAimThroughRelicCollectiveDome(orig(self), owner);
        }

        /// <summary>
        /// Entity states get the same redirect, applied to the ray that the original GetAimRay
        /// returns.
        /// </summary>
        private static Ray BaseState_GetAimRay(On.EntityStates.BaseState.orig_GetAimRay orig, EntityStates.BaseState self)
        {
            var owner = self != null && self.characterBody
                ? self.characterBody.gameObject
                : (self != null ? self.gameObject : null);
            return RedirectAimThroughRelicCollectiveDome(orig(self), owner);
        }

        /// <summary>
        /// When the camera's center ray is blocked by the allied dome, aim from the camera
        /// instead so every consumer of the aim ray sees through it.
        /// </summary>
        private static Ray CameraRigController_ModifyAimRayIfApplicable(
            On.RoR2.CameraRigController.orig_ModifyAimRayIfApplicable orig,
            Ray originalAimRay,
            GameObject target,
            out float extraRaycastDistance)
        {
            // When look-through applies, the camera's own ray replaces the aim ray and the
            // original is skipped. extraRaycastDistance is the distance from the original aim
            // origin to the camera; for example, origin (0, 1, 0) and camera (0, 3, −4) give √20 ≈
            // 4.47.
            if (TryGetRelicCollectiveLookThrough(originalAimRay, target, out var camPos, out var camFwd))
            {
                extraRaycastDistance = Vector3.Distance(originalAimRay.origin, camPos);
                return new Ray(camPos, camFwd);
            }

            // Otherwise the original runs inside a shield pass for the target's team.
            var began = BeginAllyShieldPass(target, (TeamIndex)(-1));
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
        /// The seeing object is the rig's target body, or the raw target when no body is set; the
        /// original camera raycast then runs with that team's shields switched off.
        /// </summary>
        private static float CameraRigController_Raycast(
            On.RoR2.CameraRigController.orig_Raycast orig,
            CameraRigController self,
            Ray ray,
            float maxDistance,
            float wallCushion)
        {
            GameObject seer = null;
            if (self)
                seer = self.targetBody ? self.targetBody.gameObject : self.target;
            var began = BeginAllyShieldPass(seer, (TeamIndex)(-1));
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
        /// Removes aim-assist candidates that are the owner team's own collective shields.
        /// </summary>
        private static bool TrajectoryAimAssist_ProcessPotentialTargets(
            On.RoR2.TrajectoryAimAssist.orig_ProcessPotentialTargets orig,
            System.Collections.Generic.List<TrajectoryAimAssist.AimAssistHit> hits,
            ref Vector3 targetPosition,
            System.Collections.Generic.List<GameObject> ignoreList,
            GameObject owner)
        {
            var attackerTeam = ResolveAttackerTeam(owner, (TeamIndex)(-1));
            if (hits != null && attackerTeam != (TeamIndex)(-1))
            {
                EnsureC11ShieldCache();
                if (CachedQueenTeams.Contains(attackerTeam))
                {
                    // Only teams with a Collective source are filtered. The list is walked from
                    // the end, so RemoveAt does not shift entries not yet visited.
                    for (var i = hits.Count - 1; i >= 0; i--)
                    {
                        if (IsRelicCollectiveAimAssistHit(hits[i], attackerTeam))
                            hits.RemoveAt(i);
                    }
                }
            }
            return orig(hits, ref targetPosition, ignoreList, owner);
        }

        /// <summary>
        /// Return the incoming aim when the assisted aim would pass through the allied dome.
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
            // The original runs first. Its result is tested against the cached dome spheres of the
            // owner's team, and the unassisted aimVector is returned when the assisted direction
            // would cross one. Near-zero results are returned as is.
            var result = orig(aimVector, origin, maxDistance, owner, weapon, radiusMultiplier);
            var attackerTeam = ResolveAttackerTeam(owner, (TeamIndex)(-1));
            if (attackerTeam == (TeamIndex)(-1))
                return result;

            EnsureC11ShieldCache();
            if (!CachedQueenTeams.Contains(attackerTeam) || result.sqrMagnitude < 0.0001f)
                return result;

            if (RayHitsRelicCollectiveDome(origin, result, attackerTeam))
                return aimVector;

            return result;
        }

        /// <summary>
        /// A candidate counts as a shield if its raw collider is an aim blocker of the team, or
        /// failing that, its hurt box's collider (or a Collider on the hurt box object) is one.
        /// </summary>
        private static bool IsRelicCollectiveAimAssistHit(
            TrajectoryAimAssist.AimAssistHit hit, TeamIndex team)
        {
            if (IsRelicCollectiveAimBlocker(hit.collider, team))
                return true;

            var hb = hit.hitHurtBox;
            if (!hb)
                return false;
            var c = hb.collider ? hb.collider : hb.GetComponent<Collider>();
            return IsRelicCollectiveAimBlocker(c, team);
        }

        /// <summary>
        /// Projectile firing runs inside a shield pass for the owner's team, so any casts made
        /// while the projectile is fired ignore that team's own shields.
        /// </summary>
        private static void ProjectileManager_FireProjectile(
            On.RoR2.Projectile.ProjectileManager.orig_FireProjectile_FireProjectileInfo orig,
            RoR2.Projectile.ProjectileManager self,
            RoR2.Projectile.FireProjectileInfo info)
        {
            var began = BeginAllyShieldPass(info.owner, (TeamIndex)(-1));
            try { orig(self, info); }
            finally { EndAllyShieldPass(began); }
        }
        #endregion

        #region Allied Aim Through Dome
        /// <summary>
        /// Re-aims from the original origin toward the point the camera looks at when the
        /// allied dome blocks the view.
        /// </summary>
        private static Ray RedirectAimThroughRelicCollectiveDome(Ray aimRay, GameObject attacker)
        {
            // Aims from the original origin at a point 1000 units along the camera's forward
            // direction. Example: a camera at (0, 2, 0) looking along +z and an origin at (0, 1,
            // 0) give toTarget (0, 1, 1000), nearly straight ahead with a slight upward tilt. A
            // degenerate direction leaves the ray unchanged.
            if (!TryGetRelicCollectiveLookThrough(aimRay, attacker, out var camPos, out var camFwd))
                return aimRay;
            var toTarget = camPos + camFwd * 1000f - aimRay.origin;
            if (toTarget.sqrMagnitude < 0.0001f)
                return aimRay;
            return new Ray(aimRay.origin, toTarget.normalized);
        }

        /// <summary>
        /// Gets the attacker's camera ray when the attacker's team owns a collective dome and
        /// either the camera ray or the aim ray is blocked by it.
        /// </summary>
        private static bool TryGetRelicCollectiveLookThrough(
            Ray aimRay,
            GameObject attacker,
            out Vector3 camPos,
            out Vector3 camFwd)
        {
            // The outs start at zero, so callers get defined values on every false path.
            camPos = Vector3.zero;
            camFwd = Vector3.zero;

            var attackerTeam = ResolveAttackerTeam(attacker, (TeamIndex)(-1));

            EnsureC11ShieldCache();
            if (attackerTeam == (TeamIndex)(-1) || !CachedQueenTeams.Contains(attackerTeam))
                return false;
            // Bodies with no camera rig, such as AI-driven ones without a player controller, get
            // no redirect.
            if (!TryGetAimCamera(attacker, out camPos, out camFwd))
                return false;

            // Camera ray hits our dome first, or the aim ray's nearest hit is our dome.
            return RayHitsRelicCollectiveDome(camPos, camFwd, attackerTeam)
                   || RaycastNearestIsRelicCollectiveDome(aimRay.origin, aimRay.direction, 400f, attacker, attackerTeam);
        }

        /// <summary>True when the nearest bullet-layer hit, other than the attacker itself, is an allied shield.</summary>
        private static bool RaycastNearestIsRelicCollectiveDome(
            Vector3 origin,
            Vector3 direction,
            float maxDistance,
            GameObject attacker,
            TeamIndex team)
        {
            // Unity's RaycastAll returns hits in no guaranteed order, so the loop tracks the
            // smallest distance seen. It skips hits no nearer than the current best and hits on
            // the attacker's own body. The result says whether that nearest hit is an own-team
            // shield; triggers are included, so trigger shields count.
            if (direction.sqrMagnitude < 0.0001f)
                return false;
            var hits = Physics.RaycastAll(origin, direction, Mathf.Max(1f, maxDistance),
                LayerIndex.CommonMasks.bullet, QueryTriggerInteraction.Collide);
            if (hits == null || hits.Length == 0)
                return false;
            var nearest = float.PositiveInfinity;
            var nearestIsBlocker = false;
            for (var i = 0; i < hits.Length; i++)
            {
                var c = hits[i].collider;
                if (!c || hits[i].distance >= nearest)
                    continue;
                // Skip hits on the attacker's own body.
                var hitBody = c.GetComponentInParent<CharacterBody>();
                var attackerBody = attacker
                    ? attacker.GetComponent<CharacterBody>() ?? attacker.GetComponentInParent<CharacterBody>()
                    : null;
                if (attackerBody && hitBody && attackerBody == hitBody)
                    continue;
                nearest = hits[i].distance;
                nearestIsBlocker = IsRelicCollectiveAimBlocker(c, team);
            }
            return nearestIsBlocker;
        }

        /// <summary>Max world radius for a collective attachment and its orb colliders.</summary>
        private static float EstimateAttachmentRadius(AffixCollectiveAttachmentBehaviour attach)
        {
            // Starts from the attachment's radius scaled by its largest absolute scale axis, never
            // scaled below 1, then takes the maximum with each orb. A sphere orb contributes its
            // world radius; any other collider contributes the largest half-extent of its world
            // bounds. Example: radius 3 at scale 0.5 stays 3, and an orb sphere of radius 2 at
            // scale 2 raises it to 4.
            if (!attach)
                return 0f;
            var best = attach.radius;
            var s = attach.transform.lossyScale;
            best *= Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z), 1f);
            var orbs = attach.OrbColliders;
            if (orbs != null)
            {
                for (var i = 0; i < orbs.Length; i++)
                {
                    if (orbs[i] is SphereCollider sphere)
                    {
                        var ws = sphere.transform.lossyScale;
                        var sr = sphere.radius * Mathf.Max(Mathf.Abs(ws.x), Mathf.Abs(ws.y), Mathf.Abs(ws.z));
                        best = Mathf.Max(best, sr);
                    }
                    else if (orbs[i])
                    {
                        var b = orbs[i].bounds;
                        best = Mathf.Max(best, Mathf.Max(b.extents.x, b.extents.y, b.extents.z));
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Spheres of unknown team, or smaller than 1.5 world units (the same cut used for large
        /// sphere colliders), are not recorded.
        /// </summary>
        private static void AddDomeSphere(Vector3 center, float radius, TeamIndex team)
        {
            if (team == (TeamIndex)(-1) || radius < 1.5f)
                return;
            CachedDomeSpheres.Add(new CachedDomeSphere { Center = center, Radius = radius, Team = team });
        }

        /// <summary>
        /// The direction is normalized first because RayIntersectsSphere's discriminant assumes
        /// unit length. Every dome of the given team is tested with its radius padded by 0.5.
        /// </summary>
        private static bool RayHitsRelicCollectiveDome(
            Vector3 origin, Vector3 direction, TeamIndex team)
        {
            if (direction.sqrMagnitude < 0.0001f)
                return false;
            direction.Normalize();
            for (var i = 0; i < CachedDomeSpheres.Count; i++)
            {
                var d = CachedDomeSpheres[i];
                if (d.Team != team)
                    continue;
                // Small bias so rays that graze the dome edge still count as blocked.
                if (RayIntersectsSphere(origin, direction, d.Center, d.Radius + 0.5f))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ray-sphere test for a unit direction, with m = origin − center, b = m·d and c = |m|² −
        /// r². An origin outside the sphere (c &gt; 0) heading away (b &gt; 0) misses; otherwise
        /// the ray hits when b² − c ≥ 0, so an origin inside always hits. Example: origin (0, 0,
        /// −10), center 0, radius 2 and direction +z give b = −10, c = 96 and b² − c = 4, a hit;
        /// direction +y gives −96, a miss.
        /// </summary>
        private static bool RayIntersectsSphere(Vector3 origin, Vector3 direction, Vector3 center, float radius)
        {
            var m = origin - center;
            var b = Vector3.Dot(m, direction);
            var c = Vector3.Dot(m, m) - radius * radius;
            if (c > 0f && b > 0f)
                return false;
            var discriminant = b * b - c;
            return discriminant >= 0f;
        }

        /// <summary>
        /// Looks first for the camera rig of the player controlling the body, then falls back to
        /// the first local user's rig when that user's cached body is this body. The ray through
        /// the viewport center gives the position and forward direction, with the camera transform
        /// as fallback if that direction is near zero. Returns false when there is no rig, no scene
        /// camera or no usable direction.
        /// </summary>
        private static bool TryGetAimCamera(GameObject owner, out Vector3 position, out Vector3 forward)
        {
            position = Vector3.zero;
            forward = Vector3.zero;
            CameraRigController rig = null;
            var body = owner ? owner.GetComponent<CharacterBody>() ?? owner.GetComponentInParent<CharacterBody>() : null;
            if (body && body.master && body.master.playerCharacterMasterController
                     && body.master.playerCharacterMasterController.networkUser)
            {
                rig = body.master.playerCharacterMasterController.networkUser.cameraRigController;
            }
            if (!rig)
            {
                var local = LocalUserManager.GetFirstLocalUser();
                if (local != null && local.cachedBody && body && local.cachedBody == body)
                    rig = local.cameraRigController;
            }
            if (!rig || !rig.sceneCam)
                return false;
            var cam = rig.sceneCam;
            var ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            position = ray.origin;
            forward = ray.direction;
            if (forward.sqrMagnitude < 0.0001f)
            {
                position = cam.transform.position;
                forward = cam.transform.forward;
            }
            return forward.sqrMagnitude > 0.0001f;
        }
        #endregion

        #region Collider Catch-All Filters
        /// <summary>
        /// Hits on the owner team's own shield return false without running the original filter;
        /// all other hits go through the original.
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
        /// For an allied shield contact the original handler is skipped, so the original collision
        /// handling never sees this contact. The pair is set to ignore further collisions, and the
        /// flight hold is asked to restore flight if the projectile was deflected.
        /// </summary>
        private static void ProjectileController_OnCollisionEnter(
            On.RoR2.Projectile.ProjectileController.orig_OnCollisionEnter orig,
            ProjectileController self,
            UnityEngine.Collision collision)
        {
            var hit = collision != null ? collision.collider : null;
            if (self && AllyShouldPassRelicCollectiveShield(self.owner, hit))
            {
                IgnoreProjectileShieldCollision(self, hit);
                RestoreProjectileFlight(self);
            }
            else
                orig(self, collision);
        }

        /// <summary>
        /// Ignores collisions between the projectile's colliders and the given shield collider.
        /// </summary>
        private static void IgnoreProjectileShieldCollision(ProjectileController projectile, Collider shield)
        {
            // Both must exist; the ignore then covers every collider that ProjectileColliders
            // returns for the projectile.
            if (!projectile || !shield)
                return;
            var mine = ProjectileColliders(projectile);
            IgnoreProjectileAgainstCollider(mine, shield);
        }
        #endregion

        #region Summon Hooks
        /// <summary>
        /// Returns null instead of summoning in two cases: the summoner is a relic Collective queen
        /// whose team is already at the guard cap for this beetle prefab, or the summoner is a
        /// minion whose spec sets BlockOwnedSummons. Callers receive null as the summoned master.
        /// </summary>
        private static CharacterMaster MasterSummon_Perform(On.RoR2.MasterSummon.orig_Perform orig, MasterSummon self)
        {
            if (self != null && (ShouldBlockRelicQueenGuardSummon(self.summonerBodyObject, self.masterPrefab)
                                 || ShouldBlockRelicOwnedSummon(self.summonerBodyObject)))
                return null;
            return orig(self);
        }

        /// <summary>
        /// Same two checks as MasterSummon_Perform, applied to director spawn requests using the
        /// spawn card's prefab and the request's summoner object. Requests with no summoner pass
        /// both checks.
        /// </summary>
        private static GameObject DirectorCore_TrySpawnObject(On.RoR2.DirectorCore.orig_TrySpawnObject orig, DirectorCore self, DirectorSpawnRequest request)
        {
            var prefab = request != null && request.spawnCard ? request.spawnCard.prefab : null;
            var owner = request != null ? request.summonerBodyObject : null;
            if (ShouldBlockRelicQueenGuardSummon(owner, prefab)
                   || ShouldBlockRelicOwnedSummon(owner))
                return null;
            return orig(self, request);
        }

        /// <summary>
        /// For a relic Collective queen the original is skipped and summonCount is set to
        /// maxSummonCount, so no egg is spawned by this call. Other bodies run the original
        /// unchanged.
        /// </summary>
        private static void SummonEggs_SummonEgg(On.EntityStates.BeetleQueenMonster.SummonEggs.orig_SummonEgg orig, EntityStates.BeetleQueenMonster.SummonEggs self)
        {
            var body = self != null ? self.characterBody : null;
            var prefab = EntityStates.BeetleQueenMonster.SummonEggs.spawnCard
                ? EntityStates.BeetleQueenMonster.SummonEggs.spawnCard.prefab
                : null;

            if (IsRelicCollectiveQueen(body)
                && (self.summonCount >= 0
                    || ShouldBlockRelicQueenGuardSummon(body ? body.gameObject : null, prefab)))
            {
                self.summonCount = EntityStates.BeetleQueenMonster.SummonEggs.maxSummonCount;
            }
            else
                orig(self);
        }

        /// <summary>
        /// After the original, and only on the server, two checks run: a newly started beetle guard
        /// over its team's cap is killed, and any master owned by a minion whose spec blocks
        /// summons is killed as well.
        /// </summary>
        private static void CharacterMaster_OnBodyStart(On.RoR2.CharacterMaster.orig_OnBodyStart orig, CharacterMaster self, CharacterBody body)
        {
            orig(self, body);
            if (!NetworkServer.active)
                return;
            EnforceRelicCollectiveGuardCap(self, body);
            EnforceBlockOwnedSummons(self);
        }

        /// <summary>True when the summoner is a relic minion whose own summons are blocked.</summary>
        private static bool ShouldBlockRelicOwnedSummon(GameObject summonerObject)
        {
            // Resolves the summoner object to a body on it or on a parent, and reads that body's
            // relic spec.
            var spec = NamedSpec(BodyFromObject(summonerObject));
            return spec != null && spec.BlockOwnedSummons;
        }

        /// <summary>
        /// Relic minions themselves are skipped by their marker. For other masters the owner body's
        /// spec decides; for example, a master owned by a Gilded Shruum minion, whose spec sets
        /// BlockOwnedSummons, is TrueKilled as soon as its body starts.
        /// </summary>
        private static void EnforceBlockOwnedSummons(CharacterMaster master)
        {
            if (!master || master.GetComponent<RelicMinionMarker>())
                return;
            var owner = master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            var spec = NamedSpec(owner ? owner.GetBody() : null);
            if (spec != null && spec.BlockOwnedSummons)
                master.TrueKill();
        }

        /// <summary>
        /// True only for a beetle guard or egg prefab summoned by a relic Collective queen whose
        /// team already has at least as many live guards as GuardCapForTeam allows.
        /// </summary>
        private static bool ShouldBlockRelicQueenGuardSummon(GameObject summonerObject, GameObject prefab)
        {
            if (!IsBeetleGuardOrEggPrefab(prefab))
                return false;
            var owner = BodyFromObject(summonerObject);
            if (!IsRelicCollectiveQueen(owner) || !owner.teamComponent)
                return false;
            return CountLiveC11BeetleGuards(owner.teamComponent.teamIndex)
                   >= GuardCapForTeam(owner.teamComponent.teamIndex);
        }

        /// <summary>
        /// Checks the body's marker, then the master's, for the CollectiveBeetleQueenMinions kind.
        /// Collective turrets do not count here, unlike in the family checks.
        /// </summary>
        private static bool IsRelicCollectiveQueen(CharacterBody body)
        {
            if (!body)
                return false;
            var marker = body.GetComponent<RelicMinionMarker>();
            if (marker != null && marker.Kind == RelicStatKind.CollectiveBeetleQueenMinions)
                return true;
            var masterMarker = body.master ? body.master.GetComponent<RelicMinionMarker>() : null;
            return masterMarker != null && masterMarker.Kind == RelicStatKind.CollectiveBeetleQueenMinions;
        }

        private static bool IsBeetleGuardOrEggPrefab(GameObject prefab)
        {
            return prefab && IsBeetleGuardOrEggName(prefab.name);
        }

        /// <summary>
        /// Case-insensitive name test. Names containing BeetleQueen or Ally are rejected first; a
        /// match then needs BeetleGuard, or both Beetle and Egg. Example: "BeetleGuardMaster"
        /// matches, "BeetleGuardAllyMaster" and "BeetleQueenMaster" do not, and "BeetleEggBody"
        /// matches.
        /// </summary>
        private static bool IsBeetleGuardOrEggName(string name)
        {
            if (string.IsNullOrEmpty(name)
                || name.IndexOf("BeetleQueen", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Ally", StringComparison.OrdinalIgnoreCase) >= 0)
                return false;
            var guard = name.IndexOf("BeetleGuard", StringComparison.OrdinalIgnoreCase) >= 0;
            var egg = name.IndexOf("Beetle", StringComparison.OrdinalIgnoreCase) >= 0
                      && name.IndexOf("Egg", StringComparison.OrdinalIgnoreCase) >= 0;
            return guard || egg;
        }

        private static CharacterBody BodyFromObject(GameObject obj)
        {
            if (!obj)
                return null;
            return obj.GetComponent<CharacterBody>() ?? obj.GetComponentInParent<CharacterBody>();
        }

        /// <summary>
        /// The cap is clamped to be non-negative; with CollectiveBeetleGuardsPerQueen at 0 the cap
        /// is 0.
        /// </summary>
        private static int GuardCapForTeam(TeamIndex team)
        {
            var queens = 0;
            CountLiveC11Queens(team);
            return Mathf.Max(queens * CollectiveBeetleGuardsPerQueen, 0);
        }

        /// <summary>
        /// Counts live relic Collective queens on the team across every CharacterMaster instance,
        /// using IsAlive.
        /// </summary>
        private static int CountLiveC11Queens(TeamIndex team)
        {
            var count = 0;
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                var body = master ? master.GetBody() : null;
                if (!IsRelicCollectiveQueen(body) || !body.teamComponent || body.teamComponent.teamIndex != team)
                    continue;
                if (IsAlive(master, body))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Scans every master and counts live bodies on the team that IsC11BeetleGuard accepts. A
        /// guard whose master has no body yet is not counted, because IsC11BeetleGuard gets team −1
        /// for it.
        /// </summary>
        private static int CountLiveC11BeetleGuards(TeamIndex team)
        {
            var count = 0;
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                var body = master ? master.GetBody() : null;
                if (!IsC11BeetleGuard(master, body) || !body.teamComponent || body.teamComponent.teamIndex != team)
                    continue;
                if (IsAlive(master, body))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// A master out of lives counts as dead. Otherwise a missing body or health component
        /// counts as alive, so only a body whose health reports not alive is excluded.
        /// </summary>
        private static bool IsAlive(CharacterMaster master, CharacterBody body)
        {
            if (master && master.IsDeadAndOutOfLivesServer())
                return false;
            return !body || !body.healthComponent || body.healthComponent.alive;
        }

        /// <summary>
        /// Accepts a non-queen whose body prefab name, master object name or body object name
        /// passes IsBeetleGuardOrEggName, and whose body is on a team with a Collective source. Any
        /// such beetle on that team counts, not only ones the queen summoned.
        /// </summary>
        private static bool IsC11BeetleGuard(CharacterMaster master, CharacterBody body)
        {
            if (IsRelicCollectiveQueen(body))
                return false;
            var masterPrefabName = master && master.bodyPrefab ? master.bodyPrefab.name : null;
            var masterName = master ? master.gameObject.name : body ? body.gameObject.name : null;
            if (!IsBeetleGuardOrEggName(masterPrefabName)
                && !IsBeetleGuardOrEggName(masterName)
                && !(body && IsBeetleGuardOrEggName(body.gameObject.name)))
                return false;

            EnsureC11ShieldCache();
            var team = body && body.teamComponent ? body.teamComponent.teamIndex : (TeamIndex)(-1);
            return team != (TeamIndex)(-1) && CachedQueenTeams.Contains(team);
        }

        /// <summary>
        /// The guard that just started is already in the live count, so it is killed whenever the
        /// total exceeds the cap. Example: with a cap of 0, the first guard to start gives live 1
        /// &gt; 0 and is TrueKilled; with a cap of 2, the third one would be.
        /// </summary>
        private static void EnforceRelicCollectiveGuardCap(CharacterMaster master, CharacterBody body)
        {
            if (!IsC11BeetleGuard(master, body) || !body || !body.teamComponent)
                return;
            var team = body.teamComponent.teamIndex;
            var cap = GuardCapForTeam(team);
            var live = CountLiveC11BeetleGuards(team);
            if (live <= cap)
                return;

            if (master)
                master.TrueKill();
        }

        /// <summary>
        /// Also true when no run exists at all.
        /// </summary>
        internal static bool IsBeforeRunStartSpawn()
        {
            return !Run.instance || Run.instance.fixedTime < RunStartSpawnDelaySeconds;
        }
        #endregion

        #region Minion Registry Queries
        /// <summary>
        /// Works only after Register has filled SpecsByKind; before that, or after Unregister,
        /// every lookup fails.
        /// </summary>
        internal static bool TryGetSpec(RelicStatKind kind, out RelicMinionDef spec)
        {
            return SpecsByKind.TryGetValue(kind, out spec);
        }
        #endregion

        #region Director
        /// <summary>
        /// Server-only. Keeps a RelicMinionDirector on the body exactly when the body may host one
        /// and holds at least one minion relic. It adds the director, destroys it, or asks an
        /// existing one to refresh its caps.
        /// </summary>
        internal static void Sync(CharacterBody body)
        {
            if (!body || !NetworkServer.active)
                return;
            var candidate = CanHostRelicMinionDirector(body) && HasMinionRelic(body);
            var director = body.GetComponent<RelicMinionDirector>();
            if (candidate && !director)
            {
                body.gameObject.AddComponent<RelicMinionDirector>();
            }
            else if (!candidate && director)
            {
                UnityEngine.Object.Destroy(director);
            }
            else if (candidate && director)
            {
                director.RefreshCaps();
            }
        }

        /// <summary>
        /// Only a body that is not itself a relic minion, has a master, and whose master has no
        /// owner may host a director, so owned minions of any kind are excluded.
        /// </summary>
        internal static bool CanHostRelicMinionDirector(CharacterBody body)
        {
            if (!body || IsRelicMinion(body))
                return false;
            var master = body.master;
            if (!master)
                return false;
            var ownership = master.minionOwnership;
            return !ownership || !ownership.ownerMaster;
        }

        /// <summary>
        /// Relic item defs are collected first and reset afterwards, so the inventory is not
        /// changed while ForEachOwned walks it. Both the regular and the permanent counts are
        /// reset.
        /// </summary>
        internal static void StripRelicItems(Inventory inventory)
        {
            if (!inventory)
                return;
            var defs = new List<ItemDef>();
            RelicCatalog.ForEachOwned(inventory, (relic, _) =>
            {
                if (relic != null && relic.ItemDef)
                    defs.Add(relic.ItemDef);
            });
            for (var i = 0; i < defs.Count; i++)
            {
                inventory.ResetItem(defs[i]);
                inventory.ResetItemPermanent(defs[i]);
            }
        }

        /// <summary>
        /// True when any spec's Kind has a positive relic effect total in the inventory; the scan
        /// stops at the first match.
        /// </summary>
        private static bool HasMinionRelic(CharacterBody body)
        {
            if (!body || !body.inventory)
                return false;
            foreach (var spec in Specs)
            {
                if (RelicCatalog.GetEffectTotal(body.inventory, spec.Kind) > 0f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Loads each kind's master prefab once through Addressables, blocking on
        /// WaitForCompletion, and caches it by kind. A cached entry that is null or destroyed is
        /// loaded again on the next call. Kinds that share an address, such as the two Imp Overlord
        /// kinds, each keep their own cache entry.
        /// </summary>
        internal static GameObject MasterPrefab(RelicMinionDef spec)
        {
            if (spec == null)
                return null;
            if (MasterPrefabs.TryGetValue(spec.Kind, out var cached) && cached)
                return cached;
            var prefab = Addressables.LoadAssetAsync<GameObject>(spec.MasterPrefabAddress).WaitForCompletion();
            MasterPrefabs[spec.Kind] = prefab;
            return prefab;
        }

        /// <summary>
        /// Copy filter for relic minions: non-relic items that pass the default copy filter
        /// and are either untiered or drone weapon items.
        /// </summary>
        internal static bool AllowCopiedItem(ItemIndex index)
        {
            if ((int)index == -1)
                return false;
            var item = ItemCatalog.GetItemDef(index);
            if (!item || RelicCatalog.IsRelicItem(item))
                return false;
            if (Inventory.defaultItemCopyFilterDelegate != null
                && !Inventory.defaultItemCopyFilterDelegate(index))
                return false;
            // Untiered items pass; tiered ones pass only when their internal name contains
            // DroneWeapons, compared case-insensitively.
            if (item.tier == ItemTier.NoTier)
                return true;
            var name = item.name;
            return !string.IsNullOrEmpty(name)
                   && name.IndexOf("DroneWeapons", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Turret copy filter: any non-relic item that passes the default copy filter.</summary>
        internal static bool AllowTurretCopiedItem(ItemIndex index)
        {
            if ((int)index == -1)
                return false;
            var item = ItemCatalog.GetItemDef(index);
            if (!item || RelicCatalog.IsRelicItem(item))
                return false;
            // Without a default copy filter, every non-relic item is allowed.
            if (Inventory.defaultItemCopyFilterDelegate != null)
                return Inventory.defaultItemCopyFilterDelegate(index);
            return true;
        }

        /// <summary>
        /// Specs flagged CopyTurretItems use the broader turret filter; every other spec, and a
        /// null spec, use AllowCopiedItem.
        /// </summary>
        internal static Func<ItemIndex, bool> CopyFilterFor(RelicMinionDef spec)
        {
            return spec != null && spec.CopyTurretItems ? (Func<ItemIndex, bool>)AllowTurretCopiedItem : AllowCopiedItem;
        }

        /// <summary>
        /// Prepares a freshly summoned master in order: marker, item setup, AI and owner-tracking
        /// components, then body stats. Existing components are reused, so calling it again on the
        /// same master updates owners and settings rather than adding duplicates; AddFollowDrivers,
        /// however, adds its two drivers on each call.
        /// </summary>
        internal static void ConfigureMinion(CharacterMaster summoned, RelicMinionDef spec, CharacterBody owner)
        {
            if (!summoned || spec == null)
                return;

            // Marker before any ApplyMinionBody so code running this frame can read it.
            var marker = summoned.GetComponent<RelicMinionMarker>();
            if (!marker)
                marker = summoned.gameObject.AddComponent<RelicMinionMarker>();
            marker.Kind = spec.Kind;
            marker.Spec = spec;

            // The master's GivePickupsOnStart component is removed, so it cannot add its items to
            // this minion.
            var gives = summoned.GetComponent<GivePickupsOnStart>();
            if (gives)
                UnityEngine.Object.Destroy(gives);
            if (summoned.inventory)
            {
                StripRelicItems(summoned.inventory);
                // MinionLeash is skipped for planted minions, and UseAmbientLevel is added
                // whenever the item exists.
                if (!spec.PlantOnGround && RoR2Content.Items.MinionLeash)
                    summoned.inventory.GiveItem(RoR2Content.Items.MinionLeash);
                if (RoR2Content.Items.UseAmbientLevel)
                    summoned.inventory.GiveItem(RoR2Content.Items.UseAmbientLevel);
                ApplyEliteEquipment(summoned.inventory, spec);
            }

            // Follow drivers and owner sensing apply only to minions that move with their owner.
            // The recall and inventory sync components below are added for every minion.
            if (!spec.PlantOnGround)
            {
                AddFollowDrivers(summoned, spec);
                var sense = summoned.GetComponent<RelicMinionOwnerSense>();
                if (!sense)
                    sense = summoned.gameObject.AddComponent<RelicMinionOwnerSense>();
                sense.Owner = owner;
                sense.Radius = spec.OwnerSenseRadius;
            }
            var recall = summoned.GetComponent<RelicMinionRecall>();
            if (!recall)
                recall = summoned.gameObject.AddComponent<RelicMinionRecall>();
            recall.Owner = owner;
            recall.Distance = spec.RecallDistance;
            var sync = summoned.GetComponent<RelicMinionInventorySync>();
            if (!sync)
                sync = summoned.gameObject.AddComponent<RelicMinionInventorySync>();
            sync.Owner = owner;
            sync.Spec = spec;

            var specCapture = spec;
            void Apply(CharacterBody body)
            {
                ApplyMinionBody(body, specCapture);
            }

            // If the body already exists it is configured now. Otherwise Apply runs on each later
            // onBodyStart, and the RelicMinionStatsApplied guard in ApplyMinionBody keeps any one
            // body from being configured twice.
            var body = summoned.GetBody();
            if (body)
                Apply(body);
            else
                summoned.onBodyStart += Apply;
        }

        /// <summary>
        /// Runs once per body, guarded by a RelicMinionStatsApplied component. It marks the body,
        /// makes it Mechanical and non-champion, zeroes gold, experience and boss drops, applies
        /// stat overrides, removes InvadingDoppelganger, equips the elite aspect and renames the
        /// body. Stats are then recalculated before blocked skills are disabled.
        /// </summary>
        private static void ApplyMinionBody(CharacterBody body, RelicMinionDef spec)
        {
            if (!body || spec == null)
                return;
            if (body.GetComponent<RelicMinionStatsApplied>())
                return;
            body.gameObject.AddComponent<RelicMinionStatsApplied>();
            var marker = body.GetComponent<RelicMinionMarker>();
            if (!marker)
                marker = body.gameObject.AddComponent<RelicMinionMarker>();
            marker.Kind = spec.Kind;
            marker.Spec = spec;
            body.bodyFlags |= CharacterBody.BodyFlags.Mechanical;
            body.isChampion = false;
            var rewards = body.GetComponent<DeathRewards>();
            if (rewards)
            {
                rewards.goldReward = 0;
                rewards.expReward = 0;
                rewards.bossDropTable = null;
            }
            // Health: a BaseMaxHealth above zero replaces both the base and per-level values;
            // otherwise a multiplier above zero and not about 1 scales them. Example: with no
            // BaseMaxHealth and a HealthMultiplier of 5, a prefab base of 100 and a level value of
            // 30 become 500 and 150.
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
            // Damage follows the same rule. Example: BaseDamage 20 with LevelDamage 4 replaces the
            // prefab values outright, while a DamageMultiplier of 1.6 on a prefab base of 12 gives
            // 19.2.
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
            // MoveSpeed replaces the base move speed only when it is above zero.
            if (spec.MoveSpeed > 0f)
            {
                body.baseMoveSpeed = spec.MoveSpeed;
            }
            if (body.inventory)
            {
                body.inventory.ResetItem(RoR2Content.Items.InvadingDoppelganger);
                ApplyEliteEquipment(body.inventory, spec);
            }
            if (!string.IsNullOrEmpty(spec.NameToken))
            {
                // Overriding the name token and clearing the subtitle makes the spec's localized
                // name the body's own base name.
                body.baseNameToken = spec.NameToken;
                body.subtitleNameToken = string.Empty;
            }

            // Stats are recalculated after all overrides, so the new values and the equipment are
            // in effect before RelicEliteAspect.AfterMinionEliteApplied runs.
            body.RecalculateStats();
            RelicEliteAspect.AfterMinionEliteApplied(body);

            DisableBlockedSkills(body, spec);
        }

        /// <summary>
        /// The skill in BlockedSkillSlot is disabled with no name check. Each of the four slot
        /// skills is then disabled only when its def matches one of the spec's blocked name
        /// fragments. Example: the Collective queen spec disables its special skill by slot, and
        /// any other skill that matches SummonEggs or SummonBeetle by name.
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

        /// <summary>
        /// SkillSlot.None, or any value not listed, gives null, which DisableGenericSkill ignores.
        /// </summary>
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
            }
            return null;
        }

        /// <summary>
        /// Without a spec the skill is disabled unconditionally; with one, only when a fragment
        /// matches. Disabling also removes all stocks, so no stored charge remains.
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
        /// Case-insensitive substring match of each non-empty fragment against the skill name, its
        /// name token and the text of its activation state; a null or empty fragment list matches
        /// nothing. Example: a skill named "FireMyceliumCageVolley" matches the fragment
        /// MyceliumCage.
        /// </summary>
        private static bool SkillNameIsBlocked(RoR2.Skills.SkillDef def, string[] fragments)
        {
            if (!def || fragments == null || fragments.Length == 0)
                return false;
            var skillName = def.skillName ?? string.Empty;
            var token = def.skillNameToken ?? string.Empty;
            var state = def.activationState.ToString() ?? string.Empty;
            for (var i = 0; i < fragments.Length; i++)
            {
                var fragment = fragments[i];
                if (string.IsNullOrEmpty(fragment))
                    continue;
                if (skillName.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0
                    || token.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0
                    || state.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A driver is blocked when it fires the blocked slot (unless that slot is None), or when
        /// its required skill matches a blocked fragment.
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
        /// Equips the elite equipment matching the minion's elite kind, falling back to the
        /// void elite equipment and then to the elite def's equipment.
        /// </summary>
        internal static void ApplyEliteEquipment(Inventory inventory, RelicMinionDef spec)
        {
            if (!inventory || spec == null || !spec.EliteKind.HasValue)
                return;
            EquipmentDef equipment = RelicEliteAspect.EquipmentFor(spec.EliteKind);
            if (!equipment && spec.EliteKind == RelicStatKind.EliteAffixVoid)
            {
                var voidElite = DLC1Content.Elites.Void;
                equipment = voidElite && voidElite.eliteEquipmentDef
                    ? voidElite.eliteEquipmentDef
                    : DLC1Content.Equipment.EliteVoidEquipment;
            }
            if (!equipment)
            {
                var eliteDef = RelicEliteAspect.EliteDefFor(spec.EliteKind);
                equipment = eliteDef ? eliteDef.eliteEquipmentDef : null;
            }
            if (equipment)
            {
                // Idempotent: skip when the equipment is already set.
                if (inventory.currentEquipmentIndex == equipment.equipmentIndex)
                    return;
                // The equipment goes into slot 0 of set 0, and that slot and set are both made
                // active.
                inventory.SetEquipmentIndexForSlot(equipment.equipmentIndex, 0u, 0u);
                inventory.SetActiveEquipmentSlot(0);
                inventory.SetActiveEquipmentSet(0);
            }
        }

        /// <summary>
        /// Sets dest's count of every non-relic catalog item to a target and adjusts by the
        /// difference. The targets are: MinionLeash 1 or 0 depending on allowLeash, UseAmbientLevel
        /// always 1, items passing the spec's copy filter the source's count, and everything else
        /// 0, so dest loses any item the filter rejects. Example: source 3 and dest 1 of an allowed
        /// item gives 2 more; dest 2 of a rejected item removes 2.
        /// </summary>
        internal static void SyncCopiedItems(Inventory dest, Inventory source, RelicMinionDef spec, bool allowLeash)
        {
            if (!dest || !source)
                return;
            var filter = CopyFilterFor(spec);
            // Walks the whole item catalog on each call, indexes 0 through itemCount − 1.
            var count = ItemCatalog.itemCount;
            for (var i = 0; i < count; i++)
            {
                var index = (ItemIndex)i;
                var item = ItemCatalog.GetItemDef(index);
                if (!item || RelicCatalog.IsRelicItem(item))
                    continue;
                var isLeash = RoR2Content.Items.MinionLeash && item == RoR2Content.Items.MinionLeash;
                var isAmbient = RoR2Content.Items.UseAmbientLevel && item == RoR2Content.Items.UseAmbientLevel;
                int want;
                if (isLeash)
                    want = allowLeash ? 1 : 0;
                else if (isAmbient)
                    want = 1;
                else if (filter(index))
                    want = source.GetItemCount(item);
                else
                    want = 0;
                var have = dest.GetItemCount(item);
                var delta = want - have;
                if (delta > 0)
                    dest.GiveItem(item, delta);
                else if (delta < 0)
                    dest.RemoveItem(index, -delta);
            }
        }

        /// <summary>
        /// Adds two leader-chasing skill drivers and rebuilds the AI's driver array; masters
        /// without a BaseAI are left unchanged.
        /// </summary>
        private static void AddFollowDrivers(CharacterMaster master, RelicMinionDef spec)
        {
            if (!master)
                return;
            var ai = master.GetComponent<BaseAIComponent>();
            if (!ai)
                return;
            ai.copyLeaderTarget = true;
            // The hard leash applies from HardLeashMinDistance outward. It keeps the current
            // enemy, and it sprints toward the leader while aiming at the move target.
            var hardLeash = master.gameObject.AddComponent<AISkillDriver>();
            hardLeash.customName = "RelicHardLeashToLeader";
            hardLeash.skillSlot = SkillSlot.None;
            hardLeash.minDistance = spec.HardLeashMinDistance;
            hardLeash.maxDistance = Mathf.Infinity;
            hardLeash.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            hardLeash.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            hardLeash.aimType = AISkillDriver.AimType.AtMoveTarget;
            hardLeash.shouldSprint = true;
            hardLeash.ignoreNodeGraph = spec.IgnoreNodeGraph;
            hardLeash.resetCurrentEnemyOnNextDriverSelection = false;
            hardLeash.driverUpdateTimerOverride = 2f;

            // The follow driver starts at FollowMinDistance, aims at the leader, and resets the
            // current enemy when it is chosen.
            var follow = master.gameObject.AddComponent<AISkillDriver>();
            follow.customName = "RelicReturnToLeader";
            follow.skillSlot = SkillSlot.None;
            follow.minDistance = spec.FollowMinDistance;
            follow.maxDistance = Mathf.Infinity;
            follow.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            follow.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            follow.aimType = AISkillDriver.AimType.AtCurrentLeader;
            follow.shouldSprint = true;
            follow.ignoreNodeGraph = spec.IgnoreNodeGraph;
            follow.resetCurrentEnemyOnNextDriverSelection = true;
            follow.driverUpdateTimerOverride = 3f;

            // GetComponents also returns the two drivers just added, which is why the loop below
            // skips them.
            var vanilla = master.GetComponents<AISkillDriver>();
            // Hard leash first, then native drivers (blocked ones disabled), then follow last.
            var drivers = new List<AISkillDriver>(vanilla.Length);
            drivers.Add(hardLeash);
            for (var i = 0; i < vanilla.Length; i++)
            {
                var driver = vanilla[i];
                if (driver == hardLeash || driver == follow)
                    continue;
                // Drivers that would use a blocked skill are disabled and left out of the array
                // entirely.
                if (DriverUsesBlockedSkill(driver, spec))
                {
                    driver.enabled = false;
                    continue;
                }
                drivers.Add(driver);
            }

            drivers.Add(follow);
            // BaseAI considers skillDrivers in array order. The hard leash therefore outranks the
            // native combat drivers, and the follow driver only runs when none of the earlier
            // drivers apply.
            ai.skillDrivers = drivers.ToArray();
        }

        /// <summary>
        /// Casts 400 units down from 8 units above the given point against world geometry, ignoring
        /// triggers, and lands the body's feet on the hit. With no hit, the given point itself is
        /// used.
        /// </summary>
        internal static void TeleportBodyToGround(CharacterBody body, Vector3 approximate)
        {
            var foot = approximate;
            var rayStart = approximate + Vector3.up * 8f;
            if (Physics.Raycast(rayStart, Vector3.down, out var hit, 400f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                foot = hit.point;
            TeleportBodyFoot(body, foot);
        }

        /// <summary>
        /// Places the body so its foot sits at the point, by teleporting its core to the foot plus
        /// the body's core-to-foot offset. When that offset is under 0.05 high, its height becomes
        /// the larger of the body radius and 0.5. Example: core equal to foot with radius 0.3 gives
        /// a core 0.5 above the point.
        /// </summary>
        internal static void TeleportBodyFoot(CharacterBody body, Vector3 foot)
        {
            if (!body)
                return;
            var offset = body.corePosition - body.footPosition;
            if (offset.y < 0.05f)
                offset.y = Mathf.Max(body.radius, 0.5f);
            TeleportHelper.TeleportBody(body, foot + offset);
        }
        #endregion
    }
}
