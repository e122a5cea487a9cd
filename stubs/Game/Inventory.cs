// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    private string m_name;
    private Sprite m_bkg;
    private int m_width;
    private int m_height;
    private List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public int GetWidth()
    {
        return m_width;
    }

    public int GetHeight()
    {
        return m_height;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public List<ItemDrop.ItemData> GetAllItemsInGridOrder()
    {
        List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>(m_inventory);
        items.Sort((a, b) => a.m_gridPos.y != b.m_gridPos.y ? a.m_gridPos.y.CompareTo(b.m_gridPos.y) : a.m_gridPos.x.CompareTo(b.m_gridPos.x));
        return items;
    }

    public List<ItemDrop.ItemData> GetAllItemsSortedByName()
    {
        List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>(m_inventory);
        items.Sort((a, b) => string.CompareOrdinal(a.m_shared.m_name, b.m_shared.m_name));
        return items;
    }

    public List<ItemDrop.ItemData> GetEquippedItems()
    {
        List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_equipped)
            {
                items.Add(item);
            }
        }
        return items;
    }

    public int NrOfItems()
    {
        return m_inventory.Count;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int GetEmptySlots()
    {
        return m_width * m_height - m_inventory.Count;
    }

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            weight += item.GetNonStackedWeight() * item.m_stack;
        }
        return weight;
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y)
            {
                return item;
            }
        }
        return null;
    }

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            string itemName = isPrefabName ? (item.m_dropPrefab != null ? item.m_dropPrefab.name : null) : item.m_shared.m_name;
            if (itemName == name && (quality < 0 || item.m_quality == quality))
            {
                return item;
            }
        }
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        return drop != null && CanAddItem(drop.m_itemData, stack);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0)
        {
            stack = item.m_stack;
        }
        return FindFreeStackSpace(item.m_shared.m_name, item.m_quality) + GetEmptySlots() * item.m_shared.m_maxStackSize >= stack;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return false;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData AddItem(string name, int stack, float durability, Vector2i pos, bool equipped, int quality,
        int variant, long crafterID, string crafterName, Dictionary<string, string> customData, int worldLevel, bool pickedUp)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return null;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = Math.Min(stack, item.m_shared.m_maxStackSize);
        item.m_durability = durability >= 0f ? durability : item.GetMaxDurability();
        item.m_equipped = equipped;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_worldLevel = worldLevel;
        item.m_pickedUp = pickedUp;
        if (customData != null)
        {
            item.m_customData = new Dictionary<string, string>(customData);
        }
        bool added = pos.x >= 0 && pos.y >= 0 ? AddItem(item, pos) : AddItem(item);
        return added ? item : null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (pos.x < 0 || pos.y < 0 || pos.x >= m_width || pos.y >= m_height)
        {
            return false;
        }
        ItemDrop.ItemData existing = GetItemAt(pos.x, pos.y);
        if (existing != null)
        {
            if (existing.m_shared.m_name != item.m_shared.m_name || existing.m_quality != item.m_quality ||
                existing.m_stack + item.m_stack > existing.m_shared.m_maxStackSize)
            {
                return false;
            }
            existing.m_stack += item.m_stack;
        }
        else
        {
            item.m_gridPos = pos;
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
        {
            return false;
        }
        int left = item.m_stack;
        if (item.m_shared.m_maxStackSize > 1)
        {
            foreach (ItemDrop.ItemData existing in m_inventory)
            {
                if (left <= 0)
                {
                    break;
                }
                if (existing != item && existing.m_shared.m_name == item.m_shared.m_name && existing.m_quality == item.m_quality)
                {
                    int moved = Math.Min(existing.m_shared.m_maxStackSize - existing.m_stack, left);
                    if (moved > 0)
                    {
                        existing.m_stack += moved;
                        left -= moved;
                    }
                }
            }
        }
        bool first = true;
        while (left > 0)
        {
            Vector2i slot = FindEmptySlot();
            ItemDrop.ItemData stack = first ? item : item.Clone();
            first = false;
            stack.m_stack = Math.Min(left, item.m_shared.m_maxStackSize);
            stack.m_gridPos = slot;
            m_inventory.Add(stack);
            left -= stack.m_stack;
        }
        Changed();
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item))
        {
            return false;
        }
        Changed();
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        Changed();
        return true;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(m_inventory))
        {
            if (amount <= 0)
            {
                break;
            }
            if (item.m_shared.m_name == name)
            {
                int taken = Math.Min(amount, item.m_stack);
                amount -= taken;
                RemoveItem(item, taken);
            }
        }
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        return RemoveItem(item, 1);
    }

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (item == null || !fromInventory.ContainsItem(item) || amount <= 0 || amount > item.m_stack)
        {
            return false;
        }
        ItemDrop.ItemData moved = item.Clone();
        moved.m_stack = amount;
        if (!AddItem(moved, new Vector2i(x, y)))
        {
            return false;
        }
        fromInventory.RemoveItem(item, amount);
        return true;
    }

    public void Changed()
    {
        Changed(true, true);
    }

    /// <summary>
    /// This is empty in this stub, so adding, removing or loading items notifies nothing. The
    /// game's Inventory updates its cached weight and calls its change callback here.
    /// </summary>
    public void Changed(bool syncWithPlayer, bool syncMass)
    {
    }

    /// <summary>
    /// No format version is written ahead of the item count. The game's Inventory starts with one
    /// and reads older layouts by it, so data saved by one is not read correctly by the other.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_crafterID);
            pkg.Write(item.m_crafterName);
            pkg.Write(item.m_customData.Count);
            foreach (KeyValuePair<string, string> pair in item.m_customData)
            {
                pkg.Write(pair.Key);
                pkg.Write(pair.Value);
            }
            pkg.Write(item.m_worldLevel);
            pkg.Write(item.m_pickedUp);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            Vector2i pos = new Vector2i(pkg.ReadInt(), pkg.ReadInt());
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            int variant = pkg.ReadInt();
            long crafterID = pkg.ReadLong();
            string crafterName = pkg.ReadString();
            Dictionary<string, string> customData = new Dictionary<string, string>();
            int customCount = pkg.ReadInt();
            for (int j = 0; j < customCount; j++)
            {
                string key = pkg.ReadString();
                customData[key] = pkg.ReadString();
            }
            int worldLevel = pkg.ReadInt();
            bool pickedUp = pkg.ReadBool();
            if (name != "")
            {
                AddItem(name, stack, durability, pos, equipped, quality, variant, crafterID, crafterName, customData, worldLevel, pickedUp);
            }
        }
        Changed();
    }

    private int FindFreeStackSpace(string name, int quality)
    {
        int space = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && item.m_quality == quality)
            {
                space += item.m_shared.m_maxStackSize - item.m_stack;
            }
        }
        return space;
    }

    private Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    return new Vector2i(x, y);
                }
            }
        }
        return new Vector2i(-1, -1);
    }
}
