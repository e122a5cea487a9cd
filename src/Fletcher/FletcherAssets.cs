/*
 * Indexes a Unity AssetBundle on each Load: template prefabs for each ammo family go into
 * Templates, and ready-made PNG sprites, one per catalog definition, go into Icons, both keyed by
 * ordinal strings. Load first clears both tables, then scans every asset name, picks icon sources
 * by folder priority and reports missing templates. Only outside headless mode does it import the
 * chosen sprites. Has and Icon read the tables afterwards, so their answers reflect the latest
 * Load or Reset; a headless run keeps Icons empty, and Has then needs only the two templates.
 */
using BepInEx;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Fletcher
{
    internal static class FletcherAssets
    {
        /// <summary>
        /// Keys are TemplateKey results such as "arrow_item" or "bolt_projectile"; a later asset
        /// with the same key overwrites an earlier one.
        /// </summary>
        internal static readonly Dictionary<string,GameObject> Templates=
            new Dictionary<string,GameObject>(StringComparer.Ordinal);
        /// <summary>
        /// Keys are IconKey forms such as "icon_arrow_iron_chitin"; only keys present in the
        /// catalog are ever added.
        /// </summary>
        internal static readonly Dictionary<string,Sprite> Icons=new Dictionary<string,Sprite>(StringComparer.Ordinal);

        private const string IconFilenamePrefix="norlazo_fletcher_icon_";

        private const string TemplateFolder="assets/custom/brivovelnature/items/template/";
        private const string IconFolder="assets/custom/brivovelnature/icons/arrow/";
        private const string LegacyIconFolder="assets/custom/brivovelnature/icon/arrow/";

        internal static void Load(AssetBundle bundle)
        {
            // Clearing first means a null bundle or a second Load never leaves entries from an
            // earlier bundle behind.
            Reset();
            if(bundle==null)return;

            // The icon keys the catalog needs; PNGs whose key is not here are skipped, and the
            // set's size is the denominator in the summary.
            HashSet<string> expected=new HashSet<string>(StringComparer.Ordinal);
            foreach(AmmoDefinition d in FletcherCatalog.Definitions)expected.Add(IconKey(d));

            // Chosen sprite asset name per icon key. The priorities table holds 2 for the current
            // folder or 1 for the legacy folder, so a current-folder PNG replaces a legacy one.
            Dictionary<string,string> sources=
                new Dictionary<string,string>(StringComparer.Ordinal);
            Dictionary<string,int> priorities=new Dictionary<string,int>(StringComparer.Ordinal);
            int ignorableNested=0;

            foreach(string rawName in bundle.GetAllAssetNames())
            {
                if(string.IsNullOrEmpty(rawName))continue;
                // The folder prefixes and suffixes below are lowercase with forward slashes, so
                // names are compared in that form while rawName is kept for LoadAsset.
                string normalized=rawName.Replace('\\','/').ToLowerInvariant();
                string basename=Path.GetFileNameWithoutExtension(normalized);

                if(normalized.EndsWith(".prefab",StringComparison.Ordinal))
                {
                    string key=TemplateKey(basename);
                    // Both a recognised basename and the template folder prefix are required;
                    // other prefabs in the bundle are passed over silently.
                    if(key!=null && normalized.StartsWith(TemplateFolder,StringComparison.Ordinal))
                    {
                        GameObject template=bundle.LoadAsset<GameObject>(rawName);
                        if(template!=null)Templates[key]=template;
                        else ModLog.WarningOnce("fletcher-template-load:"+key,
                            "[Fletcher] Could not load template prefab "+rawName);
                    }
                    // A prefab is never considered as an icon, whether or not it became a
                    // template.
                    continue;
                }
                if(!normalized.EndsWith(".png",StringComparison.Ordinal))continue;

                bool preferred=normalized.StartsWith(IconFolder,StringComparison.Ordinal);
                bool fallback=!preferred && normalized.StartsWith(LegacyIconFolder,StringComparison.Ordinal);
                if(!preferred && !fallback)continue;

                // Example: "assets/custom/brivovelnature/icons/arrow/x/y.png" leaves "x/y.png",
                // whose slash marks it as nested.
                int folderLength=preferred ? IconFolder.Length : LegacyIconFolder.Length;
                string relative=normalized.Substring(folderLength);
                // A source/progress sprite nested below the exact output folder is deliberately
                // ignored; only the strict top-level catalog materials may satisfy a variant.
                if(relative.IndexOf('/')>=0){ignorableNested++;continue;}
                if(!basename.StartsWith(IconFilenamePrefix,StringComparison.Ordinal))continue;
                // "norlazo_fletcher_icon_arrow_iron_chitin" gives "icon_arrow_iron_chitin", the
                // IconKey form. Names matching no definition are dropped.
                string iconKey=basename.Substring("norlazo_fletcher_".Length);
                if(!expected.Contains(iconKey))continue;

                int priority=preferred ? 2 : 1;
                int old;
                // TryGetValue fails on first sight, so the first match is always stored;
                // afterwards only a strictly higher priority replaces it, and an equal-priority
                // later match is ignored.
                if(!priorities.TryGetValue(iconKey,out old) || priority>old)
                {
                    sources[iconKey]=rawName;
                    priorities[iconKey]=priority;
                }
            }

            // Each family needs an "_item" and a "_projectile" template; this check runs in
            // headless mode too, before the early return.
            foreach(AmmoFamily family in Enum.GetValues(typeof(AmmoFamily)))
            {
                string f=family.ToString().ToLowerInvariant();
                if(!Templates.ContainsKey(f+"_item"))
                    MissingTemplate(f+"_item");
                if(!Templates.ContainsKey(f+"_projectile"))
                    MissingTemplate(f+"_projectile");
            }

            if(Launch.IsHeadless())
            {
                ModLog.DiagnosticInfo("Fletcher",
                    "Headless: validated templates; skipping 2D icon assets.");
                return;
            }

            int invalidSprites=0;
            string firstSpriteError=null;
            // Keys in sources are unique and Reset emptied Icons, so Add cannot meet a duplicate.
            // A load that throws or returns null only counts as invalid, and just the first
            // message is kept.
            foreach(KeyValuePair<string,string> source in sources)
            {
                Sprite sprite=null;
                try{sprite=bundle.LoadAsset<Sprite>(source.Value);}
                catch(Exception ex){if(firstSpriteError==null)firstSpriteError=source.Value+": "+ex.Message;}
                if(sprite!=null)Icons.Add(source.Key,sprite);
                else
                {
                    invalidSprites++;
                    if(firstSpriteError==null)firstSpriteError=source.Value+
                        ": LoadAsset<Sprite> returned null";
                }
            }

            if(invalidSprites>0)ModLog.WarningOnce("fletcher-ready-icons-import","[Fletcher] "+invalidSprites+
                " expected PNGs were indexed but could not be imported as Sprite. First failure: "+firstSpriteError);

            // Counts both PNGs never found and PNGs that failed to import, since neither reached
            // Icons.
            int missingIcons=expected.Count-Icons.Count;
            ModLog.DiagnosticInfo("Fletcher","Ready-made icons="+Icons.Count+"/"+expected.Count+
                ", invalid Sprite imports="+invalidSprites+
                ", nested source assets ignored="+ignorableNested+
                ", template prefabs="+Templates.Count+"/4.");
            if(missingIcons>0)
            {
                // Lists at most eight missing filenames as examples, though shown keeps counting
                // past that.
                StringBuilder sample=new StringBuilder();int shown=0;
                foreach(AmmoDefinition d in FletcherCatalog.Definitions)
                {
                    if(Icons.ContainsKey(IconKey(d)))continue;
                    if(shown<8){if(shown>0)sample.Append(", ");sample.Append(IconFilename(d));}
                    shown++;
                }
                ModLog.WarningOnce("fletcher-final-icons-incomplete","[Fletcher] "+missingIcons+
                    "/"+expected.Count+" ready-made Sprite icons missing or unreadable. Required folder: Assets/Custom/BrivovelNature/Icons/arrow/. Examples: "+sample+
                    ". Import PNGs as Sprite (2D and UI) and include them in the NORLAZO AssetBundle. Affected variants remain inactive; source fragments are intentionally ignored.");
            }
        }

        /// <summary>
        /// Maps the four recognised prefab basenames to table keys; any other name yields null and
        /// is not loaded.
        /// </summary>
        private static string TemplateKey(string basename)
        {
            switch(basename)
            {
                case "template_arrow_item_bal":return "arrow_item";
                case "template_arrow_projectile_bal":return "arrow_projectile";
                case "template_bolt_item_bal":return "bolt_item";
                case "template_bolt_projectile_bal":return "bolt_projectile";
                default:return null;
            }
        }

        /// <summary>
        /// Inverse of TemplateKey, used only for the warning text; any key other than the first
        /// three falls to the bolt projectile name.
        /// </summary>
        private static void MissingTemplate(string key)
        {
            string name;
            switch(key)
            {
                case "arrow_item":name="template_arrow_item_bal";break;
                case "arrow_projectile":name="template_arrow_projectile_bal";break;
                case "bolt_item":name="template_bolt_item_bal";break;
                default:name="template_bolt_projectile_bal";break;
            }
            ModLog.WarningOnce("fletcher-template-missing:"+key,
                "[Fletcher] Missing prefab assets/custom/brivovelnature/items/template/"+name+".prefab");
        }

        /// <summary>
        /// Drops the prefix and lowercases, so "NORLAZO_Ammo_v2_Arrow_iron_chitin" becomes
        /// "icon_arrow_iron_chitin". Substring relies on the id being at least as long as the
        /// prefix.
        /// </summary>
        internal static string IconKey(AmmoDefinition definition)
        {
            return "icon_"+definition.Id.Substring("NORLAZO_Ammo_v2_".Length).ToLowerInvariant();
        }

        /// <summary>
        /// Builds the expected PNG file name, e.g. "norlazo_fletcher_icon_arrow_iron_chitin.png",
        /// for the warning examples.
        /// </summary>
        private static string IconFilename(AmmoDefinition definition)
        {
            return "norlazo_fletcher_"+IconKey(definition)+".png";
        }

        /// <summary>
        /// Returns null for a null definition or when no sprite was imported for its key, which
        /// includes every headless run.
        /// </summary>
        internal static Sprite Icon(AmmoDefinition definition)
        {
            Sprite sprite;
            return definition!=null && Icons.TryGetValue(IconKey(definition),out sprite) ? sprite : null;
        }

        /// <summary>
        /// The lowercased family name gives the key prefix, so Arrow needs "arrow_item" and
        /// "arrow_projectile"; the sprite is required only when not headless.
        /// </summary>
        internal static bool Has(AmmoDefinition definition)
        {
            if(definition==null)return false;
            string family=definition.Family.ToString().ToLowerInvariant();
            return Templates.ContainsKey(family+"_item") &&
                   Templates.ContainsKey(family+"_projectile") &&
                   (Launch.IsHeadless() || Icon(definition)!=null);
        }

        internal static void Reset(){Templates.Clear();Icons.Clear();}
    }
}
