/*
 * Builds the game's Recipe objects for this mod's crafting content and keeps every one it builds
 * in the private _recipes list. CreateRecipes fills that list once from authored catalogs, from
 * hard-coded tables (rusted conversions, scrap smelting in single and five-batch form, leather
 * shredding) and from a few single recipes, then hands back the same list until
 * ReleaseCraftingRecipes clears it. Each builder resolves its output prefab through
 * RecipeItemResolver and each ingredient through createReq. The table-driven builders drop a
 * recipe, destroying any instance already made, as soon as one piece does not resolve. The list is
 * shared state: EnsureIdolCraftingRecipes appends to it and reports the new tail,
 * CreateEquipmentRecipes reads it to choose which items go to EquipmentRecipeCatalog, and Owns
 * tests membership. ReleaseRecipes tears down equipment recipes first and then this factory's own,
 * taking each out of the given ObjectDB before destroying it.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.Rendering;
using static Brivovel.Crafting.TableMapper;

namespace Brivovel.Crafting;

public class RecipeFactory
{
	/// <summary>
	/// Holds every recipe this factory built and has not yet released, in creation order; being in
	/// this list means ReleaseCraftingRecipes will destroy the object. EnsureIdolCraftingRecipes
	/// relies on the order to find the entries it appended.
	/// </summary>
	private readonly List<Recipe> _recipes = new();

	/// <summary>Recipes currently created by this factory.</summary>
	public System.Collections.Generic.IReadOnlyList<Recipe> Recipes => _recipes;

	/// <summary>
	/// Returns false for null; otherwise does a linear search of _recipes by object, not by name,
	/// so a recipe with the same name built elsewhere is not owned.
	/// </summary>
	internal bool Owns(Recipe recipe)
		=> recipe != null && _recipes.Contains(recipe);

	/// <summary>
	/// Works as a build-once cache: any non-empty _recipes is returned straight away without
	/// rebuilding, and only after ReleaseCraftingRecipes has cleared the list does the next call
	/// build everything again.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<Recipe> CreateRecipes(
		List<GameObject> items,
		List<GameObject> newItems)
	{
		if (_recipes.Count > 0)
			return _recipes;

		// Runs against the live ObjectDB before any builder below, since all of them resolve
		// prefabs and requirements after this point.
		Brivovel.Core.Runtime.ContentResolver.PrepareObjectDb(ObjectDB.instance, false);

		// Order matters for duplicate handling: the authored catalogs go first,
		// createAuthoredCatalogRecipes skips a definition whose name is already in _recipes, and
		// the fishing recipes at the end are skipped if their name or output already exists here
		// or in the database.
		createAuthoredCatalogRecipes(GeneralRecipeCatalog.Recipes);
		createAuthoredCatalogRecipes(ConsumableRecipeCatalog.Recipes);
		createAuthoredCatalogRecipes(AlchemyInputRecipeCatalog.Recipes);
		shredLeatherRecipes();
		// Called twice: false builds the single-batch set named Recipe_ScrapForge<Metal> with
		// output 1, true builds the five-batch set named Recipe_ScrapForge5<Metal> with output 5.
		CreateScrapMetalRecipes(false);
		CreateScrapMetalRecipes(true);
		createRustedRecipes();
		createCorruptedEitrRecipe();
		createCorruptedSilverRecipe();
		createFishingRecipes();

		return _recipes;
	}

	/// <summary>
	/// Creates the idol-only recipes and returns the ones added by this call.
	/// </summary>
	internal IReadOnlyList<Recipe> EnsureIdolCraftingRecipes(CraftingStation upgradeStation)
	{
		// Holds only recipes added by this call; it stays empty when the station or database is
		// missing, and also when every idol definition already existed by name.
		var created = new List<Recipe>();
		if (upgradeStation == null || ObjectDB.instance == null)
			return created;

		Brivovel.Core.Runtime.ContentResolver.PrepareObjectDb(ObjectDB.instance, false);

		// Bind the idol recipes to the runtime upgrade station.
		TableMapper.RegisterRuntimeStation("upgradeStation", upgradeStation);

		// Everything past this index came from the idol catalog, because
		// createAuthoredCatalogRecipes only appends; definitions already present by name are
		// skipped and so are not reported again on a repeat call.
		int before = _recipes.Count;
		createAuthoredCatalogRecipes(IdolCraftingRecipeCatalog.Recipes);

		for (int i = before; i < _recipes.Count; i++)
		{
			Recipe recipe = _recipes[i];
			if (recipe != null)
				created.Add(recipe);
		}

		return created;
	}

	/// <summary>
	/// Creates equipment recipes for the given items that have a catalog recipe
	/// or are not yet produced by this factory.
	/// </summary>
	public IReadOnlyList<Recipe> CreateEquipmentRecipes(List<GameObject> equipmentItems)
	{
		// A null list has nothing to filter, so the null goes straight to the catalog, which
		// decides what to do with it.
		if (equipmentItems == null)
			return EquipmentRecipeCatalog.CreateRecipes(equipmentItems);

		// Collects the output prefab names this factory already builds, compared ordinally, so the
		// filter below can leave out items another recipe here already makes.
		var existing = new HashSet<string>(StringComparer.Ordinal);
		foreach (Recipe recipe in _recipes)
		{
			if (recipe != null && recipe.m_item != null)
				existing.Add(recipe.m_item.name);
		}

		var missing = new List<GameObject>();
		foreach (GameObject item in equipmentItems)
		{
			if (item == null) continue;
			// An item is passed on when the catalog has a recipe for it, or when nothing here
			// makes it yet; for example Iron, already made by the rusted and scrap recipes, is
			// left out unless the catalog has its own recipe for Iron.
			if (EquipmentRecipeCatalog.HasRecipe(item.name) || !existing.Contains(item.name))
				missing.Add(item);
		}

		return EquipmentRecipeCatalog.CreateRecipes(missing);
	}

	/// <summary>
	/// Works in two passes. If the database has a recipe list, each owned recipe is first taken out
	/// of it or its replaced entry restored, walking from newest to oldest. Then every owned recipe
	/// is forgotten by the edit service and destroyed, and the list is cleared. The second pass
	/// runs even when database is null.
	/// </summary>
	public void ReleaseCraftingRecipes(ObjectDB database)
	{
		if (database != null && database.m_recipes != null)
		{
			for (int i = _recipes.Count - 1; i >= 0; i--)
			{
				Recipe recipe = _recipes[i];
				if (recipe == null)
					continue;

				Core.Launch.databaseAddMethods.RemoveOrRestoreFinalRecipe(database, recipe);
			}
		}

		for (int i = 0; i < _recipes.Count; i++)
		{
			Recipe recipe = _recipes[i];
			if (recipe == null)
				continue;

			Core.Lifecycle.ExistingRecipeEditService.Forget(recipe);
			UnityEngine.Object.Destroy(recipe);
		}

		_recipes.Clear();
	}

	/// <summary>
	/// Equipment recipes are released before this factory's own list, and both steps receive the
	/// same database.
	/// </summary>
	public void ReleaseRecipes(ObjectDB database)
	{
		EquipmentRecipeCatalog.ReleaseRecipes(database);
		ReleaseCraftingRecipes(database);
	}

	/// <summary>
	/// Makes 5 Eitr at the magetable station, level 1, from 3 Thistle, 1 DragonTear and 10
	/// CorruptedEitr_bal. If the output does not resolve, nothing is created. If any ingredient
	/// fails, the recipe instance is destroyed and null returned, leaving _recipes unchanged.
	/// </summary>
	private Recipe createCorruptedEitrRecipe()
	{
		GameObject item = RecipeItemResolver.ResolveOutputPrefab(
			"Eitr",
			"Recipe_EitrFromCorruptedEitr_bal");
		if (item == null)
			return null;

		Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
		recipe.m_craftingStation = magetable;
		recipe.name = "Recipe_EitrFromCorruptedEitr_bal";
		// Repair station mirrors the crafting station, as the table-driven builders below also do.
		recipe.m_repairStation = recipe.m_craftingStation;
		recipe.m_enabled = true;
		recipe.m_amount = 5;
		recipe.m_minStationLevel = 1;
		recipe.m_item = item.GetComponent<ItemDrop>();

		var requirements = new List<Piece.Requirement>();
		Piece.Requirement thistle = createReq("Thistle", 3, 0);
		Piece.Requirement dragonTear = createReq("DragonTear", 1, 0);
		Piece.Requirement corruptedEitrItem = createReq(
			"CorruptedEitr_bal",
			10,
			0);

		// All three results are checked together, so a failure in any one ingredient discards the
		// whole recipe.
		if (thistle == null || dragonTear == null || corruptedEitrItem == null)
		{
			UnityEngine.Object.Destroy(recipe);
			return null;
		}

		requirements.Add(thistle);
		requirements.Add(dragonTear);
		requirements.Add(corruptedEitrItem);
		recipe.m_resources = requirements.ToArray();
		_recipes.Add(recipe);
		return recipe;
	}

	/// <summary>
	/// Makes 2 Silver at the artisian station, level 1, from 2 TernarySilver_bal and 1
	/// SilverScrap_bal, with the same resolve-then-discard handling as the eitr recipe.
	/// </summary>
	private Recipe createCorruptedSilverRecipe()
	{
		GameObject item = RecipeItemResolver.ResolveOutputPrefab(
			"Silver",
			"Recipe_CorruptedSilver_bal");
		if (item == null)
			return null;

		Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
		recipe.m_craftingStation = artisian;
		recipe.name = "Recipe_CorruptedSilver_bal";
		recipe.m_repairStation = recipe.m_craftingStation;
		recipe.m_enabled = true;
		recipe.m_amount = 2;
		recipe.m_minStationLevel = 1;
		recipe.m_item = item.GetComponent<ItemDrop>();

		var requirements = new List<Piece.Requirement>();
		Piece.Requirement ternarySilver = createReq("TernarySilver_bal", 2, 0);
		Piece.Requirement silverScrap = createReq("SilverScrap_bal", 1, 0);

		if (ternarySilver == null || silverScrap == null)
		{
			UnityEngine.Object.Destroy(recipe);
			return null;
		}

		requirements.Add(ternarySilver);
		requirements.Add(silverScrap);
		recipe.m_resources = requirements.ToArray();
		_recipes.Add(recipe);
		return recipe;
	}

	/// <summary>
	/// itemsToProcess alone drives the loop and fixes the creation order, while recipeDataMap
	/// supplies each entry's details keyed by output prefab name. A name in the array with no map
	/// entry is logged as a warning and skipped; a map entry not named in the array is never built.
	/// </summary>
	private void createRustedRecipes()
	{
		string[] itemsToProcess = {
			"Lead_bal",
			"Nickel_bal",
			"Tin",
			"Iron",
			"Copper",
			"Silver",
			"Coins",
			"JuteRed",
			"JuteBlue",
			"DarksteelScrap_bal",
			"BrassScrap_bal",
			"Chain",
			"Stone",
			"Coal",
			"Bloodbag",
			"CarvedDeerSkull_bal",
			"Ruby"
		};

		// Each value is the full recipe for its key's output. The collection initializer calls
		// Add, which throws on a repeated key, so each output appears once. Worked entries: Iron
		// gives 1 bar from 10 RustedScrap_bal and 8 Coal at smeltworks level 2; Coins gives 100
		// from 1 Gold and 3 Coal; Stone gives 3 from Gabro_bal 2 and Flint 3 and is the only entry
		// that sets RequireOne to true.
		var recipeDataMap = new Dictionary<string, RustedRecipeData>
		{
			{ 
                "CarvedDeerSkull_bal", new RustedRecipeData
                {
                    NameSuffix = "Recipe_CarvedStagSkull",
                    Station = workbench,
                    StationLevel = 2,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("TrophyStag_bal", 1),
                        Tuple.Create("LeatherScraps", 1),
                        Tuple.Create("Raspberry", 1),
                        Tuple.Create("Flint", 1)
                    }
                }
            },
			{ 
                "Ruby", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RubyFromGemChunks",
                    Station = artisian,
                    StationLevel = 1,
                    Amount = 1,
					RequireOne = false,
					Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("GemChunks_bal", 7)
                    }
                }
            },
			{ 
                "Coal", new RustedRecipeData
                {
                    NameSuffix = "Recipe_CrushedCoalCoal",
                    Station = workbench,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("CoalPowder_bal", 4),
                        Tuple.Create("Resin", 1)
                    }
                }
            },
			{ 
                "Stone", new RustedRecipeData
                {
                    NameSuffix = "Recipe_CrushedLimeStone",
                    Station = stoneCutter,
                    StationLevel = 1,
                    Amount = 3,
                    RequireOne = true,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("Gabro_bal", 2),
                        Tuple.Create("Flint", 3)
                    }
                }
            },
            { 
                "Bloodbag", new RustedRecipeData
                {
                    NameSuffix = "Recipe_SmallSackBloodbag",
                    Station = cauldron,
                    StationLevel = 2,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("SmallBloodSack_bal", 5),
                        Tuple.Create("WaterJug_bal", 1)
                    }
                }
            },
			{ 
                "JuteRed", new RustedRecipeData
                {
                    NameSuffix = "Recipe_WovenJuteRed",
                    Station = artisian,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("JuteThread_bal", 1),
                        Tuple.Create("Wood", 1),
                        Tuple.Create("WolfHairBundle", 1),
                        Tuple.Create("Raspberry", 3)
                    }
                }
            },
            {
                "JuteBlue", new RustedRecipeData
                {
                    NameSuffix = "Recipe_WovenJuteBlue",
                    Station = artisian,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("JuteThread_bal", 1),
                        Tuple.Create("WolfHairBundle", 1),
                        Tuple.Create("Wood", 1),
                        Tuple.Create("Blueberries", 3)
                    }
                }
            },
            {
                "Iron", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RustedIron",
                    Station = smeltworks,
                    StationLevel = 2,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("RustedScrap_bal", 10),
                        Tuple.Create("Coal", 8)
                    }
                }
            },
            {
                "Lead_bal", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RustedLead",
                    Station = smeltworks,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("RustedScrap_bal", 4),
                        Tuple.Create("Coal", 2)
                    }
                }
            },
            {
                "Nickel_bal", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RustedNickel",
                    Station = smeltworks,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("RustedScrap_bal", 8),
                        Tuple.Create("Coal", 7)
                    }
                }
            },
            {
                "Copper", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RustedCopper",
                    Station = smeltworks,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("RustedScrap_bal", 5),
                        Tuple.Create("Coal", 4)
                    }
                }
            },
            {
                "Tin", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RustedTin",
                    Station = smeltworks,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("RustedScrap_bal", 4),
                        Tuple.Create("Coal", 3)
                    }
                }
            },
            {
                "Coins", new RustedRecipeData
                {
                    NameSuffix = "Recipe_GoldCoinsCoins",
                    Station = artisian,
                    StationLevel = 1,
                    Amount = 100,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("Gold", 1),
                        Tuple.Create("Coal", 3)
                    }
                }
            },
            {
                "Chain", new RustedRecipeData
                {
                    NameSuffix = "Recipe_DarksteelChain",
                    Station = ironworks,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("DarkSteel_bal", 2),
                        Tuple.Create("Coal", 3)
                    }
                }
            },
            {
                "Silver", new RustedRecipeData
                {
                    NameSuffix = "Recipe_SilverBarBogSilver",
                    Station = smeltworks,
                    StationLevel = 2,
                    Amount = 2,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("TernarySilver_bal", 3),
                        Tuple.Create("Coal", 6)
                    }
                }
            },
            {
                "DarksteelScrap_bal", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RustedBDarksteelScrap",
                    Station = smeltworks,
                    StationLevel = 2,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("RustedScrap_bal", 11),
                        Tuple.Create("Coal", 9)
                    }
                }
            },
            {
                "BrassScrap_bal", new RustedRecipeData
                {
                    NameSuffix = "Recipe_RustedBrassScrap",
                    Station = smeltworks,
                    StationLevel = 1,
                    Amount = 1,
                    Ingredients = new List<Tuple<string, int>>
                    {
                        Tuple.Create("RustedScrap_bal", 7),
                        Tuple.Create("Coal", 6)
                    }
                }
            }
		};

		foreach (var itemName in itemsToProcess)
		{
			if (!recipeDataMap.TryGetValue(itemName, out RustedRecipeData recipeData))
			{
				Core.Diagnostics.ModLog.Warning($"No recipe data for item: {itemName}");
				continue;
			}

			// NameSuffix becomes the recipe name and is also handed to the resolver with the
			// output name; an output that does not resolve skips the entry without a warning here.
			GameObject prefab = RecipeItemResolver.ResolveOutputPrefab(
				itemName,
				recipeData.NameSuffix);
			if (prefab == null)
			{
				continue;
			}

			ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();

			Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
			recipe.name = recipeData.NameSuffix;
			recipe.m_item = itemDrop;
			recipe.m_enabled = true;
			recipe.m_amount = recipeData.Amount;
			recipe.m_minStationLevel = recipeData.StationLevel;
			recipe.m_craftingStation = recipeData.Station;
			recipe.m_repairStation = recipeData.Station;
			// RequireOne defaults to false, so only the Stone entry sets the recipe's
			// require-only-one flag.
			recipe.m_requireOnlyOneIngredient = recipeData.RequireOne;

			var requirements = new List<Piece.Requirement>();
			for (int i = 0; i < recipeData.Ingredients.Count; i++)
			{
				// Each Tuple<string,int> deconstructs into ingredient name and count; the
				// per-level amount passed to createReq is 0 for every rusted recipe.
				var (ingredient, amount) = recipeData.Ingredients[i];
				Piece.Requirement req = createReq(ingredient, amount, 0);
				// The first unresolved ingredient destroys the recipe and nulls the variable,
				// which the check after the loop uses to skip adding it.
				if (req == null)
				{
					UnityEngine.Object.Destroy(recipe);
					recipe = null;
					break;
				}
				requirements.Add(req);
			}

			if (recipe == null)
			{
				continue;
			}

			recipe.m_resources = requirements.ToArray();
			_recipes.Add(recipe);
		}
	}

	// Data class to hold recipe configuration
	private class RustedRecipeData
	{
		/// <summary>
		/// Used whole as recipe.name and passed to ResolveOutputPrefab as the recipe context.
		/// </summary>
		public string NameSuffix;
		public CraftingStation Station;
		public int StationLevel;
		public int Amount;
		public List<Tuple<string, int>> Ingredients;
		/// <summary>
		/// Copied into m_requireOnlyOneIngredient on the built recipe.
		/// </summary>
		public bool RequireOne = false;
	}

	// Data class to hold scrap metal recipe configuration
	private class ScrapMetalRecipeData
	{
		public string MetalName;
		public string ScrapName;
		public int ScrapAmount;
		public int CoalAmount;
		/// <summary>
		/// Zero means no CharredBone requirement is added; only the two fire metals set it, at 2 ×
		/// multiplier.
		/// </summary>
		public int CharredBoneAmount;
		/// <summary>
		/// Zero means no Eitr requirement is added; only Erythium sets it, 1 for single batch and 2
		/// for five-batch.
		/// </summary>
		public int EitrAmount;
		public CraftingStation Station;
		/// <summary>
		/// Defaults to 1; BlackMetal and the metals from Erythium onward override it with 2.
		/// </summary>
		public int StationLevel = 1;
	}

	/// <summary>
	/// Builds a fresh table on each call. Scrap is 2 × multiplier for every metal, so 2 or 10. Coal
	/// is not scaled linearly: 3 for a single batch, and 13 for a five-batch except Tin and the
	/// metals from Erythium onward, which use 12. Frosteel instead uses 4 × multiplier, giving 4 or
	/// 20.
	/// </summary>
	private List<ScrapMetalRecipeData> GetScrapMetalRecipes(bool isFiveVersion)
	{
		// 5 for the five-batch table, 1 otherwise; it scales scrap and charred bone but not coal
		// or eitr.
		int multiplier = isFiveVersion ? 5 : 1;

		return new List<ScrapMetalRecipeData>
		{
			// Basic Metals
			new() { 
				// Worked example: single batch takes 2 CopperScrap and 3 Coal for 1 Copper;
				// five-batch takes 10 CopperScrap and 13 Coal for 5 Copper.
				MetalName = "Copper", 
				ScrapName = "CopperScrap", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "Zinc_bal", 
				ScrapName = "ZincScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "Bronze", 
				ScrapName = "BronzeScrap", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "Iron", 
				ScrapName = "IronScrap", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "Silver", 
				ScrapName = "SilverScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "BlackMetal", 
				ScrapName = "BlackMetalScrap", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 2
			},
			new() { 
				MetalName = "Gold", 
				ScrapName = "GoldScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "Tin", 
				ScrapName = "TinScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 12 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "Nickel_bal", 
				ScrapName = "NickelScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "Brass_bal", 
				ScrapName = "BrassScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			new() { 
				MetalName = "DarkSteel_bal", 
				ScrapName = "DarksteelScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 13 : 3,
				Station = smeltworks,
				StationLevel = 1
			},
			
			// Interesting Metals
			new() { 
				MetalName = "Erythium_bal", 
				ScrapName = "ErythiumScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 12 : 3,
				EitrAmount = isFiveVersion ? 2 : 1,
				Station = smeltworks,
				StationLevel = 2
			},
			new() { 
				MetalName = "Cobalt_bal", 
				ScrapName = "CobaltScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 12 : 3,
				Station = smeltworks,
				StationLevel = 2
			},
			new() { 
				MetalName = "Frosteel_bal", 
				ScrapName = "FrosteelScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = 4 * multiplier,
				Station = smeltworks,
				StationLevel = 2
			},
			new() { 
				MetalName = "Eldmetal_bal", 
				ScrapName = "EldmetalScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 12 : 3,
				Station = smeltworks,
				StationLevel = 2
			},
			new() { 
				MetalName = "Thorium_bal", 
				ScrapName = "ThoriumScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 12 : 3,
				Station = smeltworks,
				StationLevel = 2
			},
			
			// Fire-based metals require Charred Bone
			new() { 
				MetalName = "Flametal", 
				ScrapName = "CeriumScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 12 : 3,
				CharredBoneAmount = 2 * multiplier,
				Station = smeltworks,
				StationLevel = 2
			},
			new() { 
				MetalName = "FlametalNew", 
				ScrapName = "FlametalScrap_bal", 
				ScrapAmount = 2 * multiplier, 
				CoalAmount = isFiveVersion ? 12 : 3,
				CharredBoneAmount = 2 * multiplier,
				Station = smeltworks,
				StationLevel = 2
			}
		};
	}

	private void CreateScrapMetalRecipes(bool isFiveVersion)
	{
		List<ScrapMetalRecipeData> recipes = GetScrapMetalRecipes(isFiveVersion);
		// Output count matches the multiplier, so scrap per bar stays at 2, while coal per bar
		// drops from 3 to 2.6 or 2.4 in the five-batch versions.
		int amount = isFiveVersion ? 5 : 1;

		foreach (ScrapMetalRecipeData recipeData in recipes)
		{
			// MetalName is appended verbatim, e.g. Recipe_ScrapForgeIron and
			// Recipe_ScrapForge5Iron, so names differ per metal and per batch size.
			string recipeName = "Recipe_ScrapForge" + (isFiveVersion ? "5" : "") + recipeData.MetalName;

			// Get the output item
			GameObject outputPrefab = RecipeItemResolver.ResolveOutputPrefab(
				recipeData.MetalName,
				recipeName);
			// An output that does not resolve skips this metal without creating a Recipe instance.
			if (outputPrefab == null)
			{
				continue;
			}

			ItemDrop itemDrop = outputPrefab.GetComponent<ItemDrop>();

			// Create recipe
			Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
			recipe.name = recipeName;
			recipe.m_item = itemDrop;
			recipe.m_enabled = true;
			recipe.m_amount = amount;
			recipe.m_minStationLevel = recipeData.StationLevel;
			recipe.m_craftingStation = recipeData.Station;
			recipe.m_repairStation = recipeData.Station;

			// Build requirements
			var requirements = new List<Piece.Requirement>();

			// Add scrap requirement
			Piece.Requirement scrapReq = createReq(recipeData.ScrapName, recipeData.ScrapAmount, 0);

			// Add coal requirement
			Piece.Requirement coalReq = createReq("Coal", recipeData.CoalAmount, 0);

			// Add charred bone requirement if needed
			Piece.Requirement charredBoneReq = (recipeData.CharredBoneAmount > 0) ?
				createReq("CharredBone", recipeData.CharredBoneAmount, 0) : null;

			// Add eitr requirement if needed
			Piece.Requirement eitrReq = (recipeData.EitrAmount > 0) ?
				createReq("Eitr", recipeData.EitrAmount, 0) : null;

			// An optional requirement counts as failed only when its amount is positive and it
			// still came back null; a null from a zero amount is expected and does not block the
			// recipe.
			if (scrapReq == null || coalReq == null ||
				(recipeData.CharredBoneAmount > 0 && charredBoneReq == null) ||
				(recipeData.EitrAmount > 0 && eitrReq == null))
			{
				// Some requirements failed to resolve; skip this recipe.
				UnityEngine.Object.Destroy(recipe);
				continue;
			}

			// Resources are ordered scrap, coal, then charred bone and eitr when present.
			requirements.Add(scrapReq);
			requirements.Add(coalReq);

			if (charredBoneReq != null)
				requirements.Add(charredBoneReq);

			if (eitrReq != null)
				requirements.Add(eitrReq);

			recipe.m_resources = requirements.ToArray();
			_recipes.Add(recipe);
		}
	}
	
	/// <summary>
	/// Builds three workbench level 2 recipes that all output LeatherScraps, each with the
	/// require-only-one flag set and outputs of 5, 6 and 7. The output is resolved once and shared,
	/// so if LeatherScraps does not resolve, none of the three is built.
	/// </summary>
	private void shredLeatherRecipes()
	{
		var shredRecipes = new List<ShredLeatherRecipeData>
		{
			new()
			{
				RecipeName        = "Recipe_ShredLeatherBalA",
				StationLevel      = 2,
				OutputAmount      = 5,
				Ingredients       = new() {
					Tuple.Create("NeckSkin_bal",  3),
					Tuple.Create("BoarHide_bal",  2),
					Tuple.Create("DeerHide",      2),
				}
			},
			new()
			{
				RecipeName        = "Recipe_ShredLeatherBalB",
				StationLevel      = 2,
				OutputAmount      = 6,
				Ingredients       = new() {
					Tuple.Create("WolfPelt",      2),
					Tuple.Create("ScaleHide",     2),
					Tuple.Create("BjornHide",     2),
				}
			},
			new()
			{
				RecipeName        = "Recipe_ShredLeatherBalC",
				StationLevel      = 2,
				OutputAmount      = 7,
				Ingredients       = new() {
					Tuple.Create("TrollHide",     2),
					Tuple.Create("LoxPelt",       2),
					Tuple.Create("AskHide",       1),
				}
			}
		};

		// The second argument here is a context label naming this method, not a recipe name.
		GameObject outputPrefab = RecipeItemResolver.ResolveOutputPrefab(
			"LeatherScraps",
			"RecipeFactory.shredLeatherRecipes");
		if (outputPrefab == null)
			return;

		ItemDrop itemDrop = outputPrefab.GetComponent<ItemDrop>();

		foreach (ShredLeatherRecipeData d in shredRecipes)
		{
			Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
			recipe.name = d.RecipeName;
			recipe.m_item = itemDrop;
			recipe.m_enabled = true;
			recipe.m_craftingStation = workbench;
			recipe.m_repairStation = workbench;
			recipe.m_minStationLevel = d.StationLevel;
			recipe.m_amount = d.OutputAmount;
			recipe.m_requireOnlyOneIngredient = true;

			var reqs = new List<Piece.Requirement>();
			for (int i = 0; i < d.Ingredients.Count; i++)
			{
				var (ingredient, amount) = d.Ingredients[i];
				Piece.Requirement req = createReq(ingredient, amount, 0);
				// Any unresolved hide destroys the recipe and nulls it, and the check after the
				// loop skips it, so the other two shred recipes are still tried.
				if (req == null)
				{
					UnityEngine.Object.Destroy(recipe);
					recipe = null;
					break;
				}
				reqs.Add(req);
			}

			if (recipe == null)
			{
				continue;
			}

			recipe.m_resources = reqs.ToArray();
			_recipes.Add(recipe);
		}
	}

	private class ShredLeatherRecipeData
	{
		public string RecipeName;
		public int StationLevel;
		public int OutputAmount;
		public List<Tuple<string, int>> Ingredients;
	}

	/// <summary>
	/// A null array does nothing, and null definitions or empty names are skipped. Before building,
	/// _recipes is scanned for an ordinal name match, so a name already built by an earlier catalog
	/// or an earlier call is not built twice. This is why a repeated EnsureIdolCraftingRecipes call
	/// adds nothing.
	/// </summary>
	private void createAuthoredCatalogRecipes(AuthoredRecipeDefinition[] definitions)
	{
		if (definitions == null)
			return;

		for (int index = 0; index < definitions.Length; index++)
		{
			AuthoredRecipeDefinition definition = definitions[index];
			if (definition == null || string.IsNullOrEmpty(definition.RecipeName))
				continue;

			bool existing = false;
			for (int r = 0; r < _recipes.Count; r++)
			{
				Recipe current = _recipes[r];
				if (current != null && string.Equals(current.name, definition.RecipeName, StringComparison.Ordinal))
				{
					existing = true;
					break;
				}
			}

			if (existing)
				continue;

			GameObject output = RecipeItemResolver.ResolveOutputPrefab(
				definition.OutputPrefab,
				definition.RecipeName);
			if (output == null)
				continue;

			// The Spec's require-only-one flag is passed explicitly, and the three bool flags
			// after it are passed unchanged. The builder may return null, in which case nothing is
			// added.
			Recipe recipe = RecipeCatalogBuilder.Create(
				output,
				definition.Spec,
				definition.RecipeName,
				definition.Spec.RequireOnlyOneIngredient,
				false,
				true,
				true);
			if (recipe != null)
				_recipes.Add(recipe);
		}
	}

	/// <summary>
	/// Bait gives 10 FishingBait at workbench level 1 from 1 TrophyNeck and 2 RottenMeat. The rod
	/// gives 1 FishingRod at workbench level 2 from FineWood 10 (+5 per level), BronzeNails 4 (+2)
	/// and LeatherScraps 4 (+2). The third tuple value is the per-level amount.
	/// </summary>
	private void createFishingRecipes()
	{
		CreateStandaloneRecipeIfMissing(
			"NORLAZO_Recipe_FishingBait",
			"FishingBait",
			10,
			workbench,
			1,
			Tuple.Create("TrophyNeck", 1, 0),
			Tuple.Create("RottenMeat", 2, 0));

		CreateStandaloneRecipeIfMissing(
			"NORLAZO_Recipe_FishingRod",
			"FishingRod",
			1,
			workbench,
			2,
			Tuple.Create("FineWood", 10, 5),
			Tuple.Create("BronzeNails", 4, 2),
			Tuple.Create("LeatherScraps", 4, 2));
	}

	/// <summary>
	/// Builds a recipe only when neither _recipes nor the live ObjectDB holds one with this name or
	/// with an output prefab named outputPrefab; either match returns with no change. Ingredients
	/// are resolved before any Recipe instance exists, so an unresolved one simply returns with
	/// nothing to destroy.
	/// </summary>
	private void CreateStandaloneRecipeIfMissing(
		string recipeName,
		string outputPrefab,
		int outputAmount,
		CraftingStation station,
		int stationLevel,
		params Tuple<string, int, int>[] ingredients)
	{
		if (string.IsNullOrEmpty(recipeName)
				|| string.IsNullOrEmpty(outputPrefab)
				|| station == null)
		{
			return;
		}

		int localCount = _recipes.Count;
		for (int index = 0; index < localCount; index++)
		{
			Recipe existing = _recipes[index];
			if (existing == null)
				continue;

			if (string.Equals(existing.name, recipeName, StringComparison.Ordinal))
				return;

			// Matches on the output's prefab name, so an existing recipe that makes FishingRod
			// blocks NORLAZO_Recipe_FishingRod even under a different recipe name.
			if (existing.m_item != null
					&& string.Equals(
						Utils.GetPrefabName(existing.m_item.gameObject),
						outputPrefab,
						StringComparison.Ordinal))
			{
				return;
			}
		}

		// An existing database recipe for the same name or output is kept as is.
		if (ObjectDB.instance != null && ObjectDB.instance.m_recipes != null)
		{
			// With no database or no recipe list, only the _recipes scan above decides whether to
			// build.
			int databaseCount = ObjectDB.instance.m_recipes.Count;
			for (int index = 0; index < databaseCount; index++)
			{
				Recipe existing = ObjectDB.instance.m_recipes[index];
				if (existing == null)
					continue;

				if (string.Equals(existing.name, recipeName, StringComparison.Ordinal))
					return;

				if (existing.m_item != null
						&& string.Equals(
							Utils.GetPrefabName(existing.m_item.gameObject),
							outputPrefab,
							StringComparison.Ordinal))
				{
					return;
				}
			}
		}

		GameObject output = RecipeItemResolver.ResolveOutputPrefab(outputPrefab, recipeName);
		if (output == null)
			return;

		ItemDrop outputItem = output.GetComponent<ItemDrop>();
		// A null ingredients array yields a recipe with an empty requirement array.
		var requirements = new List<Piece.Requirement>(ingredients != null ? ingredients.Length : 0);
		if (ingredients != null)
		{
			for (int index = 0; index < ingredients.Length; index++)
			{
				var requirement = ingredients[index];
				Piece.Requirement resolved = createReq(
					requirement.Item1,
					requirement.Item2,
					requirement.Item3);
				// Any unresolved ingredient abandons the whole recipe; nothing has been created or
				// added yet at this point.
				if (resolved == null)
					return;

				requirements.Add(resolved);
			}
		}

		Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
		recipe.name = recipeName;
		recipe.m_item = outputItem;
		recipe.m_amount = outputAmount;
		recipe.m_enabled = true;
		recipe.m_craftingStation = station;
		recipe.m_repairStation = station;
		recipe.m_minStationLevel = stationLevel;
		recipe.m_resources = requirements.ToArray();
		_recipes.Add(recipe);
	}

	/// <summary>
	/// Wraps RecipeItemResolver.CreateRequirement with a fixed true flag and a context label built
	/// from the calling member's name, which the compiler fills in through CallerMemberName. For
	/// example, a call from shredLeatherRecipes is labelled RecipeFactory.shredLeatherRecipes, and
	/// an explicit null caller gives RecipeFactory.&lt;unknown&gt;. Callers treat a null result as
	/// unresolved.
	/// </summary>
	private Piece.Requirement createReq(
		string name,
		int amount,
		int amountPerLevel,
		[System.Runtime.CompilerServices.CallerMemberName] string caller = null)
	{
		return RecipeItemResolver.CreateRequirement(
			name,
			amount,
			amountPerLevel,
			true,
			"RecipeFactory." + (caller ?? "<unknown>"));
	}
	
	/// <summary>
	/// Sets station, level and amount on a recipe the caller supplies, then resolves each
	/// ingredient. It returns null on the first unresolved ingredient, or when no requirements
	/// remain. It never destroys the recipe or adds it to _recipes.
	/// </summary>
	private Recipe AddRecipe(Recipe newRecipe, int amount, CraftingStation station, int stationLevel, List<Tuple<string, int, int>> ingredients)
	{
		// Assign properties to the new recipe
		newRecipe.m_craftingStation = station;
		newRecipe.m_minStationLevel = stationLevel;
		newRecipe.m_amount = amount;

		// Use a HashSet to prevent duplicate item references
		var uniqueResources = new List<Piece.Requirement>();
		var resourceSet = new HashSet<ItemDrop>();

		// Each entry deconstructs into item name, amount and per-level amount.
		foreach (var (name, amt, perLevel) in ingredients)
		{
			Piece.Requirement req = createReq(name, amt, perLevel);
			if (req == null)
			{
				Core.Diagnostics.ModLog.Warning(
					$"Recipe aborted: requirement is unresolved: {name}");
				return null;
			}
			// Duplicates are judged by the resolved ItemDrop, not by the name given. If two
			// entries resolve to the same item, the first keeps its amounts and the second is
			// logged and dropped.
			if (!resourceSet.Contains(req.m_resItem))
			{
				uniqueResources.Add(req);
				resourceSet.Add(req.m_resItem);
			}
			else
			{
				Core.Diagnostics.ModLog.Warning(
					$"Duplicate ingredient skipped: {req.m_resItem.name}");
			}
		}

		// Assigned before the empty check, so even a null return leaves the caller's recipe with
		// its new station, amount and an empty resources array.
		newRecipe.m_resources = uniqueResources.ToArray();

		// Check if recipe has any valid resources
		if (uniqueResources.Count == 0)
		{
			Core.Diagnostics.ModLog.Warning(
				$"No valid requirements found for recipe: {newRecipe.name}");
			return null;
		}

		return newRecipe;
	}
}
