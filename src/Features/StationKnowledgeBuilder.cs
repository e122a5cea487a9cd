/*
 * Builds a Munin tutorial entry that lists what a crafting station converts, given a station
 * prefab id. TryBuild resolves the prefab and reads the conversion lists of up to four converter
 * components. It formats at most MaxVisibleConversions lines, adds a count of the rest, and wraps
 * the text in a Tutorial.TutorialText whose id comes from StationTutorialService. It returns false
 * with a null tutorial when the id is empty, the prefab is not found, or the prefab has none of
 * the four components.
 */
using System.Collections.Generic;
using System.Text;
using Brivovel.Components;
using UnityEngine;

namespace Brivovel.Features
{
    internal static class StationKnowledgeBuilder
    {
        /// <summary>
        /// The cap is shared across all component kinds in this order: converter, smelter, cooking
        /// station, fermenter. Earlier kinds fill the visible lines first.
        /// </summary>
        private const int MaxVisibleConversions = 12;

        internal static bool TryBuild(string prefabId, out Tutorial.TutorialText tutorial)
        {
            tutorial = null;
            if (string.IsNullOrEmpty(prefabId))
            {
                return false;
            }

            GameObject prefab = null;
            ZNetScene scene = ZNetScene.instance;
            // The scene is used only when its named-prefab table exists; otherwise, or when the
            // scene lacks the id, ContentResolver is tried.
            if (scene != null && scene.m_namedPrefabs != null)
            {
                prefab = scene.GetPrefab(prefabId);
            }
            if (prefab == null)
            {
                prefab = Brivovel.Core.Runtime.ContentResolver.FindPrefab(prefabId);
            }

            if (prefab == null)
            {
                return false;
            }

            BrivovelConverter converter = prefab.GetComponent<BrivovelConverter>();
            Smelter smelter = prefab.GetComponent<Smelter>();
            CookingStation cookingStation = prefab.GetComponent<CookingStation>();
            Fermenter fermenter = prefab.GetComponent<Fermenter>();

            // A prefab may carry several of these components, and each one present adds its
            // entries.
            if (converter == null && smelter == null && cookingStation == null && fermenter == null)
            {
                return false;
            }

            string stationPrefabName = Utils.GetPrefabName(prefab);
            // An empty name from Utils.GetPrefabName falls back to the raw object name, which also
            // feeds the tutorial id.
            if (string.IsNullOrEmpty(stationPrefabName))
            {
                stationPrefabName = prefab.name;
            }

            List<string> conversionLines = new List<string>();
            // Counts every list entry, including entries skipped below as incomplete and those
            // past the cap, and drives the "+N" line.
            int totalConversions = 0;

            if (converter != null && converter.m_conversion != null)
            {
                totalConversions += converter.m_conversion.Count;
                // Stops as soon as the shared cap is reached, even partway through a list.
                for (int i = 0; i < converter.m_conversion.Count && conversionLines.Count < MaxVisibleConversions; ++i)
                {
                    BrivovelConverter.ItemConversion entry = converter.m_conversion[i];
                    if (entry == null || entry.m_from == null || entry.m_to == null)
                    {
                        continue;
                    }

                    StringBuilder lineBuilder = new StringBuilder();
                    lineBuilder.Append(FormatItem(entry.m_from));
                    lineBuilder.Append("  →  ");
                    // A count of 1 or less prints no multiplier. For m_count 3 and 12.5 seconds
                    // the line reads "A  →  3× B  (12.5s)"; a time of 30 prints as "30s".
                    if (entry.m_count > 1)
                    {
                        lineBuilder.Append(entry.m_count);
                        lineBuilder.Append("× ");
                    }
                    lineBuilder.Append(FormatItem(entry.m_to));
                    if (entry.m_secPerProduct > 0f)
                    {
                        lineBuilder.Append("  (");
                        lineBuilder.Append(entry.m_secPerProduct.ToString("0.#"));
                        lineBuilder.Append("s)");
                    }
                    conversionLines.Add(lineBuilder.ToString());
                }
            }

            if (smelter != null && smelter.m_conversion != null)
            {
                totalConversions += smelter.m_conversion.Count;
                for (int i = 0; i < smelter.m_conversion.Count && conversionLines.Count < MaxVisibleConversions; ++i)
                {
                    Smelter.ItemConversion entry = smelter.m_conversion[i];
                    if (entry == null || entry.m_from == null || entry.m_to == null)
                    {
                        continue;
                    }

                    // Smelter lines carry neither a count nor a time.
                    conversionLines.Add(FormatItem(entry.m_from) + "  →  " + FormatItem(entry.m_to));
                }
            }

            if (cookingStation != null && cookingStation.m_conversion != null)
            {
                totalConversions += cookingStation.m_conversion.Count;
                for (int i = 0; i < cookingStation.m_conversion.Count && conversionLines.Count < MaxVisibleConversions; ++i)
                {
                    CookingStation.ItemConversion entry = cookingStation.m_conversion[i];
                    if (entry == null || entry.m_from == null || entry.m_to == null)
                    {
                        continue;
                    }

                    StringBuilder lineBuilder = new StringBuilder();
                    lineBuilder.Append(FormatItem(entry.m_from));
                    lineBuilder.Append("  →  ");
                    lineBuilder.Append(FormatItem(entry.m_to));
                    if (entry.m_cookTime > 0f)
                    {
                        lineBuilder.Append("  (");
                        lineBuilder.Append(entry.m_cookTime.ToString("0.#"));
                        lineBuilder.Append("s)");
                    }
                    conversionLines.Add(lineBuilder.ToString());
                }
            }

            if (fermenter != null && fermenter.m_conversion != null)
            {
                totalConversions += fermenter.m_conversion.Count;
                for (int i = 0; i < fermenter.m_conversion.Count && conversionLines.Count < MaxVisibleConversions; ++i)
                {
                    Fermenter.ItemConversion entry = fermenter.m_conversion[i];
                    if (entry == null || entry.m_from == null || entry.m_to == null)
                    {
                        continue;
                    }

                    StringBuilder lineBuilder = new StringBuilder();
                    lineBuilder.Append(FormatItem(entry.m_from));
                    lineBuilder.Append("  →  ");
                    // Fermenter lines show the produced count but no time.
                    if (entry.m_producedItems > 1)
                    {
                        lineBuilder.Append(entry.m_producedItems);
                        lineBuilder.Append("× ");
                    }
                    lineBuilder.Append(FormatItem(entry.m_to));
                    conversionLines.Add(lineBuilder.ToString());
                }
            }

            StringBuilder text = new StringBuilder(512);

            text.Append("<color=orange>$tag_ban_conversions_header_bal</color>");
            // When every entry was skipped, or all lists were empty, a localized "none" line
            // replaces the list.
            if (conversionLines.Count == 0)
            {
                text.Append("\n$tag_norlazo_station_conversions_none_bal");
            }
            else
            {
                for (int i = 0; i < conversionLines.Count; ++i)
                {
                    text.Append("\n• ");
                    text.Append(conversionLines[i]);
                }

                // For example, 15 entries with 12 shown appends "+3" followed by the localized
                // "more" text.
                if (totalConversions > conversionLines.Count)
                {
                    text.Append("\n\n+");
                    text.Append(totalConversions - conversionLines.Count);
                    text.Append(" $tag_norlazo_station_conversions_more_bal");
                }
            }

            string displayName = GetStationDisplayName(prefab, stationPrefabName);
            // The id is built from the station prefab name and not from the id that was passed in,
            // and both triggers are empty strings.
            tutorial = new Tutorial.TutorialText
            {
                m_name = StationTutorialService.GetTutorialId(stationPrefabName),
                m_globalKeyTrigger = string.Empty,
                m_tutorialTrigger = string.Empty,
                m_topic = displayName,
                m_label = displayName,
                m_isMunin = true,
                m_text = text.ToString()
            };
            return true;
        }

        /// <summary>
        /// Prefers the Piece's m_name when it is non-empty, otherwise the given fallback name.
        /// </summary>
        private static string GetStationDisplayName(GameObject prefab, string fallback)
        {
            Piece piece = prefab.GetComponent<Piece>();
            if (piece != null && !string.IsNullOrEmpty(piece.m_name))
            {
                return piece.m_name;
            }
            return fallback;
        }

        /// <summary>
        /// Prefers the shared item name, then the object name, and "?" when neither is available.
        /// </summary>
        private static string FormatItem(ItemDrop item)
        {
            if (item == null)
            {
                return "?";
            }

            string name = item.m_itemData != null && item.m_itemData.m_shared != null
                ? item.m_itemData.m_shared.m_name
                : null;
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            return item.gameObject != null ? item.gameObject.name : "?";
        }
    }
}
