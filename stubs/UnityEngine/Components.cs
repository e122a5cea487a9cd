// Stand-in for the Unity engine, written from this plug-in's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public class Collider : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool isTrigger { get; set; }

        // The collider's shape in its local space (centre, size), before scale.
        internal virtual Bounds LocalShape()
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalShape();
                Vector3 scale = transform.lossyScale;
                Vector3 absScale = new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z));
                // Only the scale changes the size, and rotation is ignored. A 1×1×2 box turned 90°
                // about y keeps its extent of 2 on z here, while Unity's bounds would put that
                // extent along x.
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, absScale));
            }
        }

        /// <summary>
        /// Tests the ray against the axis-aligned bounds box, so spheres and capsules are also hit
        /// at their box corners; Unity tests the collider's true shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!Physics.IntersectRay(bounds, ray, out float distance, out Vector3 normal) || distance > maxDistance)
            {
                return false;
            }
            hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalShape()
        {
            return new Bounds(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override Bounds LocalShape()
        {
            return new Bounds(center, Vector3.one * radius * 2f);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // 0, 1, 2: the capsule's axis is x, y or z.
        public int direction { get; set; } = 1;

        internal override Bounds LocalShape()
        {
            Vector3 size = Vector3.one * radius * 2f;
            size[direction] = Math.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public bool convex { get; set; }

        public LayerMask includeLayers { get; set; }

        internal override Bounds LocalShape()
        {
            return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class Collision
    {
        public Collider collider { get; set; }

        public GameObject gameObject
        {
            get { return collider != null ? collider.gameObject : null; }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// Moves the transform at once; Unity applies MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }
    }

    // No physics world runs here: queries test the axis-aligned bounds of the live, enabled colliders.
    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();

        internal static bool IntersectRay(Bounds b, Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axisHit = 0;
            float sign = -1f;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i];
                float d = ray.direction[i];
                float lo = b.min[i];
                float hi = b.max[i];
                if (Math.Abs(d) < 1E-08f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axisHit = i;
                    sign = s;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMax < 0f)
            {
                return false;
            }
            distance = Math.Max(0f, tMin);
            normal = Vector3.zero;
            normal[axisHit] = sign;
            return true;
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (c.isTrigger && query == QueryTriggerInteraction.Ignore)
                {
                    continue;
                }
                yield return c;
            }
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c.Raycast(ray, out RaycastHit hit, maxDistance))
                {
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] hits = RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
            int count = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] hits = RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out RaycastHit _, d.magnitude, layerMask);
        }

        private static Collider[] Overlapping(Bounds area, int layerMask, QueryTriggerInteraction query)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, query))
            {
                if (c.bounds.Intersects(area))
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        private static int Fill(Collider[] found, Collider[] results)
        {
            int count = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, count);
            return count;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The sphere is tested as the cube around it. With radius 1 at the origin, a collider
            // whose bounds touch (0.9, 0.9, 0.9) counts, though that point lies about 1.56 from
            // the centre and Unity would leave it out.
            return Overlapping(new Bounds(position, Vector3.one * radius * 2f), layerMask, queryTriggerInteraction);
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // orientation is ignored, so a rotated box is tested unrotated; Unity rotates the box.
            return Overlapping(new Bounds(center, halfExtents * 2f), layerMask, queryTriggerInteraction);
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Fill(OverlapBox(center, halfExtents, orientation, mask, queryTriggerInteraction), results);
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The capsule is tested as the box that spans both end spheres.
            Bounds area = new Bounds(point0, Vector3.one * radius * 2f);
            area.Encapsulate(new Bounds(point1, Vector3.one * radius * 2f));
            return Fill(Overlapping(area, layerMask, queryTriggerInteraction), results);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore)
            {
                s_ignored.Add((collider1, collider2));
            }
            else
            {
                s_ignored.Remove((collider1, collider2));
            }
        }
    }

    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        private Dictionary<int, MaterialPropertyBlock> m_blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;

        public Bounds bounds
        {
            // A zero-size box at the transform position; Unity gives the world box around what the
            // renderer draws.
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                {
                    m_materials = new Material[1];
                }
                m_materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // The engine gives each renderer its own copies on first access of material(s).
        public Material material
        {
            get
            {
                Material[] mats = materials;
                return mats.Length > 0 ? mats[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                {
                    // A material counts as already instanced when its name ends with "
                    // (Instance)", so a shared material named that way is never copied. Unity does
                    // not decide this by name.
                    if (m_materials[i] != null && !m_materials[i].name.EndsWith(" (Instance)"))
                    {
                        Material copy = new Material(m_materials[i]);
                        copy.name = m_materials[i].name + " (Instance)";
                        m_materials[i] = copy;
                    }
                }
                return (Material[])m_materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(m_materials);
        }

        // One block per material index.
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (m_blocks.TryGetValue(materialIndex, out MaterialPropertyBlock block))
            {
                block.CopyTo(properties);
            }
            else
            {
                properties.Clear();
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null)
            {
                m_blocks.Remove(materialIndex);
                return;
            }
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            properties.CopyTo(block);
            m_blocks[materialIndex] = block;
        }

        internal override Object CloneObject()
        {
            Renderer copy = (Renderer)base.CloneObject();
            copy.m_materials = (Material[])m_materials.Clone();
            copy.m_blocks = new Dictionary<int, MaterialPropertyBlock>();
            foreach (KeyValuePair<int, MaterialPropertyBlock> pair in m_blocks)
            {
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                pair.Value.CopyTo(block);
                copy.m_blocks[pair.Key] = block;
            }
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform rootBone { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6
    }

    public class ParticleSystemForceField : Behaviour
    {
        public float endRange { get; set; }
    }

    public class ParticleSystem : Component
    {
        private MinMaxGradient m_startColor = new MinMaxGradient(Color.white);

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                colorMin = color;
                colorMax = color;
                gradient = null;
                gradientMin = null;
                gradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
                : this(max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient)
                : this(Color.white)
            {
                mode = ParticleSystemGradientMode.Gradient;
                this.gradient = gradient;
                gradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max)
                : this(Color.white)
            {
                mode = ParticleSystemGradientMode.TwoGradients;
                gradientMin = min;
                gradientMax = max;
                gradient = max;
            }

            public ParticleSystemGradientMode mode { get; set; }

            public Color color { get; set; }

            public Color colorMin { get; set; }

            public Color colorMax { get; set; }

            public Gradient gradient { get; set; }

            public Gradient gradientMin { get; set; }

            public Gradient gradientMax { get; set; }
        }

        // A view on the system's settings, as in the engine: setting through it changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public MinMaxGradient startColor
            {
                get { return m_system.m_startColor; }
                set { m_system.m_startColor = value; }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_system;

            internal ShapeModule(ParticleSystem system)
            {
                m_system = system;
            }

            public ParticleSystemShapeType shapeType
            {
                get { return m_system.m_shapeType; }
                set { m_system.m_shapeType = value; }
            }

            public Mesh mesh
            {
                get { return m_system.m_shapeMesh; }
                set { m_system.m_shapeMesh = value; }
            }

            public bool enabled
            {
                get { return m_system.m_shapeEnabled; }
                set { m_system.m_shapeEnabled = value; }
            }

            public float radius
            {
                get { return m_system.m_shapeRadius; }
                set { m_system.m_shapeRadius = value; }
            }
        }

        private ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
        private Mesh m_shapeMesh;
        private bool m_shapeEnabled = true;
        private float m_shapeRadius = 1f;

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public RenderTexture targetTexture { get; set; }

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public int cullingMask { get; set; } = -1;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// The field of view is fixed at 60 degrees, Unity's default; unlike Unity, no fieldOfView
        /// property exists to change it.
        /// </summary>
        private const float fieldOfView = 60f;

        public float aspect
        {
            get
            {
                return targetTexture != null && targetTexture.height > 0
                    ? (float)targetTexture.width / targetTexture.height
                    : (float)Screen.width / Screen.height;
            }
        }

        private Vector2 PixelSize()
        {
            return targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        }

        // Nothing is drawn here: the target is cleared to the background colour.
        public void Render()
        {
            if (targetTexture != null)
            {
                targetTexture.Background = clearFlags == CameraClearFlags.SolidColor ? backgroundColor : Color.clear;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographic)
            {
                return new Vector3(local.x / (orthographicSize * 2f * aspect) + 0.5f, local.y / (orthographicSize * 2f) + 0.5f, local.z);
            }
            float halfHeight = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float z = local.z != 0f ? local.z : 1E-05f;
            return new Vector3(local.x / (z * halfHeight * aspect) * 0.5f + 0.5f, local.y / (z * halfHeight) * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Vector2 size = PixelSize();
            return new Vector3(v.x * size.x, v.y * size.y, v.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector2 size = PixelSize();
            float vx = size.x > 0f ? pos.x / size.x - 0.5f : 0f;
            float vy = size.y > 0f ? pos.y / size.y - 0.5f : 0f;
            if (orthographic)
            {
                Vector3 origin = transform.position + transform.rotation * new Vector3(vx * orthographicSize * 2f * aspect, vy * orthographicSize * 2f, 0f);
                return new Ray(origin, transform.forward);
            }
            float halfHeight = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            Vector3 dir = new Vector3(vx * 2f * halfHeight * aspect, vy * 2f * halfHeight, 1f);
            return new Ray(transform.position, transform.rotation * dir);
        }
    }

    public struct ClothSkinningCoefficient
    {
        public float maxDistance;
    }

    public class Cloth : Component
    {
        public bool enabled { get; set; } = true;

        public ClothSkinningCoefficient[] coefficients { get; set; } = new ClothSkinningCoefficient[0];

        public Vector3[] vertices { get; set; } = new Vector3[0];
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public int cullingMask { get; set; } = -1;
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
    }

    // No animator controller is loaded here (the art is missing), so it has no states; parameters are stored.
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();

        public static int StringToHash(string name)
        {
            // Shares Shader's counter, so hashes are small numbers in order of first use and equal
            // PropertyToID for the same name; Unity's StringToHash is a hash of the string.
            return Shader.PropertyToID(name);
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return default(AnimatorStateInfo);
        }

        public void SetBool(string name, bool value)
        {
            m_bools[StringToHash(name)] = value;
        }

        public void SetFloat(string name, float value)
        {
            m_floats[StringToHash(name)] = value;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera
    }

    public class Canvas : Behaviour
    {
        internal override bool NeedsRectTransform
        {
            get { return true; }
        }

        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public float planeDistance { get; set; } = 100f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
    }

    public static class RectTransformUtility
    {
        private static Vector2 ToLocal(RectTransform rect, Vector2 screenPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return new Vector2(local.x, local.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored and the result is always true: the screen point is read as a world
            // position, as on an overlay canvas. Unity casts the camera's ray for a camera-space
            // canvas and returns false if it misses the rectangle's plane.
            localPoint = ToLocal(rect, screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return rect.rect.Contains(ToLocal(rect, screenPoint));
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
