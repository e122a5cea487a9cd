/*
 * Checks the Forsaken curse powers from the player's side. Consuming the curse artifact item must
 * attune its curse. While the passive holds, the active curse effect must start through
 * ActivateGuardianPower but not when added as a plain status effect. Choosing a curse must play
 * the selection effects of the start temple's item stand. Each test records the guardian power
 * first, then clears the curse and restores that power in its finally block.
 */
using System.Linq;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Lifecycle;
using Brivovel.Features.Forsaken;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class ForsakenPowerTests
    {
        /// <summary>
        /// m_guardianPower is private, so it is read by reflection.
        /// </summary>
        private static string GuardianPower(Player player)
        {
            return (string)AccessTools.Field(typeof(Player), "m_guardianPower").GetValue(player);
        }

        [Fact]
        public void ConsumingACurseArtifactAttunesItsCurse()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ObjectDB db = ObjectDB.instance;
            string before = GuardianPower(player);
            GameObject prefab = new GameObject("GreydwarfCharm_bal");
            ItemDrop drop = prefab.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = prefab;
            db.m_items.Add(prefab);
            db.UpdateRegisters();
            try
            {
                // The reset and Awake let the database start reshape the bare GreydwarfCharm_bal
                // item, which must come out as a Consumable.
                ObjectDbContentService.Reset();
                db.Awake();
                Assert.Equal(ItemDrop.ItemData.ItemType.Consumable, drop.m_itemData.m_shared.m_itemType);
                ItemDrop.ItemData item = drop.m_itemData.Clone();
                player.GetInventory().AddItem(item);

                Assert.True(player.ConsumeItem(player.GetInventory(), item));

                // Consuming the item must leave the Greydwarf curse attuned.
                Assert.Equal("CurseOfGreydwarf", ForsakenPowerService.GetCurrentCurse(player));
            }
            finally
            {
                ForsakenPowerService.ClearCurse(player, true);
                player.SetGuardianPower(before ?? string.Empty);
                db.m_items.Remove(prefab);
                db.UpdateRegisters();
                Object.DestroyImmediate(prefab);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACursePowerStartsOnlyThroughTheGuardianPower(bool activate)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            string before = GuardianPower(player);
            // The active effect is named by its stable hash, the form that AddStatusEffect,
            // HaveStatusEffect and RemoveStatusEffect take here.
            int active = BrivovelHashCompat.StableHash("GP_CurseGreydwarf_bal");
            try
            {
                player.GetSEMan().AddStatusEffect(CurseStatusFactory.GetPassive("CurseOfGreydwarf"));

                // When activate is false, the effect is added directly, and the assert expects it
                // to be absent. Only the guardian power path must leave the effect running.
                if (activate) player.ActivateGuardianPower();
                else player.GetSEMan().AddStatusEffect(active);

                Assert.Equal(activate, player.GetSEMan().HaveStatusEffect(active));
            }
            finally
            {
                ForsakenPowerService.ClearCurse(player, true);
                // The active effect is removed by hash as well, since clearing the curse is not
                // asserted to remove it.
                player.GetSEMan().RemoveStatusEffect(active);
                player.SetGuardianPower(before ?? string.Empty);
            }
        }
        [Fact]
        public void ChoosingACursePlaysTheTempleSelectionEffect()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            string before = GuardianPower(player);
            GameObject temple = new GameObject("StartTemple");
            GameObject effect = new GameObject("TestSelectionFx");
            // The temple is made inactive and reached only as the StartTemple location's prefab,
            // through a soft reference.
            temple.SetActive(false);
            ZoneSystem.ZoneLocation location = new ZoneSystem.ZoneLocation { m_prefabName = "StartTemple" };
            location.m_prefab = new SoftReferenceableAssets.SoftReference<GameObject>(temple);
            StatusEffect bonemass = ScriptableObject.CreateInstance<StatusEffect>();
            bonemass.name = "GP_Bonemass";
            try
            {
                GameObject standObject = new GameObject("BossStone");
                standObject.transform.SetParent(temple.transform);
                ItemStand stand = standObject.AddComponent<ItemStand>();
                stand.m_guardianPower = bonemass;
                // The stand's general and player-side activation lists both point at the same
                // effect prefab.
                stand.m_activatePowerEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = effect } };
                stand.m_activatePowerEffectsPlayer.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = effect } };
                ZoneSystem.instance.m_locations.Add(location);

                player.GetSEMan().AddStatusEffect(CurseStatusFactory.GetPassive("CurseOfGreydwarf"));

                // Two clones are expected, one from each of the two activation lists.
                Assert.Equal(2, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == "TestSelectionFx(Clone)"));
            }
            finally
            {
                ForsakenPowerService.ClearCurse(player, true);
                player.SetGuardianPower(before ?? string.Empty);
                ZoneSystem.instance.m_locations.Remove(location);
                // The selection effects are reset so that nothing about this temple or effect
                // carries into later tests.
                CursePowerSelectionEffects.Reset();
                // Clones are found by name across the scene and destroyed before the objects they
                // came from.
                foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                    if (t != null && t.name == "TestSelectionFx(Clone)") Object.DestroyImmediate(t.gameObject);
                Object.DestroyImmediate(temple);
                Object.DestroyImmediate(effect);
                Object.DestroyImmediate(bonemass);
            }
        }
    }
}
