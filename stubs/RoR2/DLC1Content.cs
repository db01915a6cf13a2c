// Stand-in for the game's DLC1Content: the first expansion's defs that the mod reads, each registered and named after its field.
namespace RoR2
{
    public static class DLC1Content
    {
        public static class Buffs
        {
            static Buffs() => VanillaContent.EnsureLoaded();
            public static BuffDef EliteEarth, EliteVoid;
        }

        public static class Items
        {
            static Items() => VanillaContent.EnsureLoaded();
            public static ItemDef ExtraLifeVoid, FreeChest, GummyCloneIdentifier, MoreMissile, TreasureCacheVoid;
        }

        public static class Equipment
        {
            static Equipment() => VanillaContent.EnsureLoaded();
            public static EquipmentDef EliteVoidEquipment, GummyClone, Molotov, VendingMachine;
        }

        public static class Elites
        {
            static Elites() => VanillaContent.EnsureLoaded();
            public static EliteDef Earth, Void;
        }
    }
}
