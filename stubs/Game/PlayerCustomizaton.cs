// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class PlayerCustomizaton : MonoBehaviour
{
    private static bool s_barberGuiVisible;

    public static bool IsBarberGuiVisible()
    {
        return s_barberGuiVisible;
    }

    public static void ShowBarberGui()
    {
        s_barberGuiVisible = true;
    }
}
