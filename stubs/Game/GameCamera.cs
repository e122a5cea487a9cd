// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public Vector3 m_3rdOffset = new Vector3(0f, 1f, 0f);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Vector3 GetCameraBaseOffset(Player player)
    {
        return m_3rdOffset;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            transform.position = player.transform.position + GetCameraBaseOffset(player);
        }
    }
}
