// Stand-in for the Unity engine (UnityEngine): assets (shaders, textures, sprites, fonts, text) and plain components.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        Shader() { }
        /// <summary>
        /// In this stub any non-null name gives a shader, created and cached on first use. Unity
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (known)
            {
                if (!known.TryGetValue(name, out var s)) known[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        /// <summary>
        /// This stub copies only shader, color and name, not texture offsets or scales, while
        /// Unity's copy constructor copies all properties.
        /// </summary>
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>(), scales = new Dictionary<string, Vector2>();
        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
        public Vector2 GetTextureOffset(string name) { return offsets.TryGetValue(name, out var v) ? v : Vector2.zero; }
        public Vector2 GetTextureScale(string name) { return scales.TryGetValue(name, out var v) ? v : Vector2.one; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
        public byte[] bytes { get { return data; } }
        public string text { get { return EngineHost.DecodeText(data); } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from a PNG or JPEG header; other data leaves the texture as it is.
        public bool LoadImage(byte[] data)
        {
            // This stub sets only the size and keeps no pixels, whereas Unity decodes the image
            // into the texture.
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = Be32(data, 16);
                height = Be32(data, 20);
                return true;
            }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF) { i++; continue; }
                int m = data[i + 1];
                if (m == 0xFF || m == 0x01 || (m >= 0xD0 && m <= 0xD8)) { i += m == 0xFF ? 1 : 2; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return true;
                }
                i += 2 + ((data[i + 2] << 8) | data[i + 3]);
            }
            return false;
        }
        static int Be32(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }
    }

    public class Sprite : Object
    {
        Sprite() { }
        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // pixelsPerUnit is ignored and not stored here, unlike Unity, where the sprite keeps
            // it.
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// This stub returns the position unchanged, while Unity projects it through the camera
        /// into screen pixels.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        float a = 1;
        public float alpha { get { return a; } set { a = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
        public Material material
        {
            // This stub returns the shared material itself and creates a default only when none is
            // set. Unity instead gives this renderer its own copy of the shared material.
            get { return sharedMaterial ?? (sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" }); }
            set { sharedMaterial = value; }
        }
        /// <summary>
        /// This stub hands out the shared array itself, where Unity returns per-renderer copies.
        /// </summary>
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
    }

    public class ParticleSystemRenderer : Renderer { }

    // A played system is alive for `duration` seconds (or while looping) of real time times simulationSpeed.
    public class ParticleSystem : Component
    {
        float playedAt;
        bool playing, wasActive;
        internal MinMaxCurve startSize = 1f;
        internal float simulationSpeed = 1f;

        public float duration { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return playing && (loop || (Time.time - playedAt) * simulationSpeed < duration); } }
        public bool isStopped { get { return !isPlaying; } }
        public bool IsAlive(bool withChildren = true)
        {
            if (isPlaying) return true;
            if (withChildren) foreach (var ps in Children()) if (ps.isPlaying) return true;
            return false;
        }
        public void Play(bool withChildren = true)
        {
            foreach (var ps in withChildren ? Children() : new[] { this }) { ps.playing = true; ps.playedAt = Time.time; }
        }
        public void Stop(bool withChildren = true)
        {
            foreach (var ps in withChildren ? Children() : new[] { this }) ps.playing = false;
        }
        ParticleSystem[] Children() { return go.GetComponentsInChildren<ParticleSystem>(true); }

        internal override void OnActiveChanged(bool active)
        {
            if (active == wasActive) return;
            wasActive = active;
            if (!active) playing = false;
            else if (playOnAwake) { playing = true; playedAt = Time.time; }
        }
        internal override void ResetCopy(GameObject owner) { base.ResetCopy(owner); playing = wasActive = false; }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
            public float simulationSpeed { get { return ps.simulationSpeed; } set { ps.simulationSpeed = value; } }
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            // As in Unity, the single constant shares its value with constantMax.
            public float constant { get { return constantMax; } set { constantMax = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
    }
}
