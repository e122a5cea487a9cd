// Stand-in for the Unity engine, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    public class DisallowMultipleComponentAttribute : Attribute
    {
    }

    public class TextAreaAttribute : Attribute
    {
        public readonly int minLines;
        public readonly int maxLines;

        public TextAreaAttribute(int minLines, int maxLines)
        {
            this.minLines = minLines;
            this.maxLines = maxLines;
        }
    }

    public class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class DefaultExecutionOrderAttribute : Attribute
    {
        public int order { get; private set; }

        public DefaultExecutionOrderAttribute(int order)
        {
            this.order = order;
        }
    }

    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(text);
            // The stack trace passed to logMessageReceived handlers is always empty in this stub,
            // whereas Unity hands over the captured trace text.
            Application.Raise(text, "", type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // The host plays a game client; a host program may set it to play a dedicated server.
        public static bool isBatchMode { get; set; }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Minus = 45,
        Equals = 61,
        F = 102,
        N = 110,
        O = 111,
        R = 114,
        S = 115,
        U = 117,
        Delete = 127,
        KeypadMinus = 269,
        KeypadPlus = 270,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280,
        F8 = 289,
        RightShift = 303,
        LeftShift = 304,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308
    }

    // No keyboard or mouse here: only what a test holds through the sets below is down.
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        // Stand-in only: keys a test holds down (GetKey) or presses in this frame (GetKeyDown).
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> PressedKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return HeldKeys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return PressedKeys.Contains(key);
        }

        // Stand-in only: mouse buttons a test holds down (GetMouseButton) or presses in this frame (GetMouseButtonDown).
        public static readonly HashSet<int> HeldMouseButtons = new HashSet<int>();
        public static readonly HashSet<int> PressedMouseButtons = new HashSet<int>();

        public static bool GetMouseButton(int button)
        {
            return HeldMouseButtons.Contains(button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return PressedMouseButtons.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            // Always false in this stub, so a release is never seen; Unity returns true in the
            // frame a held button is let go.
            return false;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }
    }

    public static class SystemInfo
    {
        // A client with a graphics device, though nothing is drawn; settable by the host program.
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.OpenGLCore;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindAll<T>();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Builds a new object named after the file for any path on each call, with no lookup;
            // Unity returns its existing built-in asset.
            T resource = (T)Activator.CreateInstance(typeof(T), true);
            resource.name = System.IO.Path.GetFileNameWithoutExtension(path);
            return resource;
        }
    }

    // Writes public fields and [SerializeField] fields, as the engine's serializer does.
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            StringBuilder sb = new StringBuilder();
            if (obj != null)
            {
                Write(sb, obj, prettyPrint, 0);
            }
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object value, bool pretty, int depth)
        {
            if (value == null)
            {
                // A null field of a plain serializable class is written as null here, whereas
                // Unity's serializer writes such a field as an object holding default values.
                sb.Append("null");
                return;
            }
            Type type = value.GetType();
            if (value is string s)
            {
                sb.Append('"').Append(s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t")).Append('"');
            }
            else if (value is bool b)
            {
                sb.Append(b ? "true" : "false");
            }
            else if (type.IsEnum)
            {
                sb.Append(Convert.ToInt64(value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive || value is decimal)
            {
                sb.Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is Object unityObject)
            {
                sb.Append("{\"instanceID\":").Append(unityObject.GetInstanceID()).Append('}');
            }
            else if (value is System.Collections.IList list)
            {
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    Write(sb, list[i], pretty, depth + 1);
                }
                sb.Append(']');
            }
            else
            {
                // Any other type, dictionaries included, has its fields written through reflection
                // here, whereas Unity's serializer leaves dictionary fields out.
                sb.Append('{');
                bool first = true;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetCustomAttribute<NonSerializedAttribute>() != null || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
                    {
                        continue;
                    }
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    if (pretty)
                    {
                        sb.Append('\n').Append(' ', (depth + 1) * 4);
                    }
                    sb.Append('"').Append(field.Name).Append("\":");
                    if (pretty)
                    {
                        sb.Append(' ');
                    }
                    Write(sb, field.GetValue(value), pretty, depth + 1);
                }
                if (pretty && !first)
                {
                    sb.Append('\n').Append(' ', depth * 4);
                }
                sb.Append('}');
            }
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    // Immediate-mode drawing: nothing is drawn here.
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }
    }
}
