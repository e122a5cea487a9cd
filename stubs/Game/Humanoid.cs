// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class Humanoid : Character
{
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_ammoItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_trinketItem;
    public ItemDrop.ItemData m_hiddenRightItem;
    public ItemDrop.ItemData m_hiddenLeftItem;
    public EffectList m_pickupEffects = new EffectList();
    public EffectList m_dropEffects = new EffectList();
    public EffectList m_consumeItemEffects = new EffectList();
    public EffectList m_perfectBlockEffect = new EffectList();
    public Inventory m_inventory;
    public VisEquipment m_visEquipment;
    public Attack m_currentAttack;
    public ItemDrop m_unarmedWeapon;
    public HashSet<StatusEffect> m_equipmentStatusEffects = new HashSet<StatusEffect>();

    public override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon())
        {
            return m_rightItem;
        }
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch)
        {
            return m_leftItem;
        }
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData GetCurrentBlocker()
    {
        if (m_leftItem != null)
        {
            return m_leftItem;
        }
        return GetCurrentWeapon();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || InAttack() || IsDead())
        {
            return false;
        }
        Attack attack = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (attack == null)
        {
            return false;
        }
        m_currentAttack = attack.Clone();
        if (!m_currentAttack.Start(this, weapon))
        {
            m_currentAttack = null;
            return false;
        }
        return true;
    }

    /// <summary>The engine's late frame step runs the current attack on; an attack that has ended is cleared.</summary>
    public void LateUpdate()
    {
        if (m_currentAttack == null)
        {
            return;
        }
        m_currentAttack.Update(Time.deltaTime);
        if (m_currentAttack != null && m_currentAttack.IsDone())
        {
            m_currentAttack = null;
        }
    }

    public override bool InAttack()
    {
        return m_currentAttack != null && !m_currentAttack.IsDone();
    }

    /// <summary>
    /// This stub treats every block made with a blocker as total: each damage value is multiplied
    /// by zero. The game weighs the blocker's block power against the hit and spends stamina. It
    /// can let part of the damage through or stagger the blocker.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker)
    {
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null || !IsBlocking())
        {
            return false;
        }
        hit.ApplyModifier(0f);
        return true;
    }

    /// <summary>
    /// This always gives true in this stub. The game gives false while a weapon that needs
    /// reloading has not been loaded.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool IsWeaponLoaded()
    {
        return true;
    }

    /// <summary>
    /// autoequip and autoPickupDelay are ignored here, and no pickup effect plays. The game can
    /// equip the picked-up item and plays m_pickupEffects.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        if (go == null || m_inventory == null)
        {
            return false;
        }
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null)
        {
            return false;
        }
        bool added = m_inventory.AddItem(drop.m_itemData);
        if (added)
        {
            Object.Destroy(go);
        }
        return added;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (inventory == null || item == null || amount <= 0)
        {
            return false;
        }
        if (IsItemEquiped(item))
        {
            UnequipItem(item, false);
        }
        if (!inventory.RemoveItem(item, amount))
        {
            return false;
        }
        ItemDrop.DropItem(item, amount, transform.position + transform.forward + transform.up, transform.rotation);
        return true;
    }

    /// <summary>
    /// triggerEquipEffects is ignored here and no equip effect is played. The game plays the item's
    /// equip effects when it is true.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || IsItemEquiped(item))
        {
            return false;
        }
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet:
                UnequipItem(m_helmetItem, false);
                m_helmetItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                UnequipItem(m_chestItem, false);
                m_chestItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                UnequipItem(m_legItem, false);
                m_legItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                UnequipItem(m_shoulderItem, false);
                m_shoulderItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Utility:
                UnequipItem(m_utilityItem, false);
                m_utilityItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Trinket:
                UnequipItem(m_trinketItem, false);
                m_trinketItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Ammo:
                UnequipItem(m_ammoItem, false);
                m_ammoItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_leftItem, false);
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
            default:
                return false;
        }
        item.m_equipped = true;
        SetupEquipment();
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        item.m_equipped = false;
        SetupEquipment();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UnequipAllItems()
    {
        UnequipItem(m_rightItem, false);
        UnequipItem(m_leftItem, false);
        UnequipItem(m_chestItem, false);
        UnequipItem(m_legItem, false);
        UnequipItem(m_helmetItem, false);
        UnequipItem(m_ammoItem, false);
        UnequipItem(m_shoulderItem, false);
        UnequipItem(m_utilityItem, false);
        UnequipItem(m_trinketItem, false);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool IsItemEquiped(ItemDrop.ItemData item)
    {
        return item != null && (m_rightItem == item || m_leftItem == item || m_chestItem == item || m_legItem == item
            || m_ammoItem == item || m_helmetItem == item || m_shoulderItem == item || m_utilityItem == item || m_trinketItem == item);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetupEquipment()
    {
        if (m_visEquipment != null)
        {
            m_visEquipment.UpdateEquipmentVisuals();
        }
        UpdateEquipmentStatusEffects();
    }

    /// <summary>
    /// Only each item's own equip status effect is gathered here. The game also grants armour set
    /// bonuses once enough pieces of a set are worn.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateEquipmentStatusEffects()
    {
        HashSet<StatusEffect> wanted = new HashSet<StatusEffect>();
        foreach (ItemDrop.ItemData item in GetEquippedSlotItems())
        {
            if (item != null && item.m_shared.m_equipStatusEffect != null)
            {
                wanted.Add(item.m_shared.m_equipStatusEffect);
            }
        }
        foreach (StatusEffect old in m_equipmentStatusEffects)
        {
            if (!wanted.Contains(old))
            {
                m_seman.RemoveStatusEffect(old.NameHash(), true);
            }
        }
        foreach (StatusEffect effect in wanted)
        {
            if (!m_equipmentStatusEffects.Contains(effect))
            {
                m_seman.AddStatusEffect(effect);
            }
        }
        m_equipmentStatusEffects = wanted;
    }

    /// <summary>The eight slots whose items give equipment effects (ammunition excluded), in slot order; empty slots are null.</summary>
    protected ItemDrop.ItemData[] GetEquippedSlotItems()
    {
        return new ItemDrop.ItemData[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem };
    }
}
