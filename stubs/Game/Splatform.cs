// Stand-in for the game's own classes, written from this plug-in's calls.
namespace Splatform
{
    public struct PlatformUserID
    {
    }
}
