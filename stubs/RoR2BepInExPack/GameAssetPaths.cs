// Stand-in for RoR2BepInExPack's GameAssetPaths asset keys (current and per game version): each constant is the string of its own name.
namespace RoR2BepInExPack
{
    public static class GameAssetPaths
    {
        public static class RoR2_Base_Icicle
        {
            public const string IcicleAura_prefab = "IcicleAura_prefab";
        }

        public static class Version_1_39_0
        {
            public static class RoR2_DLC3_Drones
            {
                public const string LaserDiscOrbEffect_prefab = "LaserDiscOrbEffect_prefab";
            }
            public static class RoR2_DLC3_VultureHunter
            {
                public const string VultureHunterMaster_prefab = "VultureHunterMaster_prefab";
            }
            public static class RoR2_DLC3_WorkerUnit
            {
                public const string WorkerUnitMaster_prefab = "WorkerUnitMaster_prefab";
            }
        }
    }
}
