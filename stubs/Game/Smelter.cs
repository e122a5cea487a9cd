// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public string m_name = "Smelter";
    public string m_addOreTooltip = "";
    public string m_emptyOreTooltip = "";
    public Switch m_addWoodSwitch;
    public Switch m_addOreSwitch;
    public Switch m_emptyOreSwitch;
    public Transform m_outputPoint;
    public Transform m_roofCheckPoint;
    public GameObject m_enabledObject;
    public GameObject m_disabledObject;
    public GameObject m_haveFuelObject;
    public GameObject m_haveOreObject;
    public GameObject m_noOreObject;
    public Animator[] m_animators = new Animator[0];
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public int m_fuelPerProduct = 4;
    public float m_secPerProduct = 10f;
    public bool m_spawnStack;
    public bool m_requiresRoof;
    public Windmill m_windmill;
    public SmokeSpawner m_smokeSpawner;
    public EffectList m_oreAddedEffects = new EffectList();
    public EffectList m_fuelAddedEffects = new EffectList();
    public EffectList m_produceEffects = new EffectList();
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    /// <summary>Ore names waiting to be processed, first in first out.</summary>
    public readonly List<string> m_queue = new List<string>();
    public float m_fuel;
    public double m_bakeTimer;

    /// <summary>The conversion whose input item's prefab carries the name.</summary>
    public ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion conversion in m_conversion)
        {
            if (conversion.m_from != null && conversion.m_from.gameObject.name == itemName)
            {
                return conversion;
            }
        }
        return null;
    }

    /// <summary>
    /// The game reads queue size, queued ore, fuel and bake timer from the smelter's networked
    /// object data; this stub keeps them in plain fields.
    /// </summary>
    public int GetQueueSize()
    {
        return m_queue.Count;
    }

    public string GetQueuedOre()
    {
        return m_queue.Count > 0 ? m_queue[0] : "";
    }

    public float GetFuel()
    {
        return m_fuel;
    }

    public double GetBakeTimer()
    {
        return m_bakeTimer;
    }

    public bool IsActive()
    {
        return (m_maxFuel == 0 || m_fuel > 0f) && m_queue.Count > 0;
    }
}
