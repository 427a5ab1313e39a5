// Stand-in for Unity's UnityEngine.Shader and UnityEngine.Material (property values kept per property id; the
// plain renderer runs no shader).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        Shader()
        {
        }

        public int renderQueue { get; private set; } = 2000;

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id))
                {
                    id = s_ids.Count + 1;
                    s_ids[name] = id;
                }
                return id;
            }
        }

        internal static Shader Create(string name)
        {
            // The queue is guessed from the name, while Unity reads it from the shader's Queue
            // tag.
            return new Shader { name = name, renderQueue = name.Contains("Transparent") ? 3000 : 2000 };
        }

        // Every shader name is known to the plain renderer; the same name gives the same Shader.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_shaders)
            {
                // An unknown name still gives a Shader here, while Unity's Shader.Find returns
                // null for a shader it cannot find.
                if (!s_shaders.TryGetValue(name, out var shader) || shader == null)
                {
                    shader = Create(name);
                    s_shaders[name] = shader;
                }
                return shader;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();
        readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
        readonly Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
        int queue = -1;

        static readonly int MainTex = Shader.PropertyToID("_MainTex");
        static readonly int ColorId = Shader.PropertyToID("_Color");

        public Material(Shader shader)
        {
            if (shader == null)
            {
                throw new ArgumentNullException(nameof(shader), "Creating material with null shader");
            }
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get { return queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; }
            set { queue = value; }
        }

        public Color color { get { return GetColor(ColorId); } set { SetColor(ColorId, value); } }
        public Texture mainTexture { get { return GetTexture(MainTex); } set { SetTexture(MainTex, value); } }

        T Get<T>(int id, T fallback)
        {
            return props.TryGetValue(id, out var v) && v is T t ? t : fallback;
        }

        public void SetFloat(int nameID, float value) { props[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { return props.TryGetValue(nameID, out var v) ? v is int i ? i : v is float f ? f : 0f : 0f; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public void SetInt(int nameID, int value) { props[nameID] = (float)value; }
        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }

        public void SetColor(int nameID, Color value) { props[nameID] = value; }
        public Color GetColor(int nameID) { return Get(nameID, Color.white); }


        public void SetTexture(int nameID, Texture value) { props[nameID] = value; }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

        public void SetTextureOffset(int nameID, Vector2 value) { offsets[nameID] = value; }
        public Vector2 GetTextureOffset(int nameID) { return offsets.TryGetValue(nameID, out var v) ? v : Vector2.zero; }

        public void SetTextureScale(int nameID, Vector2 value) { scales[nameID] = value; }
        public Vector2 GetTextureScale(int nameID) { return scales.TryGetValue(nameID, out var v) ? v : Vector2.one; }

        // The plain renderer has no passes to activate; drawing after this is a no-op.
        public bool SetPass(int pass) { return pass == 0; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var kv in mat.props) props[kv.Key] = kv.Value;
            foreach (var kv in mat.offsets) offsets[kv.Key] = kv.Value;
            foreach (var kv in mat.scales) scales[kv.Key] = kv.Value;
            queue = mat.queue;
        }
    }
}
