// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class WeakSpot : MonoBehaviour
{
    public HitData.DamageModifiers m_damageModifiers;
    public Collider m_collider;
}
