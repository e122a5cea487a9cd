// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class MineRock5 : MonoBehaviour
{
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    public DropTable m_dropItems = new DropTable();
}
