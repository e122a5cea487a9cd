// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class ItemStand : MonoBehaviour
{
    public StatusEffect m_guardianPower;
    public EffectList m_activatePowerEffects = new EffectList();
    public EffectList m_activatePowerEffectsPlayer = new EffectList();
}
