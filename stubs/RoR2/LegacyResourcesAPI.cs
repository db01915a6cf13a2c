// Stand-in for the game's LegacyResourcesAPI: loading by resource path gives the blank asset store's asset for that path.
namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => (T)HostStandIn.BlankAssets.Get(typeof(T), path);
    }
}
