/*
 * Builds the relic blueprint array by registering every row of several fixed (name, stat kind,
 * value) tables once per category in RelicTableUtil.Categories, plus a series of hand-written
 * single-effect and multi-effect entries inside the same loop. Each registration goes through a
 * RelicTableUtil.AddF overload that receives the shared list, the category, that category's
 * character code, the blueprint name, an optional rank and one or more RelicEffect values built
 * from the row. Only after every category is processed is the list sorted by display name,
 * ignoring case, with category as the tie-breaker, and copied into the returned array. The tables
 * and the list are all locals, so each call rebuilds everything from scratch.
 */
using System.Collections.Generic;

namespace RoR2FirstMod.Relics
{
    /// <summary>Builds the relic blueprint table for every category, sorted by display name.</summary>
    internal static class RelicTablePattern
    {
        /// <summary>
        /// Returns a new array on every call; nothing here is cached or kept in a static field, so
        /// callers that need the table repeatedly should hold on to the result rather than call
        /// Build again. The work scales as rows times categories: every table row and every
        /// hand-written AddF call below runs once per category. For example, if Categories held 3
        /// categories, the 19 normalBases rows alone would produce 57 AddF calls. The call adds
        /// nothing to the list itself; AddF is the only code handed the list, so whatever it
        /// appends is exactly what gets sorted and returned.
        /// </summary>
        internal static RelicBlueprint[] Build()
        {
            // Shared accumulator for every AddF call across all categories. It starts with default
            // capacity and grows as needed. It is converted to an array only after sorting, so the
            // list itself never leaves this method.
            var list = new List<RelicBlueprint>();

            (string Name, RelicStatKind Kind, float Value)[] normalBases =
            {
                ("testaa0", RelicStatKind.DamagePct, 1f), ("testab0", RelicStatKind.HealthPct, 1f),
                ("testac0", RelicStatKind.MoveSpeedPct, 1f), ("testad0", RelicStatKind.GoldGainPct, 1f),
                ("testae0", RelicStatKind.AttackSpeedPct, 1f), ("testaf0", RelicStatKind.Crit, 50f),
                ("testba0", RelicStatKind.PrimarySkillDamagePct, 1f),
                ("testbb0", RelicStatKind.SecondarySkillDamagePct, 0.5f),
                ("testbc0", RelicStatKind.SecondarySkillCooldownReduction, 0.5f),
                ("testbd0", RelicStatKind.SecondarySkillStock, 1f),
                ("testbe0", RelicStatKind.UtilitySkillDamagePct, 1f),
                ("testbf0", RelicStatKind.UtilitySkillCooldownReduction, 0.5f),
                ("testbg0", RelicStatKind.UtilitySkillStock, 1f),
                ("testbh0", RelicStatKind.SpecialSkillDamagePct, 1f),
                ("testbi0", RelicStatKind.SpecialSkillCooldownReduction, 0.5f),
                ("testbj0", RelicStatKind.SpecialSkillStock, 1f),
                ("testbk0", RelicStatKind.AllSkillDamagePct, 1f),
                ("testbl0", RelicStatKind.AllSkillCooldownReduction, 0.5f),
                ("testbm0", RelicStatKind.EquipmentDamagePct, 1f),
            };

            (string Name, RelicStatKind Kind, float Value)[] commonNormalRarities =
            {
                ("aa1", RelicStatKind.DamagePct, 0.05f), ("aa2", RelicStatKind.DamagePct, 0.15f), ("aa3", RelicStatKind.DamagePct, 0.25f), ("aa4", RelicStatKind.DamagePct, 0.6f),
                ("ab1", RelicStatKind.HealthPct, 0.08f), ("ab2", RelicStatKind.HealthPct, 0.24f), ("ab3", RelicStatKind.HealthPct, 0.4f), ("ab4", RelicStatKind.HealthPct, 0.96f),
                ("ac1", RelicStatKind.MoveSpeedPct, 0.06f), ("ac2", RelicStatKind.MoveSpeedPct, 0.18f), ("ac3", RelicStatKind.MoveSpeedPct, 0.3f), ("ac4", RelicStatKind.MoveSpeedPct, 0.72f),
                ("ad1", RelicStatKind.GoldGainPct, 0.06f), ("ad2", RelicStatKind.GoldGainPct, 0.18f), ("ad3", RelicStatKind.GoldGainPct, 0.3f), ("ad4", RelicStatKind.GoldGainPct, 0.72f),
                ("ae1", RelicStatKind.AttackSpeedPct, 0.06f), ("ae2", RelicStatKind.AttackSpeedPct, 0.18f), ("ae3", RelicStatKind.AttackSpeedPct, 0.3f), ("ae4", RelicStatKind.AttackSpeedPct, 0.72f),
                ("af1", RelicStatKind.Crit, 4f), ("af2", RelicStatKind.Crit, 12f), ("af3", RelicStatKind.Crit, 20f), ("af4", RelicStatKind.Crit, 48f),
                ("ag1", RelicStatKind.CritDamagePct, 0.15f), ("ag2", RelicStatKind.CritDamagePct, 0.45f), ("ag3", RelicStatKind.CritDamagePct, 0.75f), ("ag4", RelicStatKind.CritDamagePct, 1.8f),
                ("ah1", RelicStatKind.MaxHealthRegenPct, 0.01f), ("ah2", RelicStatKind.MaxHealthRegenPct, 0.03f), ("ah3", RelicStatKind.MaxHealthRegenPct, 0.05f), ("ah4", RelicStatKind.MaxHealthRegenPct, 0.12f),
                ("ai1", RelicStatKind.ShieldFromHealthPct, 0.04f), ("ai2", RelicStatKind.ShieldFromHealthPct, 0.12f), ("ai3", RelicStatKind.ShieldFromHealthPct, 0.2f), ("ai4", RelicStatKind.ShieldFromHealthPct, 0.48f),
                ("aj2", RelicStatKind.ExtraJump, 1f), ("aj3", RelicStatKind.ExtraJump, 3f), ("aj4", RelicStatKind.ExtraJump, 9f),
                ("ak2", RelicStatKind.BlockChance, 0.1f), ("ak3", RelicStatKind.BlockChance, 0.2f), ("ak4", RelicStatKind.BlockChance, 0.4f),
                ("al2", RelicStatKind.DamagePerDebuffType, 0.075f), ("al3", RelicStatKind.DamagePerDebuffType, 0.125f), ("al4", RelicStatKind.DamagePerDebuffType, 0.3f),
                ("ba2", RelicStatKind.PrimarySkillDamagePct, 0.3f), ("ba3", RelicStatKind.PrimarySkillDamagePct, 0.5f), ("ba4", RelicStatKind.PrimarySkillDamagePct, 1.2f),
                ("bb2", RelicStatKind.SecondarySkillDamagePct, 0.3f), ("bb3", RelicStatKind.SecondarySkillDamagePct, 0.5f), ("bb4", RelicStatKind.SecondarySkillDamagePct, 1.2f),
                ("bc2", RelicStatKind.SecondarySkillCooldownReduction, 0.12f), ("bc3", RelicStatKind.SecondarySkillCooldownReduction, 0.2f), ("bc4", RelicStatKind.SecondarySkillCooldownReduction, 0.48f),
                ("bd2", RelicStatKind.SecondarySkillStock, 1f), ("bd3", RelicStatKind.SecondarySkillStock, 2f), ("bd4", RelicStatKind.SecondarySkillStock, 4f),
                ("be2", RelicStatKind.UtilitySkillDamagePct, 0.3f), ("be3", RelicStatKind.UtilitySkillDamagePct, 0.5f), ("be4", RelicStatKind.UtilitySkillDamagePct, 1.2f),
                ("bf2", RelicStatKind.UtilitySkillCooldownReduction, 0.12f), ("bf3", RelicStatKind.UtilitySkillCooldownReduction, 0.2f), ("bf4", RelicStatKind.UtilitySkillCooldownReduction, 0.48f),
                ("bg2", RelicStatKind.UtilitySkillStock, 1f), ("bg3", RelicStatKind.UtilitySkillStock, 2f), ("bg4", RelicStatKind.UtilitySkillStock, 4f),
                ("bh2", RelicStatKind.SpecialSkillDamagePct, 0.3f), ("bh3", RelicStatKind.SpecialSkillDamagePct, 0.5f), ("bh4", RelicStatKind.SpecialSkillDamagePct, 1.2f),
                ("bi2", RelicStatKind.SpecialSkillCooldownReduction, 0.12f), ("bi3", RelicStatKind.SpecialSkillCooldownReduction, 0.2f), ("bi4", RelicStatKind.SpecialSkillCooldownReduction, 0.48f),
                ("bj2", RelicStatKind.SpecialSkillStock, 1f), ("bj3", RelicStatKind.SpecialSkillStock, 2f), ("bj4", RelicStatKind.SpecialSkillStock, 4f),
                ("bk2", RelicStatKind.AllSkillDamagePct, 0.18f), ("bk3", RelicStatKind.AllSkillDamagePct, 0.3f), ("bk4", RelicStatKind.AllSkillDamagePct, 0.72f),
                ("bl2", RelicStatKind.AllSkillCooldownReduction, 0.06f), ("bl3", RelicStatKind.AllSkillCooldownReduction, 0.1f), ("bl4", RelicStatKind.AllSkillCooldownReduction, 0.24f),
                ("bm2", RelicStatKind.EquipmentDamagePct, 1.5f), ("bm3", RelicStatKind.EquipmentDamagePct, 2.5f), ("bm4", RelicStatKind.EquipmentDamagePct, 6f),
                ("ca1", RelicStatKind.BleedOnHit, 0.04f), ("ca2", RelicStatKind.BleedOnHit, 0.12f), ("ca3", RelicStatKind.BleedOnHit, 0.2f), ("ca4", RelicStatKind.BleedOnHit, 0.48f),
                ("cb2", RelicStatKind.FrenzyOnBleed, 0.06f), ("cb3", RelicStatKind.FrenzyOnBleed, 0.1f), ("cb4", RelicStatKind.FrenzyOnBleed, 0.24f),
                ("cc1", RelicStatKind.ExtraBleedOnBleeding, 0.08f), ("cc2", RelicStatKind.ExtraBleedOnBleeding, 0.24f), ("cc3", RelicStatKind.ExtraBleedOnBleeding, 0.4f), ("cc4", RelicStatKind.ExtraBleedOnBleeding, 0.96f),
                ("cd1", RelicStatKind.BurnOnHit, 0.06f), ("cd2", RelicStatKind.BurnOnHit, 0.18f), ("cd3", RelicStatKind.BurnOnHit, 0.3f), ("cd4", RelicStatKind.BurnOnHit, 0.72f),
                ("ce2", RelicStatKind.CloakOnBurn, 0.03f), ("ce3", RelicStatKind.CloakOnBurn, 0.05f), ("ce4", RelicStatKind.CloakOnBurn, 0.12f),
                ("cf1", RelicStatKind.CooldownOnBurn, 0.03f), ("cf2", RelicStatKind.CooldownOnBurn, 0.09f), ("cf3", RelicStatKind.CooldownOnBurn, 0.15f), ("cf4", RelicStatKind.CooldownOnBurn, 0.36f),
                ("cg1", RelicStatKind.SlowOnHit, 0.1f), ("cg2", RelicStatKind.SlowOnHit, 0.3f), ("cg3", RelicStatKind.SlowOnHit, 0.5f), ("cg4", RelicStatKind.SlowOnHit, 1f),
                ("ch1", RelicStatKind.GoldOnSlow, 0.04f), ("ch2", RelicStatKind.GoldOnSlow, 0.12f), ("ch3", RelicStatKind.GoldOnSlow, 0.2f), ("ch4", RelicStatKind.GoldOnSlow, 0.48f),
                ("ci1", RelicStatKind.HealOnSlowedHit, 0.005f), ("ci2", RelicStatKind.HealOnSlowedHit, 0.015f), ("ci3", RelicStatKind.HealOnSlowedHit, 0.025f), ("ci4", RelicStatKind.HealOnSlowedHit, 0.06f),
                ("cj1", RelicStatKind.UkuleleOnCrit, 0.08f), ("cj2", RelicStatKind.UkuleleOnCrit, 0.24f), ("cj3", RelicStatKind.UkuleleOnCrit, 0.4f), ("cj4", RelicStatKind.UkuleleOnCrit, 0.96f),
                ("ck1", RelicStatKind.StunOnHit, 0.02f), ("ck2", RelicStatKind.StunOnHit, 0.06f), ("ck3", RelicStatKind.StunOnHit, 0.1f), ("ck4", RelicStatKind.StunOnHit, 0.24f),
                ("cl1", RelicStatKind.AtgMissileOnHit, 0.02f), ("cl2", RelicStatKind.AtgMissileOnHit, 0.06f), ("cl3", RelicStatKind.AtgMissileOnHit, 0.1f), ("cl4", RelicStatKind.AtgMissileOnHit, 0.24f),
                ("cm1", RelicStatKind.GasolineExplodeOnHit, 0.025f), ("cm2", RelicStatKind.GasolineExplodeOnHit, 0.075f), ("cm3", RelicStatKind.GasolineExplodeOnHit, 0.125f), ("cm4", RelicStatKind.GasolineExplodeOnHit, 0.3f),
                ("da1", RelicStatKind.HealNovaOnKill, 0.04f), ("da2", RelicStatKind.HealNovaOnKill, 0.12f), ("da3", RelicStatKind.HealNovaOnKill, 0.2f), ("da4", RelicStatKind.HealNovaOnKill, 0.48f),
                ("db1", RelicStatKind.BlackHoleOnKill, 0.06f), ("db2", RelicStatKind.BlackHoleOnKill, 0.18f), ("db3", RelicStatKind.BlackHoleOnKill, 0.3f), ("db4", RelicStatKind.BlackHoleOnKill, 0.72f),
                ("dc1", RelicStatKind.FireworksOnKill, 1f), ("dc2", RelicStatKind.FireworksOnKill, 3f), ("dc3", RelicStatKind.FireworksOnKill, 5f), ("dc4", RelicStatKind.FireworksOnKill, 12f),
                ("dd1", RelicStatKind.FreezeDiscOnKill, 0.05f), ("dd2", RelicStatKind.FreezeDiscOnKill, 0.15f), ("dd3", RelicStatKind.FreezeDiscOnKill, 0.25f), ("dd4", RelicStatKind.FreezeDiscOnKill, 0.6f),
                ("de1", RelicStatKind.CooldownOnKill, 0.2f), ("de2", RelicStatKind.CooldownOnKill, 0.6f), ("de3", RelicStatKind.CooldownOnKill, 1f), ("de4", RelicStatKind.CooldownOnKill, 2.4f),
                ("ea1", RelicStatKind.BarrierPulse, 0.1f), ("ea2", RelicStatKind.BarrierPulse, 0.3f), ("ea3", RelicStatKind.BarrierPulse, 0.5f), ("ea4", RelicStatKind.BarrierPulse, 1f),
                ("eb2", RelicStatKind.BlightNovaPulse, 1f), ("eb3", RelicStatKind.BlightNovaPulse, 2f), ("eb4", RelicStatKind.BlightNovaPulse, 4f),
                ("ec1", RelicStatKind.SureProcPulse, 30f), ("ec2", RelicStatKind.SureProcPulse, 10f), ("ec3", RelicStatKind.SureProcPulse, 6f), ("ec4", RelicStatKind.SureProcPulse, 2.5f),
                ("ed2", RelicStatKind.DamageBuffPulse, 1.5f), ("ed3", RelicStatKind.DamageBuffPulse, 2.5f), ("ed4", RelicStatKind.DamageBuffPulse, 6f),
                ("fa1", RelicStatKind.AirborneMoveSpeed, 0.09f), ("fa2", RelicStatKind.AirborneMoveSpeed, 0.27f), ("fa3", RelicStatKind.AirborneMoveSpeed, 0.45f), ("fa4", RelicStatKind.AirborneMoveSpeed, 1.08f),
                ("fb1", RelicStatKind.AirborneCooldown, 0.03f), ("fb2", RelicStatKind.AirborneCooldown, 0.09f), ("fb3", RelicStatKind.AirborneCooldown, 0.15f), ("fb4", RelicStatKind.AirborneCooldown, 0.36f),
                ("fc1", RelicStatKind.GroundHealthRegen, 0.02f), ("fc2", RelicStatKind.GroundHealthRegen, 0.06f), ("fc3", RelicStatKind.GroundHealthRegen, 0.1f), ("fc4", RelicStatKind.GroundHealthRegen, 0.24f),
                ("fd1", RelicStatKind.GroundAcidOnHit, 0.03f), ("fd2", RelicStatKind.GroundAcidOnHit, 0.09f), ("fd3", RelicStatKind.GroundAcidOnHit, 0.15f), ("fd4", RelicStatKind.GroundAcidOnHit, 0.36f),
                ("fe1", RelicStatKind.NearbyAttackSpeed, 0.12f), ("fe2", RelicStatKind.NearbyAttackSpeed, 0.36f), ("fe3", RelicStatKind.NearbyAttackSpeed, 0.6f), ("fe4", RelicStatKind.NearbyAttackSpeed, 1.44f),
                ("ff1", RelicStatKind.NearbyBleedNova, 0.08f), ("ff2", RelicStatKind.NearbyBleedNova, 0.24f), ("ff3", RelicStatKind.NearbyBleedNova, 0.4f), ("ff4", RelicStatKind.NearbyBleedNova, 0.96f),
                ("fg1", RelicStatKind.FullHealthCrit, 6f), ("fg2", RelicStatKind.FullHealthCrit, 18f), ("fg3", RelicStatKind.FullHealthCrit, 30f), ("fg4", RelicStatKind.FullHealthCrit, 72f),
                ("fh1", RelicStatKind.FullHealthIgniteExplode, 0.025f), ("fh2", RelicStatKind.FullHealthIgniteExplode, 0.075f), ("fh3", RelicStatKind.FullHealthIgniteExplode, 0.125f), ("fh4", RelicStatKind.FullHealthIgniteExplode, 0.3f),
                ("fi2", RelicStatKind.HighDamageBarrier, 0.09f), ("fi3", RelicStatKind.HighDamageBarrier, 0.15f), ("fi4", RelicStatKind.HighDamageBarrier, 0.36f),
                ("fj1", RelicStatKind.HighDamageFireworks, 1f), ("fj2", RelicStatKind.HighDamageFireworks, 2f), ("fj3", RelicStatKind.HighDamageFireworks, 4f), ("fj4", RelicStatKind.HighDamageFireworks, 8f),
                ("fk1", RelicStatKind.HighDamageCooldown, 0.15f), ("fk2", RelicStatKind.HighDamageCooldown, 0.45f), ("fk3", RelicStatKind.HighDamageCooldown, 0.75f), ("fk4", RelicStatKind.HighDamageCooldown, 1.8f),
                ("ga1", RelicStatKind.MinionDamagePct, 0.1f), ("ga2", RelicStatKind.MinionDamagePct, 0.3f), ("ga3", RelicStatKind.MinionDamagePct, 0.5f), ("ga4", RelicStatKind.MinionDamagePct, 1.2f),
                ("gb1", RelicStatKind.MinionHealthAndRegen, 0.08f), ("gb2", RelicStatKind.MinionHealthAndRegen, 0.24f), ("gb3", RelicStatKind.MinionHealthAndRegen, 0.4f), ("gb4", RelicStatKind.MinionHealthAndRegen, 0.96f),
                ("gc1", RelicStatKind.MinionStunOnHit, 0.02f), ("gc2", RelicStatKind.MinionStunOnHit, 0.06f), ("gc3", RelicStatKind.MinionStunOnHit, 0.1f), ("gc4", RelicStatKind.MinionStunOnHit, 0.24f),
                ("ha2", RelicStatKind.StartMushroom, 1f), ("ha3", RelicStatKind.StartMushroom, 3f), ("ha4", RelicStatKind.StartMushroom, 7f),
                ("hb2", RelicStatKind.StartFreeChest, 1f), ("hb3", RelicStatKind.StartFreeChest, 4f),
                ("hc3", RelicStatKind.StartSaleStar, 1f),
                ("hd2", RelicStatKind.StartChanceDoll, 3f), ("hd3", RelicStatKind.StartChanceDoll, 7f),
                ("he4", RelicStatKind.StartExtraLife, 1f),
                ("hf2", RelicStatKind.StartTreasureCacheVoid, 1f), ("hf3", RelicStatKind.StartTreasureCacheVoid, 2f), ("hf4", RelicStatKind.StartTreasureCacheVoid, 4f),
                ("laa", RelicStatKind.ReplaceSecondarySawmerang, 0.75f), ("lab", RelicStatKind.ReplaceSecondarySawmerang, 1.5f),
                ("lba", RelicStatKind.ReplaceSecondaryMolotov, 1.25f), ("lbb", RelicStatKind.ReplaceSecondaryMolotov, 2.5f),
                ("lca", RelicStatKind.ReplaceSecondaryMissile, 0.5f), ("lcb", RelicStatKind.ReplaceSecondaryMissile, 1f),
                ("lda", RelicStatKind.ReplaceSecondaryCapacitor, 0.25f), ("ldb", RelicStatKind.ReplaceSecondaryCapacitor, 0.5f),
                ("lea", RelicStatKind.ReplaceSecondaryCaffeinator, 0.2f), ("leb", RelicStatKind.ReplaceSecondaryCaffeinator, 0.4f),
                ("lfa", RelicStatKind.ReplaceSecondaryEgg, 1f), ("lfb", RelicStatKind.ReplaceSecondaryEgg, 2f),
                ("lga", RelicStatKind.ReplaceSecondaryBackup, 4f), ("lgb", RelicStatKind.ReplaceSecondaryBackup, 8f),
                ("lha", RelicStatKind.ReplaceSecondaryCube, 5f), ("lhb", RelicStatKind.ReplaceSecondaryCube, 10f),
                ("lia", RelicStatKind.ReplaceSecondaryHud, 8f), ("lib", RelicStatKind.ReplaceSecondaryHud, 16f),
                ("lja", RelicStatKind.ReplaceSecondaryElephant, 5f), ("ljb", RelicStatKind.ReplaceSecondaryElephant, 10f),
                ("lka", RelicStatKind.ReplaceSecondaryOpus, 8f), ("lkb", RelicStatKind.ReplaceSecondaryOpus, 16f),
                ("lla", RelicStatKind.ReplaceSecondaryFruit, 1f), ("llb", RelicStatKind.ReplaceSecondaryFruit, 1f),
                ("lma", RelicStatKind.ReplaceSecondaryParry, 6f), ("lmb", RelicStatKind.ReplaceSecondaryParry, 3f),
                ("raa", RelicStatKind.FlatDamageReduction, 50f), ("rab", RelicStatKind.FlatDamageReduction, 100f),
                ("rba", RelicStatKind.MissileFireworkExplode, 0.35f), ("rbb", RelicStatKind.MissileFireworkExplode, 0.7f),
                ("rca", RelicStatKind.EquipmentActivateDamageBuff, 0.36f), ("rcb", RelicStatKind.EquipmentActivateDamageBuff, 0.72f),
                ("rda", RelicStatKind.FreezeOnHit, 0.08f), ("rdb", RelicStatKind.FreezeOnHit, 0.16f),
                ("rea", RelicStatKind.ExposeOnHit, 0.18f), ("reb", RelicStatKind.ExposeOnHit, 0.36f),
                ("rfa", RelicStatKind.WeakOnHit, 0.08f), ("rfb", RelicStatKind.WeakOnHit, 0.16f),
                ("rga", RelicStatKind.LunarRuinOnHit, 0.24f), ("rgb", RelicStatKind.LunarRuinOnHit, 0.48f),
                ("rha", RelicStatKind.NanoBugOnHit, 0.08f), ("rhb", RelicStatKind.NanoBugOnHit, 0.16f),
                ("ria", RelicStatKind.HauntOnHit, 0.5f), ("rib", RelicStatKind.HauntOnHit, 1f),
                ("rja", RelicStatKind.ChestItemOnKill, 0.06f), ("rjb", RelicStatKind.ChestItemOnKill, 0.12f),
                ("rka", RelicStatKind.TimedNullifyPulse, 2f), ("rkb", RelicStatKind.TimedNullifyPulse, 4f),
                ("rla", RelicStatKind.ForgiveMePulse, 5f), ("rlb", RelicStatKind.ForgiveMePulse, 15f),
                ("rma", RelicStatKind.AirborneIceBandOnHit, 0.12f), ("rmb", RelicStatKind.AirborneIceBandOnHit, 0.24f),
                ("rna", RelicStatKind.GroundPearlOnKill, 0.1f), ("rnb", RelicStatKind.GroundPearlOnKill, 0.2f),
                ("roa", RelicStatKind.NearbyReduceAndRetaliate, 5f), ("rob", RelicStatKind.NearbyReduceAndRetaliate, 20f),
                ("rpa", RelicStatKind.FullHealthBlockDamageStacks, 1f), ("rpb", RelicStatKind.FullHealthBlockDamageStacks, 2f),
                ("rqa", RelicStatKind.HighDamageLunarRuin, 3f), ("rqb", RelicStatKind.HighDamageLunarRuin, 6f),
                ("rra", RelicStatKind.AllyCountDamagePct, 0.06f), ("rrb", RelicStatKind.AllyCountDamagePct, 0.12f),
                ("xax", RelicStatKind.DamagePct, -0.15f), ("xbx", RelicStatKind.HealthPct, -0.24f), ("xcx", RelicStatKind.MoveSpeedPct, -0.18f), ("xdx", RelicStatKind.GoldGainPct, -0.18f),
            };

            (string Name, RelicStatKind Kind, float Value)[] othersRarities =
            {
                ("saa", RelicStatKind.LesserWispMinions, 3f), ("sab", RelicStatKind.LesserWispMinions, 6f),
                ("sba", RelicStatKind.LemurianMinions, 3f), ("sbb", RelicStatKind.LemurianMinions, 6f),
                ("sca", RelicStatKind.BlindVerminMinions, 3f), ("scb", RelicStatKind.BlindVerminMinions, 6f),
                ("sda", RelicStatKind.HermitCrabMinions, 3f), ("sdb", RelicStatKind.HermitCrabMinions, 6f),
                ("sea", RelicStatKind.ImpMinions, 2f), ("seb", RelicStatKind.ImpMinions, 4f),
                ("sfa", RelicStatKind.AlloyVultureMinions, 2f), ("sfb", RelicStatKind.AlloyVultureMinions, 4f),
                ("sga", RelicStatKind.ChildMinions, 3f), ("sgb", RelicStatKind.ChildMinions, 6f),
                ("sha", RelicStatKind.SolusProspectorMinions, 1f), ("shb", RelicStatKind.SolusProspectorMinions, 2f),
                ("sia", RelicStatKind.MiniMushrumMinions, 2f), ("sib", RelicStatKind.MiniMushrumMinions, 4f),
                ("sja", RelicStatKind.BrassContraptionMinions, 2f), ("sjb", RelicStatKind.BrassContraptionMinions, 4f),
                ("ska", RelicStatKind.BighornBisonMinions, 2f), ("skb", RelicStatKind.BighornBisonMinions, 4f),
                ("sla", RelicStatKind.StoneGolemMinions, 1f), ("slb", RelicStatKind.StoneGolemMinions, 2f),
                ("sma", RelicStatKind.GreaterWispMinions, 1f), ("smb", RelicStatKind.GreaterWispMinions, 2f),
                ("sna", RelicStatKind.ClayApothecaryMinions, 1f), ("snb", RelicStatKind.ClayApothecaryMinions, 2f),
                ("soa", RelicStatKind.GipMinions, 2f), ("sob", RelicStatKind.GipMinions, 4f),
            };

            (string Name, string Code, RelicStatKind Kind, float Value)[] othersNormal =
            {
                ("testag0", "testb2", RelicStatKind.CritDamagePct, 0.5f), ("testah0", "testb3", RelicStatKind.MaxHealthRegenPct, 0.1f),
                ("testai0", "testb4", RelicStatKind.ShieldFromHealthPct, 0.5f), ("testaj0", "testc1", RelicStatKind.ExtraJump, 1f),
                ("testak0", "testc2", RelicStatKind.BlockChance, 0.5f), ("testal0", "testal0", RelicStatKind.DamagePerDebuffType, 0.5f),
                ("testra0", "testf1", RelicStatKind.FlatDamageReduction, 50f), ("testrb0", "testf2", RelicStatKind.MissileFireworkExplode, 0.5f),
                ("testca0", "testca0", RelicStatKind.BleedOnHit, 0.5f), ("testcb0", "testg2", RelicStatKind.FrenzyOnBleed, 0.5f),
                ("testcc0", "testg3", RelicStatKind.ExtraBleedOnBleeding, 0.5f), ("testcd0", "testcd0", RelicStatKind.BurnOnHit, 0.5f),
                ("testce0", "testce0", RelicStatKind.CloakOnBurn, 0.5f), ("testcf0", "testh1", RelicStatKind.CooldownOnBurn, 0.5f),
                ("testcg0", "testcg0", RelicStatKind.SlowOnHit, 0.5f), ("testch0", "testh2", RelicStatKind.GoldOnSlow, 0.5f),
                ("testci0", "testh3", RelicStatKind.HealOnSlowedHit, 0.1f), ("testcj0", "testh4", RelicStatKind.UkuleleOnCrit, 0.5f),
                ("testck0", "testh5", RelicStatKind.StunOnHit, 0.5f), ("testcl0", "testc4", RelicStatKind.AtgMissileOnHit, 0.5f),
                ("testcm0", "testh6", RelicStatKind.GasolineExplodeOnHit, 0.5f), ("testrd0", "testrd0", RelicStatKind.FreezeOnHit, 0.5f),
                ("testre0", "testh7", RelicStatKind.ExposeOnHit, 0.5f), ("testrf0", "testh8", RelicStatKind.WeakOnHit, 0.5f),
                ("testrg0", "testh10", RelicStatKind.LunarRuinOnHit, 0.5f), ("testrh0", "testh11", RelicStatKind.NanoBugOnHit, 0.5f),
                ("testri0", "testri0", RelicStatKind.HauntOnHit, 0.5f), ("testda0", "testi3", RelicStatKind.HealNovaOnKill, 0.5f),
                ("testdb0", "testi2", RelicStatKind.BlackHoleOnKill, 0.5f), ("testdc0", "testi1", RelicStatKind.FireworksOnKill, 3f),
                ("testdd0", "testi4", RelicStatKind.FreezeDiscOnKill, 0.5f), ("testde0", "testi5", RelicStatKind.CooldownOnKill, 1f),
                ("testrj0", "testi6", RelicStatKind.ChestItemOnKill, 0.5f), ("testea0", "testj1", RelicStatKind.BarrierPulse, 0.3f),
                ("testeb0", "testeb0", RelicStatKind.BlightNovaPulse, 1f), ("testec0", "testec0", RelicStatKind.SureProcPulse, 1f),
                ("tested0", "testj6", RelicStatKind.DamageBuffPulse, 1f), ("testrk0", "testrk0", RelicStatKind.TimedNullifyPulse, 4f),
                ("tsetrl01", "tsetrl01", RelicStatKind.ForgiveMePulse, 5f), ("tsetrl02", "tsetrl02", RelicStatKind.ForgiveMePulse, 15f),
                ("testfa0", "testk2", RelicStatKind.AirborneMoveSpeed, 1f), ("testfb0", "testk1", RelicStatKind.AirborneCooldown, 0.5f),
                ("testrm0", "testk3", RelicStatKind.AirborneIceBandOnHit, 0.5f), ("testfc0", "testk6", RelicStatKind.GroundHealthRegen, 0.1f),
                ("testfd0", "testk5", RelicStatKind.GroundAcidOnHit, 0.5f), ("testrn0", "testk7", RelicStatKind.GroundPearlOnKill, 0.1f),
                ("testro0", "testrn0", RelicStatKind.NearbyReduceAndRetaliate, 0.5f), ("testrp0", "testro0", RelicStatKind.FullHealthBlockDamageStacks, 0.1f),
                ("testfe0", "testk9", RelicStatKind.NearbyAttackSpeed, 1f), ("testff0", "testk10", RelicStatKind.NearbyBleedNova, 0.5f),
                ("testfg0", "testk12", RelicStatKind.FullHealthCrit, 50f), ("testfh0", "testk11", RelicStatKind.FullHealthIgniteExplode, 0.5f),
                ("testfi0", "testk15", RelicStatKind.HighDamageBarrier, 0.3f), ("testfj0", "testk16", RelicStatKind.HighDamageFireworks, 6f),
                ("testfk0", "testk14", RelicStatKind.HighDamageCooldown, 1f), ("testrq0", "testrn0", RelicStatKind.HighDamageLunarRuin, 10f),
                ("testrr0", "testrq0", RelicStatKind.AllyCountDamagePct, 0.5f), ("testga0", "testga0", RelicStatKind.MinionDamagePct, 0.5f),
                ("testgb0", "testgb0", RelicStatKind.MinionHealthAndRegen, 0.5f), ("testgc0", "testgc0", RelicStatKind.MinionStunOnHit, 0.5f),
                ("testha0", "testl1", RelicStatKind.StartMushroom, 1f), ("testhb0", "testl2", RelicStatKind.StartFreeChest, 1f),
                ("testhc0", "testl3", RelicStatKind.StartSaleStar, 1f), ("testhd0", "testl4", RelicStatKind.StartChanceDoll, 1f),
                ("testhe0", "testl5", RelicStatKind.StartExtraLife, 1f), ("testhf0", "testl6", RelicStatKind.StartTreasureCacheVoid, 1f),
                ("testxax", "teste1", RelicStatKind.DamagePct, -0.32f), ("testxbx", "teste2", RelicStatKind.HealthPct, -0.32f),
                ("testxcx", "teste3", RelicStatKind.MoveSpeedPct, -0.32f), ("testxdx", "teste4", RelicStatKind.GoldGainPct, -0.5f),
                ("testla01", "testm1a", RelicStatKind.ReplaceSecondarySawmerang, 0.75f), ("testla02", "testm1b", RelicStatKind.ReplaceSecondarySawmerang, 1.5f),
                ("testlb01", "testm2", RelicStatKind.ReplaceSecondaryMolotov, 2.5f), ("testlb02", "testm2b", RelicStatKind.ReplaceSecondaryMolotov, 5f),
                ("testlc01", "testm3", RelicStatKind.ReplaceSecondaryMissile, 0.5f), ("testlc02", "testm3b", RelicStatKind.ReplaceSecondaryMissile, 1f),
                ("testld01", "testm4", RelicStatKind.ReplaceSecondaryCapacitor, 0.25f), ("testld02", "testm4b", RelicStatKind.ReplaceSecondaryCapacitor, 0.5f),
                ("testle01", "testm5", RelicStatKind.ReplaceSecondaryCaffeinator, 0.2f), ("testle02", "testm5b", RelicStatKind.ReplaceSecondaryCaffeinator, 0.4f),
                ("testlf01", "testm6", RelicStatKind.ReplaceSecondaryEgg, 1f), ("testlf02", "testm6b", RelicStatKind.ReplaceSecondaryEgg, 2f),
                ("testlg01", "testm7", RelicStatKind.ReplaceSecondaryBackup, 4f), ("testlg02", "testm7b", RelicStatKind.ReplaceSecondaryBackup, 8f),
                ("testlh01", "testm8", RelicStatKind.ReplaceSecondaryCube, 5f), ("testlh02", "testm8b", RelicStatKind.ReplaceSecondaryCube, 10f),
                ("testli01", "testm9", RelicStatKind.ReplaceSecondaryHud, 8f), ("testli02", "testm9b", RelicStatKind.ReplaceSecondaryHud, 16f),
                ("testlj01", "testm10", RelicStatKind.ReplaceSecondaryElephant, 5f), ("testlj02", "testm10b", RelicStatKind.ReplaceSecondaryElephant, 10f),
                ("testll01", "testm11", RelicStatKind.ReplaceSecondaryFruit, 1f), ("testll02", "testm11b", RelicStatKind.ReplaceSecondaryFruit, 1f),
                ("testlm01", "testm13", RelicStatKind.ReplaceSecondaryParry, 6f), ("testlm02", "testm13b", RelicStatKind.ReplaceSecondaryParry, 3f),
                ("testlk01", "testm12", RelicStatKind.ReplaceSecondaryOpus, 8f), ("testlk02", "testm12b", RelicStatKind.ReplaceSecondaryOpus, 16f),
            };

            // Outer loop over categories. Every table and every literal entry below is
            // re-registered for each category, so adding a row to any table adds one blueprint per
            // category, not just one. If Categories yields nothing, no AddF call happens, the sort
            // runs on an empty list, and Build returns an empty array. Within one category,
            // blueprints are added in table order, but that order has no effect on the result
            // except among entries the sort considers equal.
            foreach (RelicCategory category in RelicTableUtil.Categories)
            {
                // The category's character code is looked up once per category and passed
                // unchanged to every AddF call for that category, so each blueprint receives both
                // the RelicCategory value and its char form. What AddF does with the char is up to
                // AddF.
                char type = RelicEffects.CategoryCode(category);
                // Uses the AddF overload without a rank argument, so these blueprints get whatever
                // rank that overload assigns. The effect's third argument is the row's own Name,
                // which ties blueprint and effect to the same string. Rows here hold one stat kind
                // each; the values are copied straight into the RelicEffect with no scaling.
                foreach (var entry in normalBases)
                    RelicTableUtil.AddF(list, category, type, entry.Name, new RelicEffect(entry.Kind, entry.Value, entry.Name));
                // Same overload and same Name-as-effect-string pattern as the loop above, applied
                // to the tiered rows. Names ending in 1 to 4 are tiers of one stat kind, and some
                // kinds start at tier 2 or exist only at a single tier. Several four-tier rows,
                // such as aa (0.05, 0.15, 0.25, 0.6) and ab (0.08, 0.24, 0.4, 0.96), keep their
                // values in a 1:3:5:12 ratio. Others, such as ea (0.1, 0.3, 0.5, 1) or ec (30, 10,
                // 6, 2.5), do not, so new tiers cannot be derived mechanically from the ratio. The
                // x-prefixed rows carry negative values, which pass through unchanged.
                foreach (var entry in commonNormalRarities)
                    RelicTableUtil.AddF(list, category, type, entry.Name, new RelicEffect(entry.Kind, entry.Value, entry.Name));
                // Unlike the two loops above, this one passes RelicRank.Unique explicitly, so
                // every minion row gets that rank no matter which overload default applies
                // elsewhere. Each kind appears twice, a and b; for example, saa adds 3 and sab
                // adds 6 of the same stat kind.
                foreach (var entry in othersRarities)
                    RelicTableUtil.AddF(list, category, type, entry.Name, RelicRank.Unique, new RelicEffect(entry.Kind, entry.Value, entry.Name));
                // Builds a single blueprint carrying three effects, one per Lynx minion kind, each
                // at 1. Because all three go into one AddF call, they belong to one blueprint
                // rather than three.
                RelicTableUtil.AddF(list, category, type, "spa", RelicRank.Unique,
                    new RelicEffect(RelicStatKind.LynxDeadeyeMinions, 1f, "spa"), new RelicEffect(RelicStatKind.LynxAssassinMinions, 1f, "spa"), new RelicEffect(RelicStatKind.LynxBerserkerMinions, 1f, "spa"));
                // Second tier of the same three-effect bundle, with every effect at 2 instead of
                // 1. The name string "spb" is repeated in each effect, so renaming the blueprint
                // means editing four strings in this call.
                RelicTableUtil.AddF(list, category, type, "spb", RelicRank.Unique,
                    new RelicEffect(RelicStatKind.LynxDeadeyeMinions, 2f, "spb"), new RelicEffect(RelicStatKind.LynxAssassinMinions, 2f, "spb"), new RelicEffect(RelicStatKind.LynxBerserkerMinions, 2f, "spb"));
                // Stand-alone entry that uses the no-rank overload with one effect at 1. It sits
                // outside the tables, so it is easy to miss when scanning them for a stat kind.
                RelicTableUtil.AddF(list, category, type, "testrc0", new RelicEffect(RelicStatKind.EquipmentActivateDamageBuff, 1f, "testrc0"));
                // Differs from the earlier loops in that the effect's third argument comes from
                // entry.Code, not entry.Name. The blueprint is therefore registered under Name
                // while its effect carries a possibly different string. For example, testag0
                // registers with an effect string of testb2, while testal0 uses testal0 for both.
                // Editing Name leaves Code untouched, so the two have to be kept in step by hand
                // where that matters.
                foreach (var entry in othersNormal)
                    RelicTableUtil.AddF(list, category, type, entry.Name, new RelicEffect(entry.Kind, entry.Value, entry.Code));
                // Start of the explicit Unique-rank minion entries. Each one's value equals the
                // tier-a value of the same stat kind in othersRarities. For example, testsa0 gives
                // LesserWispMinions 3, the same as saa. Each passes its own name as the effect
                // string.
                RelicTableUtil.AddF(list, category, type, "testsa0", RelicRank.Unique, new RelicEffect(RelicStatKind.LesserWispMinions, 3f, "testsa0"));
                RelicTableUtil.AddF(list, category, type, "testsb0", RelicRank.Unique, new RelicEffect(RelicStatKind.LemurianMinions, 3f, "testsb0"));
                RelicTableUtil.AddF(list, category, type, "testsc0", RelicRank.Unique, new RelicEffect(RelicStatKind.BlindVerminMinions, 3f, "testsc0"));
                RelicTableUtil.AddF(list, category, type, "testsd0", RelicRank.Unique, new RelicEffect(RelicStatKind.HermitCrabMinions, 3f, "testsd0"));
                // ImpMinions at 2 here matches sea; the two-count kinds, such as Imp,
                // AlloyVulture, MiniMushrum, BrassContraption, BighornBison and Gip, stay at 2,
                // while the one-count kinds stay at 1.
                RelicTableUtil.AddF(list, category, type, "testse0", RelicRank.Unique, new RelicEffect(RelicStatKind.ImpMinions, 2f, "testse0"));
                RelicTableUtil.AddF(list, category, type, "testsf0", RelicRank.Unique, new RelicEffect(RelicStatKind.AlloyVultureMinions, 2f, "testsf0"));
                RelicTableUtil.AddF(list, category, type, "testsg0", RelicRank.Unique, new RelicEffect(RelicStatKind.ChildMinions, 3f, "testsg0"));
                // SolusProspectorMinions at 1 matches sha. The entries from here through testsn0
                // mix counts of 1 and 2, copied from the corresponding tier-a rows.
                RelicTableUtil.AddF(list, category, type, "testsh0", RelicRank.Unique, new RelicEffect(RelicStatKind.SolusProspectorMinions, 1f, "testsh0"));
                RelicTableUtil.AddF(list, category, type, "testsi0", RelicRank.Unique, new RelicEffect(RelicStatKind.MiniMushrumMinions, 2f, "testsi0"));
                RelicTableUtil.AddF(list, category, type, "testsj0", RelicRank.Unique, new RelicEffect(RelicStatKind.BrassContraptionMinions, 2f, "testsj0"));
                RelicTableUtil.AddF(list, category, type, "testsk0", RelicRank.Unique, new RelicEffect(RelicStatKind.BighornBisonMinions, 2f, "testsk0"));
                RelicTableUtil.AddF(list, category, type, "testsl0", RelicRank.Unique, new RelicEffect(RelicStatKind.StoneGolemMinions, 1f, "testsl0"));
                RelicTableUtil.AddF(list, category, type, "testsm0", RelicRank.Unique, new RelicEffect(RelicStatKind.GreaterWispMinions, 1f, "testsm0"));
                RelicTableUtil.AddF(list, category, type, "testsn0", RelicRank.Unique, new RelicEffect(RelicStatKind.ClayApothecaryMinions, 1f, "testsn0"));
                // This blueprint name has no trailing digit, unlike its neighbours, and the same
                // string is used as the effect string; any code looking it up by name must use
                // exactly this spelling.
                RelicTableUtil.AddF(list, category, type, "testso", RelicRank.Unique, new RelicEffect(RelicStatKind.GipMinions, 2f, "testso"));
                // A three-effect Lynx bundle with every effect at 2, the same values as spb, but
                // registered under its own name and effect string, so it is a separate blueprint.
                RelicTableUtil.AddF(list, category, type, "testsp0", RelicRank.Unique, new RelicEffect(RelicStatKind.LynxDeadeyeMinions, 2f, "testsp0"), new RelicEffect(RelicStatKind.LynxAssassinMinions, 2f, "testsp0"), new RelicEffect(RelicStatKind.LynxBerserkerMinions, 2f, "testsp0"));
                // First Reign-rank entry, with two effects that share the effect string testf3
                // rather than the blueprint name. The float value is stored as written; a value
                // this large is still exact in a float, because float represents every integer up
                // to 2^24 exactly.
                RelicTableUtil.AddF(list, category, type, "testreignB01", RelicRank.Reign, new RelicEffect(RelicStatKind.StageStartGold, 999999f, "testf3"), new RelicEffect(RelicStatKind.SaleStarExtraItem, 1f, "testf3"));
                // Each of the A-series Reign entries, A01 through A12, opens with an EliteAffix
                // effect at 1 and adds two or three further effects in the same call. Effects
                // within one entry can carry different strings. Here three share testAl1 and the
                // last uses the blueprint name, so the effect strings are not derived from the
                // blueprint name.
                RelicTableUtil.AddF(list, category, type, "testreignA01", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixBlazing, 1f, "testAl1"), new RelicEffect(RelicStatKind.AttackSpeedPct, 4f, "testAl1"),
                    new RelicEffect(RelicStatKind.AllSkillCooldownReduction, 0.5f, "testAl1"), new RelicEffect(RelicStatKind.MagmaRainPulse, 1f, "testreignA01"));
                // Same shape as A01: affix first, then stat and pulse effects. The
                // FlatDamageReduction value of 200 exceeds the largest tier in the tables (rab at
                // 100), so Reign values are not bounded by the table tiers.
                RelicTableUtil.AddF(list, category, type, "testreignA02", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixGlacial, 1f, "testAl2"), new RelicEffect(RelicStatKind.FreezeOnHit, 4f, "testAl2"),
                    new RelicEffect(RelicStatKind.FlatDamageReduction, 200f, "testAl2"), new RelicEffect(RelicStatKind.SnapfreezePillarPulse, 4f, "testreignA02"));
                // Only three effects here. The NearbyCapacitorLightningPulse effect reuses
                // testAl3, the string shared with the affix, instead of the blueprint name.
                RelicTableUtil.AddF(list, category, type, "testreignA03", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixOverloading, 1f, "testAl3"), new RelicEffect(RelicStatKind.MoveSpeedAndJumps, 1.5f, "testAl3"),
                    new RelicEffect(RelicStatKind.NearbyCapacitorLightningPulse, 15f, "testAl3"));
                // BleedOnHit at 4 reuses a stat kind that the tables also register (ca1 through
                // ca4 and testca0), so the same kind can reach a player through several distinct
                // blueprints.
                RelicTableUtil.AddF(list, category, type, "testreignA04", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixMalachite, 1f, "testAl4"), new RelicEffect(RelicStatKind.BleedOnHit, 4f, "testreignA04"),
                    new RelicEffect(RelicStatKind.MaxHealthReduceOnHit, 0.3f, "testreignA04"));
                // The affix uses testAl5, and the final dome effect switches to the blueprint
                // name, following the same split as A01 and A02.
                RelicTableUtil.AddF(list, category, type, "testreignA05", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixCelestine, 1f, "testAl5"), new RelicEffect(RelicStatKind.MoveSpeedPct, 0.75f, "testAl5"),
                    new RelicEffect(RelicStatKind.BlockChance, 0.8f, "testAl5"), new RelicEffect(RelicStatKind.CelestineAscensionDome, 1f, "testreignA05"));
                // The DamagePct effect here uses the blueprint name, while ExtraJump uses the
                // affix string testAl6; which string goes with which effect is set per effect, not
                // per entry.
                RelicTableUtil.AddF(list, category, type, "testreignA06", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixPerfected, 1f, "testAl6"), new RelicEffect(RelicStatKind.DamagePct, 3.5f, "testreignA06"),
                    new RelicEffect(RelicStatKind.ExtraJump, 2f, "testAl6"), new RelicEffect(RelicStatKind.HealToShield, 1f, "testreignA06"));
                // Three effects, with all three sharing testAl7.
                RelicTableUtil.AddF(list, category, type, "testreignA07", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixMending, 1f, "testAl7"), new RelicEffect(RelicStatKind.HealthPct, 4f, "testAl7"),
                    new RelicEffect(RelicStatKind.HealNovaBarrierPulse, 0.5f, "testAl7"));
                // Three effects: the affix and the on-hit missile share testAl8, while
                // VoidFogImmunity carries the blueprint name.
                RelicTableUtil.AddF(list, category, type, "testreignA08", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixVoid, 1f, "testAl8"), new RelicEffect(RelicStatKind.VoidMissileOnHit, 4f, "testAl8"),
                    new RelicEffect(RelicStatKind.VoidFogImmunity, 1f, "testreignA08"));
                // Crit at 100 and CritDamagePct at 2 are the only effects in this entry that use
                // stat kinds from the base tables; both use the blueprint name as their string,
                // and the affix keeps testAl9.
                RelicTableUtil.AddF(list, category, type, "testreignA09", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixGilded, 1f, "testAl9"), new RelicEffect(RelicStatKind.Crit, 100f, "testreignA09"),
                    new RelicEffect(RelicStatKind.CritDamagePct, 2f, "testreignA09"), new RelicEffect(RelicStatKind.ChestGoldImmune, 1f, "testreignA09"));
                // Three effects; two of them share testAl10, and the HighDamageImmune value of 3
                // is passed through as given.
                RelicTableUtil.AddF(list, category, type, "testreignA10", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixTwisted, 1f, "testAl10"), new RelicEffect(RelicStatKind.NearbyLunarRuin, 60f, "testAl10"),
                    new RelicEffect(RelicStatKind.HighDamageImmune, 3f, "testAl10"));
                // CollectiveTurretMinions at 2 is a minion kind that only this entry registers,
                // unlike the table minion kinds, which also have a Unique-rank copy.
                RelicTableUtil.AddF(list, category, type, "testreignA11", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixCollective, 1f, "testAl11"), new RelicEffect(RelicStatKind.AllSkillDamagePct, 5f, "testreignA11"),
                    new RelicEffect(RelicStatKind.CollectiveTurretMinions, 2f, "testreignA11"));
                // Last A-series entry, and the only one whose affix effect uses the blueprint name
                // instead of a testAl string; all four effects share testreignA12.
                RelicTableUtil.AddF(list, category, type, "testreignA12", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.EliteAffixStygian, 1f, "testreignA12"), new RelicEffect(RelicStatKind.ForgiveMePulse, 1f, "testreignA12"),
                    new RelicEffect(RelicStatKind.WightOnKill, 1f, "testreignA12"), new RelicEffect(RelicStatKind.ShapingExtraLife, 1f, "testreignA12"));
                // Start of the single-effect B-series Reign entries. Most carry an effect string
                // that differs from the blueprint name, such as testf4 here, while B06 and B12
                // reuse their own names.
                RelicTableUtil.AddF(list, category, type, "testreignB02", RelicRank.Reign, new RelicEffect(RelicStatKind.PersistentIceStorm, 12f, "testf4"));
                RelicTableUtil.AddF(list, category, type, "testreignB03", RelicRank.Reign, new RelicEffect(RelicStatKind.SkillShuriken, 15f, "testg1"));
                RelicTableUtil.AddF(list, category, type, "testreignB04", RelicRank.Reign, new RelicEffect(RelicStatKind.GenesisNovaOnHit, 0.1f, "testh12"));
                RelicTableUtil.AddF(list, category, type, "testreignB05", RelicRank.Reign, new RelicEffect(RelicStatKind.DiscipleWispsOnHit, 3f, "testh13"));
                RelicTableUtil.AddF(list, category, type, "testreignB06", RelicRank.Reign, new RelicEffect(RelicStatKind.SquidTurretsOnKill, 2f, "testreignB06"));
                // DaggerPulse at 60 is stored as a plain float like every other value; no unit
                // conversion happens in this method.
                RelicTableUtil.AddF(list, category, type, "testreignB07", RelicRank.Reign, new RelicEffect(RelicStatKind.DaggerPulse, 60f, "testj5"));
                RelicTableUtil.AddF(list, category, type, "testreignB08", RelicRank.Reign, new RelicEffect(RelicStatKind.AirborneRunicMeteorOnHit, 0.6f, "testk4"));
                RelicTableUtil.AddF(list, category, type, "testreignB09", RelicRank.Reign, new RelicEffect(RelicStatKind.GroundLightningOnHit, 1f, "testk8"));
                // The only B-series entry besides B01 with two effects; the first uses the
                // blueprint name and the second testk13, so they can be matched independently by
                // string.
                RelicTableUtil.AddF(list, category, type, "testreignB10", RelicRank.Reign, new RelicEffect(RelicStatKind.NonPrimarySkillStock, 9f, "testreignB10"), new RelicEffect(RelicStatKind.FullHealthNoCooldown, 1f, "testk13"));
                RelicTableUtil.AddF(list, category, type, "testreignB11", RelicRank.Reign, new RelicEffect(RelicStatKind.HighDamageMegaExplosion, 45f, "testk18"));
                RelicTableUtil.AddF(list, category, type, "testreignB12", RelicRank.Reign, new RelicEffect(RelicStatKind.MinionTeslaField, 5f, "testreignB12"));
                // Start of the C-series Reign minion entries, one minion kind each, with counts
                // from 1 to 3 and the blueprint name as the effect string, up to C11.
                RelicTableUtil.AddF(list, category, type, "testreignC01", RelicRank.Reign, new RelicEffect(RelicStatKind.BlazingLunarWispMinions, 2f, "testreignC01"));
                RelicTableUtil.AddF(list, category, type, "testreignC02", RelicRank.Reign, new RelicEffect(RelicStatKind.GlacialLunarExploderMinions, 3f, "testreignC02"));
                RelicTableUtil.AddF(list, category, type, "testreignC03", RelicRank.Reign, new RelicEffect(RelicStatKind.OverloadingLunarGolemMinions, 1f, "testreignC03"));
                RelicTableUtil.AddF(list, category, type, "testreignC04", RelicRank.Reign, new RelicEffect(RelicStatKind.MalachiteImpOverlordMinions, 1f, "testreignC04"));
                RelicTableUtil.AddF(list, category, type, "testreignC05", RelicRank.Reign, new RelicEffect(RelicStatKind.CelestineVagrantMinions, 2f, "testreignC05"));
                RelicTableUtil.AddF(list, category, type, "testreignC06", RelicRank.Reign, new RelicEffect(RelicStatKind.PerfectedHalcyoniteMinions, 1f, "testreignC06"));
                RelicTableUtil.AddF(list, category, type, "testreignC07", RelicRank.Reign, new RelicEffect(RelicStatKind.MendingOverloadingWormMinions, 1f, "testreignC07"));
                RelicTableUtil.AddF(list, category, type, "testreignC08", RelicRank.Reign, new RelicEffect(RelicStatKind.VoidtouchedClayTemplarMinions, 2f, "testreignC08"));
                RelicTableUtil.AddF(list, category, type, "testreignC09", RelicRank.Reign, new RelicEffect(RelicStatKind.GildedShruumMinions, 1f, "testreignC09"));
                RelicTableUtil.AddF(list, category, type, "testreignC10", RelicRank.Reign, new RelicEffect(RelicStatKind.TwistedBlindPestMinions, 3f, "testreignC10"));
                RelicTableUtil.AddF(list, category, type, "testreignC11", RelicRank.Reign, new RelicEffect(RelicStatKind.CollectiveBeetleQueenMinions, 3f, "testreignC11"));
                // Uses the AddF overload that takes an extra string after the rank, here
                // testreignC12sty, which is also this entry's effect string. It is the only call
                // in this method that uses that overload.
                RelicTableUtil.AddF(list, category, type, "testreignC12", RelicRank.Reign, "testreignC12sty",
                    new RelicEffect(RelicStatKind.StygianGrovetenderMinions, 1f, "testreignC12sty"));
                // Two minion effects in one blueprint. Both carry the effect string testreignC12,
                // which is the previous entry's blueprint name, not this entry's.
                RelicTableUtil.AddF(list, category, type, "testreignC13", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.BlazingElderLemurianMinions, 1f, "testreignC12"), new RelicEffect(RelicStatKind.GlacialElderLemurianMinions, 1f, "testreignC12"));
                // Single effect whose string is testreignC13, so the effect strings in C12 through
                // C14 are offset from the blueprint names.
                RelicTableUtil.AddF(list, category, type, "testreignC14", RelicRank.Reign,
                    new RelicEffect(RelicStatKind.OverloadingAlloyHunterMinions, 1f, "testreignC13"));
            }

            // Sorts once, after every category has been added, so the result is ordered across all
            // categories together rather than grouped by category. List<T>.Sort is not a stable
            // sort, so blueprints that compare equal here may come out in any relative order.
            list.Sort(delegate(RelicBlueprint a, RelicBlueprint b)
            {
                // Ordinal comparison with case ignored, so it does not depend on culture.
                // Characters are compared by code, and digits sort before letters. For example, a
                // name ending in A10 comes before one ending in A2, because '1' is less than '2'
                // at the first difference, and testAl1 and testal1 compare equal.
                int num = string.Compare(a.DisplayName, b.DisplayName, System.StringComparison.OrdinalIgnoreCase);
                // A nonzero result means the display names already decide the order, so the
                // category check runs only when two blueprints share a display name, ignoring
                // case.
                if (num != 0) return num;
                // Tie-breaker for equal display names: ordering falls to the category's own
                // CompareTo. When the same name is registered for every category, its copies
                // therefore sit next to each other in category order. Two blueprints equal in both
                // display name and category still compare as 0 and keep no guaranteed order.
                return a.Category.CompareTo(b.Category);
            });

            // Copies the sorted list into a new array, which is the caller's to keep. The list
            // itself goes out of scope here, so later changes to the returned array cannot reach
            // any shared state in this method.
            return list.ToArray();
        }
    }
}
