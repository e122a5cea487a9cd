/*
 * Tests the alchemy lab end to end with two fixtures. AlchemyItems registers throwaway item
 * prefabs and fills the local player's inventory. LabSession builds a minimal inventory screen and
 * places a lab at the player's position. A screen test opens the lab with Interact, selects stacks
 * through the screen's OnSelectedItem and presses named buttons. It then advances time with Tick
 * so brewing or research completes, and counts the inventory or asks the knowledge store. The
 * resolver tests call AlchemyFormulaResolver and AlchemyBrewTransaction directly, without a
 * screen. Custom data keys written by learning are removed in finally blocks, because the local
 * player is shared across tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivovel.Alchemy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    /// <summary>
    /// Items registered in the object database for one test and taken out again afterwards. The
    /// generated products have no authored art here, so a test makes a plain item under the name.
    /// </summary>
    internal sealed class AlchemyItems : IDisposable
    {
        /// <summary>
        /// Every prefab made here; Dispose removes exactly these from the inventory and the object
        /// database.
        /// </summary>
        private readonly List<GameObject> made = new List<GameObject>();

        public GameObject Make(string name, int maxStack = 50)
        {
            GameObject item = new GameObject(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            // The display name is an $item_ token of the lower-cased name; for example,
            // Blueberries gives $item_blueberries.
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_shared.m_maxStackSize = maxStack;
            // Pointing m_dropPrefab at the prefab itself is how Give, Count and Dispose find this
            // item's stacks in the inventory.
            drop.m_itemData.m_dropPrefab = item;
            ObjectDB.instance.m_items.Add(item);
            // The registers are refreshed after each add, so a later GetItemPrefab lookup by name
            // finds the new item.
            ObjectDB.instance.UpdateRegisters();
            made.Add(item);
            return item;
        }

        public ItemDrop.ItemData Give(string name, int amount)
        {
            // A name already registered is reused rather than made again. Stacks of a prefab that
            // this fixture did not make stay in the inventory after Dispose.
            GameObject prefab = ObjectDB.instance.GetItemPrefab(name) ?? Make(name);
            Inventory inventory = Player.m_localPlayer.GetInventory();
            Assert.True(inventory.AddItem(prefab, amount));
            // Returns the first stack of that prefab. With the default limit of 50, a give of up
            // to 50 into an inventory without that item lands in this one stack.
            return inventory.GetAllItems().First(item => item.m_dropPrefab == prefab);
        }

        public static int Count(string name)
        {
            // Adds up the sizes of all stacks whose drop prefab has this name, so split stacks
            // count together; stacks without a drop prefab are skipped. Example: stacks of 3 and 1
            // Blueberries give 4.
            return Player.m_localPlayer.GetInventory().GetAllItems()
                .Where(item => item.m_dropPrefab != null && item.m_dropPrefab.name == name).Sum(item => item.m_stack);
        }

        public void Dispose()
        {
            Inventory inventory = Player.m_localPlayer.GetInventory();
            // The item list is copied first, so removing items does not change the list being
            // walked.
            foreach (ItemDrop.ItemData item in inventory.GetAllItems().ToList())
                if (made.Contains(item.m_dropPrefab)) inventory.RemoveItem(item);
            foreach (GameObject item in made)
            {
                ObjectDB.instance.m_items.Remove(item);
                UnityEngine.Object.Destroy(item);
            }
            // The registers are refreshed once, after all removals.
            ObjectDB.instance.UpdateRegisters();
        }
    }

    /// <summary>
    /// The inventory screen with a crafting panel and a lab beside the local player, opened the way
    /// a player opens it; disposing hides the screen and takes both away again.
    /// </summary>
    internal sealed class LabSession : IDisposable
    {
        public readonly InventoryGui Gui;
        public readonly BrivovelAlchemyLab Lab;
        public readonly Player Player = Player.m_localPlayer;
        /// <summary>
        /// InventoryGui.instance is set back to this in Dispose, after the test's screen is
        /// destroyed.
        /// </summary>
        private readonly InventoryGui previous = InventoryGui.instance;

        public LabSession()
        {
            GameObject guiObject = new GameObject("InventoryGui");
            Gui = guiObject.AddComponent<InventoryGui>();
            // Only a craft tab button and a recipe list under a Crafting child, plus the player
            // grid, are built for the screen.
            GameObject crafting = new GameObject("Crafting");
            crafting.transform.SetParent(guiObject.transform);
            Gui.m_tabCraft = new GameObject("TabCraft").AddComponent<Button>();
            Gui.m_tabCraft.transform.SetParent(crafting.transform);
            Gui.m_recipeListRoot = new GameObject("RecipeList").AddComponent<RectTransform>();
            Gui.m_recipeListRoot.transform.SetParent(crafting.transform);
            Gui.m_playerGrid = new GameObject("PlayerGrid").AddComponent<InventoryGrid>();
            Gui.m_playerGrid.transform.SetParent(guiObject.transform);
            GameObject labObject = new GameObject("piece_alchemylab_bal");
            // The lab stands where the player is. The walking-away test later moves it 5 units
            // off.
            labObject.transform.position = Player.transform.position;
            Lab = labObject.AddComponent<BrivovelAlchemyLab>();
        }

        public void Select(ItemDrop.ItemData item, int times = 1)
        {
            for (int i = 0; i < times; i++)
                Gui.OnSelectedItem(Gui.m_playerGrid, item, new Vector2i(0, 0), InventoryGrid.Modifier.Move);
        }

        public void Click(string name)
        {
            // Searches inactive buttons too and invokes the first one with this exact name; First
            // throws if there is none.
            Gui.GetComponentsInChildren<Button>(true).First(button => button.name == name).onClick.Invoke();
        }

        /// <summary>Runs frames of the given length; the open inventory screen runs its recipe update, which the open lab takes over.</summary>
        public void Tick(float seconds, int frames)
        {
            // Time.deltaTime is replaced by the given length during the frames and restored in
            // finally, even if a frame throws. Example: Tick(1.5f, 3) advances 4.5 seconds.
            float step = Time.deltaTime;
            Time.deltaTime = seconds;
            try
            {
                Frames.Run(frames);
            }
            finally
            {
                Time.deltaTime = step;
            }
        }

        public void Dispose()
        {
            // The screen is hidden and the lab UI controller reset before anything is destroyed.
            Gui.Hide();
            AlchemyLabUiController.Reset();
            UnityEngine.Object.Destroy(Lab.gameObject);
            UnityEngine.Object.Destroy(Gui.gameObject);
            InventoryGui.instance = previous;
            // One frame runs last, since in Unity Object.Destroy takes effect only at the end of a
            // frame.
            Frames.Run(1);
        }
    }

    public class AlchemyLabTests
    {
        [Fact]
        public void LabOpensBrewsAMinorHealingMixtureAndLearnsItsFormula()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            using (LabSession lab = new LabSession())
            {
                // The product prefab is registered first so the brew has an item to add; the
                // inventory starts with none of it.
                items.Make("MeadBaseHealingMinor_bal");
                // Two mead bases but one of each other input, so one base is left after the brew.
                ItemDrop.ItemData mead = items.Give("MeadBase_Minor_bal", 2);
                ItemDrop.ItemData binder = items.Give("VitalBinder_bal", 1);
                ItemDrop.ItemData blueberries = items.Give("Blueberries", 6);
                ItemDrop.ItemData raspberries = items.Give("Raspberry", 2);
                try
                {
                    Assert.True(lab.Lab.Interact(lab.Player, false, false));
                    Assert.True(AlchemyLabService.IsOpen);

                    lab.Select(mead);
                    lab.Select(binder);
                    lab.Select(blueberries, 6);
                    lab.Select(raspberries, 2);
                    // BrewAction starts the brew; three frames of 1.5 seconds, 4.5 seconds in all,
                    // let it complete.
                    lab.Click("BrewAction");
                    lab.Tick(1.5f, 3);

                    Assert.Equal(1, AlchemyItems.Count("MeadBaseHealingMinor_bal"));
                    Assert.Equal(1, AlchemyItems.Count("MeadBase_Minor_bal"));
                    // The binder, six blueberries and two raspberries are all used up.
                    Assert.Equal(0, AlchemyItems.Count("VitalBinder_bal") + AlchemyItems.Count("Blueberries") + AlchemyItems.Count("Raspberry"));
                    Assert.True(AlchemyKnowledgeStore.IsFormulaKnown(lab.Player, "core_healing_minor"));
                    // Hiding the inventory screen ends the lab session.
                    lab.Gui.Hide();
                    Assert.False(AlchemyLabService.HasSession);
                }
                finally
                {
                    // Learning the formula writes this custom data key; it is removed so later
                    // tests start without it.
                    lab.Player.m_customData.Remove("norlazo_alchemy_formula.core_healing_minor");
                }
            }
        }

        [Fact]
        public void BrewingTakesOnlyTheReagentsTheFormulaNeeds()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            using (LabSession lab = new LabSession())
            {
                items.Make("MeadBaseHealingMinor_bal");
                ItemDrop.ItemData mead = items.Give("MeadBase_Minor_bal", 1);
                ItemDrop.ItemData binder = items.Give("VitalBinder_bal", 1);
                ItemDrop.ItemData blueberries = items.Give("Blueberries", 10);
                ItemDrop.ItemData raspberries = items.Give("Raspberry", 2);
                try
                {
                    lab.Lab.Interact(lab.Player, false, false);
                    lab.Select(mead);
                    lab.Select(binder);
                    // Blueberries count at most six times; the two further ones add nothing.
                    lab.Select(blueberries, 8);
                    lab.Select(raspberries, 2);
                    lab.Click("BrewAction");
                    lab.Tick(1.5f, 3);

                    Assert.Equal(1, AlchemyItems.Count("MeadBaseHealingMinor_bal"));
                    // Ten blueberries given, eight selected, six used: 10 − 6 leaves 4.
                    Assert.Equal(4, AlchemyItems.Count("Blueberries"));
                }
                finally
                {
                    lab.Player.m_customData.Remove("norlazo_alchemy_formula.core_healing_minor");
                }
            }
        }

        [Fact]
        public void ResearchAtTheLabRevealsACarriedReagent()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            using (LabSession lab = new LabSession())
            {
                items.Give("Blueberries", 1);
                try
                {
                    lab.Lab.Interact(lab.Player, false, false);
                    lab.Click("ResearchTab");
                    // Each carried reagent gets a research button named NORLAZO_AlchemyResearch_
                    // plus its prefab name.
                    lab.Click("NORLAZO_AlchemyResearch_Blueberries");
                    lab.Click("ResearchAction");
                    // Three frames of 4 seconds, 12 seconds in all, let the research finish.
                    lab.Tick(4f, 3);

                    Assert.True(AlchemyKnowledgeStore.IsReagentKnown(lab.Player, "Blueberries"));
                    // Research leaves the one blueberry in the inventory.
                    Assert.Equal(1, AlchemyItems.Count("Blueberries"));
                }
                finally
                {
                    lab.Player.m_customData.Remove("norlazo_alchemy_research.Blueberries");
                }
            }
        }

        [Fact]
        public void AReagentPickedUpWhileTheResearchTabIsOpenJoinsTheList()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            using (LabSession lab = new LabSession())
            {
                items.Give("Blueberries", 1);
                lab.Lab.Interact(lab.Player, false, false);
                lab.Click("ResearchTab");
                // One short frame builds the list while only blueberries are carried.
                lab.Tick(0.1f, 1);
                Assert.DoesNotContain(lab.Gui.GetComponentsInChildren<Button>(true), button => button.name == "NORLAZO_AlchemyResearch_Raspberry");

                items.Give("Raspberry", 1);
                // Two more frames, 0.6 seconds in all, are enough for the open tab to add the
                // raspberry.
                lab.Tick(0.3f, 2);

                Assert.Contains(lab.Gui.GetComponentsInChildren<Button>(true), button => button.name == "NORLAZO_AlchemyResearch_Raspberry");
            }
        }

        [Fact]
        public void WalkingAwayFromTheLabClosesTheInventoryAndTheSession()
        {
            Host host = Host.Instance;
            using (LabSession lab = new LabSession())
            {
                lab.Lab.Interact(lab.Player, false, false);
                // The inventory is shown as well, so the test can see it close.
                lab.Gui.Show(null, 1);
                // Moving the lab 5 units off puts the player away from it; one 0.25-second frame
                // then closes both the screen and the session.
                lab.Lab.transform.position = lab.Player.transform.position + new Vector3(5f, 0f, 0f);

                lab.Tick(0.25f, 1);

                Assert.False(InventoryGui.IsVisible());
                Assert.False(AlchemyLabService.HasSession);
            }
        }

        [Fact]
        public void ABrewIsRefusedWhenASelectedStackShrankAndTakesNothing()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                items.Make("MeadBaseHealingMinor_bal");
                Player player = Player.m_localPlayer;
                // This test drives the resolver and the transaction directly with selections,
                // without a screen.
                AlchemySelection mead = new AlchemySelection { Item = items.Give("MeadBase_Minor_bal", 1), Quantity = 1 };
                AlchemySelection binder = new AlchemySelection { Item = items.Give("VitalBinder_bal", 1), Quantity = 1 };
                ItemDrop.ItemData blueberries = items.Give("Blueberries", 6);
                List<AlchemySelection> reagents = new List<AlchemySelection>
                {
                    new AlchemySelection { Item = blueberries, Quantity = 6 },
                    new AlchemySelection { Item = items.Give("Raspberry", 2), Quantity = 2 }
                };
                // The mix resolves while every selected input is still present.
                AlchemyMixResult result = AlchemyFormulaResolver.Resolve(player, mead, binder, reagents);
                Assert.True(result.Success);
                // Taking 3 of the 6 blueberries leaves the selection asking for 6 from a stack
                // that now holds 3.
                player.GetInventory().RemoveItem(blueberries, 3);

                // The commit fails and takes nothing: no product is made, the base is still there
                // and the 3 remaining blueberries are untouched.
                Assert.False(AlchemyBrewTransaction.TryCommit(player, mead, binder, reagents, result, out string message));

                Assert.Equal("One or more selected alchemy inputs are no longer available.", message);
                Assert.Equal(0, AlchemyItems.Count("MeadBaseHealingMinor_bal"));
                Assert.Equal(1, AlchemyItems.Count("MeadBase_Minor_bal"));
                Assert.Equal(3, AlchemyItems.Count("Blueberries"));
            }
        }

        [Theory]
        [InlineData("MeadBase_Tonic_bal", "VitalBinder_bal")]
        [InlineData("MeadBase_Flask_bal", "Oil_bal")]
        public void ASpecialMeadBaseRefusesAGroupCatalyst(string basePrefab, string catalystPrefab)
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                // Inputs are the prefabs' own item data rather than inventory stacks; resolving
                // works without the player carrying them.
                AlchemySelection mead = new AlchemySelection { Item = items.Make(basePrefab).GetComponent<ItemDrop>().m_itemData, Quantity = 1 };
                AlchemySelection catalyst = new AlchemySelection { Item = items.Make(catalystPrefab).GetComponent<ItemDrop>().m_itemData, Quantity = 1 };

                // Both rows expect the same failure text: a Tonic base with the binder, and a
                // Flask base with Oil.
                AlchemyMixResult result = AlchemyFormulaResolver.Resolve(Player.m_localPlayer, mead, catalyst, new List<AlchemySelection>());

                Assert.False(result.Success);
                Assert.Equal("Tonic Mead requires an exact Tonic Catalyst.", result.FailureReason);
            }
        }

        [Fact]
        public void ATrophyCatalystNeedsTonicMead()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                AlchemySelection mead = new AlchemySelection { Item = items.Make("MeadBase_Major_bal").GetComponent<ItemDrop>().m_itemData, Quantity = 1 };
                AlchemySelection trophy = new AlchemySelection { Item = items.Make("TrophyDeer").GetComponent<ItemDrop>().m_itemData, Quantity = 1 };

                // A trophy used as catalyst with a Major base is refused with the tonic message;
                // no reagents are given.
                AlchemyMixResult result = AlchemyFormulaResolver.Resolve(Player.m_localPlayer, mead, trophy, new List<AlchemySelection>());

                Assert.Equal("Tonic Catalysts require Tonic Mead.", result.FailureReason);
            }
        }

        [Theory]
        [InlineData("MeadBase_Minor_bal", "core_healing_minor")]
        [InlineData("MeadBase_Medium_bal", null)]
        public void AFormulaMatchesOnlyTheTierOfItsBase(string basePrefab, string formulaId)
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                AlchemySelection mead = new AlchemySelection { Item = items.Make(basePrefab).GetComponent<ItemDrop>().m_itemData, Quantity = 1 };
                AlchemySelection binder = new AlchemySelection { Item = items.Make("VitalBinder_bal").GetComponent<ItemDrop>().m_itemData, Quantity = 1 };
                List<AlchemySelection> reagents = new List<AlchemySelection>
                {
                    new AlchemySelection { Item = items.Make("Blueberries").GetComponent<ItemDrop>().m_itemData, Quantity = 6 },
                    new AlchemySelection { Item = items.Make("Raspberry").GetComponent<ItemDrop>().m_itemData, Quantity = 2 }
                };

                // The same binder and reagents succeed with core_healing_minor on a Minor base and
                // fail on a Medium one; a null formula ID in the row marks the expected failure.
                AlchemyMixResult result = AlchemyFormulaResolver.Resolve(Player.m_localPlayer, mead, binder, reagents);

                Assert.Equal(formulaId != null, result.Success);
                // FormulaId is read only on success, and a failed result is compared as null.
                Assert.Equal(formulaId, result.Success ? result.FormulaId : null);
            }
        }
    }
}
