// Stand-in for the Unity engine, written from this plug-in's calls.
namespace UnityEngine.SceneManagement
{
}
