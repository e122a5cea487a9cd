/*
 * Marker attribute for classes that carries no data and is not inherited.
 */
using System;

namespace Brivovel.Core
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class CriticalHarmonyPatchAttribute : Attribute
    {
    }
}
