/*
 * Adds an optional "Forge Info" button and popup to the inventory crafting screen. When a forge
 * upgrade recipe is selected, the popup shows a read-only stat preview, readiness checks and a
 * forecast of later quality levels. Three settings bound in Initialize control all of it. Refresh
 * is called with the current InventoryGui: it hides the widgets when the selection does not
 * qualify, builds them once through Create, and rebuilds the text with BuildInformation at most
 * every 0.4 seconds unless the item, its quality or the recipe changes. Widgets and caches live in
 * static fields, which Detach destroys or clears and Reset also unbinds.
 */
using System;
using System.Globalization;
using System.Text;
using BepInEx.Configuration;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Crafting;
using Brivovel.Equipment;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brivovel.Features.Interface;

internal static class ForgePreviewUiService
{
    /// <summary>
    /// These settings stay null until Initialize runs, and AnyEnabled counts a null setting as off.
    /// </summary>
    private static ConfigEntry<bool>? _preview;
    private static ConfigEntry<bool>? _forecast;
    private static ConfigEntry<bool>? _preflight;

    /// <summary>
    /// This is the InventoryGui the widgets were built under, so Refresh rebuilds them when a
    /// different instance arrives.
    /// </summary>
    private static InventoryGui? _gui;
    private static GameObject? _buttonObject;
    private static GameObject? _panelObject;
    private static TMP_Text? _details;
    /// <summary>
    /// This is the popup toggle. The button click flips it, and it is forced false whenever the
    /// selection stops qualifying, so the popup starts closed again next time.
    /// </summary>
    private static bool _open;
    /// <summary>
    /// This field and the _last* fields throttle the text. It is rebuilt only after the 0.4 second
    /// window passes, or when the item reference, its quality or the recipe reference differs.
    /// </summary>
    private static float _nextRefresh;
    private static ItemDrop.ItemData? _lastItem;
    private static int _lastQuality;
    private static Recipe? _lastRecipe;

    internal static void Initialize(Brivovel.Core.Launch plugin)
    {
        // All three settings default to true, so every section is shown until a user turns it off.
        _preview = ConfigurationManagerIntegration.Bind(plugin.Config, "13 - Equipment - Forge of Potential",
            "Show Forge Stat Preview", true, "Local-only informational comparison for the next refinement. Does not modify items or the upgrade transaction.", 20);
        _forecast = ConfigurationManagerIntegration.Bind(plugin.Config, "13 - Equipment - Forge of Potential",
            "Show Forge Upgrade Forecast", true, "Local-only list of later Q-levels, the corresponding Upgrader and nominal recipe costs.", 19);
        _preflight = ConfigurationManagerIntegration.Bind(plugin.Config, "13 - Equipment - Forge of Potential",
            "Show Forge Preflight Diagnostics", true, "Informational item/idol/native-button readiness. Does not add or replace gameplay validation.", 18);
    }

    private static bool AnyEnabled()
    {
        // This returns true if at least one section is switched on.
        return (_preview?.Value == true) || (_forecast?.Value == true) || (_preflight?.Value == true);
    }

    /// <summary>
    /// This succeeds only with a local player, at least one section enabled, the GUI outside its
    /// craft tab, a recipe name text present, IsForgeUpgrade passing, and a selected recipe whose
    /// item and shared data are non-null. The player output is set even when it fails.
    /// </summary>
    private static bool TrySelection(InventoryGui gui, out Player? player, out Recipe? recipe, out ItemDrop.ItemData? item)
    {
        player = Player.m_localPlayer;
        recipe = null;
        item = null;
        if (gui == null || player == null || player != Player.m_localPlayer || !AnyEnabled() || gui.InCraftTab() || gui.m_recipeName == null)
        {
            return false;
        }

        if (!ForgeUpgradeTransactionService.IsForgeUpgrade(player, 2))
        {
            return false;
        }

        // The recipe and the item both come from the GUI's currently selected recipe entry.
        recipe = gui.m_selectedRecipe.Recipe;
        item = gui.m_selectedRecipe.ItemData;
        return recipe != null && recipe.m_item != null && item is {m_shared: not null};
    }

    internal static void Refresh(InventoryGui gui)
    {
        try
        {
            // If the selection does not qualify, the widgets are hidden but kept, so they can be
            // shown again without being rebuilt.
            if (!TrySelection(gui, out var player, out var recipe, out var item))
            {
                if (_buttonObject != null)
                {
                    _buttonObject.SetActive(false);
                }

                if (_panelObject != null)
                {
                    _panelObject.SetActive(false);
                }

                _open = false;
                return;
            }

            // Unity's null check also catches objects that were destroyed, so a torn-down UI or a
            // new GUI instance causes a full rebuild.
            if (_gui != gui || _buttonObject == null || _panelObject == null)
            {
                Create(gui);
            }

            // Create can give up when the recipe text has no font or parent, which leaves the
            // button null and shows nothing.
            if (_buttonObject == null)
            {
                return;
            }

            if (!_buttonObject.activeSelf)
            {
                _buttonObject.SetActive(true);
            }

            if (_panelObject != null && _panelObject.activeSelf != _open)
            {
                _panelObject.SetActive(_open);
            }

            if (!_open || _details == null)
            {
                return;
            }

            // Within 0.4 seconds, nothing is rebuilt if the item, quality and recipe are
            // unchanged. Upgrading the same item from Q3 to Q4 changes the quality, so the text is
            // rebuilt at once.
            if (Time.unscaledTime < _nextRefresh && _lastItem == item && _lastQuality == item.m_quality && _lastRecipe == recipe)
            {
                return;
            }

            _nextRefresh = Time.unscaledTime + 0.4f;
            _lastItem = item;
            _lastQuality = item.m_quality;
            _lastRecipe = recipe;
            _details.text = BuildInformation(gui, player, recipe, item);
        }
        catch (Exception ex)
        {
            // Detach clears everything, so a later Refresh with a qualifying selection will
            // rebuild the widgets through Create.
            ModLog.WarningOnce("forge-preview-exception", "Forge information panel disabled after a UI exception: " + ex.Message);
            Detach();
        }
    }

    /// <summary>
    /// Detach runs first, so only one button and panel pair exists at a time. Both are parented to
    /// the recipe name's parent and anchored top-right. The button is 105x27 and sits 4 px down.
    /// The panel starts 34 px down, leaving a 3 px gap below the button.
    /// </summary>
    private static void Create(InventoryGui gui)
    {
        Detach();
        if (gui == null || gui.m_recipeName == null || gui.m_recipeName.font == null)
        {
            return;
        }

        var root = gui.m_recipeName.transform.parent;
        if (root == null)
        {
            return;
        }

        _gui = gui;

        _buttonObject = new GameObject("NORLAZO_ForgeDetailsButton", typeof(RectTransform), typeof(Image), typeof(Button));
        _buttonObject.SetActive(false);
        var buttonRect = (RectTransform)_buttonObject.transform;
        buttonRect.SetParent(root, false);
        buttonRect.anchorMin = buttonRect.anchorMax = new Vector2(1f, 1f);
        buttonRect.pivot = new Vector2(1f, 1f);
        buttonRect.anchoredPosition = new Vector2(-5f, -4f);
        buttonRect.sizeDelta = new Vector2(105f, 27f);
        var image = _buttonObject.GetComponent<Image>();
        image.color = new Color(0.21f, 0.27f, 0.28f, 0.92f);
        var button = _buttonObject.GetComponent<Button>();
        // A click toggles the popup and zeroes the throttle. When opening, it calls Refresh at
        // once so the text appears without waiting for the next outside call.
        button.onClick.AddListener(() => {
            _open = !_open;
            _nextRefresh = 0f;
            if (_panelObject != null)
            {
                _panelObject.SetActive(_open);
            }

            if (_open)
            {
                Refresh(_gui!);
            }
        });
        CreateLabel("Label", buttonRect, gui.m_recipeName, "Forge Info", 13f, TextAlignmentOptions.Center);

        _panelObject = new GameObject("NORLAZO_ForgeDetailsPopup", typeof(RectTransform), typeof(Image));
        _panelObject.SetActive(false);
        var panelRect = (RectTransform)_panelObject.transform;
        panelRect.SetParent(root, false);
        panelRect.anchorMin = panelRect.anchorMax = new Vector2(1f, 1f);
        panelRect.pivot = new Vector2(1f, 1f);
        panelRect.anchoredPosition = new Vector2(-5f, -34f);
        panelRect.sizeDelta = new Vector2(380f, 410f);
        var panelImage = _panelObject.GetComponent<Image>();
        panelImage.color = new Color(0.055f, 0.075f, 0.09f, 0.96f);
        // The panel background does not catch clicks, so the game UI beneath it stays usable.
        panelImage.raycastTarget = false;
        // The details text fills the panel with 12 px side and 10 px vertical margins. Its font
        // auto-sizes between 10 and 13 points, and text may overflow past the bottom.
        _details = CreateLabel("Details", panelRect, gui.m_recipeName, string.Empty, 13f, TextAlignmentOptions.TopLeft);
        var detailsRect = (RectTransform)_details.transform;
        detailsRect.anchorMin = Vector2.zero;
        detailsRect.anchorMax = Vector2.one;
        detailsRect.offsetMin = new Vector2(12f, 10f);
        detailsRect.offsetMax = new Vector2(-12f, -10f);
        _details.textWrappingMode = TextWrappingModes.Normal;
        _details.enableAutoSizing = true;
        _details.fontSizeMin = 10f;
        _details.fontSizeMax = 13f;
        _details.overflowMode = TextOverflowModes.Overflow;
        _buttonObject.SetActive(true);
    }

    /// <summary>
    /// The label stretches over its parent and copies the source text's font and shared material to
    /// match the game's look. It does not catch clicks, so the button's Image still receives them.
    /// It is configured while inactive and switched on at the end.
    /// </summary>
    private static TMP_Text CreateLabel(string name, Transform parent, TMP_Text source, string value, float fontSize, TextAlignmentOptions alignment)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        var text = go.AddComponent<TextMeshProUGUI>();
        text.font = source.font;
        if (source.fontSharedMaterial != null)
        {
            text.fontSharedMaterial = source.fontSharedMaterial;
        }

        text.fontSize = fontSize;
        text.color = new Color(0.94f, 0.89f, 0.77f, 1f);
        text.alignment = alignment;
        text.raycastTarget = false;
        text.text = value;
        go.SetActive(true);
        return text;
    }

    /// <summary>
    /// The header shows the current and next quality, capped at 12. A Q11 item reads "Q11 → Q12". A
    /// Q12 item reads "(MAX Q12)", and the body then holds only the maximum-quality note.
    /// </summary>
    private static string BuildInformation(InventoryGui gui, Player player, Recipe recipe, ItemDrop.ItemData item)
    {
        var sb = new StringBuilder(1024);
        var currentQuality = item.m_quality;
        var targetQuality = currentQuality + 1;
        sb.Append("<b>FORGE OF POTENTIAL</b>   Q").Append(currentQuality);
        if (targetQuality <= 12)
        {
            sb.Append(" → Q").Append(targetQuality);
        }
        else
        {
            sb.Append("  (MAX Q12)");
        }

        sb.Append(" | ").AppendLine(Localization.instance != null ? Localization.instance.Localize(item.m_shared.m_name) : item.m_shared.m_name);

        // The idol is resolved once for the target quality and shared by the preview and preflight
        // sections.
        var hasIdol = TryGetIdol(recipe, item, targetQuality, out var targetStep, out var targetFamily);

        if (targetQuality <= 12)
        {
            if (_preview?.Value == true)
            {
                sb.AppendLine("<b>Preview (no item changes)</b>");
                AppendStats(sb, item, targetQuality);
                if (hasIdol)
                {
                    // The chance is a fraction scaled to percent with at most one decimal, so
                    // 0.375 is shown as "37.5%".
                    var chance = ForgePotentialConfig.GetUpgradeChance(targetStep);
                    sb.Append("Upgrade success: ").Append((chance * 100f).ToString("0.#", CultureInfo.InvariantCulture)).AppendLine("%");
                }
                else
                {
                    sb.AppendLine("Upgrade chance: unavailable (missing/unsupported Idol)");
                }

                sb.AppendLine("Failure consequences: native Valheim rules");
                sb.AppendLine("External modifiers may alter the final result.");
            }

            if (_preflight?.Value == true)
            {
                sb.AppendLine("<b>Preflight (informational only)</b>");
                // This only reports whether the game's own upgrade button is interactable. It
                // changes nothing.
                sb.Append("Native Upgrade button: ").AppendLine(gui.m_craftButton != null && gui.m_craftButton.interactable ? "ready" : "unavailable");
                if (hasIdol)
                {
                    // The idol prefab name is built from step and family, so step 3 with family
                    // Weapon gives "Upgrader3Weapon". The required count is never shown below 1.
                    var idol = "Upgrader" + targetStep + targetFamily;
                    var required = FindIdolAmount(recipe, targetQuality);
                    var actual = CountPrefab(player, idol);
                    sb.Append(idol).Append(": ").Append(actual).Append(" / ").Append(Mathf.Max(1, required)).AppendLine();
                }
                else
                {
                    sb.AppendLine("Recipe Idol: unresolved. No additional rule applied.");
                }

                AppendRequirementsDiagnostics(sb, player, recipe, targetQuality);
                sb.AppendLine("Only native requirements authorize the upgrade.");
            }

            if (_forecast?.Value == true)
            {
                sb.AppendLine("<b>Upgrade forecast (read-only)</b>");
                // This lists each quality from the target up to 12 and stops at the first one
                // whose idol cannot be resolved. A Q9 item with resolvable idols gets lines for
                // Q10, Q11 and Q12.
                for (var future = targetQuality; future <= 12; future++)
                {
                    if (!TryGetIdol(recipe, item, future, out var step, out var family))
                    {
                        break;
                    }

                    sb.Append("Q").Append(future).Append(": Upgrader").Append(step).Append(family).Append(" x").Append(FindIdolAmount(recipe, future)).Append("  ")
                        .Append((ForgePotentialConfig.GetUpgradeChance(step) * 100f).ToString("0.#", CultureInfo.InvariantCulture)).Append("%");
                    AppendCost(sb, recipe, future);
                    sb.AppendLine();
                }

                sb.AppendLine("Forecast uses selected recipe; no future costs are reserved.");
            }
        }
        else
        {
            sb.AppendLine("The configured maximum Forge quality is Q12.");
        }

        return sb.ToString();
    }

    /// <summary>
    /// This lists each ordinary resource needed at the given quality as "prefab: have / need". It
    /// skips upgrader resources, entries without an item object, and amounts of zero or less.
    /// </summary>
    private static void AppendRequirementsDiagnostics(StringBuilder sb, Player player, Recipe recipe, int quality)
    {
        if (recipe == null || recipe.m_resources == null)
        {
            return;
        }

        foreach (var requirement in recipe.m_resources)
        {
            if (requirement == null || requirement.m_upgraderResource || requirement.m_resItem == null || requirement.m_resItem.gameObject == null)
            {
                continue;
            }

            var amount = requirement.GetAmount(quality);
            if (amount <= 0)
            {
                continue;
            }

            var prefab = Utils.GetPrefabName(requirement.m_resItem.gameObject);
            sb.Append(prefab).Append(": ").Append(CountPrefab(player, prefab)).Append(" / ").Append(amount).AppendLine();
        }
    }

    /// <summary>
    /// The stats are computed on a clone with the target quality, so the real item is not changed.
    /// A line appears only when either value exceeds 0.01, which hides stats the item does not
    /// have. Any exception becomes a logged "unavailable" line.
    /// </summary>
    private static void AppendStats(StringBuilder sb, ItemDrop.ItemData item, int targetQuality)
    {
        try
        {
            var clone = item.Clone();
            if (clone == null)
            {
                return;
            }

            clone.m_quality = targetQuality;
            var damageBefore = item.GetDamage().GetTotalDamage();
            var damageAfter = clone.GetDamage().GetTotalDamage();
            var armorBefore = item.GetArmor();
            var armorAfter = clone.GetArmor();
            var durabilityBefore = item.GetMaxDurability();
            var durabilityAfter = clone.GetMaxDurability();
            if (damageBefore > 0.01f || damageAfter > 0.01f)
            {
                sb.Append("Damage: ").Append(Num(damageBefore)).Append(" → ").Append(Num(damageAfter)).AppendLine();
            }

            if (armorBefore > 0.01f || armorAfter > 0.01f)
            {
                sb.Append("Armor: ").Append(Num(armorBefore)).Append(" → ").Append(Num(armorAfter)).AppendLine();
            }

            if (durabilityBefore > 0.01f || durabilityAfter > 0.01f)
            {
                sb.Append("Max durability: ").Append(Num(durabilityBefore)).Append(" → ").Append(Num(durabilityAfter)).AppendLine();
            }
        }
        catch (Exception ex)
        {
            ModLog.DebugOnce("forge-preview-item-stats", "Forge", "Could not calculate isolated item snapshot: " + ex.Message);
            sb.AppendLine("Stats: unavailable for this item (native results remain unaffected)");
        }
    }

    private static string Num(float number)
    {
        // This uses the invariant culture with at most one decimal, so 12.34 gives "12.3" and 40
        // gives "40".
        return number.ToString("0.#", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The step comes from TryResolveStep on quality minus one. The recipe must then contain
    /// exactly one upgrader-flagged requirement. It must pass IsUpgraderRequirement, have an item
    /// object, and have a prefab name ending in "Armor" or "Weapon". Any upgrader entry that fails
    /// ends the search with false, as do zero or several such entries.
    /// </summary>
    private static bool TryGetIdol(Recipe? recipe, ItemDrop.ItemData? item, int quality, out int step, out string? family)
    {
        step = 0;
        family = null;
        if (item == null || !ForgeProgressionRules.TryResolveStep(quality - 1, out step) || recipe == null || recipe.m_resources == null)
        {
            return false;
        }

        var count = 0;
        foreach (var requirement in recipe.m_resources)
        {
            if (requirement == null || !requirement.m_upgraderResource)
            {
                continue;
            }

            if (!EquipmentUpgradeRequirementService.IsUpgraderRequirement(requirement) || requirement.m_resItem == null || requirement.m_resItem.gameObject == null)
            {
                return false;
            }

            var prefab = Utils.GetPrefabName(requirement.m_resItem.gameObject);
            if (prefab.EndsWith("Armor", StringComparison.Ordinal))
            {
                family = "Armor";
            }
            else if (prefab.EndsWith("Weapon", StringComparison.Ordinal))
            {
                family = "Weapon";
            }
            else
            {
                return false;
            }

            count++;
        }

        return count == 1;
    }

    /// <summary>
    /// This takes the amount from the first upgrader-flagged requirement at the given quality, with
    /// a minimum of 1. It also returns 1 when the recipe has no such requirement.
    /// </summary>
    private static int FindIdolAmount(Recipe? recipe, int quality)
    {
        if (recipe != null && recipe.m_resources != null)
        {
            foreach (var requirement in recipe.m_resources)
            {
                if (requirement != null && requirement.m_upgraderResource)
                {
                    return Mathf.Max(1, requirement.GetAmount(quality));
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// This sums stack sizes of inventory items whose drop prefab name matches exactly, counting a
    /// negative stack as zero. It returns 0 when there is no player or inventory.
    /// </summary>
    private static int CountPrefab(Player? player, string prefab)
    {
        if (player == null || player.GetInventory() == null)
        {
            return 0;
        }

        var count = 0;
        var items = player.GetInventory().GetAllItems();
        for (var index = 0; index < items.Count; index++)
        {
            var item = items[index];
            if (item != null && item.m_dropPrefab != null && string.Equals(Utils.GetPrefabName(item.m_dropPrefab), prefab, StringComparison.Ordinal))
            {
                count += Mathf.Max(0, item.m_stack);
            }
        }

        return count;
    }

    /// <summary>
    /// This appends " | name xN" for each ordinary resource with a positive amount at the given
    /// quality. It prefers the localized item name and falls back to the object name.
    /// </summary>
    private static void AppendCost(StringBuilder sb, Recipe? recipe, int quality)
    {
        if (recipe == null || recipe.m_resources == null)
        {
            return;
        }

        foreach (var requirement in recipe.m_resources)
        {
            if (requirement == null || requirement.m_upgraderResource || requirement.m_resItem == null)
            {
                continue;
            }

            var amount = requirement.GetAmount(quality);
            if (amount <= 0)
            {
                continue;
            }

            var name = requirement.m_resItem.m_itemData != null && requirement.m_resItem.m_itemData.m_shared != null
                ? requirement.m_resItem.m_itemData.m_shared.m_name
                : requirement.m_resItem.name;
            if (Localization.instance != null)
            {
                name = Localization.instance.Localize(name);
            }

            sb.Append(" | ").Append(name).Append(" x").Append(amount);
        }
    }

    internal static void Detach()
    {
        // Destroying the two root objects also removes their child labels. The remaining fields
        // are cleared so the next Refresh starts from scratch.
        if (_buttonObject != null) UnityEngine.Object.Destroy(_buttonObject);
        if (_panelObject != null) UnityEngine.Object.Destroy(_panelObject);
        _buttonObject = null; _panelObject = null; _details = null; _gui = null;
        _open = false; _lastItem = null; _lastRecipe = null; _lastQuality = 0; _nextRefresh = 0f;
    }

    /// <summary>
    /// This also drops the settings, so AnyEnabled stays false and nothing is shown until
    /// Initialize runs again.
    /// </summary>
    internal static void Reset()
    {
        Detach();
        _preview = null; _forecast = null; _preflight = null;
    }
}
