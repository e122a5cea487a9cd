// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class PieceTable : ScriptableObject
{
    public List<GameObject> m_pieces = new List<GameObject>();

    private int m_selectedPiece;

    public Piece GetSelectedPiece()
    {
        if (m_selectedPiece < 0 || m_selectedPiece >= m_pieces.Count || m_pieces[m_selectedPiece] == null)
        {
            return null;
        }
        return m_pieces[m_selectedPiece].GetComponent<Piece>();
    }
}
