/*
 * Hides the rendered parts of the world's Yggdrasil branch while a config option is on and the
 * game is not running headless, and restores them on reset. A ZNetScene.Awake postfix calls
 * BeginWorld, which resets and then reconciles. ReconcileOptions starts a coroutine on
 * Launch.Instance that polls for the branch and disables its enabled renderers, recording each
 * one. A generation counter makes coroutines from before a reset stop, _pending keeps searches
 * from overlapping, and the recorded list lets Reset turn the renderers back on.
 */
using System.Collections;
using System.Collections.Generic;
using Brivovel.Core;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    internal static class NorlazoYggdrasilVisualService
    {
        private struct RendererState { internal Renderer Renderer; internal bool WasEnabled; }
        private static readonly List<RendererState> Renderers = new List<RendererState>(8);
        /// <summary>
        /// Incremented by every Reset. Each search coroutine captures the value at start and stops
        /// once it no longer matches.
        /// </summary>
        private static int _generation;
        private static bool _pending;

        private static bool Enabled
        {
            get { return !Launch.IsHeadless() && YggdrasilQolConfig.HideYggdrasil != null && YggdrasilQolConfig.HideYggdrasil.Value; }
        }

        /// <summary>
        /// Bumping the generation first ends any running search, and clearing _pending lets a new
        /// one start.
        /// </summary>
        internal static void Reset()
        {
            _generation++;
            _pending = false;
            for (int i = 0; i < Renderers.Count; i++)
            {
                RendererState state = Renderers[i];
                // Only renderers that still exist and are still disabled are restored, so a
                // destroyed object or one re-enabled elsewhere is left alone.
                if (state.Renderer != null && !state.Renderer.enabled) state.Renderer.enabled = state.WasEnabled;
            }
            Renderers.Clear();
        }

        internal static void BeginWorld() { Reset(); ReconcileOptions(); }

        internal static void ReconcileOptions()
        {
            // Turning the option off undoes any hiding right away.
            if (!Enabled) { Reset(); return; }
            // Returns early while a search is running or renderers are already hidden, so repeated
            // calls do not start duplicate coroutines.
            if (_pending || Renderers.Count != 0 || Launch.Instance == null || ZNetScene.instance == null) return;
            _pending = true;
            Launch.Instance.StartCoroutine(FindBranch(_generation));
        }

        private static IEnumerator FindBranch(int generation)
        {
            // The first search is delayed by one frame after the coroutine starts.
            yield return null;
            WaitForSecondsRealtime retryDelay = new WaitForSecondsRealtime(2f);
            // Makes at most 12 attempts, 2 seconds apart in unscaled real time. It stops early if
            // a reset happens or the option is turned off.
            for (int retry = 0; retry < 12 && generation == _generation && Enabled; retry++)
            {
                // Both spellings of the object name are tried.
                GameObject parent = GameObject.Find("YggdrasilBranch") ?? GameObject.Find("YggdrassilBranch");
                Transform branch = parent != null ? parent.transform.Find("branch") : null;
                if (branch != null)
                {
                    // If the branch has any collider, including on inactive children, it is left
                    // visible and the search ends.
                    if (branch.GetComponentInChildren<Collider>(true) != null) break;
                    Renderer[] parts = branch.GetComponentsInChildren<Renderer>(true);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        Renderer renderer = parts[i];
                        if (renderer == null || !renderer.enabled) continue;
                        Renderers.Add(new RendererState { Renderer = renderer, WasEnabled = true });
                        renderer.enabled = false;
                    }
                    break;
                }
                yield return retryDelay;
            }
            // A stale coroutine leaves _pending alone, so it cannot clear the flag of a newer
            // search started after a reset.
            if (generation == _generation) _pending = false;
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class NorlazoYggdrasilVisualWorldPatch
    {
        private static void Postfix() { NorlazoYggdrasilVisualService.BeginWorld(); }
    }
}
