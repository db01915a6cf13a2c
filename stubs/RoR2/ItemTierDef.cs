// Stand-in for the game's ItemTierDef: a tier's settings, held as plain fields.
using UnityEngine;

namespace RoR2
{
    public class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
        public bool isDroppable = true;
        public bool canRestack = true;
        public ColorCatalog.ColorIndex colorIndex;
        public ColorCatalog.ColorIndex darkColorIndex;
    }
}
