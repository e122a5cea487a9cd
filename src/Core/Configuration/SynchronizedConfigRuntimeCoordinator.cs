/*
 * Defers config-change callbacks to a coroutine on the plugin instance and runs them after
 * ServerSync has finished applying a server update. Requests gather in a set, only one coroutine
 * is scheduled at a time, and a generation counter lets Reset cancel a coroutine that is already
 * running.
 */
namespace Brivovel.Core.Configuration;

using System;
using System.Collections;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using ServerSync;

internal static class SynchronizedConfigRuntimeCoordinator {
    private static readonly HashSet<Action> Pending = new HashSet<Action>();
    private static bool _scheduled;
    private static int _generation;

    internal static void Request(Action action) {
        if (action == null) {
            return;
        }
        Pending.Add(action);
        Schedule();
    }

    internal static void Reset() {
        _generation++;
        Pending.Clear();
        _scheduled = false;
    }

    private static IEnumerator FlushDeferred(int generation) {
        // Waits at least one frame, then keeps waiting while a server update is still being
        // processed, so callbacks see fully applied values.
        yield return null;
        while (generation == _generation && ConfigSync.ProcessingServerUpdate) {
            yield return null;
        }
        if (generation != _generation) {
            yield break;
        }
        // Cleared before flushing so requests made by the actions can schedule a new coroutine.
        _scheduled = false;
        FlushNow();
    }

    private static void FlushNow() {
        if (Pending.Count == 0) {
            return;
        }
        // The snapshot is taken and the set cleared first, so actions that call Request add to a
        // fresh set, which is rescheduled below.
        Action[] actions = new Action[Pending.Count];
        Pending.CopyTo(actions);
        Pending.Clear();
        foreach (Action action in actions) {
            try {
                action();
            }
            catch (Exception exception) {
                ModLog.Error("Synchronized config runtime reconciliation failed: " + exception?.ToString());
            }
        }
        if (Pending.Count > 0) {
            Schedule();
        }
    }

    private static void Schedule() {
        if (_scheduled || Pending.Count == 0) {
            return;
        }
        Launch plugin = Launch.Instance;
        // With no plugin instance there is nothing to run a coroutine, so pending actions run at
        // once.
        if (plugin == null) {
            FlushNow();
        } else {
            _scheduled = true;
            plugin.StartCoroutine(FlushDeferred(_generation));
        }
    }
}
