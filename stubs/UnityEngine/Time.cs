// Stand-in for Unity's Time: the clock that HostStandIn.Host.Tick advances.
namespace UnityEngine
{
    /// <summary>
    /// The step sizes start at Host.FrameTime, and every other value starts at zero until code in
    /// this assembly sets it.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedUnscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float deltaTime { get; internal set; } = HostStandIn.Host.FrameTime;
        public static float unscaledDeltaTime { get; internal set; } = HostStandIn.Host.FrameTime;
        public static float fixedDeltaTime { get; set; } = HostStandIn.Host.FrameTime;
        public static int frameCount { get; internal set; }
    }
}
