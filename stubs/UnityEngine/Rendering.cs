// Stand-in for the Unity engine: renderers, materials, textures, meshes, lights, particles and text assets (they keep what is set and draw nothing).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Material : Object
    {
        // A blank shader: it answers the properties set on it and the common ones the game probes.
        static readonly string[] common = { "_Color", "_MainTex", "_TintColor", "_BumpMap", "_ReflectColor", "_BumpAmt", "_Cutoff", "_Emission" };
        internal Dictionary<string, object> props = new();
        internal int ownerId; // the renderer this per-renderer copy belongs to

        /// <summary>
        /// Unity has no public parameterless Material constructor and needs a shader or a material
        /// to copy; here this gives a material with no properties set.
        /// </summary>
        public Material() { }
        /// <summary>
        /// Unity's copy constructor is public; here only this assembly can copy a material, as the
        /// renderer does for its own copies.
        /// </summary>
        internal Material(Material source)
        {
            name = source.name + " (Instance)";
            props = new Dictionary<string, object>(source.props);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string propertyName) => props.ContainsKey(propertyName) || Array.IndexOf(common, propertyName) >= 0;
        public Color GetColor(string propertyName) => props.TryGetValue(propertyName, out var v) && v is Color c ? c : Color.white;
        public void SetColor(string propertyName, Color color) => props[propertyName] = color;
        public float GetFloat(string propertyName) => props.TryGetValue(propertyName, out var v) && v is float f ? f : 0f;
        public void SetFloat(string propertyName, float value) => props[propertyName] = value;
        public Texture GetTexture(string propertyName) => props.TryGetValue(propertyName, out var v) ? v as Texture : null;
        public void SetTexture(string propertyName, Texture texture) => props[propertyName] = texture;
        public void SetTextureOffset(string propertyName, Vector2 offset) => props[propertyName + " offset"] = offset;
        public void SetTextureScale(string propertyName, Vector2 scale) => props[propertyName + " scale"] = scale;
    }

    public class Texture : Object
    {
        int w, h;
        public int width { get => w; set => w = value; }
        public int height { get => h; set => h = value; }
    }

    public class Texture2D : Texture
    {
        readonly int pw, ph;
        readonly Color[] pixels;

        // A blank texture is clear black until pixels are set.
        public Texture2D(int width, int height)
        {
            this.width = pw = Math.Max(width, 0);
            this.height = ph = Math.Max(height, 0);
            pixels = new Color[pw * ph];
        }

        // Coordinates outside the texture wrap around (repeat mode).
        int Index(int x, int y) => ((y % ph + ph) % ph) * pw + (x % pw + pw) % pw;

        public Color GetPixel(int x, int y) => pixels.Length == 0 ? new Color(0, 0, 0, 0) : pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) { if (pixels.Length > 0) pixels[Index(x, y)] = color; }
        /// <summary>
        /// Apply does nothing here, since the pixel array is read directly; in Unity it uploads the
        /// changed pixels to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public class Cubemap : Texture { }

    public class RenderTexture : Texture { }

    public class MovieTexture : Texture
    {
        // Host: the movie's length in seconds (a blank placeholder has none).
        public float duration;
        bool playing;
        float start;

        public bool isPlaying => playing && Time.time < start + duration;
        public void Play() { playing = true; start = Time.time; }
        public void Stop() => playing = false;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        Vector2[] uvs = new Vector2[0];
        Vector4[] tans = new Vector4[0];
        internal Bounds bounds;
        internal bool hasBounds;
        internal int ownerId; // the MeshFilter this per-filter copy belongs to

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }
        /// <summary>
        /// Any index list is stored here, unlike Unity, which rejects triangles that point past the
        /// vertex array.
        /// </summary>
        public int[] triangles { get => (int[])tris.Clone(); set => tris = value != null ? (int[])value.Clone() : new int[0]; }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public Vector4[] tangents { get => (Vector4[])tans.Clone(); set => tans = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }

        public void RecalculateBounds()
        {
            hasBounds = verts.Length > 0;
            if (!hasBounds) { bounds = default; return; }
            bounds = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) bounds.Encapsulate(v);
        }

        /// <summary>
        /// This stub keeps no normals, so nothing is computed, unlike Unity, which builds them from
        /// the triangles.
        /// </summary>
        public void RecalculateNormals() { }

        internal Mesh Copy(int owner) => new Mesh
        {
            name = name + " Instance", verts = verts, tris = tris, uvs = uvs, tans = tans, bounds = bounds, hasBounds = hasBounds, ownerId = owner
        };
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // The first read gives this filter its own copy of the shared mesh (or a new empty mesh).
        public Mesh mesh
        {
            get
            {
                var m = sharedMesh;
                if (m == null) sharedMesh = new Mesh { ownerId = GetInstanceID() };
                else if (m.ownerId != GetInstanceID()) sharedMesh = m.Copy(GetInstanceID());
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool on = true;

        public bool enabled { get => on; set => on = value; }

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { var a = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1]; a[0] = value; mats = a; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = value != null ? (Material[])value.Clone() : new Material[0];
        }

        // Reading material(s) gives this renderer its own copies, as the engine does; a renderer
        // without materials gets a blank one.
        public Material material
        {
            get
            {
                if (mats.Length == 0 || mats[0] == null) sharedMaterial = new Material { ownerId = GetInstanceID() };
                return Own(0);
            }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++) Own(i);
                return (Material[])mats.Clone();
            }
            set => sharedMaterials = value;
        }

        Material Own(int i)
        {
            var m = mats[i];
            if (m == null || m.ownerId == GetInstanceID()) return m;
            var a = (Material[])mats.Clone();
            a[i] = new Material(m) { ownerId = GetInstanceID() };
            mats = a;
            return a[i];
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[2];
        internal Color startColor = Color.white, endColor = Color.white;

        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0) return;
            var a = (Vector3[])positions.Clone();
            // An index past the end grows the list here; Unity keeps the count set by
            // SetVertexCount and reports such an index as out of bounds.
            if (index >= a.Length) Array.Resize(ref a, index + 1);
            a[index] = position;
            positions = a;
        }
    }

    public struct Particle
    {
        public Vector3 position { get; set; }
        public Vector3 velocity { get; set; }
        public float energy { get; set; }
    }

    public class ParticleEmitter : Component
    {
        Particle[] parts = new Particle[0];
        float aged;
        bool on = true;

        public bool enabled { get => on; set => on = value; }
        /// <summary>
        /// Setting emit starts nothing here; particles appear only through Emit. Unity's legacy
        /// emitter emits on its own each frame while emit is true, and its plain Emit makes a
        /// random count between minEmission and maxEmission.
        /// </summary>
        public bool emit { get; set; } = true;
        public Vector3 localVelocity { get; set; }
        public Vector3 worldVelocity { get; set; }
        public float minEnergy { get; set; } = 3f;
        public float maxEnergy { get; set; } = 3f;

        // Particles move and lose energy with time; those with none left are dropped.
        public Particle[] particles
        {
            get { Age(); return (Particle[])parts.Clone(); }
            set { Age(); parts = Array.FindAll(value ?? new Particle[0], p => p.energy > 0); }
        }

        // Emits one particle at the emitter with its world and local velocity.
        public void Emit()
        {
            Age();
            var t = transform;
            var p = new Particle
            {
                position = t.position,
                velocity = worldVelocity + t.TransformDirection(localVelocity),
                energy = Random.Range(Math.Min(minEnergy, maxEnergy), Math.Max(minEnergy, maxEnergy))
            };
            var a = new Particle[parts.Length + 1];
            parts.CopyTo(a, 0);
            a[parts.Length] = p;
            parts = a;
        }

        void Age()
        {
            float dt = Time.time - aged;
            aged = Time.time;
            if (dt <= 0 || parts.Length == 0) return;
            var a = new List<Particle>(parts.Length);
            foreach (var p in parts)
            {
                if (p.energy - dt <= 0) continue;
                a.Add(new Particle { position = p.position + p.velocity * dt, velocity = p.velocity, energy = p.energy - dt });
            }
            parts = a.ToArray();
        }
    }

    public class ParticleRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TextAsset : Object
    {
        readonly string content;

        // Host: a text asset holding this text.
        public TextAsset(string text) { content = text ?? ""; }

        public string text => content;
        public byte[] bytes => Encoding.UTF8.GetBytes(content);
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
