// Stand-in for the Unity engine, written from this plug-in's calls.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public struct RaycastResult
    {
    }

    public interface IPointerUpHandler
    {
    }

    public interface IPointerClickHandler
    {
    }

    public interface IDropHandler
    {
    }
}
