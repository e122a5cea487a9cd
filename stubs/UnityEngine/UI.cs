// Stand-in for the Unity engine, written from this plug-in's calls.
namespace UnityEngine.UI
{
    public class Graphic : UnityEngine.Behaviour
    {
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
    }

    public class Selectable : UnityEngine.Behaviour
    {
    }

    public class Button : Selectable
    {
    }

    public class InputField : Selectable
    {
    }

    public class ScrollRect : UnityEngine.Behaviour
    {
    }

    public class Outline : UnityEngine.Behaviour
    {
    }
}
