// Stand-in for the game's ColorCatalog: the named color slots that tiers point at.
namespace RoR2
{
    public static class ColorCatalog
    {
        public enum ColorIndex { LunarItem, LunarItemDark }
    }
}
