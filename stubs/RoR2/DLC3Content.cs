// Stand-in for the game's DLC3Content: the third expansion's defs that the mod reads, each registered and named after its field.
namespace RoR2
{
    public static class DLC3Content
    {
        public static class Buffs
        {
            static Buffs() => VanillaContent.EnsureLoaded();
            public static BuffDef EliteCollective, NanoBug;
        }

        public static class Equipment
        {
            static Equipment() => VanillaContent.EnsureLoaded();
            // Parry is read by reflection.
            public static EquipmentDef EliteCollectiveEquipment, Parry;
        }
    }
}
