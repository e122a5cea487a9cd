// Stand-in for the Unity engine, written from this plug-in's calls.
namespace UnityEngine
{
    public class Object
    {
    }

    public class GameObject : Object
    {
    }

    public class Component : Object
    {
    }

    public class Transform : Component
    {
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class Material : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Shader : Object
    {
    }

    public class Font : Object
    {
    }

    public class AssetBundle : Object
    {
    }

    public class Collider : Component
    {
    }

    public class MeshCollider : Collider
    {
    }

    public class CapsuleCollider : Collider
    {
    }

    public class Renderer : Component
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Rigidbody : Component
    {
    }

    public class Cloth : Component
    {
    }

    public class Light : Behaviour
    {
    }

    public class Animator : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
    }

    public class Coroutine
    {
    }

    public class Gradient
    {
    }

    public class GUIStyle
    {
    }

    public class MaterialPropertyBlock
    {
    }

    public class Collision
    {
    }

    public class HeaderAttribute : System.Attribute
    {
    }

    public class DisallowMultipleComponentAttribute : System.Attribute
    {
    }

    public class TextAreaAttribute : System.Attribute
    {
    }

    public class SerializeField : System.Attribute
    {
    }

    public class DefaultExecutionOrderAttribute : System.Attribute
    {
    }

    public class TooltipAttribute : System.Attribute
    {
    }

    public struct Vector2
    {
    }

    public struct Vector3
    {
    }

    public struct Vector2Int
    {
    }

    public struct Vector3Int
    {
    }

    public struct Quaternion
    {
    }

    public struct Color
    {
    }

    public struct Color32
    {
    }

    public struct Rect
    {
    }

    public struct Bounds
    {
    }

    public struct Matrix4x4
    {
    }

    public struct RaycastHit
    {
    }

    public struct BoneWeight
    {
    }

    public enum KeyCode
    {
    }

    public enum CursorLockMode
    {
    }

    public enum LogType
    {
    }
}
