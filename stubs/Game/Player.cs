// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

public class Player : Humanoid
{
    public enum RequirementMode
    {
        CanBuild,
        IsKnown,
        CanAlmostBuild
    }

    public enum PlacementStatus
    {
        Valid,
        Invalid,
        BlockedbyPlayer,
        NoBuildZone,
        PrivateZone,
        MoreSpace,
        NoTeleportArea,
        ExtensionMissingStation,
        WrongBiome,
        NeedCultivated,
        NeedDirt,
        NotInDungeon,
        NoRayHits
    }

    public class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    public class MinorActionData
    {
        public enum ActionType
        {
            Equip,
            Unequip,
            Reload
        }

        public ActionType m_type;
        public ItemDrop.ItemData m_item;
        public string m_progressText = "";
        public float m_time;
        public float m_duration;
        public string m_animation = "";
    }

    public class Season
    {
        public List<Recipe> Recipes = new List<Recipe>();
    }

    public static Player m_localPlayer;
    public static bool m_debugMode;
    public static readonly List<string> s_FilterCraft = new List<string>();
    public static readonly string[] s_equipmentModifierTooltips =
    {
        "$item_movement_modifier", "$item_eitrregen_modifier", "$item_homeitem_modifier", "$item_heat_modifier",
        "$item_jumpstamina_modifier", "$item_attackstamina_modifier", "$item_blockstamina_modifier",
        "$item_dodgestamina_modifier", "$item_swimstamina_modifier", "$item_sneakstamina_modifier", "$item_runstamina_modifier"
    };
    public static readonly FieldInfo[] s_equipmentModifierSourceFields = BuildModifierFields();

    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxCarryWeight = 300f;
    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_runStaminaDrain = 10f;
    public float m_attackDrawTime;
    public bool m_attackTowardsPlayerLookDir = true;
    public float m_stamina = 50f;
    public float m_eitr;
    public bool m_teleporting;
    public bool m_crouchToggled;
    public bool m_isLoading;
    public float m_foodUpdateTimer;
    public List<Food> m_foods = new List<Food>();
    public List<MinorActionData> m_actionQueue = new List<MinorActionData>();
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public HashSet<string> m_shownTutorials = new HashSet<string>();
    public float[] m_equipmentModifierValues = new float[s_equipmentModifierTooltips.Length];
    public GameObject m_hovering;
    public GameObject m_placementGhost;
    public GameObject m_placementMarkerInstance;
    public PlacementStatus m_placementStatus;
    public PieceTable m_buildPieces;
    public Season m_currentSeason;
    public StatusEffect m_guardianSE;
    public string m_guardianPower = "";

    private readonly HashSet<string> m_knownRecipes = new HashSet<string>();
    private readonly HashSet<string> m_knownStations = new HashSet<string>();
    private readonly HashSet<string> m_guardianPowerStats = new HashSet<string>();
    private Skills m_skills;
    private CraftingStation m_currentStation;
    private long m_playerID = 1L;
    private string m_playerName = "Stranger";
    private bool m_godMode;
    private bool m_sleeping;
    private bool m_inDodge;
    private bool m_placeMode;
    internal bool m_noCost;

    public override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        m_skills = GetComponent<Skills>();
        if (m_skills == null)
        {
            m_skills = gameObject.AddComponent<Skills>();
        }
        m_inventory = new Inventory("Inventory", null, 8, 4);
        // Every Player that wakes becomes the local player, so the last one created wins; the game
        // sets the local player once, when it spawns the player's own character.
        SetLocalPlayer();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnSpawned(bool spawnValkyrie)
    {
        m_teleporting = false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        // Writes just the custom data, count first and then key and value for each entry; the
        // game's save also holds inventory, skills, known recipes and the rest of the profile.
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> entry in m_customData)
        {
            pkg.Write(entry.Key);
            pkg.Write(entry.Value);
        }
    }

    public override void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
        base.OnDestroy();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Update()
    {
        UpdateHover();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        // Runs every step for every player; the game updates a player only where it owns that
        // player's network object.
        float dt = Time.fixedDeltaTime;
        UpdateStats(dt);
        UpdateFood(dt, false);
        UpdateEnvStatusEffects(dt);
        UpdateTeleport(dt);
        UpdateDodge(dt);
        UpdateBiome(dt);
        EdgeOfWorldKill(dt);
        CustomFixedUpdate(dt);
    }

    public static List<Player> GetAllPlayers()
    {
        return s_players;
    }

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player best = null;
        float bestDistance = maxRange;
        foreach (Player player in s_players)
        {
            float distance = Vector3.Distance(player.transform.position, point);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = player;
            }
        }
        return best;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public new void EdgeOfWorldKill(float dt)
    {
        base.EdgeOfWorldKill(dt);
    }

    public override bool IsPlayer()
    {
        return true;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    public override Skills GetSkills()
    {
        return m_skills;
    }

    public float GetSkillFactor(Skills.SkillType skill)
    {
        if (m_skills == null)
        {
            return 0f;
        }
        float level = m_skills.GetSkillFactor(skill) * 100f;
        foreach (StatusEffect effect in m_seman.GetStatusEffects())
        {
            effect.ModifySkillLevel(skill, ref level);
        }
        return Mathf.Clamp01(level / 100f);
    }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (m_skills != null)
        {
            m_skills.RaiseSkill(skill, value);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool fromServer = false)
    {
        if (m_localPlayer == this && !string.IsNullOrEmpty(msg))
        {
            // Goes to the console with the message type as prefix, and only for the local player;
            // the game shows it on the HUD.
            System.Console.WriteLine("[" + type + "] " + Localization.instance.Localize(msg));
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override bool TakeInput()
    {
        // Checks only death, teleporting and sleep; the game also refuses input while a menu, the
        // console or a text field has focus.
        return !IsDead() && !m_teleporting && !m_sleeping;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool AlwaysRotateCamera()
    {
        return InPlaceMode() || IsBlocking();
    }

    // ---- stats, stamina, eitr, food -------------------------------------------------------

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateStats(float dt)
    {
        float regen = 1f;
        m_seman.ModifyStaminaRegen(ref regen);
        // Regenerates 6 per second times the status-effect factor with no pause after use, e.g.
        // factor 1 and dt 0.02 add 0.12 up to max stamina; the game waits a delay after stamina is
        // spent.
        m_stamina = Mathf.Min(GetMaxStamina(), m_stamina + 6f * regen * dt);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateFood(float dt, bool forceUpdate)
    {
        m_foodUpdateTimer += dt;
        if (m_foodUpdateTimer < 1f && !forceUpdate)
        {
            return;
        }
        // The whole accumulated time is taken off each food, e.g. a timer of 1.02 takes a 1.5 s
        // food to 0.48, and one at 0 or below is removed; the game also heals from food during
        // this update.
        float elapsed = m_foodUpdateTimer;
        m_foodUpdateTimer = 0f;
        for (int i = m_foods.Count - 1; i >= 0; i--)
        {
            Food food = m_foods[i];
            food.m_time -= elapsed;
            if (food.m_time <= 0f)
            {
                m_foods.RemoveAt(i);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateEnvStatusEffects(float dt)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = GetBaseFoodHP();
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetBaseFoodHP()
    {
        return m_baseHP;
    }

    public override float GetMaxHealth()
    {
        float hp;
        float stamina;
        float eitr;
        GetTotalFoodValue(out hp, out stamina, out eitr);
        return hp;
    }

    public override float GetMaxStamina()
    {
        float hp;
        float stamina;
        float eitr;
        GetTotalFoodValue(out hp, out stamina, out eitr);
        return stamina;
    }

    public override float GetStamina()
    {
        return m_stamina;
    }

    public float GetEitr()
    {
        return m_eitr;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UseStamina(float v)
    {
        if (v <= 0f)
        {
            return;
        }
        // Subtracts the raw amount and clamps at 0, e.g. 30 from 20 leaves 0, without restarting
        // the regen delay as the game does.
        m_stamina = Mathf.Max(0f, m_stamina - v);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UseEitr(float v)
    {
        if (v <= 0f)
        {
            return;
        }
        m_eitr = Mathf.Max(0f, m_eitr - v);
    }

    public float GetMaxCarryWeight()
    {
        return m_maxCarryWeight;
    }

    public float GetBuildStamina()
    {
        return 10f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        // Takes any consumable, with no cap on how many foods are active and no check for one
        // already eaten; the game refuses a fourth food or the same food twice.
        if (inventory == null || item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
        {
            return false;
        }
        if (item.m_shared.m_food > 0f)
        {
            m_foods.Add(new Food { m_item = item, m_time = item.m_shared.m_foodBurnTime, m_health = item.m_shared.m_food, m_stamina = item.m_shared.m_foodStamina, m_eitr = item.m_shared.m_foodEitr });
        }
        if (item.m_shared.m_consumeStatusEffect != null)
        {
            m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
        }
        inventory.RemoveOneItem(item);
        return true;
    }

    // ---- armor and equipment modifiers -----------------------------------------------------

    public override float GetBodyArmor()
    {
        float armor = 0f;
        ItemDrop.ItemData[] slots = { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem };
        foreach (ItemDrop.ItemData item in slots)
        {
            if (item != null)
            {
                armor += item.GetArmor();
            }
        }
        return armor;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DamageArmorDurability(HitData hit)
    {
        ItemDrop.ItemData[] slots = { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem };
        List<ItemDrop.ItemData> worn = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in slots)
        {
            if (item != null)
            {
                worn.Add(item);
            }
        }
        if (worn.Count == 0)
        {
            return;
        }
        float damage = hit.GetTotalPhysicalDamage() + hit.GetTotalElementalDamage();
        if (damage <= 0f)
        {
            return;
        }
        ItemDrop.ItemData target = worn[Random.Range(0, worn.Count)];
        target.m_durability = Mathf.Max(0f, target.m_durability - damage);
    }

    private static FieldInfo[] BuildModifierFields()
    {
        string[] names =
        {
            "m_movementModifier", "m_eitrRegenModifier", "m_homeItemsStaminaModifier", "m_heatResistanceModifier",
            "m_jumpStaminaModifier", "m_attackStaminaModifier", "m_blockStaminaModifier", "m_dodgeStaminaModifier",
            "m_swimStaminaModifier", "m_sneakStaminaModifier", "m_runStaminaModifier"
        };
        FieldInfo[] fields = new FieldInfo[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            fields[i] = typeof(ItemDrop.ItemData.SharedData).GetField(names[i]);
        }
        return fields;
    }

    private float GetEquipmentModifier(int index)
    {
        FieldInfo field = s_equipmentModifierSourceFields[index];
        if (field == null)
        {
            return 0f;
        }
        float total = 0f;
        HashSet<ItemDrop.ItemData> seen = new HashSet<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in GetEquippedSlotItems())
        {
            if (item != null && seen.Add(item))
            {
                object value = field.GetValue(item.m_shared);
                if (value is float)
                {
                    total += (float)value;
                }
            }
        }
        return total;
    }

    public float GetEquipmentModifierPlusSE(int index)
    {
        m_equipmentModifierValues[index] = GetEquipmentModifier(index);
        return m_equipmentModifierValues[index];
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AppendEquipmentModifierTooltips(ItemDrop.ItemData item, StringBuilder sb)
    {
        for (int i = 0; i < s_equipmentModifierSourceFields.Length; i++)
        {
            FieldInfo field = s_equipmentModifierSourceFields[i];
            object value = field != null && item != null ? field.GetValue(item.m_shared) : null;
            if (value is float && (float)value != 0f)
            {
                sb.AppendFormat("\n{0}: {1:+0;-0}%", s_equipmentModifierTooltips[i], (float)value * 100f);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentEitrRegenModifier()
    {
        return GetEquipmentModifier(1);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentJumpStaminaModifier()
    {
        return GetEquipmentModifier(4);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentAttackStaminaModifier()
    {
        return GetEquipmentModifier(5);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentBlockStaminaModifier()
    {
        return GetEquipmentModifier(6);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentDodgeStaminaModifier()
    {
        return GetEquipmentModifier(7);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentSwimStaminaModifier()
    {
        return GetEquipmentModifier(8);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentSneakStaminaModifier()
    {
        return GetEquipmentModifier(9);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetEquipmentRunStaminaModifier()
    {
        return GetEquipmentModifier(10);
    }

    // ---- equipment actions -----------------------------------------------------------------

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool ToggleEquipped(ItemDrop.ItemData item)
    {
        if (item == null || !item.IsEquipable())
        {
            return false;
        }
        if (IsItemEquiped(item))
        {
            QueueUnequipAction(item);
        }
        else
        {
            QueueEquipAction(item);
        }
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void QueueEquipAction(ItemDrop.ItemData item)
    {
        if (item == null)
        {
            return;
        }
        // The action is queued, the item switched at once and the entry removed again, so no equip
        // action is left in the queue; the game waits the item's equip time before switching.
        m_actionQueue.Add(new MinorActionData { m_type = MinorActionData.ActionType.Equip, m_item = item });
        EquipItem(item, true);
        RemoveEquipAction(item);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void QueueUnequipAction(ItemDrop.ItemData item)
    {
        if (item == null)
        {
            return;
        }
        m_actionQueue.Add(new MinorActionData { m_type = MinorActionData.ActionType.Unequip, m_item = item });
        UnequipItem(item, true);
        RemoveEquipAction(item);
    }

    public void RemoveEquipAction(ItemDrop.ItemData item)
    {
        m_actionQueue.RemoveAll(action => action.m_item == item && action.m_type != MinorActionData.ActionType.Reload);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ClearActionQueue()
    {
        m_actionQueue.Clear();
    }

    public void CancelReloadAction()
    {
        m_actionQueue.RemoveAll(action => action.m_type == MinorActionData.ActionType.Reload);
    }

    public void SetWeaponLoaded(ItemDrop.ItemData weapon)
    {
        CancelReloadAction();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool InMinorAction()
    {
        return m_actionQueue.Count > 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool InMinorActionSlowdown()
    {
        return m_actionQueue.Count > 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory != null ? m_inventory.GetItemAt(index - 1, 0) : null;
        if (item != null)
        {
            if (item.IsEquipable())
            {
                ToggleEquipped(item);
            }
            else
            {
                ConsumeItem(m_inventory, item, false);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnInventoryChanged()
    {
    }

    // ---- movement --------------------------------------------------------------------------

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool CheckRun(Vector3 moveDir, float dt)
    {
        return HaveStamina(m_runStaminaDrain * dt);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetJogSpeedFactor()
    {
        return 1f;
    }

    public override float GetRunSpeedFactor()
    {
        float speed = 1f;
        foreach (StatusEffect effect in m_seman.GetStatusEffects())
        {
            effect.ModifySpeed(1f, ref speed, this, m_moveDir);
        }
        return speed;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateDodge(float dt)
    {
        // Cleared every fixed step, so InDodge reads false after each step; the game keeps it true
        // while a dodge plays.
        m_inDodge = false;
    }

    public bool InDodge()
    {
        return m_inDodge;
    }

    public override bool IsTeleporting()
    {
        return m_teleporting;
    }

    public override bool IsCrouching()
    {
        return m_crouchToggled;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        // A distant teleport is refused while any carried item is not teleportable; the move
        // happens at once and UpdateTeleport clears the flag on the next step, where the game
        // fades out and waits for the area to load.
        if (IsTeleporting() || !IsTeleportable() && distantTeleport)
        {
            return false;
        }
        m_teleporting = true;
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateTeleport(float dt)
    {
        if (m_teleporting)
        {
            m_teleporting = false;
        }
    }

    public bool IsTeleportable()
    {
        if (m_inventory == null)
        {
            return true;
        }
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            if (!item.m_shared.m_teleportable)
            {
                return false;
            }
        }
        return true;
    }

    private int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            if (item.m_shared.m_name == name)
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateBiome(float dt)
    {
    }

    public void AddKnownLocationName(string label)
    {
    }

    public bool InIntro()
    {
        return false;
    }

    public bool InGodMode()
    {
        return m_godMode;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetGodMode(bool godMode)
    {
        m_godMode = godMode;
    }

    public bool NoCostCheat()
    {
        return m_noCost;
    }

    public bool IsSitting()
    {
        return false;
    }

    public bool InBed()
    {
        return m_sleeping;
    }

    public bool IsSleeping()
    {
        return m_sleeping;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetSleeping(bool sleep)
    {
        m_sleeping = sleep;
    }

    public override void OnDeath()
    {
        base.OnDeath();
        m_foods.Clear();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnRespawn()
    {
    }

    // ---- hover, building, crafting ---------------------------------------------------------

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateHover()
    {
    }

    public GameObject GetHoverObject()
    {
        return m_hovering;
    }

    public Piece GetHoveringPiece()
    {
        return m_hovering != null ? m_hovering.GetComponent<Piece>() : null;
    }

    public bool InPlaceMode()
    {
        return m_placeMode;
    }

    public List<Piece> GetBuildPieces()
    {
        return m_buildPieces != null ? m_buildPieces.m_pieces.ConvertAll(prefab => prefab.GetComponent<Piece>()) : null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdatePlacement(bool takeInput, float dt)
    {
        if (m_placeMode)
        {
            UpdatePlacementGhost(false);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        // A ghost counts as valid whenever one exists; the game tests ground, biome, space, build
        // zones and more to choose the status.
        m_placementStatus = m_placementGhost != null ? PlacementStatus.Valid : PlacementStatus.Invalid;
    }

    public void SetPlacementGhostValid(bool valid)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Piece piece)
    {
        if (piece == null || m_placementStatus != PlacementStatus.Valid)
        {
            return false;
        }
        PlacePiece(piece, m_placementGhost != null ? m_placementGhost.transform.position : transform.position, transform.rotation, true);
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        // Only instantiates the prefab; the game also records the builder as creator and plays the
        // piece's place effect.
        Object.Instantiate(piece.gameObject, pos, rot);
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        Piece piece = GetHoveringPiece();
        WearNTear wear = piece != null ? piece.GetComponent<WearNTear>() : null;
        if (wear != null && wear.Repair())
        {
            UseStamina(GetBuildStamina());
        }
    }

    public CraftingStation GetCurrentCraftingStation()
    {
        return m_currentStation;
    }

    public void SetCraftingStation(CraftingStation station)
    {
        m_currentStation = station;
    }

    public bool RequiredCraftingStation(Recipe recipe, int qualityLevel, bool checkLevel)
    {
        CraftingStation required = recipe.m_craftingStation;
        if (required == null)
        {
            return true;
        }
        return m_currentStation != null && m_currentStation.m_name == required.m_name && (!checkLevel || qualityLevel <= 1 || m_currentStation.GetLevel(true) >= recipe.m_minStationLevel + qualityLevel - 1);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (recipe == null || m_inventory == null)
        {
            return false;
        }
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            if (requirement.m_resItem == null)
            {
                continue;
            }
            int needed = requirement.GetAmount(qualityLevel) * amount;
            if (CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < needed)
            {
                return false;
            }
        }
        return true;
    }

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece == null || m_inventory == null)
        {
            return false;
        }
        if (mode == RequirementMode.IsKnown)
        {
            return m_knownRecipes.Contains(piece.m_name);
        }
        // Only base amounts are compared with the inventory, with no crafting-station test; the
        // game also needs the piece's station in range, or known for the looser modes.
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement.m_resItem != null && CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < requirement.m_amount)
            {
                return false;
            }
        }
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available.Clear();
        if (ObjectDB.instance == null)
        {
            return;
        }
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (recipe != null && recipe.m_enabled && recipe.m_item != null && m_knownRecipes.Contains(recipe.m_item.m_itemData.m_shared.m_name))
            {
                available.Add(recipe);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddKnownRecipe(Recipe recipe)
    {
        if (recipe != null && recipe.m_item != null)
        {
            m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
        }
    }

    public void AddKnownStation(CraftingStation station)
    {
        if (station != null)
        {
            m_knownStations.Add(station.m_name);
        }
    }

    public Piece GetSelectedPiece()
    {
        return m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddKnownPiece(Piece piece)
    {
        if (piece != null)
        {
            m_knownRecipes.Add(piece.m_name);
        }
    }

    // ---- guardian power --------------------------------------------------------------------

    public void SetGuardianPower(string name)
    {
        m_guardianPower = name;
        m_guardianSE = ObjectDB.instance != null && !string.IsNullOrEmpty(name) ? ObjectDB.instance.GetStatusEffect(name.GetStableHashCode()) : null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool ActivateGuardianPower()
    {
        if (m_guardianSE == null)
        {
            return false;
        }
        // Adds the effect to this player only, with no cooldown; the game also gives it to nearby
        // players and starts a cooldown.
        m_seman.AddStatusEffect(m_guardianSE.NameHash(), true);
        return true;
    }

    public bool StartGuardianPower()
    {
        // Reuse is blocked only while the effect is still active, not by a cooldown as in the
        // game.
        if (m_guardianSE == null || m_seman.HaveStatusEffect(m_guardianSE.NameHash()))
        {
            return false;
        }
        ActivateGuardianPower();
        if (!m_guardianPowerStats.Contains(m_guardianPower))
        {
            System.Console.WriteLine("Missing stat for guardian power: " + m_guardianPower);
        }
        return true;
    }
}
