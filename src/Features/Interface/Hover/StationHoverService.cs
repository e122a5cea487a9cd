/*
 * Adds yellow detail lines to the hover text of production stations, containers and pickables,
 * only while the quality-of-life gate and two config toggles are all on. `Append` picks a per-type
 * helper by the station's runtime type. Each helper reads state from component fields, getters or
 * the networked ZDO and fills localized tokens that have English fallbacks. Every line goes
 * through `AddLine`, which skips text already present. Stations without typed access are read
 * through name lists by reflection. The lookups are cached per type and cleared by `Reset`.
 * Exceptions are swallowed so the hover text is still returned.
 */
using Brivovel.Core.Compatibility;
using Brivovel.Features.QualityOfLife;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Brivovel.Features.Interface.Hover
{
    internal static class StationHoverService
    {
        /// <summary>
        /// Maps each runtime type to method name → parameterless `MethodInfo`. Misses are stored as
        /// null, so a failed lookup is not searched again.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> MethodCache =
            new Dictionary<Type, Dictionary<string, MethodInfo>>();
        /// <summary>
        /// Same scheme as `MethodCache`, for fields and properties. A null entry marks a name that
        /// was already searched and not found.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> MemberCache =
            new Dictionary<Type, Dictionary<string, MemberInfo>>();

        /// <summary>
        /// Tried in order. Names starting with "Get" are invoked as parameterless methods and the
        /// rest are read as fields or properties. The first value that converts to a long wins.
        /// </summary>
        private static readonly string[] StoredValueMembers =
        {
            "GetLevel",
            "GetStored",
            "GetAmount",
            "m_level",
            "m_amount"
        };

        /// <summary>
        /// None of these names starts with "Get", so each is read as a field or property. The first
        /// convertible value is shown as the maximum.
        /// </summary>
        private static readonly string[] StoredMaximumMembers =
        {
            "m_maxLevel",
            "m_maxAmount",
            "m_max"
        };

        /// <summary>
        /// Drops all cached reflection results, including cached misses, so later lookups search
        /// the types again.
        /// </summary>
        internal static void Reset()
        {
            MethodCache.Clear();
            MemberCache.Clear();
        }

        /// <summary>
        /// The type checks run in order and only the first match adds lines. An empty hover text is
        /// left untouched, so no details appear on objects that show no hover text.
        /// </summary>
        internal static void Append(object station, ref string result)
        {
            if (!DetailsEnabled()) return;
            if (station == null) return;
            if (string.IsNullOrEmpty(result)) return;

            try
            {
                if (station is Fermenter) AppendFermenter((Fermenter)station, ref result);
                else if (station is Fireplace) AppendFireplace((Fireplace)station, ref result);
                else if (station is Smelter) AppendSmelter((Smelter)station, ref result);
                else if (station is CookingStation) AppendCooking((CookingStation)station, ref result);
                else if (station is Beehive) AppendBeehive((Beehive)station, ref result);
                else if (station is SapCollector) AppendStored(station, "$tag_norlazo_station_stored", "Stored", ref result);
                else if (station is WispSpawner) AppendProgress(station, "$tag_norlazo_station_progress", "Progress", ref result);
                else if (station is ShieldGenerator) AppendShieldGenerator((ShieldGenerator)station, ref result);
                else if (station is CraftingStation) AppendCraftingStation((CraftingStation)station, ref result);
                else if (station is Container) AppendContainer((Container)station, ref result);
            }
            catch
            {
                // Hover enrichment must never break the wrapped Valheim hover getter.
            }
        }

        /// <summary>
        /// When a local player exists and lacks access, nothing is shown. Without a local player,
        /// access is not checked at all.
        /// </summary>
        internal static void AppendContainer(Container container, ref string result)
        {
            if (!DetailsEnabled() || container == null) return;
            if (string.IsNullOrEmpty(result)) return;

            try
            {
                Player player = Player.m_localPlayer;
                if (player != null && !container.CheckAccess(player.GetPlayerID())) return;
                Inventory inventory = container.GetInventory();
                if (inventory == null) return;

                int width = inventory.GetWidth();
                int height = inventory.GetHeight();
                // Capacity is the grid size, and a non-positive dimension hides the line. For
                // example, a 5x2 grid reporting 12 items is clamped to "10/10".
                int capacity = width > 0 && height > 0 ? width * height : 0;
                if (capacity <= 0) return;
                int stored = Mathf.Clamp(inventory.NrOfItems(), 0, capacity);
                AddLine(ref result, Format(
                    "$tag_norlazo_station_storage",
                    "Storage: {0}",
                    stored.ToString(CultureInfo.InvariantCulture) + "/" +
                    capacity.ToString(CultureInfo.InvariantCulture)));
            }
            catch { }
        }

        /// <summary>
        /// Only a picked, enabled pickable with a valid network view and a positive respawn time
        /// gets a line. Unlike the other helpers, this one also runs on empty hover text and
        /// supplies the localized hover name as the heading.
        /// </summary>
        internal static void AppendPickable(Pickable pickable, ref string result)
        {
            if (!DetailsEnabled() || pickable == null || !pickable.m_picked) return;
            if (pickable.m_enabled == 0 || pickable.m_nview == null || !pickable.m_nview.IsValid()) return;
            if (ZNet.instance == null || pickable.m_respawnTimeMinutes <= 0f) return;

            try
            {
                ZDO zdo = pickable.m_nview.GetZDO();
                if (zdo == null) return;
                // The pick time is stored as `DateTime` ticks in the ZDO, and values of 1 or less
                // are treated as not set.
                long pickedTicks = zdo.GetLong(ZDOVars.s_pickedTime, 0L);
                if (pickedTicks <= 1L) return;

                // Example: a 30-minute respawn is 1800 s. Picked 1500 s ago, 300 s remain, shown
                // as "05:00". A respawn that is already due shows nothing.
                double sincePicked = (ZNet.instance.GetTime() - new DateTime(pickedTicks)).TotalSeconds;
                double remaining = pickable.m_respawnTimeMinutes * 60.0 - sincePicked;
                if (remaining <= 0.0) return;

                if (string.IsNullOrWhiteSpace(result))
                {
                    string name = pickable.GetHoverName();
                    result = Localization.instance != null ? Localization.instance.Localize(name) : name;
                }

                AddLine(ref result, Format("$tag_norlazo_station_respawn", "Respawn: {0}", FormatTime(remaining)));
            }
            catch { }
        }

        /// <summary>
        /// All four conditions must hold. A config entry that is null counts as disabled.
        /// </summary>
        private static bool DetailsEnabled()
        {
            return Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.QualityOfLife) &&
                   QualityOfLifeConfig.ShowStationDetails != null &&
                   QualityOfLifeConfig.ShowStationDetails.Value &&
                   Brivovel.Features.QualityOfLife.DeadheimQolConfig.DeviceDetails != null &&
                   Brivovel.Features.QualityOfLife.DeadheimQolConfig.DeviceDetails.Value;
        }

        /// <summary>
        /// Works only while the fermenter's status is fermenting. It adds a route line ("A → B x2")
        /// when the output is known, otherwise an input-only line, then a progress line.
        /// </summary>
        private static void AppendFermenter(Fermenter station, ref string result)
        {
            if (station == null || station.GetStatus() != Fermenter.Status.Fermenting) return;

            int contentHash = station.GetContent();
            Fermenter.ItemConversion conversion = ResolveFermenterConversion(station, contentHash);
            // Both hash scans use the same matching rules. When no conversion matched, this
            // fallback gives the content hash as text, or an empty string when the hash is 0 or
            // there is no conversion list.
            string inputName = conversion != null ? ResolveItemDropDisplayName(conversion.m_from) : ResolveFermenterInputDisplayName(station, contentHash);
            string outputName = conversion != null ? ResolveItemDropDisplayName(conversion.m_to) : string.Empty;

            if (!string.IsNullOrEmpty(outputName))
            {
                // A "xN" suffix is added only when one input yields more than one item.
                string outputLabel = conversion.m_producedItems > 1
                    ? outputName + " x" + conversion.m_producedItems.ToString(CultureInfo.InvariantCulture)
                    : outputName;
                AddLine(ref result, Format2(
                    "$tag_norlazo_station_processing_route",
                    "Processing: {0} → {1}",
                    string.IsNullOrEmpty(inputName) ? "?" : inputName,
                    outputLabel));
            }
            else if (!string.IsNullOrEmpty(inputName))
            {
                AddLine(ref result, Format("$tag_norlazo_station_fermenting", "Fermenting: {0}", inputName));
            }

            double elapsed = Math.Max(0.0, station.GetFermentationTime());
            double duration = station.m_fermentationDuration;
            // A zero or negative duration stops before the division below.
            if (duration <= 0.0) return;

            // The percentage is floored and capped at 99, so it never reads 100 while fermenting.
            // For example, 1190 s of 1200 gives 99.17, shown as 99.
            int percent = Mathf.Clamp(Mathf.FloorToInt((float)(elapsed / duration * 100.0)), 0, 99);
            double remaining = Math.Max(0.0, duration - elapsed);
            AddLine(ref result, Format2(
                "$tag_norlazo_station_progress_remaining",
                "Progress: {0}% • {1}",
                percent.ToString(CultureInfo.InvariantCulture),
                FormatTime(remaining)));
        }

        private static void AppendFireplace(Fireplace station, ref string result)
        {
            if (station == null || station.m_nview == null || !station.m_nview.IsValid()) return;

            ZDO zdo = station.m_nview.GetZDO();
            if (zdo == null) return;

            // Fuel is read from the networked ZDO, defaulting to 0 when unset.
            float fuel = zdo.GetFloat(ZDOVars.s_fuel, 0f);
            AppendFuelValue(fuel, station.m_maxFuel, "$tag_norlazo_station_fuel", "Fuel", ref result);
        }

        private static void AppendSmelter(Smelter station, ref string result)
        {
            if (station == null) return;

            // The fuel line appears only for smelters that use a fuel item and have a positive
            // maximum.
            float fuel = station.GetFuel();
            if (station.m_fuelItem != null && station.m_maxFuel > 0)
                AppendFuelValue(fuel, station.m_maxFuel, "$tag_norlazo_station_fuel", "Fuel", ref result);

            int queue = station.GetQueueSize();
            // The queue line is shown even at 0. It uses "n/max" only when the ore limit is
            // positive.
            if (queue >= 0)
            {
                string queueValue = station.m_maxOre > 0
                    ? queue.ToString(CultureInfo.InvariantCulture) + "/" + station.m_maxOre.ToString(CultureInfo.InvariantCulture)
                    : queue.ToString(CultureInfo.InvariantCulture);
                AddLine(ref result, Format("$tag_norlazo_station_queue", "Queue: {0}", queueValue));
            }

            // Timing lines need something queued, a positive time per product, and an active
            // smelter.
            if (queue <= 0 || station.m_secPerProduct <= 0f || !station.IsActive()) return;

            float windPower = 1f;
            // For windmill-driven smelters, output time is divided by the power output. Power at
            // or below 0.001 counts as stalled and hides the timing lines. The 0.0001 floor keeps
            // the division finite.
            if (station.m_windmill != null)
            {
                windPower = station.m_windmill.GetPowerOutput();
                if (windPower <= 0.001f) return;
            }
            windPower = Mathf.Max(windPower, 0.0001f);

            double elapsed = Math.Max(0.0, station.GetBakeTimer());
            // Example: 30 s per product, 12 s elapsed and wind 0.5 give (30 − 12) / 0.5 = 36 s,
            // shown as "~00:36".
            double nextRemaining = Math.Max(0.0, station.m_secPerProduct - elapsed) / windPower;
            string queuedOre = station.GetQueuedOre();
            string output = ResolveSmelterOutputDisplayName(station, queuedOre);
            int percent = Mathf.Clamp(Mathf.FloorToInt((float)(elapsed / station.m_secPerProduct * 100.0)), 0, 99);

            string nextValue = string.IsNullOrEmpty(output)
                ? percent.ToString(CultureInfo.InvariantCulture) + "% • ~" + FormatTime(nextRemaining)
                : output + " • " + percent.ToString(CultureInfo.InvariantCulture) + "% • ~" + FormatTime(nextRemaining);
            AddLine(ref result, Format("$tag_norlazo_station_next", "Next: {0}", nextValue));

            // Caps the count by available fuel. For example, queue 5, fuel 3 and 1 fuel per
            // product allow 3 items and switch the label to "Fuel ETA".
            int producibleFromFuel = queue;
            bool fuelLimited = false;
            if (station.m_fuelItem != null && station.m_fuelPerProduct > 0)
            {
                int fuelLimit = Mathf.Max(0, Mathf.FloorToInt(fuel / station.m_fuelPerProduct));
                producibleFromFuel = Mathf.Min(queue, fuelLimit);
                fuelLimited = producibleFromFuel < queue;
            }
            if (producibleFromFuel <= 0) return;

            // Subtracting `elapsed` credits the item already in progress. For example, 3 × 30 s −
            // 12 s = 78 s at full wind.
            double allRemaining = Math.Max(0.0, producibleFromFuel * station.m_secPerProduct - elapsed) / windPower;

            AddLine(ref result, fuelLimited
                ? Format("$tag_norlazo_station_fuel_eta", "Fuel ETA: ~{0}", FormatTime(allRemaining))
                : Format("$tag_norlazo_station_queue_eta", "Queue ETA: ~{0}", FormatTime(allRemaining)));
        }

        /// <summary>
        /// Empty slots are skipped. A slot counts as ready when the conversion found for its item
        /// name has that same name as its output. It counts as burnt when the name equals the
        /// overcooked item.
        /// </summary>
        private static void AppendCooking(CookingStation station, ref string result)
        {
            if (station == null || station.m_slots == null) return;

            int items = 0;
            List<string> rows = null;
            for (int i = 0; i < station.m_slots.Length; i++)
            {
                string itemName;
                float cookedTime;
                CookingStation.Status status;
                bool done;
                station.GetSlot(i, out itemName, out cookedTime, out status, out done);
                if (string.IsNullOrEmpty(itemName)) continue;

                items++;
                CookingStation.ItemConversion conversion = station.GetItemConversion(itemName);
                bool ready = conversion != null && conversion.m_to != null &&
                             string.Equals(conversion.m_to.gameObject.name, itemName, StringComparison.Ordinal);
                bool burnt = station.m_overCookedItem != null &&
                             string.Equals(itemName, station.m_overCookedItem.name, StringComparison.Ordinal);
                string itemDisplayName = ResolveCookingDisplayName(itemName, conversion, ready);

                string detail;
                // Priority is: burnt, then no cook time (ready), then ready on a station that
                // cannot overcook (ready), and otherwise a countdown.
                if (burnt)
                {
                    detail = Localize("$tag_norlazo_station_burnt", "Burnt");
                }
                else if (conversion == null || conversion.m_cookTime <= 0f)
                {
                    detail = Localize("$tag_norlazo_station_ready", "Ready");
                }
                else if (ready && !station.m_canOvercookItems)
                {
                    detail = Localize("$tag_norlazo_station_ready", "Ready");
                }
                else
                {
                    // For a ready item, the cook time is subtracted once before the countdown.
                    // With `m_cookTime` 25 and `cookedTime` 35, this reads "Burns in 00:15". A raw
                    // item at `cookedTime` 10 also shows "00:15".
                    double conversionCookedTime = cookedTime - (ready ? conversion.m_cookTime : 0f);
                    double remaining = Math.Max(0.0, conversion.m_cookTime - conversionCookedTime);
                    detail = ready
                        ? Format("$tag_norlazo_station_burns_in", "Burns in {0}", FormatTime(remaining))
                        : FormatTime(remaining);
                }

                // The row list is created only once some slot holds an item.
                if (rows == null) rows = new List<string>(station.m_slots.Length);
                rows.Add((string.IsNullOrEmpty(itemDisplayName) ? itemName : itemDisplayName) + " • " + detail);
            }

            // The summary line is always added, for example "Cooking: 0/3", followed by one row
            // per filled slot.
            AddLine(ref result, Format("$tag_norlazo_station_cooking", "Cooking: {0}", items.ToString(CultureInfo.InvariantCulture) + "/" + station.m_slots.Length.ToString(CultureInfo.InvariantCulture)));
            if (rows != null)
                for (int i = 0; i < rows.Count; i++) AddLine(ref result, rows[i]);
        }

        private static void AppendBeehive(Beehive station, ref string result)
        {
            if (station == null) return;

            int honey = station.GetHoneyLevel();
            int max = station.m_maxHoney;
            string value = max > 0
                ? honey + "/" + max
                : honey.ToString(CultureInfo.InvariantCulture);

            // At or above the maximum, "Full" replaces the countdown.
            if (max > 0 && honey >= max)
            {
                value += " • " + Localize("$tag_norlazo_station_full", "Full");
            }
            else if (station.m_nview != null && station.m_nview.IsValid() && station.m_secPerUnit > 0f)
            {
                ZDO zdo = station.m_nview.GetZDO();
                if (zdo != null)
                {
                    // The stored progress is clamped to [0, `m_secPerUnit`]. For example, 1200 s
                    // per unit with 900 s of progress leaves 300 s, shown as "Next: 05:00".
                    float product = Mathf.Clamp(zdo.GetFloat(ZDOVars.s_product, 0f), 0f, station.m_secPerUnit);
                    double remaining = Math.Max(0.0, station.m_secPerUnit - product);
                    value += " • " + Format("$tag_norlazo_station_next_in", "Next: {0}", FormatTime(remaining));
                }
            }

            AddLine(ref result, Format("$tag_norlazo_station_honey", "Honey: {0}", value));
        }

        private static void AppendCraftingStation(CraftingStation station, ref string result)
        {
            if (station == null) return;
            // A level of 0 or below hides the line.
            int level = station.GetLevel(true);
            if (level <= 0) return;
            AddLine(ref result, Format("$tag_norlazo_station_level", "Level: {0}", level.ToString(CultureInfo.InvariantCulture)));
        }

        private static void AppendStored(object station, string token, string fallback, ref string result)
        {
            // The -1 fallbacks mark unreadable values. A missing value hides the line, and a
            // missing maximum shows the value alone.
            long value = ReadNumber(station, StoredValueMembers, -1L);
            long max = ReadNumber(station, StoredMaximumMembers, -1L);
            if (value < 0L) return;

            string text = max > 0L
                ? value + "/" + max
                : value.ToString(CultureInfo.InvariantCulture);
            AddLine(ref result, Format(token, fallback + ": {0}", text));
        }

        private static void AppendProgress(object station, string token, string fallback, ref string result)
        {
            // Tries `m_spawnTimer`, then `m_timer`. A negative or unreadable value hides the line.
            // The timer value itself is formatted, not a remaining time.
            double elapsed = ToDouble(ReadMember(station, "m_spawnTimer"), -1.0);
            if (elapsed < 0.0) elapsed = ToDouble(ReadMember(station, "m_timer"), -1.0);
            if (elapsed < 0.0) return;
            AddLine(ref result, Format(token, fallback + ": {0}", FormatTime(elapsed)));
        }

        private static void AppendFuelValue(double fuel, double max, string token, string fallback, ref string result)
        {
            // "0.#" keeps at most one decimal. For example, 12.34 shows as "12.3" and 5 shows as
            // "5".
            string value = max > 0.0
                ? fuel.ToString("0.#", CultureInfo.InvariantCulture) + "/" + max.ToString("0.#", CultureInfo.InvariantCulture)
                : fuel.ToString("0.#", CultureInfo.InvariantCulture);
            AddLine(ref result, Format(token, fallback + ": {0}", value));
        }

        private static void AppendShieldGenerator(ShieldGenerator station, ref string result)
        {
            if (station == null) return;
            AppendFuelValue(station.GetFuel(), station.m_maxFuel, "$tag_norlazo_station_fuel", "Fuel", ref result);
        }

        /// <summary>
        /// Compares the content hash with the stable hash of each input's prefab name, preferring
        /// the item data's drop prefab over the `ItemDrop`'s own object. The first match wins, and
        /// a hash of 0 never matches.
        /// </summary>
        private static Fermenter.ItemConversion ResolveFermenterConversion(Fermenter station, int contentHash)
        {
            if (station == null || contentHash == 0 || station.m_conversion == null) return null;

            for (int i = 0; i < station.m_conversion.Count; i++)
            {
                Fermenter.ItemConversion conversion = station.m_conversion[i];
                if (conversion == null || conversion.m_from == null) continue;

                ItemDrop input = conversion.m_from;
                GameObject itemPrefab = input.m_itemData != null ? input.m_itemData.m_dropPrefab : null;
                string prefab = itemPrefab != null ? Utils.GetPrefabName(itemPrefab) : Utils.GetPrefabName(input.gameObject);
                if (string.IsNullOrEmpty(prefab)) continue;

                if (BrivovelHashCompat.StableHash(prefab) == contentHash) return conversion;
            }

            return null;
        }

        private static string ResolveItemDropDisplayName(ItemDrop item)
        {
            if (item == null) return string.Empty;

            // Uses the localized shared item name, and falls back to the prefab name when the item
            // has none.
            string localizedName = item.m_itemData != null && item.m_itemData.m_shared != null
                ? item.m_itemData.m_shared.m_name
                : null;
            if (!string.IsNullOrEmpty(localizedName))
                return Localization.instance != null ? Localization.instance.Localize(localizedName) : localizedName;

            return item.gameObject != null ? Utils.GetPrefabName(item.gameObject) : string.Empty;
        }

        /// <summary>
        /// A ready item shows its output name. Otherwise it shows "input → output", then the input
        /// alone, then a lookup by the slot's raw name.
        /// </summary>
        private static string ResolveCookingDisplayName(string itemName, CookingStation.ItemConversion conversion, bool ready)
        {
            if (conversion != null)
            {
                string input = ResolveItemDropDisplayName(conversion.m_from);
                string output = ResolveItemDropDisplayName(conversion.m_to);
                if (ready && !string.IsNullOrEmpty(output)) return output;
                if (!string.IsNullOrEmpty(input) && !string.IsNullOrEmpty(output)) return input + " → " + output;
                if (!string.IsNullOrEmpty(input)) return input;
            }

            return ResolveItemDisplayName(itemName);
        }

        private static string ResolveSmelterOutputDisplayName(Smelter station, string itemName)
        {
            if (station == null || string.IsNullOrEmpty(itemName)) return string.Empty;

            // Uses the conversion output's hover name. Otherwise the lookup by the queued name
            // returns the ore's own name.
            Smelter.ItemConversion conversion = station.GetItemConversion(itemName);
            if (conversion != null && conversion.m_to != null)
            {
                string localizedName = conversion.m_to.GetHoverName();
                if (!string.IsNullOrEmpty(localizedName))
                    return Localization.instance != null ? Localization.instance.Localize(localizedName) : localizedName;
            }

            return ResolveItemDisplayName(itemName);
        }

        /// <summary>
        /// Any failure or missing item falls back to returning the raw prefab name unchanged.
        /// </summary>
        private static string ResolveItemDisplayName(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return string.Empty;

            try
            {
                GameObject itemPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
                ItemDrop item = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
                if (item != null)
                {
                    string localizedName = item.GetHoverName();
                    if (!string.IsNullOrEmpty(localizedName))
                        return Localization.instance != null ? Localization.instance.Localize(localizedName) : localizedName;
                }
            }
            catch { }

            return prefabName;
        }

        private static long ReadNumber(object target, string[] names, long fallback)
        {
            for (int i = 0; i < names.Length; i++)
            {
                // Values that are null, or that `Convert.ToInt64` rejects, move on to the next
                // name. Exceptions thrown by an invoked getter are not caught here and reach the
                // caller's catch.
                object value = names[i].StartsWith("Get", StringComparison.Ordinal)
                    ? Invoke(target, names[i])
                    : ReadMember(target, names[i]);
                if (value == null) continue;
                try { return Convert.ToInt64(value, CultureInfo.InvariantCulture); }
                catch (Exception) { }
            }
            return fallback;
        }

        /// <summary>
        /// Resolution is cached per type and name, including misses. `MethodInfo.Invoke` wraps
        /// getter exceptions in `TargetInvocationException`.
        /// </summary>
        private static object Invoke(object target, string method)
        {
            if (target == null) return null;
            Type type = target.GetType();

            Dictionary<string, MethodInfo> byMethod;
            if (!MethodCache.TryGetValue(type, out byMethod))
            {
                byMethod = new Dictionary<string, MethodInfo>(StringComparer.Ordinal);
                MethodCache.Add(type, byMethod);
            }

            MethodInfo cached;
            if (!byMethod.TryGetValue(method, out cached))
            {
                cached = FindParameterlessMethod(type, method);
                byMethod[method] = cached;
            }

            return cached != null ? cached.Invoke(target, null) : null;
        }

        /// <summary>
        /// At each class level a field is preferred over a property. A cached miss returns null
        /// without searching again.
        /// </summary>
        private static object ReadMember(object target, string name)
        {
            if (target == null) return null;
            Type type = target.GetType();

            Dictionary<string, MemberInfo> byName;
            if (!MemberCache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MemberInfo>(StringComparer.Ordinal);
                MemberCache.Add(type, byName);
            }

            MemberInfo cached;
            if (!byName.TryGetValue(name, out cached))
            {
                cached = FindReadableMember(type, name);
                byName[name] = cached;
            }

            FieldInfo field = cached as FieldInfo;
            if (field != null) return field.GetValue(target);
            PropertyInfo property = cached as PropertyInfo;
            return property != null ? property.GetValue(target, null) : null;
        }

        private static MemberInfo FindReadableMember(Type type, string name)
        {
            // Walks from the runtime type up through its base types with `DeclaredOnly`, so
            // private members declared on base classes are found. Indexed properties and
            // write-only properties are rejected.
            for (Type current = type; current != null; current = current.BaseType)
            {
                FieldInfo field = current.GetField(name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null) return field;

                PropertyInfo property = current.GetProperty(name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
                    return property;
            }

            return null;
        }

        private static MethodInfo FindParameterlessMethod(Type type, string name)
        {
            // Returns the first parameterless method with this name, starting at the most derived
            // type. If reflection fails at any level, the whole lookup gives null.
            for (Type current = type; current != null; current = current.BaseType)
            {
                MethodInfo[] methods;
                try
                {
                    methods = current.GetMethods(BindingFlags.Public | BindingFlags.NonPublic |
                                                BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
                catch { return null; }

                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo candidate = methods[i];
                    if (candidate != null && string.Equals(candidate.Name, name, StringComparison.Ordinal) &&
                        candidate.GetParameters().Length == 0)
                        return candidate;
                }
            }

            return null;
        }

        private static double ToDouble(object value, double fallback)
        {
            if (value == null) return fallback;
            try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        private static string ResolveFermenterInputDisplayName(Fermenter station, int contentHash)
        {
            if (station == null || contentHash == 0 || station.m_conversion == null) return string.Empty;

            for (int i = 0; i < station.m_conversion.Count; i++)
            {
                Fermenter.ItemConversion conversion = station.m_conversion[i];
                if (conversion == null || conversion.m_from == null) continue;

                ItemDrop input = conversion.m_from;
                GameObject itemPrefab = input.m_itemData != null ? input.m_itemData.m_dropPrefab : null;
                string prefab = itemPrefab != null ? Utils.GetPrefabName(itemPrefab) : Utils.GetPrefabName(input.gameObject);
                if (string.IsNullOrEmpty(prefab)) continue;

                if (BrivovelHashCompat.StableHash(prefab) != contentHash) continue;

                string localizedName = input.m_itemData != null && input.m_itemData.m_shared != null
                    ? input.m_itemData.m_shared.m_name
                    : null;
                if (string.IsNullOrEmpty(localizedName)) return prefab;
                return Localization.instance != null ? Localization.instance.Localize(localizedName) : localizedName;
            }

            return contentHash.ToString(CultureInfo.InvariantCulture);
        }

        private static void AddLine(ref string result, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Any occurrence of the text inside the existing hover, even as part of a longer line,
            // suppresses it.
            if (!string.IsNullOrEmpty(result) && result.IndexOf(text, StringComparison.Ordinal) >= 0)
                return;

            // Each line starts on a new row and is wrapped in a yellow rich-text color tag.
            result += "\n<color=yellow>" + text + "</color>";
        }

        private static string Localize(string token, string fallback)
        {
            if (Localization.instance == null) return fallback;

            string localized = Localization.instance.Localize(token);
            // A result that equals the token, with or without its leading '$', counts as
            // untranslated and yields the English fallback.
            return string.IsNullOrEmpty(localized) || localized == token || localized == token.TrimStart('$')
                ? fallback
                : localized;
        }

        private static string Format(string token, string fallback, string value)
        {
            // Placeholders are filled with `string.Replace` rather than `string.Format`, so stray
            // braces in a translation cannot throw. A null value becomes empty.
            return Localize(token, fallback).Replace("{0}", value ?? string.Empty);
        }

        private static string Format2(string token, string fallback, string value0, string value1)
        {
            return Localize(token, fallback)
                .Replace("{0}", value0 ?? string.Empty)
                .Replace("{1}", value1 ?? string.Empty);
        }

        private static string Format3(string token, string fallback, string value0, string value1, string value2)
        {
            return Localize(token, fallback)
                .Replace("{0}", value0 ?? string.Empty)
                .Replace("{1}", value1 ?? string.Empty)
                .Replace("{2}", value2 ?? string.Empty);
        }

        /// <summary>
        /// Rounds up to whole seconds, and negative input becomes "00:00". For example, 59.2 gives
        /// "01:00" and 3725 gives "01:02:05". Hours are not wrapped at a day, so 90000 gives
        /// "25:00:00".
        /// </summary>
        internal static string FormatTime(double seconds)
        {
            seconds = Math.Max(0.0, seconds);
            TimeSpan span = TimeSpan.FromSeconds(Math.Ceiling(seconds));
            if (span.TotalHours >= 1.0)
                return ((int)span.TotalHours).ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
            return span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
        }
    }
}
