/*
 * Shows station tutorials to the local player and clears which ones they have seen. ShowForStation
 * builds the text with StationKnowledgeBuilder and re-registers it with TutorialRegistry every
 * time. It then asks Tutorial.ShowText to display it, unless the player has already seen it and
 * force is false. Both forcing and ResetSeenForLocalPlayer remove the id from the player's shown
 * list and drop any queued raven text with that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivovel.Features
{
    internal static class StationTutorialService
    {
        /// <summary>
        /// Every id this class creates or clears starts with this prefix; ResetSeenForLocalPlayer
        /// relies on it.
        /// </summary>
        private const string TutorialPrefix = "NORLAZO.Station.";

        internal static string GetTutorialId(string prefabId)
        {
            return TutorialPrefix + prefabId;
        }

        internal static void OnLocalPiecePlaced(string prefabId)
        {
            // Nothing is shown on a dedicated server, and an empty id is ignored.
            if (string.IsNullOrEmpty(prefabId) || Brivovel.Core.Launch.IsDedicatedServer())
            {
                return;
            }

            ShowForStation(prefabId, false);
        }

        internal static bool ShowForStation(string prefabId, bool force)
        {
            Player player = Player.m_localPlayer;
            Tutorial tutorial = Tutorial.instance;
            if (player == null || tutorial == null || string.IsNullOrEmpty(prefabId))
            {
                return false;
            }

            Tutorial.TutorialText text;
            if (!StationKnowledgeBuilder.TryBuild(prefabId, out text) || text == null)
            {
                return false;
            }

            // Refresh the registry and the active tutorial list before
            // Tutorial.ShowText looks up the id.
            TutorialRegistry.RegisterOrReplace(text);

            // An already-seen text returns true without being shown again, though its registered
            // text has still been refreshed above.
            if (!force && player.m_shownTutorials != null && player.m_shownTutorials.Contains(text.m_name))
            {
                return true;
            }

            // Forcing marks the id as unseen and removes any older queued copy before ShowText is
            // called.
            if (force)
            {
                if (player.m_shownTutorials != null)
                {
                    player.m_shownTutorials.Remove(text.m_name);
                }
                RemovePendingRavenText(text.m_name);
            }

            tutorial.ShowText(text.m_name, force);
            return true;
        }

        internal static int ResetSeenForLocalPlayer()
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.m_shownTutorials == null)
            {
                return 0;
            }

            // Ids are collected first and removed afterwards, because removing from a standard
            // collection while enumerating it with foreach throws.
            List<string> toRemove = new List<string>();
            foreach (string name in player.m_shownTutorials)
            {
                if (!string.IsNullOrEmpty(name) && name.StartsWith(TutorialPrefix, StringComparison.Ordinal))
                {
                    toRemove.Add(name);
                }
            }

            for (int i = 0; i < toRemove.Count; ++i)
            {
                player.m_shownTutorials.Remove(toRemove[i]);
                RemovePendingRavenText(toRemove[i]);
            }

            // Returns how many prefixed ids were cleared; 0 when there is no player or no shown
            // list.
            return toRemove.Count;
        }

        internal static void Reset()
        {
        }

        /// <summary>
        /// Removes every queued raven text whose key matches the id exactly under ordinal
        /// comparison.
        /// </summary>
        private static void RemovePendingRavenText(string id)
        {
            if (Raven.m_tempTexts == null || string.IsNullOrEmpty(id))
            {
                return;
            }

            Raven.m_tempTexts.RemoveAll(delegate (Raven.RavenText text)
            {
                return text != null && string.Equals(text.m_key, id, StringComparison.Ordinal);
            });
        }
    }
}
