/*
 * Builds a custom item tier with lunar colours and registers it with R2API, keeping it in a static
 * property so other code can reference it once Register has run.
 */
using RoR2;
using R2API;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    internal static class RelicTier
    {
        /// <summary>
        /// Stays null until Register is called.
        /// </summary>
        internal static ItemTierDef Def { get; private set; }

        internal static void Register()
        {
          
            Def = ScriptableObject.CreateInstance<ItemTierDef>();
            Def.name = "TICK_RelicTier";
            Def.isDroppable = false;
            Def.canRestack = true;
            Def.tier = (ItemTier)1000;
            Def.colorIndex = ColorCatalog.ColorIndex.LunarItem;
            Def.darkColorIndex = ColorCatalog.ColorIndex.LunarItemDark;

            // Register should run only once, since each call creates and adds a new tier
            // definition.
            ContentAddition.AddItemTierDef(Def);
        }
    }

}
