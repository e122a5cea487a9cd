// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Container : MonoBehaviour
{
    public enum PrivacySetting
    {
        Private,
        Group,
        Public
    }

    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
}
