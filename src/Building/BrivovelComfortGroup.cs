/*
 * Keeps a registry that gives custom comfort groups, numbered from 1000 up, a name that can be
 * looked up in both directions, and lets them stand beside the vanilla Piece.ComfortGroup values.
 * Custom groups are created only by Define, which runs from the static field initializers, and it
 * fills two dictionaries that every lookup method reads. Name lookups check the custom names first
 * and then fall back to parsing the name as a vanilla enum member. ID lookups, name lookups and
 * the IsX checks count a value as known if it is registered here or defined in the enum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Building
{
    /// <summary>
    /// Registry of custom comfort groups.
    ///
    /// Every custom comfort group is defined explicitly with Define(id, name),
    /// using IDs from 1000 upward, and can be looked up by name or by ID.
    /// </summary>
    internal static class BrivovelComfortGroup
    {
        /// <summary>
        /// Maps each custom ID to its display name; vanilla groups are never added here.
        /// </summary>
        private static readonly Dictionary<int, string> NamesById =
            new Dictionary<int, string>();

        /// <summary>
        /// Maps names to groups without regard to case, so "plants" and "Plants" count as the same
        /// key and as a duplicate.
        /// </summary>
        private static readonly Dictionary<string, Piece.ComfortGroup> GroupsByName =
            new Dictionary<string, Piece.ComfortGroup>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs every check before either Add, so a rejected definition leaves both dictionaries
        /// unchanged. A failure here throws while the class is being initialized, so the type
        /// becomes unusable.
        /// </summary>
        private static Piece.ComfortGroup Define(int id, string name)
        {
            if (id < 1000)
            {
                throw new System.InvalidOperationException(
                    "Brivovel custom comfort group IDs must start at 1000. Invalid group: " +
                    name + " (" + id + ")");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new System.InvalidOperationException(
                    "Brivovel comfort group name cannot be empty.");
            }

            if (NamesById.ContainsKey(id))
            {
                throw new System.InvalidOperationException(
                    "Duplicate Brivovel comfort group ID: " + id +
                    " for group '" + name + "'.");
            }

            if (GroupsByName.ContainsKey(name))
            {
                throw new System.InvalidOperationException(
                    "Duplicate Brivovel comfort group name: '" + name + "'.");
            }

            // The custom group is just the integer cast to the enum type, so it needs no matching
            // enum member.
            Piece.ComfortGroup group = (Piece.ComfortGroup)id;

            NamesById.Add(id, name);
            GroupsByName.Add(name, group);

            return group;
        }

        /// <summary>
        /// Static initializers run in the order they are written, so these fields must stay below
        /// the two dictionaries; if they were moved above them, Define would run while the
        /// dictionaries were still null.
        /// </summary>
        public static readonly Piece.ComfortGroup Plants =
            Define(1000, "Plants");

        public static readonly Piece.ComfortGroup Details =
            Define(1001, "Details");

        public static readonly Piece.ComfortGroup Statue =
            Define(1002, "Statue");

        public static readonly Piece.ComfortGroup Clutter =
            Define(1003, "Clutter");

        public static readonly Piece.ComfortGroup Stands =
            Define(1004, "Stands");

        public static readonly Piece.ComfortGroup Decoration =
            Define(1005, "Decoration");

        public static readonly Piece.ComfortGroup Art =
            Define(1006, "Art");

        /// <summary>
        /// Throws instead of returning false, for callers that treat an unknown name as a
        /// configuration error.
        /// </summary>
        public static Piece.ComfortGroup GetGroup(string name)
        {
            Piece.ComfortGroup group;

            if (TryGetGroup(name, out group))
            {
                return group;
            }

            throw new System.ArgumentException(
                "Unknown comfort group '" + name + "'.",
                "name");
        }

        public static bool TryGetGroup(string name, out Piece.ComfortGroup group)
        {
            // The out value is reset to 0 so that every false return leaves the same default.
            group = (Piece.ComfortGroup)0;

            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            name = name.Trim();

            // Custom names are checked first, so a custom name that matches a vanilla member hides
            // the vanilla group.
            if (GroupsByName.TryGetValue(name, out group))
            {
                return true;
            }

            // Allows vanilla group names too.
            Piece.ComfortGroup vanillaParsedGroup;

            // Enum.TryParse also accepts numeric text such as "1000" and comma-separated names;
            // IsDefined then turns down any result that is not a single member of the enum.
            if (Enum.TryParse(name, true, out vanillaParsedGroup))
            {
                if (Enum.IsDefined(typeof(Piece.ComfortGroup), vanillaParsedGroup))
                {
                    group = vanillaParsedGroup;
                    return true;
                }
            }

            return false;
        }

        public static Piece.ComfortGroup GetGroup(int id)
        {
            Piece.ComfortGroup group = (Piece.ComfortGroup)id;

            // Accepts an ID that is either a registered custom group or a defined vanilla member;
            // anything else throws.
            if (NamesById.ContainsKey(id) || Enum.IsDefined(typeof(Piece.ComfortGroup), group))
            {
                return group;
            }

            throw new System.ArgumentException(
                "Unknown comfort group ID: " + id,
                "id");
        }

        public static bool TryGetGroup(int id, out Piece.ComfortGroup group)
        {
            group = (Piece.ComfortGroup)id;

            if (NamesById.ContainsKey(id) || Enum.IsDefined(typeof(Piece.ComfortGroup), group))
            {
                return true;
            }

            // On failure the out value is reset so that callers do not get the unknown cast value.
            group = (Piece.ComfortGroup)0;
            return false;
        }

        public static int GetId(Piece.ComfortGroup group)
        {
            return (int)group;
        }

        /// <summary>
        /// Falls back in three steps: custom name, then enum name, then the bare number. For
        /// example, an unregistered and undefined 1500 returns "1500".
        /// </summary>
        public static string GetName(Piece.ComfortGroup group)
        {
            int id = (int)group;
            string name;

            if (NamesById.TryGetValue(id, out name))
            {
                return name;
            }

            if (Enum.IsDefined(typeof(Piece.ComfortGroup), group))
            {
                return group.ToString();
            }

            return id.ToString();
        }

        /// <summary>
        /// For example, Plants gives "Plants (1000)".
        /// </summary>
        public static string GetDebugName(Piece.ComfortGroup group)
        {
            return GetName(group) + " (" + GetId(group) + ")";
        }

        public static bool IsCustom(Piece.ComfortGroup group)
        {
            return NamesById.ContainsKey((int)group);
        }

        public static bool IsVanilla(Piece.ComfortGroup group)
        {
            return Enum.IsDefined(typeof(Piece.ComfortGroup), group);
        }

        public static bool IsKnown(Piece.ComfortGroup group)
        {
            return IsCustom(group) || IsVanilla(group);
        }

        /// <summary>
        /// Sets the group without checking that it is known; use IsKnown first if that matters.
        /// </summary>
        public static void SetGroup(Piece piece, Piece.ComfortGroup group)
        {
            if (piece == null)
            {
                throw new System.ArgumentNullException("piece");
            }

            piece.m_comfortGroup = group;
        }

        /// <summary>
        /// Sets the comfort value and the group together; neither value is checked.
        /// </summary>
        public static void SetComfort(Piece piece, int comfort, Piece.ComfortGroup group)
        {
            if (piece == null)
            {
                throw new System.ArgumentNullException("piece");
            }

            piece.m_comfort = comfort;
            piece.m_comfortGroup = group;
        }
    }
}
