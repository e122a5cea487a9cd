/*
 * Maps each visual effect to a fixed, fully opaque colour, used as a tint source.
 */
using UnityEngine;

namespace Brivovel.Alchemy
{
    internal static class AlchemyVisualPalette
    {
        internal static Color Get(AlchemyVisualEffect effect)
        {
            switch (effect)
            {
                case AlchemyVisualEffect.Health: return new Color(0.86f, 0.07f, 0.08f, 1f);
                case AlchemyVisualEffect.Stamina: return new Color(0.95f, 0.72f, 0.08f, 1f);
                case AlchemyVisualEffect.Eitr: return new Color(0.56f, 0.18f, 0.82f, 1f);
                case AlchemyVisualEffect.Fire: return new Color(1.00f, 0.31f, 0.03f, 1f);
                case AlchemyVisualEffect.Frost: return new Color(0.45f, 0.78f, 0.98f, 1f);
                case AlchemyVisualEffect.Poison: return new Color(0.24f, 0.80f, 0.16f, 1f);
                case AlchemyVisualEffect.Lightning: return new Color(0.03f, 0.10f, 0.48f, 1f);
                case AlchemyVisualEffect.Spirit: return new Color(0.12f, 0.78f, 0.67f, 1f);
                // Any effect not listed above falls back to opaque white.
                default: return Color.white;
            }
        }
    }
}
