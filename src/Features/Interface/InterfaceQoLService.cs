/*
 * Adds unlock markers, death-pin cleanup and food bar tinting to the game UI. Before/After method
 * pairs around recipe and piece discovery record names that were unknown before the call into
 * NewRecipes and NewPieces. MarkNewRecipes and MarkNewPieces later prepend a marker to matching
 * crafting rows and build tooltips. Private Hud fields are reached through reflection resolved
 * once at type load, and each reflective path returns quietly when its field is missing. Recorded
 * names and captured bar colors persist until Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brivovel.Features.Interface
{
    internal static class InterfaceQoLService
    {
        /// <summary>
        /// Resolved by name at type load; it is null if the field does not exist, which turns
        /// MarkNewPieces into a no-op and makes the tooltip lookup null.
        /// </summary>
        private static readonly FieldInfo PieceIconsField = AccessTools.Field(typeof(Hud), "m_pieceIcons");
        /// <summary>
        /// Must stay declared after PieceIconsField: static initializers run in textual order, and
        /// ResolvePieceIconTooltipField reads PieceIconsField.
        /// </summary>
        private static readonly FieldInfo PieceIconTooltipField = ResolvePieceIconTooltipField();
        private static readonly FieldInfo FoodBarsField = AccessTools.Field(typeof(Hud), "m_foodBars");
        /// <summary>
        /// Names are only added here, never removed outside Reset, so a marker stays on its row or
        /// tooltip until Reset.
        /// </summary>
        private static readonly HashSet<string> NewRecipes = new(StringComparer.Ordinal);
        private static readonly HashSet<string> NewPieces = new(StringComparer.Ordinal);
        /// <summary>
        /// Holds the original color of each food bar image, keyed by Unity instance ID, so tinting
        /// always starts from the untinted color.
        /// </summary>
        private static readonly Dictionary<int, Color> FoodBarBaseColors = new();

        internal static bool Enabled()
        {
            return FeatureGate.Enabled(RuntimeFeature.QualityOfLife);
        }

        /// <summary>
        /// Sets state to whether the recipe's item name was already known before the discovery
        /// call; the caller hands state on to AfterKnownRecipe. state starts true, so when the
        /// feature is off or an input is missing, the after step records nothing.
        /// </summary>
        internal static void BeforeKnownRecipe(Player player, Recipe recipe, HashSet<string> knownRecipes, out bool state)
        {
            state = true;
            if (!Enabled() || QualityOfLifeConfig.ShowNewUnlockMarkers == null || !QualityOfLifeConfig.ShowNewUnlockMarkers.Value || player == null || player != Player.m_localPlayer || recipe == null || recipe.m_item == null || recipe.m_item.m_itemData == null || recipe.m_item.m_itemData.m_shared == null)
            {
                return;
            }

            string name = recipe.m_item.m_itemData.m_shared.m_name;
            state = knownRecipes != null && knownRecipes.Contains(name);
        }

        /// <summary>
        /// Records the item name only when the before step reported it unknown.
        /// </summary>
        internal static void AfterKnownRecipe(Player player, Recipe recipe, bool state)
        {
            if (state || player == null || player != Player.m_localPlayer || recipe == null || recipe.m_item == null || recipe.m_item.m_itemData == null || recipe.m_item.m_itemData.m_shared == null)
            {
                return;
            }

            NewRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
        }

        /// <summary>
        /// Follows the same pattern as BeforeKnownRecipe, checking the piece name against the same
        /// known set.
        /// </summary>
        internal static void BeforeKnownPiece(Player player, Piece piece, HashSet<string> knownRecipes, out bool state)
        {
            state = true;
            if (!Enabled() || QualityOfLifeConfig.ShowNewUnlockMarkers == null || !QualityOfLifeConfig.ShowNewUnlockMarkers.Value || player == null || player != Player.m_localPlayer || piece == null || string.IsNullOrEmpty(piece.m_name))
            {
                return;
            }

            state = knownRecipes != null && knownRecipes.Contains(piece.m_name);
        }

        internal static void AfterKnownPiece(Player player, Piece piece, bool state)
        {
            if (state || player == null || player != Player.m_localPlayer || piece == null || string.IsNullOrEmpty(piece.m_name))
            {
                return;
            }

            NewPieces.Add(piece.m_name);
        }

        /// <summary>
        /// Adds a yellow rich-text "!" to the name label of each available recipe whose item is in
        /// NewRecipes; it is skipped when either layout compatibility flag is set.
        /// </summary>
        internal static void MarkNewRecipes(InventoryGui gui)
        {
            if (!Enabled() || QualityOfLifeConfig.ShowNewUnlockMarkers == null || !QualityOfLifeConfig.ShowNewUnlockMarkers.Value || NewRecipes.Count == 0 || gui == null || gui.m_availableRecipes == null)
            {
                return;
            }

            if (AzumattCompatibilityService.AaaCraftingLoaded || SeneaLUiCompatibility.IsLoaded)
            {
                return;
            }

            for (int i = 0; i < gui.m_availableRecipes.Count; i++)
            {
                InventoryGui.RecipeDataPair pair = gui.m_availableRecipes[i];
                if (pair.Recipe == null || pair.Recipe.m_item == null || pair.Recipe.m_item.m_itemData == null || pair.Recipe.m_item.m_itemData.m_shared == null || pair.InterfaceElement == null)
                {
                    continue;
                }

                string name = pair.Recipe.m_item.m_itemData.m_shared.m_name;
                if (!NewRecipes.Contains(name))
                {
                    continue;
                }

                Transform element = pair.InterfaceElement.transform.Find("name");
                TMP_Text text = element != null ? element.GetComponent<TMP_Text>() : null;
                // The prefix check keeps this idempotent, so repeated refreshes of the same row
                // add the marker only once.
                if (text != null && !text.text.StartsWith("<color=yellow>!</color> ", StringComparison.Ordinal))
                {
                    text.text = "<color=yellow>!</color> " + text.text;
                }
            }
        }

        /// <summary>
        /// Marks build-menu tooltips for newly found pieces by pairing the reflected icon list with
        /// the player's build pieces by index.
        /// </summary>
        internal static void MarkNewPieces(Hud hud, Player player)
        {
            if (!Enabled() || QualityOfLifeConfig.ShowNewUnlockMarkers == null || !QualityOfLifeConfig.ShowNewUnlockMarkers.Value || NewPieces.Count == 0 || hud == null || player == null || player != Player.m_localPlayer)
            {
                return;
            }

            if (SeneaLUiCompatibility.IsLoaded || PieceIconsField == null) return;

            IList icons = PieceIconsField.GetValue(hud) as IList;
            List<Piece> pieces = player.GetBuildPieces();
            if (icons == null || pieces == null)
            {
                return;
            }

            // Only indexes present in both lists are visited; with 10 icons and 7 pieces, icons 7
            // to 9 are left alone.
            int count = Mathf.Min(icons.Count, pieces.Count);
            for (int i = 0; i < count; i++)
            {
                Piece piece = pieces[i];
                object icon = icons[i];
                if (piece == null || icon == null || string.IsNullOrEmpty(piece.m_name) || !NewPieces.Contains(piece.m_name))
                {
                    continue;
                }

                // The tooltip is read reflectively because the icon's element type is only known
                // through PieceIconsField.
                UITooltip tooltip = PieceIconTooltipField != null ? PieceIconTooltipField.GetValue(icon) as UITooltip : null;
                if (tooltip != null && !string.IsNullOrEmpty(tooltip.m_text) && !tooltip.m_text.StartsWith("! ", StringComparison.Ordinal))
                {
                    tooltip.m_text = "! " + tooltip.m_text;
                }
            }
        }

        /// <summary>
        /// Finds the m_tooltip field on the element type of the generic collection held by
        /// m_pieceIcons. It returns null when the source field is missing or its type is not
        /// generic with exactly one type argument.
        /// </summary>
        private static FieldInfo ResolvePieceIconTooltipField()
        {
            if (PieceIconsField == null)
            {
                return null;
            }

            Type iconType = PieceIconsField.FieldType;
            if (iconType == null || !iconType.IsGenericType)
            {
                return null;
            }

            Type[] args = iconType.GetGenericArguments();
            return args != null && args.Length == 1 ? AccessTools.Field(args[0], "m_tooltip") : null;
        }
        /// <summary>
        /// Removes the minimap death pin when the local client owns the tombstone and the pin is
        /// within 8 units of it.
        /// </summary>
        internal static void CleanupDeathPin(TombStone tombStone)
        {
            if (!Enabled() || QualityOfLifeConfig.RemoveDeathPinWhenTombstoneRecovered == null || !QualityOfLifeConfig.RemoveDeathPinWhenTombstoneRecovered.Value || tombStone == null || Minimap.instance == null || Minimap.instance.m_deathPin == null || Player.m_localPlayer == null)
            {
                return;
            }

            if (!tombStone.IsOwner()) return;
            Minimap.PinData pin = Minimap.instance.m_deathPin;
            // Squared distance avoids a square root: 64 is 8 squared, so a pin 9 units away (81)
            // is kept.
            if ((pin.m_pos - tombStone.transform.position).sqrMagnitude > 64f)
            {
                return;
            }

            Minimap.instance.RemovePin(pin);
            Minimap.instance.m_deathPin = null;
        }

        /// <summary>
        /// Tints food bar i by the kind of food in the player's slot i, blending from the bar's
        /// stored base color by the configured strength. When the option is off, every bar is set
        /// back to its base color.
        /// </summary>
        internal static void ApplyFoodSlotColors(Hud hud)
        {
            if (hud == null || FoodBarsField == null || SeneaLUiCompatibility.IsLoaded) return;

            IList bars = null;
            try
            {
                bars = FoodBarsField.GetValue(hud) as IList;
            }
            catch
            {
                return;
            }
            if (bars == null) return;

            bool enabled = QualityOfLifeConfig.ColoredFoodSlots != null && QualityOfLifeConfig.ColoredFoodSlots.Value;
            // Strength is clamped to 0..1 and falls back to 0.55 when there is no config entry.
            // With a white base, a health food at 0.55 gives red 1 + (0.90 − 1) × 0.55 = 0.945,
            // green 0.5875 and blue 0.571.
            float strength = Mathf.Clamp01(QualityOfLifeConfig.FoodSlotColorStrength != null ? QualityOfLifeConfig.FoodSlotColorStrength.Value : 0.55f);
            Player player = Player.m_localPlayer;
            List<Player.Food> foods = player != null ? player.m_foods : null;
            for (int i = 0; i < bars.Count; i++)
            {
                Image image = ResolveImage(bars[i]);
                if (image == null) continue;
                int key = image.GetInstanceID();
                // The first color seen for an image is kept as its base and never overwritten, so
                // tints do not stack across calls.
                if (!FoodBarBaseColors.TryGetValue(key, out Color baseColor))
                {
                    baseColor = image.color;
                    FoodBarBaseColors[key] = baseColor;
                }

                // Empty or unresolved slots target the base color, so Lerp leaves them unchanged.
                Color target = baseColor;
                if (enabled && foods != null && i < foods.Count && foods[i] != null && foods[i].m_item != null && foods[i].m_item.m_shared != null)
                {
                    target = ResolveFoodColor(foods[i].m_item);
                }

                image.color = enabled ? Color.Lerp(baseColor, target, strength) : baseColor;
            }
        }

        /// <summary>
        /// Foods that match no listed kind map to white.
        /// </summary>
        private static Color ResolveFoodColor(ItemDrop.ItemData item)
        {
            switch (FoodProfileService.Classify(item))
            {
                case FoodProfileKind.Health: return new Color(0.90f, 0.25f, 0.22f, 1f);
                case FoodProfileKind.Stamina: return new Color(0.95f, 0.78f, 0.18f, 1f);
                case FoodProfileKind.Eitr: return new Color(0.25f, 0.55f, 0.95f, 1f);
                default: return Color.white;
            }
        }

        /// <summary>
        /// Accepts an Image, a component whose object or children hold an Image, or a GameObject;
        /// the child searches include inactive objects.
        /// </summary>
        private static Image ResolveImage(object source)
        {
            Image direct = source as Image;
            if (direct != null) return direct;
            Component component = source as Component;
            if (component != null)
            {
                direct = component.GetComponent<Image>();
                if (direct != null) return direct;
                return component.GetComponentInChildren<Image>(true);
            }
            GameObject go = source as GameObject;
            return go != null ? go.GetComponentInChildren<Image>(true) : null;
        }

        /// <summary>
        /// Clears recorded unlock names and stored base colors.
        /// </summary>
        internal static void Reset()
        {
            NewRecipes.Clear();
            NewPieces.Clear();
            FoodBarBaseColors.Clear();
        }
    }
}
