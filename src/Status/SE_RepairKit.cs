/*
 * Repairs damaged, repairable inventory items once when applied to a player, spending a budget
 * measured in fractions of each item's maximum durability. Candidates are split into broken,
 * equipped and other items, and each group gets only what the earlier groups left over. Within a
 * group, RepairGroup first fully repairs items whose damage fits an even share and then splits
 * what remains evenly among the others. ApplyRepairFraction writes the new durability, counts each
 * item once, and sets the flag that makes ApplyRepair mark the inventory changed.
 */
namespace Brivovel.Status;

using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SE_RepairKit : StatusEffect
{
	/// <summary>
	/// Holds one item with its maximum durability captured at scan time, plus a flag so the
	/// repaired count includes each item only once.
	/// </summary>
	private class RepairCandidate
	{
		public readonly ItemDrop.ItemData Item;
		public readonly float MaxDurability;
		public bool WasTouched;
		public RepairCandidate(ItemDrop.ItemData item, float maxDurability, float missingFraction)
		{
			this.Item = item;
			this.MaxDurability = maxDurability;
			WasTouched = false;
		}

		public float GetMissingRemaining()
		{
			if (this.Item == null || MaxDurability <= 0f)
			{
				return 0f;
			}
			// The missing fraction is read from live durability, so it already reflects repairs
			// made earlier in the same pass.
			return Mathf.Clamp01((MaxDurability - this.Item.m_durability) / MaxDurability);
		}
	}

	public float m_baseRepairFraction = 0.5f;

	public bool m_requireVanillaRepairRules = false;

	public bool m_showMessage = true;

	public override void Setup(Character character)
	{
		base.Setup(character);
		Player player = character as Player;
		if (player == null) return;
		ApplyRepair(player);
		// Setting the elapsed time to the full lifetime keeps the effect a one-shot: all the work
		// happens in Setup.
		m_time = m_ttl;
	}

	private void ApplyRepair(Player player)
	{
		Inventory inv = player.GetInventory();
		if (inv == null)
		{
			return;
		}
		List<ItemDrop.ItemData> items = inv.GetAllItems();
		List<RepairCandidate> broken = new List<RepairCandidate>();
		List<RepairCandidate> damagedEquipped = new List<RepairCandidate>();
		List<RepairCandidate> damagedOther = new List<RepairCandidate>();
		for (int i = 0; i < items.Count; i++)
		{
			ItemDrop.ItemData item = items[i];
			if (!CanRepairItem(player, item))
			{
				continue;
			}
			float max = item.GetMaxDurability();
			// Division is safe here because CanRepairItem has already rejected a maximum of zero
			// or less.
			float missing = (max - item.m_durability) / max;
			if (missing <= 0f)
			{
				continue;
			}
			RepairCandidate candidate = new RepairCandidate(item, max, missing);
			if (item.m_durability <= 0f)
			{
				broken.Add(candidate);
			}
			else if (item.m_equipped)
			{
				damagedEquipped.Add(candidate);
			}
			else
			{
				damagedOther.Add(candidate);
			}
		}
		if (broken.Count == 0 && damagedEquipped.Count == 0 && damagedOther.Count == 0)
		{
			if (m_showMessage)
			{
				player.Message(MessageHud.MessageType.Center, "$msg_repairkit_no_damaged_bal");
			}
			return;
		}
		// A non-positive base fraction gives a zero budget, so nothing is repaired and the message
		// reports 0.
		float budget = Mathf.Max(0f, m_baseRepairFraction);
		int repairedCount = 0;
		bool changed = false;
		// Order matters: broken items are served first, then equipped items, then the rest, each
		// from the budget the previous group returned.
		budget = RepairGroup(broken, budget, ref repairedCount, ref changed);
		budget = RepairGroup(damagedEquipped, budget, ref repairedCount, ref changed);
		budget = RepairGroup(damagedOther, budget, ref repairedCount, ref changed);
		if (changed)
		{
			// The belt service is only notified when at least one durability value actually rose.
			inv.Changed(syncWithPlayer: false, syncMass: false);
			Brivovel.Equipment.BeltRuntimeService.OnRepair(player);
		}
		if (m_showMessage)
		{
			player.Message(MessageHud.MessageType.Center, "$msg_repairkit_restored_bal " + repairedCount);
		}
	}

	private float RepairGroup(List<RepairCandidate> group, float availableBudget, ref int repairedCount, ref bool changed)
	{
		if (group == null || group.Count == 0 || availableBudget <= 0.0001f)
		{
			return availableBudget;
		}
		List<int> activeIndices = new List<int>();
		for (int i = 0; i < group.Count; i++) activeIndices.Add(i);
		
		float remainingBudget = availableBudget;
		// The small epsilon stops the loop once float leftovers are negligible. Example: budget
		// 0.5 with items missing 0.1, 0.6 and 0.8 gives a share of 0.167. The 0.1 item is fully
		// repaired, leaving 0.4. The next pass gives a share of 0.2, and each remaining item gets
		// 0.2, using up the budget.
		while (remainingBudget > 0.0001f && activeIndices.Count > 0)
		{
			float sharePerItem = remainingBudget / activeIndices.Count;
			bool superTargeted = false;
			
			// Iterating backwards lets RemoveAt drop finished items without skipping the next
			// index.
			for (int j = activeIndices.Count - 1; j >= 0; j--)
			{
				int idx = activeIndices[j];
				RepairCandidate candidate = group[idx];
				float itemMissing = candidate.GetMissingRemaining();
				
				if (itemMissing <= 0.0001f)
				{
					activeIndices.RemoveAt(j);
					continue;
				}
				
				// The share is fixed for the whole pass, and full repairs cost no more than it, so
				// spending within the pass never exceeds the budget at its start.
				if (sharePerItem >= itemMissing)
				{
					float actuallySpent = ApplyRepairFraction(candidate, itemMissing, ref repairedCount, ref changed);
					remainingBudget -= actuallySpent;
					activeIndices.RemoveAt(j);
					superTargeted = true;
				}
			}
			
			// When no item fit within the share, every remaining item gets exactly one share. That
			// spends the whole remaining budget, so the loop ends.
			if (!superTargeted)
			{
				// Wszyscy potrzebują naprawy większej niż udział/share per item
				for (int k = 0; k < activeIndices.Count; k++)
				{
					int idx = activeIndices[k];
					float actuallySpent = ApplyRepairFraction(group[idx], sharePerItem, ref repairedCount, ref changed);
					remainingBudget -= actuallySpent;
				}
				break; // Budżet został skonsumowany w fazie 2
			}
		}
		
		// Floating-point subtraction can leave a tiny negative value, which is clamped so the next
		// group sees zero.
		if (remainingBudget < 0f) remainingBudget = 0f;
		return remainingBudget;
	}

	private float ApplyRepairFraction(RepairCandidate candidate, float repairFraction, ref int repairedCount, ref bool changed)
	{
		if (candidate == null || repairFraction <= 0f) return 0f;

		float max = candidate.MaxDurability;
		// The fraction is turned into durability points and capped at the maximum. The return
		// value is the fraction actually restored, which can be less than requested near the cap.
		float restoreAmount = repairFraction * max;
		
		float current = candidate.Item.m_durability;
		float target = Mathf.Min(current + restoreAmount, max);
		
		if (target <= current) return 0f;

		candidate.Item.m_durability = target;
		
		if (!candidate.WasTouched)
		{
			candidate.WasTouched = true;
			repairedCount++;
		}
		
		changed = true;
		return (target - current) / max;
	}

	private bool CanRepairItem(Player player, ItemDrop.ItemData item)
	{
		if (player == null || item == null || item.m_shared == null)
		{
			return false;
		}
		if (!item.m_shared.m_useDurability)
		{
			return false;
		}
		if (!item.m_shared.m_canBeReparied)
		{
			return false;
		}
		float max = item.GetMaxDurability();
		if (max <= 0f)
		{
			return false;
		}
		if (item.m_durability >= max)
		{
			return false;
		}
		if (!m_requireVanillaRepairRules)
		{
			return true;
		}
		return CheckVanillaRepairRules(player, item);
	}

	private bool CheckVanillaRepairRules(Player player, ItemDrop.ItemData item)
	{
		if (player.NoCostCheat())
		{
			return true;
		}
		CraftingStation curStation = player.GetCurrentCraftingStation();
		if (curStation == null)
		{
			return false;
		}
		Recipe recipe = ObjectDB.instance.GetRecipe(item);
		if (recipe == null)
		{
			return false;
		}
		// The station matches by name on either the recipe's repair station or its crafting
		// station. An item whose world level is below the game's current one also passes.
		bool sameStation = (recipe.m_repairStation != null && recipe.m_repairStation.m_name == curStation.m_name) || (recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == curStation.m_name) || item.m_worldLevel < Game.m_worldLevel;
		if (!sameStation)
		{
			return false;
		}
		// Station level is capped at 4 before it is compared with the recipe's minimum.
		return Mathf.Min(curStation.GetLevel(fromItems: true), 4) >= recipe.m_minStationLevel;
	}
}
