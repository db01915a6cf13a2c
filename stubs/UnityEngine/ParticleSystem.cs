// Stand-in for Unity's ParticleSystem and the module structs the mod sets: settings are kept and play state follows Play/Stop; no particles are simulated.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10,
        SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16,
        Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20,
    }

    public sealed class ParticleSystem : Component
    {
        // Settings live in value fields, so Instantiate copies them and the copy's modules are its own.
        private const float Duration = 5f; // Unity's default length of a system
        private bool loop = true, emissionEnabled = true;
        private ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        private ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        private bool playing;
        private float playStart;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        /// <summary>Playing until stopped; a system that does not loop stops after its duration.</summary>
        public bool isPlaying => playing && (loop || Time.time - playStart < Duration);

        /// <summary>A system plays on awake (Unity's default): it starts when its object first becomes active.</summary>
        private void Awake() => Begin(this);

        private static void Begin(ParticleSystem ps)
        {
            if (!ps.isPlaying) ps.playStart = Time.time;
            ps.playing = true;
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) Begin(ps);
        }

        /// <summary>Stops emitting; the stand-in keeps no live particles, so either behaviour ends the play at once.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false;
        }

        /// <summary>Removes live particles; the stand-in keeps none, so there is nothing to remove.</summary>
        public void Clear(bool withChildren) { }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public bool loop { get => system.loop; set => system.loop = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => system.simulationSpace; set => system.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public ParticleSystemShapeType shapeType { get => system.shapeType; set => system.shapeType = value; }
        }
    }
}
