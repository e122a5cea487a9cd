// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public class PieceIconData
    {
        public UITooltip m_tooltip;
    }

    public TMP_Text m_healthText;
    public RectTransform m_pieceHealthRoot;
    public Image[] m_foodBars = new Image[0];

    private List<PieceIconData> m_pieceIcons = new List<PieceIconData>();
    private bool m_pieceSelectionVisible;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static bool IsPieceSelectionVisible()
    {
        return instance != null && instance.m_pieceSelectionVisible;
    }

    /// <summary>
    /// FlashHealthBar and the three update methods below have empty bodies in this stub. The game's
    /// Hud animates the health bar and redraws the crosshair, food bars and build list in them.
    /// </summary>
    public void FlashHealthBar()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateCrosshair(Player player, float bowDrawPercentage)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateFood(Player player)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdatePieceList(Player player, Vector2Int selectedNr, Piece.PieceCategory category, bool updateAllBuildStatuses)
    {
    }
}
