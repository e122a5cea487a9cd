// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Container : MonoBehaviour
{
    public enum PrivacySetting
    {
        Private,
        Group,
        Public
    }

    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_checkGuardStone;
    public bool m_autoDestroyEmpty;
    public DropTable m_defaultItems = new DropTable();

    private Inventory m_inventory;
    private bool m_inUse;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public bool IsInUse()
    {
        return m_inUse;
    }

    /// <summary>
    /// Ignores playerID and admits only Public containers, unlike the game, where the creator of a
    /// Private container is also let in.
    /// </summary>
    public bool CheckAccess(long playerID)
    {
        return m_privacy == PrivacySetting.Public;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        if (InventoryGui.instance != null)
        {
            InventoryGui.instance.Show(this);
        }
        return true;
    }
}
