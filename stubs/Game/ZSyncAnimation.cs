// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class ZSyncAnimation : MonoBehaviour
{
    public void SetTrigger(string name)
    {
    }
}
