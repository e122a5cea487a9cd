// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public static class Utils
{
    /// <summary>The object's name without the clone suffix that instantiation appends.</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int cut = name.IndexOf('(');
        return cut >= 0 ? name.Substring(0, cut).TrimEnd() : name;
    }
}
