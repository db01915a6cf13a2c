// Stand-in for RoR2BepInExPack's GameAssetPathsBetter asset keys: each constant is the string of its own name.
namespace RoR2BepInExPack.GameAssetPathsBetter
{
    /// <summary>
    /// In the library these constants are the game's asset keys, not the member's own name, so a
    /// lookup that uses them here matches only assets registered under these same names.
    /// </summary>
    public static class RoR2_Base_BeetleQueen
    {
        public const string BeetleQueenMaster_prefab = "BeetleQueenMaster_prefab";
        public const string BeetleSpitExplosion_prefab = "BeetleSpitExplosion_prefab";
        public const string ChargeBeetleSpit_prefab = "ChargeBeetleSpit_prefab";
    }
    public static class RoR2_Base_Bell
    {
        public const string BellMaster_prefab = "BellMaster_prefab";
    }
    public static class RoR2_Base_Bison
    {
        public const string BisonMaster_prefab = "BisonMaster_prefab";
    }
    public static class RoR2_Base_Blackhole
    {
        public const string Blackhole_asset = "Blackhole_asset";
        public const string GravSphere_prefab = "GravSphere_prefab";
        public const string texGravCubeIcon_png = "texGravCubeIcon_png";
    }
    public static class RoR2_Base_BonusGoldPackOnKill
    {
        public const string BonusMoneyPack_prefab = "BonusMoneyPack_prefab";
    }
    public static class RoR2_Base_Chest1
    {
        public const string dtChest1_asset = "dtChest1_asset";
    }
    public static class RoR2_Base_ClayBruiser
    {
        public const string ClayBruiserMaster_prefab = "ClayBruiserMaster_prefab";
    }
    public static class RoR2_Base_CommandMissile
    {
        public const string CommandMissile_asset = "CommandMissile_asset";
        public const string texMissileRackIcon_png = "texMissileRackIcon_png";
    }
    public static class RoR2_Base_Common_VFX
    {
        public const string OmniExplosionVFXQuick_prefab = "OmniExplosionVFXQuick_prefab";
    }
    public static class RoR2_Base_CritOnUse
    {
        public const string CritOnUse_asset = "CritOnUse_asset";
        public const string texNeuralImplantIcon_png = "texNeuralImplantIcon_png";
    }
    public static class RoR2_Base_Dagger
    {
        public const string DaggerProjectile_prefab = "DaggerProjectile_prefab";
    }
    public static class RoR2_Base_DeathMark
    {
        public const string DeathMarkEffect_prefab = "DeathMarkEffect_prefab";
    }
    public static class RoR2_Base_DroneBackup
    {
        public const string DroneBackup_asset = "DroneBackup_asset";
        public const string texRadioIcon_png = "texRadioIcon_png";
    }
    public static class RoR2_Base_Drones
    {
        public const string DroneBackupMaster_prefab = "DroneBackupMaster_prefab";
    }
    public static class RoR2_Base_ElectricWorm
    {
        public const string ElectricWormMaster_prefab = "ElectricWormMaster_prefab";
    }
    public static class RoR2_Base_ElementalRings
    {
        public const string IceRingExplosion_prefab = "IceRingExplosion_prefab";
    }
    public static class RoR2_Base_EnergizedOnEquipmentUse
    {
        public const string bdEnergized_asset = "bdEnergized_asset";
    }
    public static class RoR2_Base_Engi
    {
        public const string EngiTurretMaster_prefab = "EngiTurretMaster_prefab";
    }
    public static class RoR2_Base_ExplodeOnDeath
    {
        public const string WilloWispExplosion_prefab = "WilloWispExplosion_prefab";
    }
    public static class RoR2_Base_FireBallDash
    {
        public const string FireBallDash_asset = "FireBallDash_asset";
        public const string FireballVehicle_prefab = "FireballVehicle_prefab";
        public const string texEggIcon_png = "texEggIcon_png";
    }
    public static class RoR2_Base_Firework
    {
        public const string FireworkLauncher_prefab = "FireworkLauncher_prefab";
    }
    public static class RoR2_Base_Fruit
    {
        public const string FruitHealEffect_prefab = "FruitHealEffect_prefab";
        public const string Fruit_asset = "Fruit_asset";
        public const string texFruitIcon_png = "texFruitIcon_png";
    }
    public static class RoR2_Base_GainArmor
    {
        public const string GainArmor_asset = "GainArmor_asset";
        public const string texElephantFigureIcon_png = "texElephantFigureIcon_png";
    }
    public static class RoR2_Base_Golem
    {
        public const string ExplosionGolem_prefab = "ExplosionGolem_prefab";
        public const string GolemMaster_prefab = "GolemMaster_prefab";
    }
    public static class RoR2_Base_Gravekeeper
    {
        public const string GravekeeperMaster_prefab = "GravekeeperMaster_prefab";
    }
    public static class RoR2_Base_GreaterWisp
    {
        public const string GreaterWispMaster_prefab = "GreaterWispMaster_prefab";
    }
    public static class RoR2_Base_HermitCrab
    {
        public const string HermitCrabMaster_prefab = "HermitCrabMaster_prefab";
    }
    public static class RoR2_Base_Icicle
    {
        public const string matIceAuraSphere_mat = "matIceAuraSphere_mat";
        public const string matIceAura_mat = "matIceAura_mat";
    }
    public static class RoR2_Base_Imp
    {
        public const string ImpMaster_prefab = "ImpMaster_prefab";
    }
    public static class RoR2_Base_ImpBoss
    {
        public const string ImpBossMaster_prefab = "ImpBossMaster_prefab";
    }
    public static class RoR2_Base_KillEliteFrenzy
    {
        public const string bdNoCooldowns_asset = "bdNoCooldowns_asset";
    }
    public static class RoR2_Base_Lemurian
    {
        public const string LemurianMaster_prefab = "LemurianMaster_prefab";
    }
    public static class RoR2_Base_LemurianBruiser
    {
        public const string LemurianBruiserMaster_prefab = "LemurianBruiserMaster_prefab";
    }
    public static class RoR2_Base_Lightning
    {
        public const string Lightning_asset = "Lightning_asset";
        public const string texCapacitorIcon_png = "texCapacitorIcon_png";
    }
    public static class RoR2_Base_LunarExploder
    {
        public const string LunarExploderMaster_prefab = "LunarExploderMaster_prefab";
    }
    public static class RoR2_Base_LunarGolem
    {
        public const string LunarGolemMaster_prefab = "LunarGolemMaster_prefab";
    }
    public static class RoR2_Base_LunarWisp
    {
        public const string LunarWispMaster_prefab = "LunarWispMaster_prefab";
    }
    public static class RoR2_Base_MiniMushroom
    {
        public const string MiniMushroomMaster_prefab = "MiniMushroomMaster_prefab";
    }
    public static class RoR2_Base_NearbyDamageBonus
    {
        public const string NearbyDamageBonusIndicator_prefab = "NearbyDamageBonusIndicator_prefab";
    }
    public static class RoR2_Base_Saw
    {
        public const string Saw_asset = "Saw_asset";
        public const string Sawmerang_prefab = "Sawmerang_prefab";
        public const string texSawmerangIcon_png = "texSawmerangIcon_png";
    }
    public static class RoR2_Base_Squid
    {
        public const string cscSquidTurret_asset = "cscSquidTurret_asset";
    }
    public static class RoR2_Base_TPHealingNova
    {
        public const string ChargeTPHealingNova_prefab = "ChargeTPHealingNova_prefab";
        public const string TeleporterHealNovaPulse_prefab = "TeleporterHealNovaPulse_prefab";
    }
    public static class RoR2_Base_TeamWarCry
    {
        public const string TeamWarCryActivation_prefab = "TeamWarCryActivation_prefab";
        public const string TeamWarCry_asset = "TeamWarCry_asset";
        public const string bdTeamWarCry_asset = "bdTeamWarCry_asset";
        public const string texTeamWarCryIcon_png = "texTeamWarCryIcon_png";
    }
    public static class RoR2_Base_Toolbot
    {
        public const string OmniExplosionVFXToolbotQuick_prefab = "OmniExplosionVFXToolbotQuick_prefab";
        public const string ToolbotGrenadeLauncherProjectile_prefab = "ToolbotGrenadeLauncherProjectile_prefab";
    }
    public static class RoR2_Base_Vagrant
    {
        public const string VagrantMaster_prefab = "VagrantMaster_prefab";
    }
    public static class RoR2_Base_Vulture
    {
        public const string VultureMaster_prefab = "VultureMaster_prefab";
    }
    public static class RoR2_Base_WarCryOnMultiKill
    {
        public const string WarCryEffect_prefab = "WarCryEffect_prefab";
        public const string bdWarCryBuff_asset = "bdWarCryBuff_asset";
    }
    public static class RoR2_Base_Wisp
    {
        public const string WispMaster_prefab = "WispMaster_prefab";
    }
    public static class RoR2_DLC1_BearVoid
    {
        public const string BearVoidEffect_prefab = "BearVoidEffect_prefab";
        public const string BearVoidProc_prefab = "BearVoidProc_prefab";
        public const string bdBearVoidReady_asset = "bdBearVoidReady_asset";
    }
    public static class RoR2_DLC1_ClayGrenadier
    {
        public const string ClayGrenadierMaster_prefab = "ClayGrenadierMaster_prefab";
    }
    public static class RoR2_DLC1_FlyingVermin
    {
        public const string FlyingVerminMaster_prefab = "FlyingVerminMaster_prefab";
    }
    public static class RoR2_DLC1_Gup
    {
        public const string GipMaster_prefab = "GipMaster_prefab";
    }
    public static class RoR2_DLC1_MissileVoid
    {
        public const string MissileVoidProjectile_prefab = "MissileVoidProjectile_prefab";
    }
    public static class RoR2_DLC1_Molotov
    {
        public const string MolotovClusterProjectile_prefab = "MolotovClusterProjectile_prefab";
        public const string Molotov_asset = "Molotov_asset";
        public const string texMolotovIcon_png = "texMolotovIcon_png";
    }
    public static class RoR2_DLC1_MoveSpeedOnKill
    {
        public const string bdKillMoveSpeed_asset = "bdKillMoveSpeed_asset";
    }
    public static class RoR2_DLC1_PrimarySkillShuriken
    {
        public const string ShurikenProjectile_prefab = "ShurikenProjectile_prefab";
    }
    public static class RoR2_DLC1_VendingMachine
    {
        public const string VendingMachineProjectile_prefab = "VendingMachineProjectile_prefab";
        public const string VendingMachine_asset = "VendingMachine_asset";
        public const string texVendingMachineIcon_png = "texVendingMachineIcon_png";
    }
    public static class RoR2_DLC1_Vermin
    {
        public const string VerminMaster_prefab = "VerminMaster_prefab";
    }
    public static class RoR2_DLC2_Child
    {
        public const string ChildMaster_prefab = "ChildMaster_prefab";
    }
    public static class RoR2_DLC2_Halcyonite
    {
        public const string HalcyoniteMaster_prefab = "HalcyoniteMaster_prefab";
    }
    public static class RoR2_DLC2_Items_MeteorAttackOnHighDamage
    {
        public const string RunicMeteorStrikeImpact_prefab = "RunicMeteorStrikeImpact_prefab";
        public const string RunicMeteorStrikePredictionEffect_prefab = "RunicMeteorStrikePredictionEffect_prefab";
    }
    public static class RoR2_DLC2_Items_SpeedBoostPickup
    {
        public const string ElusiveAntlersBuffPickupVFX_prefab = "ElusiveAntlersBuffPickupVFX_prefab";
        public const string ElusiveAntlersPickup_prefab = "ElusiveAntlersPickup_prefab";
    }
}
