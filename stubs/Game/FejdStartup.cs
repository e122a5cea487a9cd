// Stand-in for the game's own classes, written from this plug-in's calls.
using TMPro;
using UnityEngine;

public class FejdStartup : MonoBehaviour
{
    public TMP_Text m_connectionFailedError;

    private bool m_guiReady;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        SetupGui();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetupGui()
    {
        m_guiReady = true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ShowConnectError()
    {
        if (m_guiReady && m_connectionFailedError != null)
        {
            m_connectionFailedError.text = "$error_connectionfailed";
        }
    }
}
