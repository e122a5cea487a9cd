using System;

namespace Brivovel.Core
{
    /// <summary>
    /// Marks a Harmony patch class as safely rollbackable. Apply only where
    /// target absence or UI availability changes can leave NORLAZO data valid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class OptionalHarmonyPatchAttribute : Attribute
    {
    }
}
