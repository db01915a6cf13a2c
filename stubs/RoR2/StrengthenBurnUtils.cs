// Stand-in for the game's StrengthenBurnUtils: the item rule that upgrades a burn by the attacker's inventory (a vanilla item rule, not rebuilt).
namespace RoR2
{
    public static class StrengthenBurnUtils
    {
        /// <summary>Vanilla item rule, not rebuilt: the burn is left as it is.</summary>
        public static void CheckDotForUpgrade(Inventory inventory, ref InflictDotInfo dotInfo) { }
    }
}
