/*
 * Describes one generated alchemy item: its prefab and template ids, kind, linked formula and text
 * tokens, with IsProduct true only for the Product kind.
 */
using HarmonyLib;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Alchemy
{
    internal sealed class AlchemyGeneratedItemDefinition
    {
        internal string PrefabId;
        internal string TemplateId;
        internal AlchemyGeneratedItemKind Kind;
        internal AlchemyFormulaDefinition Formula;
        internal string FormulaId;
        internal string NameToken;
        internal string DescriptionToken;

        internal bool IsProduct
        {
            get { return Kind == AlchemyGeneratedItemKind.Product; }
        }
    }
}
