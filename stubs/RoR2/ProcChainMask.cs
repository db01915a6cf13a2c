// Stand-in for the game's proc kinds (RoR2.ProcType) and the mask of procs already in a chain (RoR2.ProcChainMask).
namespace RoR2
{
    /// <summary>The proc kinds that the mod names, in code or by name.</summary>
    public enum ProcType
    {
        Behemoth,
        Missile,
        ChainLightning,
        LightningStrike,
        LightningStrikeOnHit,
        IceRing,
        ElementalRings,
        ElementalRingVoid,
        Razorwire,
        Thorns,
        LoaderLightning,
        FireballsOnHit,
        BounceNearby,
        PlasmaCore,
        NovaOnHeal,
        Icicle,
        StickyBomb,
        SureProc,
        Count
    }

    /// <summary>One bit per ProcType: the procs that already happened in a chain of hits.</summary>
    public struct ProcChainMask
    {
        public ulong mask;

        public void AddProc(ProcType procType) => mask |= 1ul << (int)procType;
        public bool HasProc(ProcType procType) => (mask & (1ul << (int)procType)) != 0;
    }
}
