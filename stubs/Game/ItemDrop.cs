// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ItemDrop : MonoBehaviour, Hoverable, Interactable
{
    public static List<ItemDrop> s_instances = new List<ItemDrop>();

    public bool m_autoPickup = true;
    public bool m_autoDestroy = true;
    public GameObject m_pieceEnableObj;
    public GameObject m_pieceDisabledObj;
    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        s_instances.Add(this);
        m_nview = GetComponent<ZNetView>();
        if (m_itemData.m_dropPrefab == null)
        {
            m_itemData.m_dropPrefab = gameObject;
        }
    }

    public void OnDestroy()
    {
        s_instances.Remove(this);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnPlayerDrop()
    {
        m_autoPickup = false;
    }

    public string GetHoverName()
    {
        return m_itemData.m_shared.m_name;
    }

    public static void OnCreateNew(GameObject go, bool cheated = false)
    {
        ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop != null)
        {
            OnCreateNew(drop, cheated);
        }
    }

    public static void OnCreateNew(ItemDrop drop, bool cheated = false)
    {
        drop.m_itemData.m_cheated = cheated;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null)
        {
            return null;
        }
        GameObject instance = Object.Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = instance != null ? instance.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return null;
        }
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_dropPrefab = item.m_dropPrefab;
        if (amount > 0)
        {
            drop.m_itemData.m_stack = amount;
        }
        drop.OnPlayerDrop();
        return drop;
    }

    public static void SaveToZDO(ItemData item, ZDO zdo, int index)
    {
        string prefix = index.ToString() + "_";
        zdo.Set(prefix + "durability", item.m_durability);
        zdo.Set(prefix + "stack", item.m_stack);
        zdo.Set(prefix + "quality", item.m_quality);
        zdo.Set(prefix + "variant", item.m_variant);
        zdo.Set(prefix + "crafterID", item.m_crafterID);
        zdo.Set(prefix + "crafterName", item.m_crafterName);
        zdo.Set(prefix + "worldLevel", item.m_worldLevel);
        zdo.Set(prefix + "pickedUp", item.m_pickedUp);
    }

    public static void LoadFromZDO(ItemData item, ZDO zdo, int index)
    {
        string prefix = index.ToString() + "_";
        item.m_durability = zdo.GetFloat(prefix + "durability", item.m_durability);
        item.m_stack = zdo.GetInt(prefix + "stack", item.m_stack);
        item.m_quality = zdo.GetInt(prefix + "quality", item.m_quality);
        item.m_variant = zdo.GetInt(prefix + "variant", item.m_variant);
        item.m_crafterID = zdo.GetLong(prefix + "crafterID", item.m_crafterID);
        item.m_crafterName = zdo.GetString(prefix + "crafterName", item.m_crafterName);
        item.m_worldLevel = zdo.GetInt(prefix + "worldLevel", item.m_worldLevel);
        item.m_pickedUp = zdo.GetBool(prefix + "pickedUp", item.m_pickedUp);
    }

    [System.Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None = 0,
            Material = 1,
            Consumable = 2,
            OneHandedWeapon = 3,
            Bow = 4,
            Shield = 5,
            Helmet = 6,
            Chest = 7,
            Ammo = 9,
            Customization = 10,
            Legs = 11,
            Hands = 12,
            Trophy = 13,
            TwoHandedWeapon = 14,
            Torch = 15,
            Misc = 16,
            Shoulder = 17,
            Utility = 18,
            Tool = 19,
            Attach_Atgeir = 20,
            Fish = 21,
            TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23,
            Trinket = 24,
            Belt = 25
        }

        public enum AnimationState
        {
            Unarmed,
            OneHanded,
            TwoHandedClub,
            Bow,
            Shield,
            Torch,
            LeftTorch,
            Atgeir,
            TwoHandedAxe,
            FishingRod,
            Crossbow,
            Knives,
            Staves,
            Greatsword,
            MagicItem,
            DualAxes
        }

        [System.Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_dlc = "";
            public ItemType m_itemType = ItemType.Misc;
            public ItemType m_attachOverride;
            public AnimationState m_animationState;
            public Sprite[] m_icons = new Sprite[0];
            public string m_description = "";
            public int m_maxStackSize = 1;
            public bool m_autoStack = true;
            public int m_maxQuality = 1;
            public float m_scaleWeightByQuality;
            public float m_weight = 1f;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_questItem;
            public float m_equipDuration = 1f;
            public PieceTable m_buildPieces;
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public bool m_canBeReparied = true;
            public float m_upgradeChance = 1f;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_movementModifier;
            public float m_heatResistanceModifier;
            public float m_jumpStaminaModifier;
            public float m_attackStaminaModifier;
            public float m_blockStaminaModifier;
            public float m_dodgeStaminaModifier;
            public float m_swimStaminaModifier;
            public float m_sneakStaminaModifier;
            public float m_runStaminaModifier;
            public float m_eitrRegenModifier;
            public float m_armor = 10f;
            public float m_armorPerLevel = 1f;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public float m_blockPower = 10f;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_equipStatusEffect;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_consumeStatusEffect;
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public int m_toolTier;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance = 1f;
            public GameObject m_spawnOnHitTerrain;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public string m_ammoType = "";
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_hitTerrainEffect = new EffectList();
            public EffectList m_blockEffect = new EffectList();
            public EffectList m_startEffect = new EffectList();
            public EffectList m_holdStartEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
            public EffectList m_trailStartEffect = new EffectList();
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public bool m_pickedUp;
        public bool m_cheated;
        public long m_crafterID;
        public string m_crafterName = "";
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.Tool:
                case ItemType.OneHandedWeapon:
                case ItemType.TwoHandedWeapon:
                case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow:
                case ItemType.Shield:
                case ItemType.Helmet:
                case ItemType.Chest:
                case ItemType.Legs:
                case ItemType.Shoulder:
                case ItemType.Ammo:
                case ItemType.Torch:
                case ItemType.Utility:
                case ItemType.Trinket:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsWeapon()
        {
            return m_shared.m_itemType == ItemType.OneHandedWeapon || m_shared.m_itemType == ItemType.Bow ||
                m_shared.m_itemType == ItemType.TwoHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft ||
                m_shared.m_itemType == ItemType.Torch;
        }

        public Sprite GetIcon()
        {
            if (m_shared.m_icons == null || m_shared.m_icons.Length == 0)
            {
                return null;
            }
            return m_shared.m_icons[System.Math.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];
        }

        public float GetMaxDurability()
        {
            return m_shared.m_maxDurability + System.Math.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;
        }

        public float GetNonStackedWeight()
        {
            return m_shared.m_weight * (1f + System.Math.Max(0, m_quality - 1) * m_shared.m_scaleWeightByQuality);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public float GetArmor()
        {
            return GetArmor(m_quality, m_worldLevel);
        }

        /// <summary>
        /// The worldLevel argument is ignored in this stub, so armor grows only with quality,
        /// unlike the game, where world level also raises armor.
        /// </summary>
        public float GetArmor(int quality, float worldLevel)
        {
            return m_shared.m_armor + System.Math.Max(0, quality - 1) * m_shared.m_armorPerLevel;
        }

        public float GetBaseBlockPower()
        {
            return m_shared.m_blockPower + System.Math.Max(0, m_quality - 1) * m_shared.m_blockPowerPerLevel;
        }

        public float GetBlockPower(float skillFactor)
        {
            float blockPower = GetBaseBlockPower();
            return blockPower + blockPower * skillFactor * 0.5f;
        }

        /// <summary>The item's damages with the per-level damages added for each quality level above the first.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public HitData.DamageTypes GetDamage()
        {
            HitData.DamageTypes damages = m_shared.m_damages;
            HitData.DamageTypes perLevel = m_shared.m_damagesPerLevel;
            float levels = System.Math.Max(0, m_quality - 1);
            damages.m_damage += perLevel.m_damage * levels;
            damages.m_blunt += perLevel.m_blunt * levels;
            damages.m_slash += perLevel.m_slash * levels;
            damages.m_pierce += perLevel.m_pierce * levels;
            damages.m_chop += perLevel.m_chop * levels;
            damages.m_pickaxe += perLevel.m_pickaxe * levels;
            damages.m_fire += perLevel.m_fire * levels;
            damages.m_frost += perLevel.m_frost * levels;
            damages.m_lightning += perLevel.m_lightning * levels;
            damages.m_poison += perLevel.m_poison * levels;
            damages.m_spirit += perLevel.m_spirit * levels;
            return damages;
        }

        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride)
        {
            return GetTooltip(item, qualityLevel, crafting, worldLevel, stackOverride, false);
        }

        /// <summary>
        /// This stub writes only the description, quality, durability and weight, and ignores
        /// crafting, worldLevel, stackOverride and compact; the game's tooltip lists many more
        /// stats, such as damage, armor and block values, and uses those arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool compact)
        {
            StringBuilder text = new StringBuilder();
            text.Append(item.m_shared.m_description);
            text.Append("\n$item_quality: ").Append(qualityLevel);
            if (item.m_shared.m_useDurability)
            {
                text.Append("\n$item_durability: ").Append((int)System.Math.Ceiling(item.m_durability)).Append('/').Append((int)System.Math.Ceiling(item.GetMaxDurability()));
            }
            text.Append("\n$item_weight: ").Append(item.GetNonStackedWeight().ToString("0.0"));
            return text.ToString();
        }
    }
}
