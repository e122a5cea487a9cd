/*
 * Gives status effects a start visual taken from a named prefab in the ZNetScene prefab list. A
 * single effect can be targeted directly or by name, and several can be set from a
 * status-to-prefab name map. Each assignment replaces m_startEffects with a new list holding
 * exactly one enabled entry. The single-target methods log and return false on any missing input,
 * while the bulk method logs and skips bad map entries but returns silently if an argument is
 * null.
 */
namespace Brivovel.Status;

using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using BepInEx;
using HarmonyLib;
using UnityEngine;

public static class StatusEffectVisualFactory
{
	public static bool TryAssignStartEffect(
		ZNetScene zNetScene,
		StatusEffect statusEffect,
		string prefabName,
		bool attach = true,
		int variant = -1)
	{
		if (zNetScene == null)
		{
			ModLog.Warning("[RalneZo] TryAssignStartEffect failed: zNetScene is null.");
			return false;
		}

		if (statusEffect == null)
		{
			ModLog.Warning("[RalneZo] TryAssignStartEffect failed: statusEffect is null.");
			return false;
		}

		GameObject prefab = FindPrefab(zNetScene, prefabName);
		if (prefab == null)
		{
			ModLog.Warning("[RalneZo] TryAssignStartEffect failed: prefab not found: " + prefabName);
			return false;
		}

		statusEffect.m_startEffects = CreateEffectList(prefab, attach, variant);
		return true;
	}

	public static bool TryAssignStartEffectByName(
		ZNetScene zNetScene,
		List<StatusEffect> statusEffects,
		string statusName,
		string prefabName,
		bool attach = true,
		int variant = -1)
	{
		if (statusEffects == null)
		{
			ModLog.Warning("[RalneZo] TryAssignStartEffectByName failed: statusEffects is null.");
			return false;
		}

		// List.Find returns the first match, so if several effects share a name only the first one
		// is changed.
		StatusEffect statusEffect = statusEffects.Find(x => x != null && x.name == statusName);
		if (statusEffect == null)
		{
			ModLog.Warning("[RalneZo] TryAssignStartEffectByName failed: status effect not found: " + statusName);
			return false;
		}

		return TryAssignStartEffect(
			zNetScene,
			statusEffect,
			prefabName,
			attach,
			variant);
	}

	public static void AssignStartEffects(
		ZNetScene zNetScene,
		List<StatusEffect> statusEffects,
		Dictionary<string, string> mappings,
		bool attach = true,
		int variant = -1)
	{
		// Unlike the single-target methods, null arguments here end the call without logging
		// anything.
		if (zNetScene == null || statusEffects == null || mappings == null)
		{
			return;
		}

		foreach (KeyValuePair<string, string> pair in mappings)
		{
			StatusEffect statusEffect = statusEffects.Find(x => x != null && x.name == pair.Key);
			if (statusEffect == null)
			{
				ModLog.Warning("[RalneZo] Status effect not found: " + pair.Key);
				continue;
			}

			GameObject prefab = FindPrefab(zNetScene, pair.Value);
			if (prefab == null)
			{
				ModLog.Warning("[RalneZo] VFX prefab not found: " + pair.Value);
				continue;
			}

			statusEffect.m_startEffects = CreateEffectList(prefab, attach, variant);
		}
	}

	private static GameObject FindPrefab(ZNetScene zNetScene, string prefabName)
	{
		if (zNetScene == null || zNetScene.m_prefabs == null || string.IsNullOrEmpty(prefabName))
		{
			return null;
		}

		// Matching is by exact prefab name, and a null prefab list or an empty name yields null.
		return zNetScene.m_prefabs.Find(x => x != null && x.name == prefabName);
	}

	private static EffectList CreateEffectList(GameObject prefab, bool attach, int variant)
	{
		// The attach flag and variant are passed straight through; callers that omit them get
		// attach true and variant -1.
		EffectList.EffectData effectData = new EffectList.EffectData
		{
			m_attach = attach,
			m_variant = variant,
			m_enabled = true,
			m_prefab = prefab
		};

		EffectList effectList = new EffectList();
		effectList.m_effectPrefabs = new EffectList.EffectData[] { effectData };
		return effectList;
	}
}
