using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using UnityEngine;
using UnityEngine.Audio;

namespace Brivovel.Core.Assets
{
    /// <summary>
    /// Sound sources in the content bundle carry no mixer group of the game, so they would bypass
    /// its volume settings. Once the game's audio manager exists, every source of the mod's
    /// prefabs without an output group is routed to the game's ambient mixer group. Sources that
    /// already have a group are left alone.
    /// </summary>
    internal static class AudioPrefabService
    {
        private static AudioMixerGroup _mixer;
        private static int _routed;

        internal static void Reset()
        {
            _mixer = null;
            _routed = 0;
        }

        /// <summary>
        /// Called when the audio manager wakes; prefabs loaded before that are routed now.
        /// </summary>
        internal static void Apply(AudioMan audioMan)
        {
            if (audioMan == null) return;
            _mixer = audioMan.m_ambientMixer;
            RouteAll();
        }

        /// <summary>
        /// Called once the scene's prefab edits and effect rebinding are done, so copies made by
        /// those edits are routed too.
        /// </summary>
        internal static void ApplyAfterFxRebinding()
        {
            if (_mixer == null && AudioMan.instance != null) _mixer = AudioMan.instance.m_ambientMixer;
            RouteAll();
        }

        private static void RouteAll()
        {
            if (_mixer == null) return;
            int before = _routed;
            Route(AssetRegistry.Items);
            Route(AssetRegistry.BuildPieces);
            Route(AssetRegistry.Plants);
            Route(AssetRegistry.Vegetation);
            Route(AssetRegistry.Clutter);
            Route(AssetRegistry.Other);
            Route(AssetRegistry.Locations);
            Route(AssetRegistry.Rooms);
            if (_routed > before)
                ModLog.DiagnosticInfo("Audio", "Routed " + (_routed - before) + " sound source(s) to the game's mixer.");
        }

        private static void Route(List<GameObject> prefabs)
        {
            for (int i = 0; i < prefabs.Count; i++)
            {
                GameObject prefab = prefabs[i];
                if (prefab == null) continue;
                AudioSource[] sources = prefab.GetComponentsInChildren<AudioSource>(true);
                for (int s = 0; s < sources.Length; s++)
                {
                    AudioSource source = sources[s];
                    if (source == null || source.outputAudioMixerGroup != null) continue;
                    source.outputAudioMixerGroup = _mixer;
                    _routed++;
                }
            }
        }
    }
}
