// Stand-in for the game's own classes, written from this plug-in's calls.
using System;

[Serializable]
public class ResistanceMultiplier
{
    public HitData.DamageModifier m_modifier;
    public float m_multiplier;
}
