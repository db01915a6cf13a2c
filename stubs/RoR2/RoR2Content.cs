// Stand-in for the game's RoR2Content: the base game's defs that the mod reads, each registered and named after its field.
namespace RoR2
{
    public static class RoR2Content
    {
        public static class Buffs
        {
            /// <summary>
            /// Reading any field of this class first runs VanillaContent.EnsureLoaded, so the defs
            /// are set on first use; in the game they are filled when the content loads.
            /// </summary>
            static Buffs() => VanillaContent.EnsureLoaded();
            public static BuffDef AffixBlue, AffixHaunted, AffixLunar, AffixPoison, AffixRed, AffixWhite, BeetleJuice, ClayGoo, Cloak,
                CloakSpeed, Cripple, DeathMark, ElephantArmorBoost, Energized, FullCrit, HealingDisabled, HiddenInvincibility, Immune,
                MercExpose, NoCooldowns, Slow50, Slow60, Slow80, TeamWarCry, WarCryBuff, Weak;
        }

        public static class Items
        {
            static Items() => VanillaContent.EnsureLoaded();
            public static ItemDef Bear, ExtraLife, InvadingDoppelganger, MinionLeash, Mushroom, ShinyPearl, UseAmbientLevel;
        }

        public static class Equipment
        {
            static Equipment() => VanillaContent.EnsureLoaded();
            public static EquipmentDef AffixBlue, AffixHaunted, AffixLunar, AffixPoison, AffixRed, AffixWhite, BFG, Blackhole, BurnNearby,
                CommandMissile, CritOnUse, DroneBackup, FireBallDash, Fruit, GainArmor, GoldGat, Lightning, Meteor, Saw, TeamWarCry;
        }
    }
}
