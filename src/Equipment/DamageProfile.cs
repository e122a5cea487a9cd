/*
 * Holds one immutable set of ten damage amounts, one per kind named by its properties. The
 * constructor fixes every value and nothing changes it afterwards.
 */
namespace Brivovel.Equipment
{
    internal sealed class DamageProfile
    {
        public float Blunt { get; }
        public float Slash { get; }
        public float Pierce { get; }
        public float Chop { get; }
        public float Pickaxe { get; }
        public float Fire { get; }
        public float Frost { get; }
        public float Lightning { get; }
        public float Poison { get; }
        public float Spirit { get; }

        /// <summary>
        /// Every argument defaults to zero, so a caller can pass only the kinds it needs, e.g.
        /// pickaxe: 20, and the other nine stay 0.
        /// </summary>
        public DamageProfile(float blunt = 0f, float slash = 0f, float pierce = 0f, float chop = 0f, float pickaxe = 0f, float fire = 0f, float frost = 0f, float lightning = 0f, float poison = 0f, float spirit = 0f)
        {
            Blunt = blunt;
            Slash = slash;
            Pierce = pierce;
            Chop = chop;
            Pickaxe = pickaxe;
            Fire = fire;
            Frost = frost;
            Lightning = lightning;
            Poison = poison;
            Spirit = spirit;
        }
    }
}
