/*
 * Networked placeable that turns fuel items into randomly chosen drops over time, gated by biome,
 * roof, cover and day or night. Awake finds the ZNetView, registers the add-fuel RPC and starts a
 * repeating UpdatePlanter timer. Each tick recomputes a cached status from cover, fuel and time
 * and toggles the visual objects; on the owner it also adds the tick length to a product counter
 * in the ZDO. When that counter reaches m_secPerUnit, SpawnItem spawns items, deducts fuel and
 * resets the counter. Fuel and progress live in the ZDO, which only the owner writes.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using UnityEngine;
using Brivovel.Core.Networking;

namespace Brivovel.Components {
public class HerbPlanter : MonoBehaviour, Hoverable, Interactable
{
    public bool m_requireDay = true;
    public bool m_requireNight;
    public Heightmap.Biome m_notInBiome = Heightmap.Biome.Mountain | Heightmap.Biome.DeepNorth;
    public string m_name = "HerbPlanter";
    public float m_fuelPerProduct = 1f;
    public float m_secPerUnit = 50f;
    public int m_amount = 1;
    public List<ItemDrop> m_spawnItems = new List<ItemDrop>();
    public float m_tick = 5f;
    public float m_maxCover = 0.25f;
    public EffectList m_fuelAddedEffects = new EffectList();
    public EffectList m_produceEffects = new EffectList();
    public ItemDrop m_fuel;
    public Transform m_spawnPoint;
    public Transform m_coverPoint;
    public bool m_requiresRoof;
    public bool m_requireExpose;
    public string m_wrongBiome = "$tag_wrong_biome_bal";
    public string m_wrongTime = "$tag_wrong_time_bal";
    public string m_missingRoof = "$tag_missing_roof_bal";
    public string m_dontNeedRoof = "$tag_dont_need_roof_bal";
    public string m_notEnoughCover = "$tag_wrongBiome_bal";
    public string m_toMuchCover = "$tag_to_much_cover_bal";
    public string m_growing = "$tag_growing_bal";
    public string m_sproutSoon = "$tag_sproutSoon_bal";
    public string m_missingFuel = "$tag_missingFuel_bal";
    public GameObject m_enabledObject;
    public GameObject m_disabledObject;
    public GameObject m_haveFuelObject;
    /// <summary>
    /// Cached per client by UpdatePlanter. Sprout, SpawnItem and WillSpawnSoon read this value
    /// instead of recomputing it.
    /// </summary>
    private Status status = Status.Empty;
    /// <summary>
    /// Written as side effects each time CheckCover runs.
    /// </summary>
    private bool m_exposed = false;
    private bool m_hasRoof = false;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null)
            m_nview = GetComponentInParent<ZNetView>();
        // Without a ZDO, nothing is registered or scheduled, so the planter never ticks.
        if (m_nview == null || m_nview.GetZDO() == null)
            return;

        m_nview.Register("RPC_AddFuel", new Action<long>(RPC_AddFuel));
        WearNTear wearNTear = GetComponent<WearNTear>();
        if (wearNTear != null)
            wearNTear.m_onDestroyed += OnDestroyed;
        // Keeps the timer period at least one second.
        if (m_tick < 1f)
            m_tick = 1f;
        // Because m_tick is at least 1 here, the Min is always 1, so the offset falls in [0,1) and
        // staggers instances. For example, an instance ID of 10 gives 1.37, which wraps to 0.37,
        // so with m_tick 5 the first tick fires at 5.37 s.
        float offset = Mathf.Repeat(GetInstanceID() * 0.137f, Mathf.Min(m_tick, 1f));
        InvokeRepeating("UpdatePlanter", m_tick + offset, m_tick);
    }

    public string GetHoverText()
    {
        // Without ward access the hover shows only the name and a no-access line.
        if (!PrivateArea.CheckAccess(transform.position, 0.0f, false, false))
            return Localization.instance.Localize(m_name + "\n$piece_noaccess");
        var fuelName = m_fuel != null && m_fuel.m_itemData != null && m_fuel.m_itemData.m_shared != null ? m_fuel.m_itemData.m_shared.m_name : "$tag_fuel_bal";
        var stateText = GetCurrentStateText();
        // Fuel prints with up to two decimals, so 2.5 shows as 2.5 and 3 as 3.
        var hoverText = string.Format("{0} ({1}: {2:0.##})\n{3}\n[<color=yellow><b>1-8</b></color>] $piece_smelter_add {1}", m_name, fuelName, GetFuel(), stateText);
        return Localization.instance.Localize(hoverText);
    }

    public string GetHoverName() => m_name;

    public float GetHoverOffset() => 0.0f;

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (user == null || m_nview == null || !m_nview.IsValid() || m_fuel == null)
            return false;
        // Returns true without acting, so the use counts as handled but nothing is spent.
        if (!PrivateArea.CheckAccess(transform.position, 0.0f, true, false))
            return true;
        // A null item falls back to searching the inventory for the fuel by its shared name.
        if (item == null)
        {
            item = FindCookableItem(user.GetInventory());
            if (item == null)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
                return false;
            }
        }
        // Fuel is matched by comparing the drop prefab name with the m_fuel prefab name.
        if (item.m_dropPrefab == null || item.m_dropPrefab.name != m_fuel.name)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
            return false;
        }
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        // The RPC goes to the ZDO owner, which adds one unit after its own distance and ward
        // checks. The item is removed here right after sending.
        m_nview.InvokeRPC("RPC_AddFuel");
        user.GetInventory().RemoveItem(item, 1);
        return true;
    }

    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        if (inventory == null || m_fuel == null || m_fuel.m_itemData == null || m_fuel.m_itemData.m_shared == null)
            return null;
        return inventory.GetItem(m_fuel.m_itemData.m_shared.m_name);
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user == null)
            return false;
        if (!PrivateArea.CheckAccess(transform.position, 0.0f, true, false))
            return true;
        user.Message(MessageHud.MessageType.Center, GetCurrentStateText());
        return true;
    }

    /// <summary>
    /// The order sets precedence: placement problems first, then fuel, then time. A blocked planter
    /// therefore never reports missing fuel.
    /// </summary>
    private string GetCurrentStateText()
    {
        var cover = CheckCover();
        if (!string.IsNullOrEmpty(cover))
            return cover;
        if (!HasFuel())
            return m_missingFuel;
        if (!CheckDayNightTime())
            return m_wrongTime;
        if (WillSpawnSoon())
            return m_sproutSoon;
        return m_growing;
    }

    private bool WillSpawnSoon()
    {
        if (m_nview == null || !m_nview.IsValid() || m_nview.GetZDO() == null)
            return false;
        // With m_tick 5 and m_secPerUnit 50, this turns true once stored progress reaches 30,
        // which is within four ticks of sprouting.
        return GetStatus() == Status.Growing && m_nview.GetZDO().GetFloat(ZDOVars.s_product) + m_tick * 4f >= m_secPerUnit;
    }

    public void UpdatePlanter()
    {
        if (m_nview == null || !m_nview.IsValid() || m_nview.GetZDO() == null)
            return;
        // Cover is checked first, and the check also refreshes m_exposed and m_hasRoof.
        var blocked = UpdateCover();
        var rightTime = CheckDayNightTime();
        if (blocked)
        {
            status = Status.Blocked;
            SetActive(m_disabledObject, true);
            SetActive(m_enabledObject, false);
            SetActive(m_haveFuelObject, HasFuel());
        }
        else
        {
            SetActive(m_disabledObject, false);
            if (!HasFuel())
            {
                status = Status.Empty;
                SetActive(m_haveFuelObject, false);
                SetActive(m_enabledObject, false);
            }
            else
            {
                SetActive(m_haveFuelObject, true);
                if (!rightTime)
                {
                    status = Status.Inactive;
                    SetActive(m_enabledObject, false);
                }
                else
                {
                    status = Status.Growing;
                    SetActive(m_enabledObject, true);
                    // Non-owners only update visuals and status. Progress is written by the owner
                    // alone.
                    if (!m_nview.IsOwner())
                        return;
                    // Each growing tick adds the tick length, so with the defaults of 5 and 50,
                    // ten growing ticks produce one harvest.
                    var product = Mathf.Max(0.0f, m_nview.GetZDO().GetFloat(ZDOVars.s_product)) + m_tick;
                    m_nview.GetZDO().Set(ZDOVars.s_product, product);
                    if (!Sprout())
                        return;
                    // SpawnItem requires Ready. The status lasts only within this call, because
                    // SpawnItem sets Growing again.
                    status = Status.Ready;
                    SpawnItem();
                }
            }
        }
    }

    private bool Sprout() => GetStatus() == Status.Growing && m_nview != null && m_nview.GetZDO() != null && m_nview.GetZDO().GetFloat(ZDOVars.s_product) >= m_secPerUnit;

    private void SpawnItem()
    {
        if (GetStatus() != Status.Ready || m_nview == null || !m_nview.IsOwner())
            return;
        // With nothing to spawn, progress is reset and no fuel is spent, so the next attempt comes
        // after another full cycle.
        if (m_spawnItems == null || m_spawnItems.Count == 0)
        {
            Core.Diagnostics.ModLog.WarningOnce("herb-planter-no-spawn-items:" + name, "[HerbPlanter] '" + name + "' has no spawn items configured.");
            m_nview.GetZDO().Set(ZDOVars.s_product, 0.0f);
            status = Status.Growing;
        }
        else
        {
            var itemDrop = GetRandomItem();
            if (itemDrop == null)
                return;
            var position = m_spawnPoint != null ? m_spawnPoint.position + Vector3.up : transform.position + Vector3.up;
            if (m_produceEffects != null)
                m_produceEffects.Create(position, Quaternion.identity);
            // A negative m_amount yields no items. Each copy is jittered within 0.25 horizontally
            // and raised 0.1 per index.
            var count = Mathf.Max(0, m_amount);
            for (var index = 0; index < count; ++index)
            {
                var offset = UnityEngine.Random.insideUnitCircle * 0.25f;
                var pos = position + new Vector3(offset.x, 0.1f * index, offset.y);
                var gameObject = UnityEngine.Object.Instantiate(itemDrop, pos, Quaternion.identity);
                Core.Compatibility.CheatedItemCompat.FinalizeNewItem(gameObject);
            }
            // Fuel is spent per product, not per tick, so with m_fuelPerProduct 1, three fuel
            // gives three harvests. A negative cost counts as zero.
            SetFuel(Mathf.Max(0.0f, GetFuel() - Mathf.Max(0.0f, m_fuelPerProduct)));
            m_nview.GetZDO().Set(ZDOVars.s_product, 0.0f);
            status = Status.Growing;
        }
    }

    private void RPC_AddFuel(long sender)
    {
        // Only the owner applies fuel, and only for a sender resolved within 25 units that has
        // ward access.
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_fuel == null || !IsNearbyPlayerSender(sender))
            return;
        // Each RPC adds exactly one unit, matching the single item that UseItem removes.
        SetFuel(GetFuel() + 1f);
        if (m_fuelAddedEffects != null)
            m_fuelAddedEffects.Create(transform.position, transform.rotation, transform);
    }

    private bool IsNearbyPlayerSender(long sender) => NetworkInteractionGuard.TryResolveNearby(sender, transform.position, 25f, out Player player) && NetworkInteractionGuard.HasWardAccess(player, transform.position);

    private bool HasFuel() => GetFuel() > 0.0;

    private float GetFuel()
    {
        return m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) : 0.0f;
    }

    private void SetFuel(float fuel)
    {
        if (m_nview == null || !m_nview.IsValid() || m_nview.GetZDO() == null) return;
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Max(0.0f, fuel));
    }

    private bool UpdateCover() => !string.IsNullOrEmpty(CheckCover());

    private string CheckCover()
    {
        var point = m_coverPoint != null ? m_coverPoint.position : transform.position;
        Cover.GetCoverForPoint(point, out var cover, out m_hasRoof, 0.5f);
        // Cover below m_maxCover (default 0.25) counts as exposed.
        m_exposed = cover < m_maxCover;
        // Returns the first failing reason. An empty string means placement is acceptable.
        if (CheckBiome())
            return m_wrongBiome;
        if (m_requiresRoof && !m_hasRoof)
            return m_missingRoof;
        if (!m_requiresRoof && m_hasRoof)
            return m_dontNeedRoof;
        // A planter that does not require exposure must be covered, and one that requires it must
        // be open.
        if (!m_requireExpose && m_exposed)
            return m_notEnoughCover;
        return m_requireExpose && !m_exposed ? m_toMuchCover : string.Empty;
    }

    public Status GetStatus() => status;

    private ItemDrop GetRandomItem()
    {
        if (m_spawnItems == null || m_spawnItems.Count == 0)
            return null;
        return m_spawnItems[UnityEngine.Random.Range(0, m_spawnItems.Count)];
    }

    /// <summary>
    /// m_notInBiome is a flag mask. Any overlap with the current biome returns true, meaning the
    /// biome is excluded.
    /// </summary>
    private bool CheckBiome() => (Heightmap.FindBiome(transform.position) & m_notInBiome) != 0;

    /// <summary>
    /// In daylight m_requireDay decides, otherwise m_requireNight does. The defaults allow growth
    /// only by day.
    /// </summary>
    private bool CheckDayNightTime() => EnvMan.IsDaylight() ? m_requireDay : m_requireNight;

    /// <summary>
    /// Only the owner drops fuel, so other clients return here and the refund happens once.
    /// </summary>
    private void OnDestroyed()
    {
        if (m_nview == null || !m_nview.IsOwner())
            return;
        DropAllItems();
    }

    private void DropAllItems()
    {
        if (m_fuel == null)
            return;
        var fuel = m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0.0f) : 0.0f;
        // Fractional fuel is discarded, so 2.7 fuel drops two items.
        var count = Mathf.FloorToInt(Mathf.Max(0.0f, fuel));
        for (var index = 0; index < count; ++index)
        {
            var gameObject = UnityEngine.Object.Instantiate(m_fuel.gameObject, transform.position + Vector3.up + UnityEngine.Random.insideUnitSphere * 0.3f, Quaternion.Euler(0.0f, UnityEngine.Random.Range(0, 360), 0.0f));
            Core.Compatibility.CheatedItemCompat.FinalizeNewItem(gameObject);
        }
    }

    /// <summary>
    /// Skips null targets and states that are already set.
    /// </summary>
    private static void SetActive(GameObject gameObject, bool active)
    {
        if (gameObject == null || gameObject.activeSelf == active)
            return;
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Ready exists only during a spawn. Blocked, Empty and Inactive each stop progress.
    /// </summary>
    public enum Status
    {
        Empty,
        Growing,
        Blocked,
        Inactive,
        Ready,
    }
}
}
