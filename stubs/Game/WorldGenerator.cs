// Stand-in for the game's own classes, written from this plug-in's calls.

public class WorldGenerator
{
    /// <summary>World units north of the centre where the far north begins.</summary>
    public const float deepNorthStart = 12000f;

    public static bool IsDeepnorth(float x, float y)
    {
        return y > deepNorthStart;
    }
}
