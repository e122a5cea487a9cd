// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Cover
{
    /// <summary>The stand-in world has no geometry: every point is open sky with no roof.</summary>
    public static void GetCoverForPoint(Vector3 startPos, out float coverPercentage, out bool underRoof, float offset = 0.5f)
    {
        coverPercentage = 0f;
        underRoof = false;
    }
}
