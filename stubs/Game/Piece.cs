// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    /// <summary>
    /// Entries are never removed here, so destroyed pieces stay in the list and are only skipped by
    /// null checks; the game removes a piece from the list when it is destroyed.
    /// </summary>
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
        public bool m_upgraderResource;

        public int GetAmount(int qualityLevel)
        {
            if (qualityLevel <= 1)
            {
                return m_amount;
            }
            return (qualityLevel - 1) * m_amountPerLevel;
        }
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public ComfortGroup m_comfortGroup;
    public UsageTagFlags m_usage;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_enabled = true;
    public bool m_isUpgrade;
    public int m_comfort;
    public GameObject m_comfortObject;
    public bool m_groundPiece;
    public bool m_allowAltGroundPlacement;
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_vegetationGroundOnly;
    public bool m_waterPiece;
    public bool m_clipGround;
    public bool m_clipEverything;
    public bool m_inCeilingOnly;
    public bool m_allowedInDungeons;
    public float m_spaceRequirement;
    public bool m_repairPiece;
    public bool m_canRotate = true;
    public bool m_allowRotatedOverlap;
    public List<Piece> m_blockingPieces = new List<Piece>();
    public float m_blockRadius;
    public ZNetView m_mustConnectTo;
    public float m_connectRadius;
    public bool m_mustBeAboveConnected;
    public bool m_requireDeepSnow;
    public bool m_allowedInDeepSnow;
    public Heightmap.Biome m_onlyInBiome;
    public bool m_haveCenter = true;
    public CraftingStation m_craftingStation;
    public bool m_canBeRemoved = true;
    public bool m_targetNonPlayerBuilt = true;
    public float m_returnResourceHeightOffset = 1f;
    public EffectList m_placeEffect = new EffectList();
    public ZNetView m_nview;

    private long m_creator;

    public void Awake()
    {
        s_allPieces.Add(this);
        m_nview = GetComponent<ZNetView>();
    }

    public void SetInvalidPlacementHeightlight(bool enabled)
    {
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            foreach (Material material in renderer.materials)
            {
                material.color = enabled ? new Color(1f, 0f, 0f, 1f) : Color.white;
            }
        }
    }

    /// <summary>
    /// The creator lives only in this object's field; the game keeps it in the piece's network
    /// data, so it is saved and shared.
    /// </summary>
    public long GetCreator()
    {
        return m_creator;
    }

    /// <summary>Set by the host when a player builds the piece.</summary>
    public void SetCreator(long uid)
    {
        m_creator = uid;
    }

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in s_allPieces)
        {
            // Counts placement ghosts as well; the game skips pieces on its ghost layer.
            if (piece != null && Vector3.Distance(piece.transform.position, p) < radius)
            {
                pieces.Add(piece);
            }
        }
    }
}
