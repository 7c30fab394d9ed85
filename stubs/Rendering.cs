// Stand-in for UnityEngine's rendering side (Renderer, SkinnedMeshRenderer, Mesh, Material, Texture, RenderTexture,
// Sprite, Animator, Canvas, CanvasGroup): nothing is drawn; the state that scripts set is kept for the host to read.
// The public constructors and setters of assets are there for the host to make blank placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Behaviour
    {
        /// <summary>
        /// This stub returns the stored material as is, unlike Unity, whose getter first gives the
        /// renderer its own copy of a shared material.
        /// </summary>
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float w) ? w : 0f;
    }

    public class Mesh : Object
    {
        public int blendShapeCount { get; set; }
    }

    public class Material : Object
    {
        public readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { name = $"RenderTexture {width}x{height}"; }

        /// <summary>
        /// Always true here, and Release frees nothing; Unity allocates and frees GPU memory.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture texture { get; set; }
    }

    public class Animator : Behaviour
    {
        public string lastTrigger { get; private set; }
        public string stateName { get; private set; }

        public void SetTrigger(string name) => lastTrigger = name;
        public void Play(string stateName) => this.stateName = stateName;
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
