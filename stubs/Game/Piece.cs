// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public static List<Piece> s_allPieces = new List<Piece>();

    public enum PieceCategory
    {
        Misc = 0,
        Crafting = 1,
        BuildingWorkbench = 2,
        BuildingStonecutter = 3,
        Furniture = 4,
        Feasts = 5,
        Food = 6,
        Meads = 7,
        Max = 8,
        All = 100
    }

    public enum ComfortGroup
    {
        None,
        Fire,
        Bed,
        Banner,
        Chair,
        Table,
        Carpet
    }

    [Flags]
    public enum UsageTagFlags
    {
        Default = 0,
        Building = 1,
        Floor = 2,
        Wall = 4,
        Roof = 8,
        Door = 16,
        Gate = 32,
        StoneWood = 64,
        Container = 128,
        Workbench = 256,
        Smelter = 512,
        Cooking = 1024,
        Fermenter = 2048,
        Fireplace = 4096,
        Banner = 8192,
        Removable = 16384,
        NoGrid = 32768
    }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public ComfortGroup m_comfortGroup;
    public UsageTagFlags m_usage;
    public Requirement[] m_resources = new Requirement[0];
}
