// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}
