// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    public Character m_character;

    private bool m_alerted;

    public virtual void Awake()
    {
        m_character = GetComponent<Character>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b)
        {
            return false;
        }
        if (a.m_faction == b.m_faction)
        {
            return false;
        }
        bool aTame = a.IsTamed();
        bool bTame = b.IsTamed();
        if ((aTame || a.IsPlayer()) && (bTame || b.IsPlayer()))
        {
            return false;
        }
        return true;
    }

    public bool IsAlerted()
    {
        return m_alerted;
    }

    public virtual void SetAlerted(bool alert)
    {
        m_alerted = alert;
    }

    /// <summary>
    /// Only distance under 30 counts in this stub, whereas the game's check also uses the AI's view
    /// range, view angle and line of sight.
    /// </summary>
    public bool CanSeeTarget(Character target)
    {
        return target != null && m_character != null && Vector3.Distance(target.transform.position, m_character.transform.position) < 30f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public virtual bool UpdateAI(float dt)
    {
        return true;
    }
}
