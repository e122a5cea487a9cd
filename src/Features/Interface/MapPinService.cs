/*
 * Keeps extra pins on the game minimap and adds a pin search box and a custom icon picker to the
 * open map. Tick polls the registered ships and carts every half second and adds or moves one pin
 * per live vehicle in VehiclePins, while UpsertNetworkPin and RemoveNetworkPin manage pins keyed
 * by network id. OnMinimapStart must run first: it finds private minimap fields by reflection,
 * appends the registry's sprites to the map's icon list so that their indices become new pin
 * types, and builds the UI. Search hides the UI objects of pins whose names lack the typed text
 * and shows them again when the text is cleared, and a reflection failure turns search off until
 * Reset, which removes every pin added here and clears all cached state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Brivovel.Features.Interface;

internal static class MapPinService
{
    /// <summary>
    /// Registered vehicles. Destroyed entries are not removed at once; they are pruned during
    /// refreshes.
    /// </summary>
    private static readonly HashSet<Ship> Ships = new();
    private static readonly HashSet<Vagon> Carts = new();
    /// <summary>
    /// Keyed by the ship or cart component itself, so both kinds share one map, and
    /// RemoveVehicleType tells them apart by runtime type.
    /// </summary>
    private static readonly Dictionary<UnityEngine.Object, Minimap.PinData> VehiclePins = new();
    private static readonly Dictionary<ZDOID, Minimap.PinData> NetworkPins = new();
    /// <summary>
    /// CustomTypes[i] is the pin type for AssetRegistry.MinimapIcons[i], equal to the map's
    /// original icon count plus i.
    /// </summary>
    private static readonly List<Minimap.PinType> CustomTypes = new();
    /// <summary>
    /// Trimmed search text. Empty means no filter.
    /// </summary>
    private static string _search = string.Empty;
    /// <summary>
    /// Reflection cache. Reset nulls it so the fields are looked up again for the next minimap.
    /// </summary>
    private static FieldInfo? _iconsField;
    private static FieldInfo? _selectedTypeField;
    private static FieldInfo? _pinsField;
    private static FieldInfo? _pinNameField;
    private static FieldInfo? _pinUiField;
    private static GameObject? _uiRoot;
    private static GameObject? _iconPanel;
    private static InputField? _searchInput;
    /// <summary>
    /// Next refresh time, in unscaled seconds.
    /// </summary>
    private static float _nextVehicleRefresh;
    /// <summary>
    /// True only while SelectCustomType writes the selected-type field.
    /// </summary>
    private static bool _settingCustomType;
    /// <summary>
    /// Once set, search stays off until Reset.
    /// </summary>
    private static bool _searchFaulted;
    /// <summary>
    /// Set on the first lookup even if the fields are not found, so the lookup runs only once per
    /// session.
    /// </summary>
    private static bool _pinFieldsResolved;
    /// <summary>
    /// True when a filter may have hidden some pins.
    /// </summary>
    private static bool _searchApplied;

    internal static void Reset()
    {
        // Runs first because it needs _pinsField, which is nulled below.
        RestoreSearchVisibility();
        if (Minimap.instance != null)
        {
            // Pins are removed from the map only when a minimap exists. Otherwise the entries are
            // simply dropped.
            foreach (KeyValuePair<UnityEngine.Object, Minimap.PinData> pin in VehiclePins)
                if (pin.Value is not null) Minimap.instance.RemovePin(pin.Value);
            foreach (KeyValuePair<ZDOID, Minimap.PinData> pin in NetworkPins)
                if (pin.Value is not null) Minimap.instance.RemovePin(pin.Value);
        }
        VehiclePins.Clear(); NetworkPins.Clear(); Ships.Clear(); Carts.Clear(); CustomTypes.Clear();
        _search = string.Empty; _nextVehicleRefresh = 0f;
        if (_uiRoot != null) UnityEngine.Object.Destroy(_uiRoot);
        _uiRoot = null; _iconPanel = null; _searchInput = null;
        _iconsField = null; _selectedTypeField = null; _pinsField = null; _pinNameField = null; _pinUiField = null;
        _pinFieldsResolved = false; _searchFaulted = false; _searchApplied = false;
    }

    internal static void OnMinimapStart(Minimap minimap)
    {
        if (minimap == null) return;
        // The order matters: InjectCustomIcons needs _iconsField from ResolveFields, and BuildUi
        // adds the icon grid only if injection filled CustomTypes.
        ResolveFields(minimap);
        InjectCustomIcons(minimap);
        BuildUi(minimap);
    }

    internal static void Tick()
    {
        Minimap? map = Minimap.instance;
        if (map == null) return;
        bool open = false;
        // An exception from IsOpen counts as closed, which hides the UI.
        try { open = Minimap.IsOpen(); } catch { }
        if (_uiRoot != null && _uiRoot.activeSelf != open) _uiRoot.SetActive(open);
        // Throttle: a tick at 10.2s sets the next refresh to 10.7s, and ticks before that only
        // sync UI visibility.
        if (Time.unscaledTime < _nextVehicleRefresh) return;
        _nextVehicleRefresh = Time.unscaledTime + 0.5f;
        RefreshVehicles(map);
    }

    internal static Minimap.PinData? UpsertNetworkPin(ZDOID id, Vector3 position, Minimap.PinType type, string? name)
    {
        if (Minimap.instance == null) return null;
        // A missing or null entry creates a pin. An existing pin is only moved, so the name and
        // type from the first call stay on it.
        if (!NetworkPins.TryGetValue(id, out Minimap.PinData? pin) || pin is null)
        {
            pin = Minimap.instance.AddPin(position, type, name ?? string.Empty, false, false, 0, default);
            NetworkPins[id] = pin;
        }
        else pin.m_pos = position;
        return pin;
    }

    internal static void RemoveNetworkPin(ZDOID id)
    {
        // The entry is dropped even when no minimap exists, but then the pin itself is not
        // removed.
        if (!NetworkPins.TryGetValue(id, out Minimap.PinData? pin)) return;
        if (pin is not null && Minimap.instance != null) Minimap.instance.RemovePin(pin);
        _ = NetworkPins.Remove(id);
    }

    internal static void RegisterShip(Ship? ship) { if (ship != null) _ = Ships.Add(ship); }
    internal static void UnregisterShip(Ship? ship) { if (ship == null) return; _ = Ships.Remove(ship); RemoveVehiclePin(ship); }
    internal static void RegisterCart(Vagon? cart)
    {
        if (cart == null) return;
        // A cart that should yield is dropped from tracking and its pin is deleted, so registering
        // an already tracked cart can also remove it.
        if (ExternalGameplayCompatibilityService.ShouldYieldCartPin(cart))
        {
            RemoveVehiclePin(cart);
            _ = Carts.Remove(cart);
        }
        else
        {
            _ = Carts.Add(cart);
        }
    }
    internal static void UnregisterCart(Vagon? cart) { if (cart == null) return; _ = Carts.Remove(cart); RemoveVehiclePin(cart); }

    internal static void OnVanillaIconSelected()
    {
        if (_settingCustomType) return;
    }

    internal static bool IsSearchFocused()
    {
        // True only while the search box exists and has keyboard focus.
        return _searchInput != null && _searchInput.isFocused;
    }

    internal static void ApplySearchAfterPins(Minimap minimap)
    {
        if (minimap == null) return;
        // The filter is re-applied only when search is not faulted, the map is open, the config
        // exists and is on, and the text is not blank. Otherwise pins hidden by an earlier filter
        // are shown again.
        bool enabled = !_searchFaulted &&
                       Minimap.IsOpen() &&
                       QualityOfLifeConfig.EnableMapPinSearch is not null &&
                       QualityOfLifeConfig.EnableMapPinSearch.Value;

        if (!enabled || string.IsNullOrWhiteSpace(_search))
        {
            if (_searchApplied) RestoreSearchVisibility();
            return;
        }

        ApplySearch(minimap);
    }

    private static void ResolveFields(Minimap minimap)
    {
        _iconsField = _iconsField ?? AccessTools.Field(typeof(Minimap), "m_icons");
        _pinsField = _pinsField ?? AccessTools.Field(typeof(Minimap), "m_pins");
        // Takes the first PinType field, in GetFields order, whose name contains "selected". If
        // none matches, the field stays null and icon buttons only log a warning.
        if (_selectedTypeField is null)
        {
            FieldInfo[] fields = typeof(Minimap).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].FieldType != typeof(Minimap.PinType)) continue;
                if (fields[i].Name.IndexOf("selected", StringComparison.OrdinalIgnoreCase) < 0) continue;
                _selectedTypeField = fields[i];
                break;
            }
        }
    }

    private static void InjectCustomIcons(Minimap minimap)
    {
        CustomTypes.Clear();
        // Any of these conditions leaves CustomTypes empty, so no icon grid is built and vehicles
        // use the stock pin types.
        if (QualityOfLifeConfig.EnableCustomMapIcons is null ||
            !QualityOfLifeConfig.EnableCustomMapIcons.Value ||
            AssetRegistry.MinimapIcons.Count == 0 ||
            _iconsField is null)
            return;

        try
        {
            object? original = _iconsField.GetValue(minimap);
            // An array is replaced by a longer copy because arrays cannot grow. A list is appended
            // in place. For example, 20 existing icons plus 3 custom ones give the types 20, 21
            // and 22.
            if (original is Sprite[] oldSprites)
            {
                Sprite[] combined = new Sprite[oldSprites.Length + AssetRegistry.MinimapIcons.Count];
                Array.Copy(oldSprites, combined, oldSprites.Length);
                for (int i = 0; i < AssetRegistry.MinimapIcons.Count; i++)
                {
                    combined[oldSprites.Length + i] = AssetRegistry.MinimapIcons[i];
                    CustomTypes.Add((Minimap.PinType)(oldSprites.Length + i));
                }
                _iconsField.SetValue(minimap, combined);
            }
            else if (original is IList oldList)
            {
                int oldCount = oldList.Count;
                for (int i = 0; i < AssetRegistry.MinimapIcons.Count; i++)
                {
                    oldList.Add(AssetRegistry.MinimapIcons[i]);
                    CustomTypes.Add((Minimap.PinType)(oldCount + i));
                }
            }
        }
        catch (Exception ex)
        {
            ModLog.WarningOnce("norlazo-map-icons-inject", "[Map] Could not append NORLAZO minimap icons: " + ex.Message);
            // Emptied so neither the grid nor vehicle pins use types from a partial append.
            CustomTypes.Clear();
        }
    }

    private static void BuildUi(Minimap minimap)
    {
        // Recreated on each map start, anchored top-centre 26 units below the map's top edge.
        if (_uiRoot != null) UnityEngine.Object.Destroy(_uiRoot);
        _uiRoot = new GameObject("NORLAZO_MapUtilities", typeof(RectTransform));
        _uiRoot.transform.SetParent(minimap.transform, false);
        RectTransform rt = (RectTransform)_uiRoot.transform;
        rt.anchorMin = new Vector2(0.5f, 1f);
        rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = new Vector2(0f, -26f);
        rt.sizeDelta = new Vector2(560f, 160f);

        Font? font = FindUiFont(minimap);
        // A missing config entry counts as enabled for building the UI. ApplySearch still requires
        // the entry to exist and be on.
        if (QualityOfLifeConfig.EnableMapPinSearch is null || QualityOfLifeConfig.EnableMapPinSearch.Value)
            _searchInput = CreateSearch(rt, font);
        if (CustomTypes.Count > 0 &&
            (QualityOfLifeConfig.EnableCustomMapIcons is null || QualityOfLifeConfig.EnableCustomMapIcons.Value))
            _iconPanel = CreateIconGrid(rt);
    }

    private static InputField CreateSearch(RectTransform parent, Font? font)
    {
        GameObject go = new("NORLAZO_PinSearch", typeof(RectTransform), typeof(Image), typeof(InputField));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0.5f, 1f);
        rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(330f, 32f);
        Image bg = go.GetComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.72f);
        Text text = CreateText(go.transform, "Text", font, string.Empty, Color.white);
        Text placeholder = CreateText(go.transform, "Placeholder", font, "Search map pins...", new Color(0.75f, 0.75f, 0.75f, 0.65f));
        InputField input = go.GetComponent<InputField>();
        input.textComponent = text;
        input.placeholder = placeholder;
        input.lineType = InputField.LineType.SingleLine;
        // Every edit goes straight to OnSearchChanged.
        input.onValueChanged.AddListener(OnSearchChanged);
        return input;
    }

    /// <summary>
    /// Fills the parent, inset 8 units horizontally and 2 units vertically.
    /// </summary>
    private static Text CreateText(Transform parent, string name, Font? font, string value, Color color)
    {
        GameObject go = new(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(8f, 2f);
        rt.offsetMax = new Vector2(-8f, -2f);
        Text text = go.GetComponent<Text>();
        text.font = font;
        text.fontSize = 16;
        text.alignment = TextAnchor.MiddleLeft;
        text.color = color;
        text.text = value;
        return text;
    }

    private static GameObject CreateIconGrid(RectTransform parent)
    {
        GameObject go = new("NORLAZO_PinIconGrid", typeof(RectTransform), typeof(GridLayoutGroup));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0.5f, 1f);
        rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = new Vector2(0f, -42f);
        rt.sizeDelta = new Vector2(420f, 105f);
        GridLayoutGroup grid = go.GetComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(34f, 34f);
        grid.spacing = new Vector2(4f, 4f);
        // Ten 34-unit columns with 4-unit gaps take 10*34+9*4 = 376 units of the 420 width. Two
        // full rows (72 units) fit the 105 height.
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 10;
        // Bounded by both lists, so a cleared CustomTypes yields an empty grid.
        int count = Mathf.Min(CustomTypes.Count, AssetRegistry.MinimapIcons.Count);
        for (int i = 0; i < count; i++)
        {
            Minimap.PinType type = CustomTypes[i];
            Sprite sprite = AssetRegistry.MinimapIcons[i];
            GameObject iconGo = new("NORLAZO_PinIcon_" + i, typeof(RectTransform), typeof(Image), typeof(Button));
            iconGo.transform.SetParent(go.transform, false);
            Image image = iconGo.GetComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            image.color = Color.white;
            Button button = iconGo.GetComponent<Button>();
            // Captures the per-iteration local, so each button selects its own type.
            button.onClick.AddListener(() => SelectCustomType(type));
        }
        return go;
    }

    private static Font? FindUiFont(Minimap minimap)
    {
        // Includes inactive children. The built-in Arial is tried only when no font is found, and
        // null is returned if loading it throws.
        Text text = minimap.GetComponentInChildren<Text>(true);
        if (text != null && text.font != null) return text.font;
        try { return Resources.GetBuiltinResource<Font>("Arial.ttf"); }
        catch { return null; }
    }

    private static void SelectCustomType(Minimap.PinType type)
    {
        Minimap? minimap = Minimap.instance;
        if (minimap == null || _selectedTypeField is null)
        {
            ModLog.WarningOnce("norlazo-map-selected-type", "[Map] Custom map icons loaded, but Valheim's selected pin-type field could not be resolved.");
            return;
        }
        // The finally block clears the flag even if SetValue throws.
        try
        {
            _settingCustomType = true;
            _selectedTypeField.SetValue(minimap, type);
        }
        finally
        {
            _settingCustomType = false;
        }
    }

    private static void OnSearchChanged(string value)
    {
        // Trimmed, so "  boat " searches for "boat", and text that is only whitespace restores
        // every pin.
        _search = (value ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(_search)) RestoreSearchVisibility();
        else if (Minimap.instance != null) ApplySearch(Minimap.instance);
    }

    private static void ApplySearch(Minimap minimap)
    {
        // A missing or disabled config leaves the current visibility unchanged.
        if (_searchFaulted ||
            QualityOfLifeConfig.EnableMapPinSearch is null ||
            !QualityOfLifeConfig.EnableMapPinSearch.Value)
            return;
        // Resolves once more in case the map start was missed. A second miss disables search.
        if (_pinsField is null) ResolveFields(minimap);
        if (_pinsField is null) { _searchFaulted = true; return; }
        try
        {
            if (_pinsField.GetValue(minimap) is not IEnumerable pins) return;
            foreach (object? pin in pins)
            {
                if (pin is null) continue;
                ResolvePinFields(pin.GetType());
                // Without the name or UI field, pins can be neither matched nor hidden, so search
                // is turned off for the session.
                if (_pinNameField is null || _pinUiField is null) { _searchFaulted = true; return; }
                string? name = _pinNameField is not null ? _pinNameField.GetValue(pin) as string : string.Empty;
                // Case-insensitive substring: "iron" shows "Iron mine" and hides "Copper". Pins
                // with a null or empty name are always hidden.
                bool match = !string.IsNullOrEmpty(name) && name!.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0;
                SetPinUiVisible(pin, match);
                _searchApplied = true;
            }
        }
        catch (Exception ex)
        {
            // Every pin is shown again so a failure partway through leaves none hidden.
            _searchFaulted = true;
            RestoreSearchVisibility();
            ModLog.WarningOnce("norlazo-map-search", "Map pin search disabled for this session: " + ex.Message);
        }
    }

    private static void RestoreSearchVisibility()
    {
        // Cleared before the early return, so the flag says nothing is hidden even when the map
        // has gone.
        _searchApplied = false;
        Minimap? minimap = Minimap.instance;
        if (minimap == null || _pinsField is null) return;
        try
        {
            if (_pinsField.GetValue(minimap) is not IEnumerable pins) return;
            foreach (object? pin in pins)
                if (pin is not null) SetPinUiVisible(pin, true);
        }
        catch { }
    }

    /// <summary>
    /// Fields are taken from the first pin's type only. The UI field is the first field whose name
    /// contains "uiElement".
    /// </summary>
    private static void ResolvePinFields(Type pinType)
    {
        if (_pinFieldsResolved) return;
        _pinFieldsResolved = true;
        _pinNameField ??= AccessTools.Field(pinType, "m_name");
        if (_pinUiField is null)
        {
            FieldInfo[] fields = pinType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].Name.IndexOf("uiElement", StringComparison.OrdinalIgnoreCase) < 0) continue;
                _pinUiField = fields[i]; break;
            }
        }
    }

    /// <summary>
    /// Accepts a field holding either a GameObject or a Component, and toggles only when the active
    /// state differs.
    /// </summary>
    private static void SetPinUiVisible(object pin, bool visible)
    {
        if (pin is null) return;
        ResolvePinFields(pin.GetType());
        if (_pinUiField is null) return;
        object? value = _pinUiField.GetValue(pin);
        GameObject? go = value as GameObject;
        if (go == null && value is Component component) go = component.gameObject;
        if (go != null && go.activeSelf != visible) go.SetActive(visible);
    }

    private static void RefreshVehicles(Minimap minimap)
    {
        // Pins of destroyed vehicles are removed first, whatever the tracking settings.
        CleanupDeadVehiclePins();
        if (QualityOfLifeConfig.TrackShipsOnMap is not null && QualityOfLifeConfig.TrackShipsOnMap.Value)
        {
            if (Ships.Count > 0)
            {
                // The pin type is chosen on each refresh, but it applies only to newly created
                // pins.
                RefreshVehicleSet(minimap, Ships, "Ship", ResolveVehiclePinType("ship", Minimap.PinType.Icon4));
            }
        }
        else
        {
            // Disabling tracking removes existing ship pins and prunes destroyed ships but keeps
            // live ones registered, so re-enabling pins them again.
            RemoveVehicleType<Ship>();
            _ = Ships.RemoveWhere(static ship => ship == null);
        }

        if (QualityOfLifeConfig.TrackCartsOnMap is not null && QualityOfLifeConfig.TrackCartsOnMap.Value)
        {
            if (Carts.Count > 0)
            {
                RefreshVehicleSet(minimap, Carts, "Cart", ResolveVehiclePinType("cart", Minimap.PinType.Icon2));
            }
        }
        else
        {
            RemoveVehicleType<Vagon>();
            _ = Carts.RemoveWhere(static cart => cart == null);
        }
    }

    private static void CleanupDeadVehiclePins()
    {
        if (VehiclePins.Count == 0) return;

        List<UnityEngine.Object>? removeKeys = null;
        foreach (KeyValuePair<UnityEngine.Object, Minimap.PinData> pin in VehiclePins)
        {
            // Unity's overloaded equality makes destroyed objects compare equal to null. Keys are
            // collected and removed after the loop because a dictionary cannot change while it is
            // being enumerated.
            if (pin.Key != null) continue;
            if (pin.Value is not null && Minimap.instance != null) Minimap.instance.RemovePin(pin.Value);
            removeKeys ??= new List<UnityEngine.Object>();
            removeKeys.Add(pin.Key);
        }

        if (removeKeys is not null)
            for (int i = 0; i < removeKeys.Count; i++) VehiclePins.Remove(removeKeys[i]);
    }

    private static void RefreshVehicleSet<T>(Minimap minimap, HashSet<T> source, string fallbackName, Minimap.PinType type) where T : Component
    {
        if (source.Count == 0) return;
        List<T>? stale = null;
        foreach (T? component in source)
        {
            // A destroyed component still exists as a reference, so it is collected and removed
            // from the set after the loop.
            if (component == null)
            {
                stale ??= new List<T>();
                stale.Add(component!);
                continue;
            }
            // Names are resolved only when a pin is created. Existing pins are just moved to the
            // vehicle's current position.
            if (!VehiclePins.TryGetValue(component, out Minimap.PinData? pin) || pin is null)
            {
                string name = ResolveVehicleName(component.gameObject, fallbackName);
                pin = minimap.AddPin(component.transform.position, type, name, false, false, 0, default);
                VehiclePins[component] = pin;
            }
            else pin.m_pos = component.transform.position;
        }
        if (stale is not null)
            for (int i = 0; i < stale.Count; i++) _ = source.Remove(stale[i]);
    }

    private static string ResolveVehicleName(GameObject? go, string fallback)
    {
        // Uses the Piece's m_name token, localized when localization is available, and falls back
        // when the result is empty.
        Piece? piece = go != null ? go.GetComponent<Piece>() : null;
        string name = piece != null ? piece.m_name : fallback;
        if (Localization.instance is not null && !string.IsNullOrEmpty(name))
            name = Localization.instance.Localize(name);
        return string.IsNullOrEmpty(name) ? fallback : name;
    }

    /// <summary>
    /// Returns the first custom type whose sprite name contains the token. With sprites "pin_ship"
    /// and "pin_cart" at types 20 and 21, "cart" gives 21, and no match gives the fallback.
    /// </summary>
    private static Minimap.PinType ResolveVehiclePinType(string token, Minimap.PinType fallback)
    {
        int count = Mathf.Min(CustomTypes.Count, AssetRegistry.MinimapIcons.Count);
        for (int i = 0; i < count; i++)
        {
            Sprite sprite = AssetRegistry.MinimapIcons[i];
            if (sprite != null && sprite.name.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                return CustomTypes[i];
        }
        return fallback;
    }

    private static void RemoveVehicleType<T>() where T : Component
    {
        List<UnityEngine.Object>? remove = null;
        foreach (KeyValuePair<UnityEngine.Object, Minimap.PinData> pin in VehiclePins)
        {
            // The pattern checks the key's runtime type, so Ship entries and Vagon entries are
            // removed separately.
            if (pin.Key is not T) continue;
            if (pin.Value is not null && Minimap.instance != null) Minimap.instance.RemovePin(pin.Value);
            remove ??= new List<UnityEngine.Object>();
            remove.Add(pin.Key);
        }
        if (remove is not null) for (int i = 0; i < remove.Count; i++) VehiclePins.Remove(remove[i]);
    }

    private static void RemoveVehiclePin(UnityEngine.Object owner)
    {
        // A destroyed owner compares equal to null, so its pin is left for CleanupDeadVehiclePins.
        if (owner == null) return;
        if (!VehiclePins.TryGetValue(owner, out Minimap.PinData? pin)) return;
        if (pin is not null && Minimap.instance != null) Minimap.instance.RemovePin(pin);
        _ = VehiclePins.Remove(owner);
    }
}
