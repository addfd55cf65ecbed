// Stand-in for UnityEngine's renderers, materials, sprites, textures and particle systems (engine not available here): they hold values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        /// <summary>
        /// Never set in this stub, so it stays an empty rect at the origin; in Unity it is the
        /// sprite's area on its texture.
        /// </summary>
        public Rect rect { get; private set; }
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// IDs here count up from 1 in the order names are first asked for, so their numbers differ
        /// from Unity's; only comparing IDs from the same run holds in both.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public Texture mainTexture;
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        /// <summary>
        /// A property never set gives 0 here, as no shader is attached; Unity returns the value the
        /// material's shader gives it, such as its default.
        /// </summary>
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float v) ? v : 0;
    }

    public class Renderer : Component
    {
        Material _material;
        public bool enabled = true;
        public int sortingOrder;
        // Each renderer owns its material instance, made on first use as Unity does.
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float widthMultiplier = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public bool emitting = true;
    }

    public class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class ParticleSystem : Component
    {
        MinMaxGradient startColor;
        MinMaxCurve startLifetime = 5;
        float noiseStrengthX = 1, noiseStrengthY = 1;
        readonly List<Burst> bursts = new List<Burst>();

        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Emit(int count) { } // emitted particles are only drawn: nothing to hold

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public NoiseModule noise => new NoiseModule(this);

        // Modules are handles to their system, as in Unity: setting a copy's property changes the system.
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public void SetBurst(int index, Burst burst)
            {
                while (ps.bursts.Count <= index) ps.bursts.Add(default);
                ps.bursts[index] = burst;
            }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem ps;
            internal NoiseModule(ParticleSystem ps) { this.ps = ps; }
            public float strengthXMultiplier { get => ps.noiseStrengthX; set => ps.noiseStrengthX = value; }
            public float strengthYMultiplier { get => ps.noiseStrengthY; set => ps.noiseStrengthY = value; }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Gradient gradient;
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; }
        }
    }
}
