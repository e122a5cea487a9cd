// Stand-in for the Unity engine, written from this plug-in's calls.
namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public enum TextAlignmentOptions
    {
    }
}
