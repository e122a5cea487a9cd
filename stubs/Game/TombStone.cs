// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public class TombStone : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EasyFitInInventory(Player player)
    {
        Container container = GetComponent<Container>();
        Inventory contents = container != null ? container.GetInventory() : null;
        Inventory own = player != null ? player.GetInventory() : null;
        if (contents == null || own == null)
            return false;
        return own.GetTotalWeight() + contents.GetTotalWeight() <= player.GetMaxCarryWeight();
    }

    /// <summary>
    /// Empty here, unlike the game, where this gives the player a status effect.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GiveBoost()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTakeAllSuccess()
    {
    }

    public bool IsOwner()
    {
        ZNetView view = GetComponent<ZNetView>();
        return view == null || view.IsOwner();
    }
}
