/*
 * Keeps the tutorial texts this mod adds and mirrors them into the game's Tutorial.m_texts list.
 * Texts keeps registration order, and ByName indexes the same objects by name; the two change
 * together. Register accepts only new names, while RegisterOrReplace overwrites by name, and both
 * upsert into Tutorial.instance when one exists. ApplyTo copies all registered texts into a given
 * Tutorial. Reset removes every entry with a registered name from the live tutorial and the raven
 * queue, then empties both collections.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Features
{
    internal static class TutorialRegistry
    {
        private static readonly List<Tutorial.TutorialText> Texts = new List<Tutorial.TutorialText>();
        /// <summary>
        /// Ordinal comparison means names that differ only in case are separate entries.
        /// </summary>
        private static readonly Dictionary<string, Tutorial.TutorialText> ByName = new Dictionary<string, Tutorial.TutorialText>(StringComparer.Ordinal);

        internal static IEnumerable<string> Names
        {
            // Returns the dictionary's live key view, not a copy, so registering while enumerating
            // it throws.
            get { return ByName.Keys; }
        }

        public static bool Register(Tutorial.TutorialText text)
        {
            // A duplicate name returns false and leaves the existing entry and the game list
            // unchanged.
            if (text == null || string.IsNullOrEmpty(text.m_name) || ByName.ContainsKey(text.m_name))
            {
                return false;
            }

            ByName.Add(text.m_name, text);
            Texts.Add(text);
            UpsertIntoActiveTutorial(text);
            return true;
        }

        // Station knowledge derives from live server/client content. Unlike a
        // compile-time tutorial, its bounded text must follow config and resource
        // changes without requiring a client restart.
        internal static bool RegisterOrReplace(Tutorial.TutorialText text)
        {
            if (text == null || string.IsNullOrEmpty(text.m_name))
            {
                return false;
            }

            Tutorial.TutorialText existing;
            if (ByName.TryGetValue(text.m_name, out existing))
            {
                ByName[text.m_name] = text;
                // The new object takes the old one's place in Texts so that order is kept; if the
                // old one is missing, the new one is appended.
                int index = Texts.IndexOf(existing);
                if (index >= 0) Texts[index] = text;
                else Texts.Add(text);
            }
            else
            {
                ByName.Add(text.m_name, text);
                Texts.Add(text);
            }

            // The game's entry with the same name is replaced, so it sees the new text without a
            // restart.
            UpsertIntoActiveTutorial(text);
            return true;
        }

        public static void ApplyTo(Tutorial tutorial)
        {
            if (tutorial == null || tutorial.m_texts == null)
            {
                return;
            }

            // Texts are applied in registration order.
            for (int i = 0; i < Texts.Count; ++i)
            {
                UpsertIntoTutorial(tutorial, Texts[i]);
            }
        }

        // Remove only entries registered here, then forget them.
        internal static void Reset()
        {
            Tutorial tutorial = Tutorial.instance;
            if (tutorial != null && tutorial.m_texts != null && ByName.Count > 0)
            {
                // Matching is by name, so any game entry that shares a registered name is also
                // removed.
                tutorial.m_texts.RemoveAll(delegate (Tutorial.TutorialText text) {
                    return text != null && !string.IsNullOrEmpty(text.m_name) && ByName.ContainsKey(text.m_name);
                });
            }

            if (Raven.m_tempTexts != null && ByName.Count > 0)
            {
                Raven.m_tempTexts.RemoveAll(delegate (Raven.RavenText text) {
                    return text != null && !string.IsNullOrEmpty(text.m_key) && ByName.ContainsKey(text.m_key);
                });
            }

            // Both collections are cleared together, keeping them in step.
            Texts.Clear();
            ByName.Clear();
        }

        private static void UpsertIntoActiveTutorial(Tutorial.TutorialText text)
        {
            Tutorial tutorial = Tutorial.instance;
            if (tutorial != null)
            {
                UpsertIntoTutorial(tutorial, text);
            }
        }

        /// <summary>
        /// Scans the game list for the first entry with the same name under ordinal comparison and
        /// replaces it in place, keeping its position. If there is no such entry, the text is
        /// appended. Null or unnamed texts are ignored.
        /// </summary>
        private static void UpsertIntoTutorial(Tutorial tutorial, Tutorial.TutorialText text)
        {
            if (tutorial == null || tutorial.m_texts == null || text == null || string.IsNullOrEmpty(text.m_name))
            {
                return;
            }

            for (int i = 0; i < tutorial.m_texts.Count; ++i)
            {
                Tutorial.TutorialText existing = tutorial.m_texts[i];
                if (existing != null && string.Equals(existing.m_name, text.m_name, StringComparison.Ordinal))
                {
                    tutorial.m_texts[i] = text;
                    return;
                }
            }

            tutorial.m_texts.Add(text);
        }
    }
}
