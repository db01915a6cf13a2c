// Stand-in for Unity's rendering components and assets (Renderer family, Material, Mesh, Light); nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>A shader with its settings; the stand-in draws nothing, so it holds only its name.</summary>
    public class Material : Object
    {
        internal Material() { }
    }

    /// <summary>Vertex data; nothing is drawn, so it holds only its name.</summary>
    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Draws an object; it has its own enabled flag (it is not a Behaviour). Nothing is drawn.</summary>
    public class Renderer : Component
    {
        private Material[] materials = Array.Empty<Material>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new[] { value };
                else { materials = (Material[])materials.Clone(); materials[0] = value; }
            }
        }

        /// <summary>A copy of the slots; setting replaces them.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A light source; nothing is lit.</summary>
    public sealed class Light : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
