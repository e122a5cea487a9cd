/*
 * Decides whether each runtime feature is on, by reading a registered boolean config entry or,
 * when no entry is registered, a built-in default. Register stores one Registration per feature in
 * a dictionary and, for enum values 0 to 13, also in an array indexed by that value, so Enabled
 * can usually skip the hash lookup. When a transition callback is given, entry changes are handed
 * to SynchronizedConfigRuntimeCoordinator instead of running inside the event. Reset unhooks every
 * handler and empties both stores.
 */
namespace Brivovel.Core.Configuration;

using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Brivovel.Core.Diagnostics;

internal static class FeatureGate {
    private static readonly Dictionary<RuntimeFeature, Registration> Registrations = new Dictionary<RuntimeFeature, Registration>();
    private static readonly Registration[] FastRegistrations = new Registration[14];

    /// <summary>
    /// Used only when a feature has no registration or a null entry; the nine listed features count
    /// as on, and any other value counts as off.
    /// </summary>
    private static bool IsCore(RuntimeFeature feature) {
        switch (feature) {
            case RuntimeFeature.Survival:
            case RuntimeFeature.Crafting:
            case RuntimeFeature.Building:
            case RuntimeFeature.Production:
            case RuntimeFeature.Equipment:
            case RuntimeFeature.World:
            case RuntimeFeature.Loot:
            case RuntimeFeature.QualityOfLife:
            case RuntimeFeature.Movement:
                return true;
            default:
                return false;
        }
    }

    internal static void Register(RuntimeFeature feature, ConfigEntry<bool> entry, Action<bool> transition = null) {
        // Unhooking the earlier handler keeps a re-registered feature from firing its transition
        // twice per change.
        if (Registrations.TryGetValue(feature, out Registration previous) && previous != null && previous.Entry != null && previous.Handler != null) {
            previous.Entry.SettingChanged -= previous.Handler;
        }
        Registration registration = new Registration { Entry = entry };
        if (entry != null && transition != null) {
            // Each registration gets one delegate instance, and the coordinator keeps pending work
            // in a HashSet, so several changes before a flush collapse into one call that reads
            // entry.Value at flush time.
            Action applyTransition = () => {
                try {
                    transition(entry.Value);
                }
                catch (Exception exception) {
                    ModLog.Error("Feature transition failed for " + feature + ": " + exception?.ToString());
                }
            };
            registration.Handler = (_, _) => SynchronizedConfigRuntimeCoordinator.Request(applyTransition);
            entry.SettingChanged += registration.Handler;
        }
        Registrations[feature] = registration;
        int index = (int)feature;
        // The unsigned cast folds the negative case into the same check: -1 becomes 4294967295 and
        // fails, so only values 0 to 13 use the array.
        if ((uint)index < (uint)FastRegistrations.Length) {
            FastRegistrations[index] = registration;
        }
    }

    internal static bool Enabled(RuntimeFeature feature) {
        Registration registration;
        int index = (int)feature;
        if ((uint)index < (uint)FastRegistrations.Length) {
            registration = FastRegistrations[index];
        } else {
            Registrations.TryGetValue(feature, out registration);
        }
        // A registration stored with a null entry also falls through to the core default.
        if (registration != null && registration.Entry != null) {
            return registration.Entry.Value;
        }
        return IsCore(feature);
    }

    internal static void Reset() {
        foreach (KeyValuePair<RuntimeFeature, Registration> pair in Registrations) {
            Registration registration = pair.Value;
            if (registration != null && registration.Entry != null && registration.Handler != null) {
                registration.Entry.SettingChanged -= registration.Handler;
            }
        }
        Registrations.Clear();
        Array.Clear(FastRegistrations, 0, FastRegistrations.Length);
    }

    /// <summary>
    /// Handler stays null when no transition or no entry was given, which is why every unhook
    /// checks it first.
    /// </summary>
    private sealed class Registration {
        internal ConfigEntry<bool> Entry;
        internal EventHandler Handler;
    }
}
