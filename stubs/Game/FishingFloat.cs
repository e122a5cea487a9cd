// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class FishingFloat : MonoBehaviour
{
    public float m_moveForce = 10f;
    public float m_pullLineSpeed = 1f;

    private Character m_owner;
    private Fish m_fish;

    public Character GetOwner()
    {
        return m_owner;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (m_fish != null && m_owner != null)
        {
            Vector3 toOwner = m_owner.transform.position - m_fish.transform.position;
            m_fish.transform.position += toOwner.normalized * (m_pullLineSpeed * Time.fixedDeltaTime);
        }
    }
}
