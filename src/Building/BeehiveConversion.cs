/*
 * Sets the beehive's honey output to the ItemDrop on the given object, or leaves it unchanged and
 * logs a warning when that object or its ItemDrop is missing.
 */
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Building
{
    internal static class BeehiveConversion
    {
        internal static void Apply(Beehive beehive, GameObject honeyCombObject)
        {
            // A null beehive returns silently, while a missing item logs a warning.
            if (beehive == null)
                return;

            ItemDrop honeyComb = honeyCombObject != null ? honeyCombObject.GetComponent<ItemDrop>() : null;
            if (honeyComb == null)
            {
                ModLog.Warning("RalneZo: HoneyComb_bal is not loaded; piece_beehive output remains unchanged for this session.");
                return;
            }

            beehive.m_honeyItem = honeyComb;
        }
    }
}
