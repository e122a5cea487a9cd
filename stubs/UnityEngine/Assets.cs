// Stand-in for the Unity engine, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum MeshTopology
    {
        Triangles = 0
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    // Holds its pixels, so that callers read back what they wrote.
    public class Texture2D : Texture
    {
        private Color32[] m_pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_pixels = new Color32[Math.Max(0, width * height)];
        }

        public TextureFormat format { get; private set; }

        internal override Object CloneObject()
        {
            Texture2D copy = (Texture2D)base.CloneObject();
            copy.m_pixels = (Color32[])m_pixels.Clone();
            return copy;
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the texture.");
            }
            Array.Copy(colors, m_pixels, colors.Length);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                m_pixels[y * width + x] = color;
            }
        }

        // Copies from the active render texture; nothing is rendered here, so that is blank.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture active = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, active != null ? active.Background : Color.clear);
                }
            }
        }

        /// <summary>
        /// Does nothing in this stub, so the pixels stay readable even when makeNoLongerReadable is
        /// true; in Unity that flag frees the CPU copy, and later GetPixels32 calls throw.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public int antiAliasing { get; set; } = 1;

        public RenderTextureFormat format { get; set; }

        // What the last camera render cleared the texture to.
        internal Color Background { get; set; } = Color.clear;

        /// <summary>
        /// Always reports success without allocating anything; in Unity, Create allocates the
        /// texture on the GPU.
        /// </summary>
        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                name = texture != null ? texture.name : ""
            };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }
    }

    // A mesh holding the geometry set on it.
    public class Mesh : Object
    {
        private int[][] m_triangles = new int[0][];

        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];

        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];

        public Bounds bounds { get; set; }

        public bool isReadable { get; set; } = true;

        public int vertexCount
        {
            get { return vertices.Length; }
        }

        public int subMeshCount
        {
            get { return m_triangles.Length; }
            set { Array.Resize(ref m_triangles, value); }
        }

        internal override Object CloneObject()
        {
            Mesh copy = (Mesh)base.CloneObject();
            copy.m_triangles = (int[][])m_triangles.Clone();
            copy.vertices = (Vector3[])vertices.Clone();
            copy.bindposes = (Matrix4x4[])bindposes.Clone();
            copy.boneWeights = (BoneWeight[])boneWeights.Clone();
            return copy;
        }

        public MeshTopology GetTopology(int submesh)
        {
            return MeshTopology.Triangles;
        }

        public int[] GetTriangles(int submesh)
        {
            int[] t = submesh >= 0 && submesh < m_triangles.Length ? m_triangles[submesh] : null;
            return t != null ? (int[])t.Clone() : new int[0];
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public Rendering.LocalKeywordSpace keywordSpace { get; } = new Rendering.LocalKeywordSpace();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // An unknown name gives a new empty shader, cached under that name; Unity returns null
            // for a shader it cannot find.
            if (!s_shaders.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader { name = name };
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!s_propertyIds.TryGetValue(name, out int id))
            {
                // Ids are counters in order of first use (the first name asked gets 1, the second
                // gets 2), not Unity's engine-assigned ids.
                id = s_propertyIds.Count + 1;
                s_propertyIds[name] = id;
            }
            return id;
        }

        internal static string IdToName(int id)
        {
            foreach (KeyValuePair<string, int> pair in s_propertyIds)
            {
                if (pair.Value == id)
                {
                    return pair.Key;
                }
            }
            return "#" + id;
        }
    }

    // Holds the values set on it; a property exists once something set it.
    public class Material : Object
    {
        private Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private Dictionary<string, string> m_tags = new Dictionary<string, string>();
        private HashSet<string> m_keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        internal override Object CloneObject()
        {
            Material copy = (Material)base.CloneObject();
            copy.m_floats = new Dictionary<string, float>();
            copy.m_colors = new Dictionary<string, Color>();
            copy.m_tags = new Dictionary<string, string>();
            copy.m_keywords = new HashSet<string>();
            copy.CopyPropertiesFromMaterial(this);
            return copy;
        }

        private void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (KeyValuePair<string, float> p in mat.m_floats)
            {
                m_floats[p.Key] = p.Value;
            }
            foreach (KeyValuePair<string, Color> p in mat.m_colors)
            {
                m_colors[p.Key] = p.Value;
            }
            foreach (KeyValuePair<string, string> p in mat.m_tags)
            {
                m_tags[p.Key] = p.Value;
            }
            m_keywords.UnionWith(mat.m_keywords);
        }

        public bool HasProperty(string name)
        {
            return m_floats.ContainsKey(name) || m_colors.ContainsKey(name);
        }

        public float GetFloat(string name)
        {
            return m_floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public Color GetColor(string name)
        {
            return m_colors.TryGetValue(name, out Color value) ? value : Color.clear;
        }

        public void SetColor(string name, Color value)
        {
            m_colors[name] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            SetColor(Shader.IdToName(nameID), value);
        }

        public void EnableKeyword(string keyword)
        {
            m_keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_keywords.Remove(keyword);
        }

        public void SetKeyword(in Rendering.LocalKeyword keyword, bool value)
        {
            if (value)
            {
                EnableKeyword(keyword.name);
            }
            else
            {
                DisableKeyword(keyword.name);
            }
        }

        public void SetOverrideTag(string tag, string val)
        {
            m_tags[tag] = val;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value)
        {
            m_colors[nameID] = value;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void Clear()
        {
            m_colors.Clear();
        }

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.Clear();
            foreach (KeyValuePair<int, Color> p in m_colors)
            {
                other.m_colors[p.Key] = p.Value;
            }
        }
    }

    public class Font : Object
    {
        public Material material { get; set; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }

    // The art is missing: the placeholder bundle file is a plain list of asset paths, one a line (empty file: no assets); LoadAsset answers blank objects named after the asset.
    public class AssetBundle : Object
    {
        private readonly List<string> m_names = new List<string>();
        private readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromStream(Stream stream, uint crc, uint managedReadBufferSize)
        {
            // crc and managedReadBufferSize are ignored, so no checksum is tested; in Unity the
            // load fails when a non-zero crc does not match.
            return LoadFromStream(stream);
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle { name = "bundle" };
            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        bundle.m_names.Add(line.Trim());
                    }
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public Object LoadAsset(string name, Type type)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string key = type.FullName + ":" + name;
            if (m_loaded.TryGetValue(key, out Object existing) && existing != null)
            {
                return existing;
            }
            // Any non-empty name gives an object, even a name that GetAllAssetNames does not list;
            // Unity returns null for an asset that is not in the bundle.
            string assetName = Path.GetFileNameWithoutExtension(name);
            Object asset;
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                asset = new GameObject(assetName) { m_isAsset = true };
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                asset = new GameObject(assetName) { m_isAsset = true }.AddComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
            }
            else if (type == typeof(Texture2D))
            {
                asset = new Texture2D(2, 2);
            }
            else if (type == typeof(Sprite))
            {
                asset = Sprite.Create(new Texture2D(2, 2) { name = assetName }, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(Material))
            {
                asset = new Material(Shader.Find("Standard"));
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            asset.name = assetName;
            m_loaded[key] = asset;
            return asset;
        }

        public string[] GetAllAssetNames()
        {
            // Paths come back as they are written in the file; Unity lists a bundle's asset names
            // in lower case.
            return m_names.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_loaded.Values)
                {
                    Object.DestroyImmediate(asset);
                }
            }
            m_loaded.Clear();
            DestroyNow();
        }
    }
}
