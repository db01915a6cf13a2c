// Stand-in for R2API's ContentAddition: registers a mod's content with the game's catalogs (or keeps it here where the game has no catalog for it).
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;

namespace R2API
{
    public static class ContentAddition
    {
        internal static readonly List<System.Type> EntityStates = new List<System.Type>();
        internal static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        internal static readonly List<ItemTierDef> ItemTierDefs = new List<ItemTierDef>();

        /// <summary>Adds the state type; wasAdded is false when it was already added.</summary>
        public static SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !EntityStates.Contains(typeof(T));
            if (wasAdded) EntityStates.Add(typeof(T));
            return new SerializableEntityStateType(typeof(T));
        }

        /// <summary>False for a null or already added def.</summary>
        public static bool AddSkillDef(SkillDef skillDef)
        {
            if (!skillDef || SkillDefs.Contains(skillDef)) return false;
            SkillDefs.Add(skillDef);
            return true;
        }

        /// <summary>Registers the buff with BuffCatalog, which gives it its index.</summary>
        public static bool AddBuffDef(BuffDef buffDef) => buffDef && BuffCatalog.Register(buffDef) != BuffIndex.None;

        /// <summary>False for a null or already added def.</summary>
        public static bool AddItemTierDef(ItemTierDef itemTierDef)
        {
            if (!itemTierDef || ItemTierDefs.Contains(itemTierDef)) return false;
            ItemTierDefs.Add(itemTierDef);
            return true;
        }
    }
}
