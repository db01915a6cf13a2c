// Stand-in for the game's DLC2Content: the second expansion's defs that the mod reads, each registered and named after its field.
namespace RoR2
{
    public static class DLC2Content
    {
        public static class Buffs
        {
            static Buffs() => VanillaContent.EnsureLoaded();
            public static BuffDef EliteAurelionite, EliteBead, lunarruin;
        }

        public static class Items
        {
            static Items() => VanillaContent.EnsureLoaded();
            public static ItemDef ExtraShrineItem, LowerPricedChests;
        }

        public static class Equipment
        {
            static Equipment() => VanillaContent.EnsureLoaded();
            public static EquipmentDef EliteAurelioniteEquipment, EliteBeadEquipment;
        }
    }
}
