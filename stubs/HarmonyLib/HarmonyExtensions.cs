// Stand-in for Harmony's Harmony.UnpatchSelf, which the Lib.Harmony package in use lacks (global namespace, so every file sees it).
using HarmonyLib;

public static class HarmonyUnpatchSelfExtensions
{
    /// <summary>Removes every patch made with this instance's id.</summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
