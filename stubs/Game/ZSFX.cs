// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class ZSFX : MonoBehaviour
{
    private ZDOID m_soundEffectCreator;

    public void SetSoundEffectCreator(ZDOID creator)
    {
        m_soundEffectCreator = creator;
    }
}
