using UnityEngine;

namespace Brivovel.Fletcher
{
    /// <summary>
    /// The two ammunition families the fletcher makes; Arrow binds with Feathers, Bolt with
    /// LeatherScraps.
    /// </summary>
    internal enum AmmoFamily
    {
        Arrow,
        Bolt
    }

    /// <summary>
    /// The damage type an offset gives. None adds nothing; Pierce (needle) adds no converted
    /// damage.
    /// </summary>
    internal enum OffsetDamage
    {
        None,
        Pierce,
        Blunt,
        Slash,
        Fire,
        Frost,
        Lightning,
        Poison,
        Spirit
    }

    /// <summary>
    /// A shaft wood or a tip: id, material prefab (null for the "none" tip), pierce damage,
    /// station level, material amount per batch and, for woods, the output per batch.
    /// </summary>
    internal sealed class AmmoMaterial
    {
        internal readonly string Id;
        internal readonly string Prefab;
        internal readonly float Damage;
        internal readonly int Level;
        internal readonly int Amount;
        internal readonly int Yield;

        internal AmmoMaterial(string id, string prefab, float damage, int level, int amount, int yield)
        {
            Id = id;
            Prefab = prefab;
            Damage = damage;
            Level = level;
            Amount = amount;
            Yield = yield;
        }
    }

    /// <summary>
    /// An offset: id, material prefab (null for "none"), damage type, material amount per batch
    /// and station level.
    /// </summary>
    internal sealed class AmmoOffset
    {
        internal readonly string Id;
        internal readonly string Prefab;
        internal readonly OffsetDamage Type;
        internal readonly int Amount;
        internal readonly int Level;

        internal AmmoOffset(string id, string prefab, OffsetDamage type, int amount, int level)
        {
            Id = id;
            Prefab = prefab;
            Type = type;
            Amount = amount;
            Level = level;
        }
    }

    /// <summary>
    /// One craftable ammunition: a family with a wood, a tip and an offset. Basic ammo has the
    /// "none" tip and takes its pierce from the wood; tipped ammo takes it from the tip. An offset
    /// with a damage type other than None or Pierce moves half of the pierce into that type.
    /// </summary>
    internal sealed class AmmoDefinition
    {
        internal readonly AmmoFamily Family;
        internal readonly AmmoMaterial Wood;
        internal readonly AmmoMaterial Tip;
        internal readonly AmmoOffset Offset;
        internal readonly string Id;
        internal readonly string ProjectileId;
        internal readonly bool Basic;
        internal readonly int Level;
        internal readonly float Pierce;
        internal readonly float FixedSpirit;
        internal readonly float Converted;

        internal AmmoDefinition(AmmoFamily family, AmmoMaterial wood, AmmoMaterial tip, AmmoOffset offset)
        {
            Family = family;
            Wood = wood;
            Tip = tip;
            Offset = offset;
            Basic = tip.Prefab == null;
            Id = Basic ? "NORLAZO_Ammo_v2_" + family + "_basic_" + wood.Id
                : "NORLAZO_Ammo_v2_" + family + "_" + tip.Id + "_" + offset.Id;
            ProjectileId = Id + "_projectile";
            Level = Mathf.Max(wood.Level, Mathf.Max(tip.Level, offset.Level));
            float pierce = Basic ? wood.Damage : tip.Damage;
            if (offset.Type != OffsetDamage.None && offset.Type != OffsetDamage.Pierce)
            {
                Converted = pierce * 0.5f;
                pierce -= Converted;
            }
            Pierce = pierce;
            FixedSpirit = 0f;
        }

        /// <summary>The wood variant shown on the model's body.</summary>
        internal string VisualWood { get { return Wood.Id; } }

        internal float TotalDamage { get { return Pierce + FixedSpirit + Converted; } }
    }
}
