/*
 * Three status effects act on the character they are applied to. One hides the inventory and opens
 * the barber screen. One spawns copies of an item prefab, and one heals in fixed ticks with extra
 * healing while a CampFire effect is present. A fourth lowers regen while active and, near the end
 * of its lifetime, adds a follow-up effect to the local player by the stable hash of its name.
 */
namespace Brivovel.Status;
using System;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using BepInEx;
using HarmonyLib;
using UnityEngine;

public class SE_ShowBarber : StatusEffect
{
	public int m_amount = 1;

	public override void Setup(Character character)
	{
		// The inventory is hidden before ShowGui runs, because ShowGui refuses to open the barber
		// screen while the inventory is visible.
		InventoryGui.instance.Hide();
		base.Setup(character);
		ShowGui();
	}

	private void ShowGui()
	{
		if (!PlayerCustomizaton.IsBarberGuiVisible() && (bool)Player.m_localPlayer && !InventoryGui.IsVisible() && !Minimap.IsOpen() && !Game.IsPaused())
		{
			PlayerCustomizaton.ShowBarberGui();
		}
	}
}

public class SE_SitHeal : StatusEffect
{
	public float m_healthOverTime = 100f;

	public float m_healthOverTimeInterval = 1.5f;

	public float m_healthOverTimeDuration = 300f;

	public float m_campFireHealBonus = 0.3f;

	public float m_healthOverTimeTimer;

	public float m_healthOverTimeTicks;

	public float m_healthOverTimeTickHp;
	public void SetHealthOverTime(float value) => m_healthOverTime = value;
	public void SetHealthOverTimeInterval(float value) => m_healthOverTimeInterval = value;
	public void SetCampFireHealBonus(float value) => m_campFireHealBonus = value;
	public override void Setup(Character character)
	{
		base.Setup(character);
		// Ticks are only computed when both the total and the interval are positive. Otherwise
		// m_healthOverTimeTicks stays zero and UpdateStatusEffect never heals. With the defaults,
		// 300 / 1.5 gives 200 ticks and 100 / 200 gives 0.5 HP per tick.
		if (!(m_healthOverTime <= 0.0) && !(m_healthOverTimeInterval <= 0.0))
		{
			if (m_healthOverTimeDuration <= 0.0)
			{
				m_healthOverTimeDuration = m_ttl;
			}
			m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
			m_healthOverTimeTickHp = m_healthOverTime / m_healthOverTimeTicks;
		}
	}

	public override void UpdateStatusEffect(float dt)
	{
		base.UpdateStatusEffect(dt);
		if (!(m_healthOverTimeTicks <= 0.0))
		{
			m_healthOverTimeTimer += dt;
			// A tick fires only once the timer goes strictly past the interval, and the timer then
			// restarts at zero. With a CampFire effect present, a default tick heals 0.5 + 0.3 =
			// 0.8.
			if (!(m_healthOverTimeTimer <= m_healthOverTimeInterval))
			{
				m_healthOverTimeTimer = 0f;
				m_healthOverTimeTicks -= 1f;
				if (m_character.GetSEMan().HaveStatusEffect(BrivovelHashCompat.StableHash("CampFire")))
				{
					m_character.Heal(m_healthOverTimeTickHp + m_campFireHealBonus);
				}
				else
				{
					m_character.Heal(m_healthOverTimeTickHp);
				}
			}
		}
	}
}

public class SE_SpawnItemDropOnConsume : StatusEffect
{
	public int m_amount = 1;

	public GameObject m_prefab;

	private ItemDrop itemDrop;

	public override void Setup(Character character)
	{
		base.Setup(character);
		if (!m_prefab)
		{
			ModLog.Warning("SpawnOnConsume prefab is empty");
		}
		else if (!m_prefab.TryGetComponent<ItemDrop>(out itemDrop))
		{
			ModLog.Warning("SpawnOnConsume prefab is not an item");
		}
		else
		{
			// The tooltip and the spawn are only set up when the prefab exists and carries an
			// ItemDrop.
			m_tooltip = "$tag_giveItemOnConsumeStatus_bal " + itemDrop.m_itemData.m_shared.m_name;
			Spawn(character);
		}
	}

	private void Spawn(Character character)
	{
		for (int i = 0; i < m_amount; i++)
		{
			// Each copy appears one unit above the character, offset by up to 0.3 in any
			// direction, with a random whole-degree yaw from 0 to 359.
			GameObject consumeItem = UnityEngine.Object.Instantiate<GameObject>(m_prefab, character.transform.position + Vector3.up + UnityEngine.Random.insideUnitSphere * 0.3f, Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f));
			CheatedItemCompat.FinalizeNewItem(consumeItem, false);
		}
	}
}

public class SE_TimedStatusChange : StatusEffect
{
	public string nextStatusName = string.Empty;

	public float regenvalue = 0.05f;

	public override void Setup(Character character)
	{
		base.Setup(character);
	}

	public override void ModifyHealthRegen(ref float regenMultiplier)
	{
		// The same regenvalue is subtracted from all three multipliers, so with the default 0.05 a
		// multiplier of 1 becomes 0.95.
		regenMultiplier -= regenvalue;
	}

	public override void ModifyStaminaRegen(ref float staminaMultiplier)
	{
		staminaMultiplier -= regenvalue;
	}

	public override void ModifyEitrRegen(ref float eitrMultiplier)
	{
		eitrMultiplier -= regenvalue;
	}

	public override void UpdateStatusEffect(float dt)
	{
		base.UpdateStatusEffect(dt);
		// The check looks one frame ahead, firing when adding this dt would reach the lifetime. A
		// lifetime of zero or less never triggers it.
		if (m_ttl > 0f && m_time + dt >= m_ttl)
		{
			Player localPlayer = Player.m_localPlayer;
			if ((bool)localPlayer)
			{
				localPlayer.m_seman.AddStatusEffect(BrivovelHashCompat.StableHash(nextStatusName));
			}
		}
	}
}
