/*
 * Swaps the main-menu logo Image for a custom sprite and tints the menu's snow and ember effects
 * purple, putting everything back when the feature is turned off or the menu goes away. Initialize
 * binds the config toggle and builds the PNG fallback list. Tick then polls twice a second and
 * calls TryApply, which finds the sprite and the target Image. TryApply snapshots the Image's
 * original state and calls SyncLogoPresentation to hide the other logo graphics and recolor the
 * effects. Every change is recorded in static fields and lists so that Restore and
 * RestoreLogoPresentation can undo it, and Reset clears all of that state before the next
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Brivovel.Features.Interface
{
    internal static class MainMenuLogoService
    {
        /// <summary>
        /// Only appears in the missing-target warning text; the lookup itself uses the relative
        /// path under GuiRoot.
        /// </summary>
        private const string LegacyLogoPath = "/GuiRoot/GUI/StartGui/Menu/Logo";
        private const string ActiveDeepNorthName = "Logo DeepNorth1 .0";
        private const string LogoFileName = "ValheimLogoNorlazo.png";
        internal static BepInEx.Configuration.ConfigEntry<bool> Enabled;
        /// <summary>
        /// Sprite and texture built from a PNG fallback, owned here and destroyed when replaced or
        /// on Reset; _loadedFile names the file they came from.
        /// </summary>
        private static Sprite _sprite;
        private static Texture2D _texture;
        private static string _loadedFile;
        /// <summary>
        /// The Image currently being overridden, plus its sprite, override sprite, color and
        /// preserveAspect as they were before the first change, so Restore can put them back.
        /// </summary>
        private static Image _target;
        private static Sprite _original;
        private static Sprite _originalOverride;
        private static Color _originalColor;
        private static bool _originalPreserveAspect;
        /// <summary>
        /// Sprite this class last assigned; Restore only reverts fields that still hold it.
        /// </summary>
        private static Sprite _appliedSprite;
        /// <summary>
        /// Reflected ImageConversion.LoadImage, looked up at most once per Initialize/Reset cycle
        /// because _loadImageResolved stays true even when the lookup fails.
        /// </summary>
        private static MethodInfo _loadImage;
        private static bool _loadImageResolved;
        /// <summary>
        /// One-shot log flags, so each message appears once per target or per Reset instead of on
        /// every poll.
        /// </summary>
        private static bool _reportedApplied;
        private static bool _reportedMissingSprite;
        private static bool _reportedMissingTarget;
        /// <summary>
        /// Realtime timestamp of the next allowed poll, and the count of consecutive polls that
        /// failed inside the menu.
        /// </summary>
        private static float _nextCheck;
        private static int _failedChecks;
        private static bool _reportedFileSource;
        private sealed class HiddenGraphic
        {
            internal UnityEngine.UI.Graphic Component;
            internal bool OriginallyEnabled;
        }
        private sealed class RecoloredGraphic
        {
            internal UnityEngine.UI.Graphic Component;
            internal Color Original;
        }
        private sealed class RecoloredParticle
        {
            internal ParticleSystem Component;
            internal ParticleSystem.MinMaxGradient Original;
        }
        /// <summary>
        /// Undo records for graphics this class disabled or recolored and particle start colors it
        /// changed; RestoreLogoPresentation replays and clears them.
        /// </summary>
        private static readonly List<HiddenGraphic> Hidden = new List<HiddenGraphic>();
        private static readonly List<RecoloredGraphic> TintedGraphics = new List<RecoloredGraphic>();
        private static readonly List<RecoloredParticle> TintedParticles = new List<RecoloredParticle>();
        private static readonly Color PurpleSnow = new Color(.74f,.58f,1f,1f);
        private static readonly Color PurpleEmbers = new Color(.77f,.34f,.98f,1f);
        private static string[] _fallbackPaths;
        private static Transform _logoContainer;

        internal static void Initialize(Brivovel.Core.Launch plugin)
        {
            if (plugin == null) return;
            // Removes the previous handler before rebinding, so calling Initialize twice does not
            // subscribe OnEnabledChanged twice.
            if (Enabled != null) Enabled.SettingChanged -= OnEnabledChanged;
            Enabled = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Enable Custom Main Menu Logo", true, "Replace the Valheim main-menu logo with ValheimLogoNorlazo from the NORLAZO bundle. Optional PNG fallback: BepInEx/plugins/ValheimLogoNorlazo.png or BepInEx/config/RalneZo/ObdalixLogo.png. Client-side only.", 25);
            Enabled.SettingChanged += OnEnabledChanged;
            // Order sets priority: TryApply uses the first file here that exists and loads, and
            // only when the asset registry has no MainMenuLogo sprite.
            _fallbackPaths = new[]{
                Path.Combine(BepInEx.Paths.PluginPath, LogoFileName),
                Path.Combine(BepInEx.Paths.ConfigPath, "RalneZo", "ObdalixLogo.png"),
                Path.Combine(BepInEx.Paths.PluginPath, "logo.png")
            };
            ModLog.Info("[ObdalixLogo] Config registered: [27 - Quality of Life - Interface] Enable Custom Main Menu Logo = " + Enabled.Value + ".");
            if (Chainloader.PluginInfos != null && Chainloader.PluginInfos.ContainsKey("org.bepinex.plugins.logochanger")) ModLog.Warning("[ObdalixLogo] LogoChanger is installed and may overwrite NORLAZO's logo every frame. Disable LogoChanger if NORLAZO should own the main-menu logo.");
        }

        /// <summary>
        /// Zeroing _nextCheck makes the next Tick poll at once, and turning the feature off reverts
        /// the logo immediately rather than waiting for the menu to close.
        /// </summary>
        private static void OnEnabledChanged(object sender, EventArgs e) { if (Enabled != null) { ModLog.Info("[ObdalixLogo] Enable Custom Main Menu Logo = " + Enabled.Value + "."); _nextCheck = 0f; _failedChecks = 0; if (!Enabled.Value) Restore(); } }

        internal static void Tick()
        {
            if (Enabled == null || !Enabled.Value || Application.isBatchMode) return;
            float now = Time.realtimeSinceStartup;
            if (now < _nextCheck) return;
            // Real time is used, so the half-second throttle keeps running when the game's time
            // scale changes.
            _nextCheck = now + .5f;

            // Whether a GuiRoot object exists is treated as the sign that the main menu is
            // present.
            bool mainMenuSceneActive = GameObject.Find("GuiRoot") != null;
            if (!mainMenuSceneActive)
            {
                if (_target != null) Restore();
                _failedChecks = 0;
            }
            else if (TryApply(null)) _failedChecks = 0;
            else if (++_failedChecks == 12) ReportMissing();
        }

        private static bool TryApply(FejdStartup menu)
        {
            // Disabled counts as success, so Tick does not build up failures and report a missing
            // logo.
            if (Enabled == null || !Enabled.Value) { Restore(); return true; }
            Sprite logo = AssetRegistry.GetIcon("MainMenuLogo");
            if (logo == null)
            {
                for (int i = 0; _fallbackPaths != null && i < _fallbackPaths.Length; i++)
                {
                    string file = _fallbackPaths[i];
                    if (!File.Exists(file)) continue;
                    // Reloads only when no sprite is cached or a different file now wins; for
                    // example, if the plugin-folder PNG is missing and the config PNG exists, the
                    // config PNG is loaded once and reused on later polls.
                    if (_sprite == null || !string.Equals(_loadedFile, file, StringComparison.Ordinal)) TryLoadPngFallback(file);
                    if (_sprite == null) continue;
                    logo = _sprite;
                    if (!_reportedFileSource) { _reportedFileSource = true; ModLog.Info("[ObdalixLogo] Using PNG file fallback: " + file + "."); }
                    break;
                }
            }
            if (logo == null) return false;

            Image image = FindLogoImage(menu);
            if (image == null) return false;
            // A new Image (for example after the menu is rebuilt) first reverts the old one, then
            // snapshots the new Image's untouched state before anything is changed.
            if (_target != image)
            {
                Restore();
                _target = image;
                _original = image.sprite;
                _originalOverride = image.overrideSprite;
                _originalColor = image.color;
                _originalPreserveAspect = image.preserveAspect;
                _reportedApplied = false;
            }

            SyncLogoPresentation(image);
            // Checked on every poll, so if something else puts a different sprite back, the next
            // Tick assigns this one again; the dirty calls make the UI rebuild its mesh and
            // material.
            if (image.sprite != logo || image.overrideSprite != logo)
            {
                _appliedSprite = logo;
                image.sprite = logo;
                image.overrideSprite = logo;
                // White keeps the sprite's own colors from being multiplied by the original tint,
                // and preserveAspect stops the custom image from being stretched to the original
                // rect.
                image.color = Color.white;
                image.preserveAspect = true;
                image.SetVerticesDirty();
                image.SetMaterialDirty();
            }
            if (!_reportedApplied) { ModLog.Info("[ObdalixLogo] Applied sprite '" + logo.name + "' to main-menu Image at " + GetHierarchyPath(image.transform) + "."); _reportedApplied = true; }
            return true;
        }

        // v1.0 has one menu root containing the legacy Valheim logo, the H&H/Mistlands/Ashlands
        // variants and the active DeepNorth logo.
        private static Transform FindLogoContainer(FejdStartup menu)
        {
            // Tries the exact path under GuiRoot first; only if that fails, and a menu was passed,
            // does it scan the menu's whole hierarchy, inactive objects included, and take the
            // first "Logo" whose parent is "Menu".
            GameObject guiRoot = GameObject.Find("GuiRoot");
            if (guiRoot != null)
            {
                Transform exact = guiRoot.transform.Find("GUI/StartGui/Menu/Logo");
                if (exact != null) return exact;
            }
            if (menu != null)
            {
                Transform[] transforms = menu.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < transforms.Length; i++)
                {
                    Transform candidate = transforms[i];
                    if (candidate != null && candidate.name == "Logo" && candidate.parent != null && candidate.parent.name == "Menu") return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at direct children of the container: the named active logo first, then
        /// "LOGO"; a child without an Image is skipped, and null means there is no target yet.
        /// </summary>
        private static Image FindLogoImage(FejdStartup menu)
        {
            Transform container = FindLogoContainer(menu);
            if (container == null) return null;
            Transform active = container.Find(ActiveDeepNorthName);
            if (active != null)
            {
                Image activeImage = active.GetComponent<Image>();
                if (activeImage != null) return activeImage;
            }
            Transform fallback = container.Find("LOGO");
            if (fallback != null)
            {
                Image fallbackImage = fallback.GetComponent<Image>();
                if (fallbackImage != null) return fallbackImage;
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive exact names for the sibling logo graphics that get hidden; a null name
        /// simply matches none of them.
        /// </summary>
        private static bool IsLegacyLogoGraphic(string name) => string.Equals(name, "LOGO", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Ashlands", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Mistlands", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "H&H", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Effect names are those starting with "Snow" or containing "Embers" anywhere, in any
        /// case; null is never an effect.
        /// </summary>
        private static bool IsThemeEffect(string name) => name != null && (name.StartsWith("Snow", StringComparison.OrdinalIgnoreCase) || name.IndexOf("Embers", StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Takes the theme's RGB but keeps the original alpha, so fades survive: (1, 1, 1, 0.4)
        /// with PurpleSnow becomes (0.74, 0.58, 1, 0.4).
        /// </summary>
        private static Color Tint(Color original, Color theme) => new Color(theme.r, theme.g, theme.b, original.a);

        /// <summary>
        /// Builds a new Gradient from the tinted color keys and the source's unchanged alpha keys;
        /// a null source gives null.
        /// </summary>
        private static Gradient RecolorGradient(Gradient source, Color tint)
        {
            if (source == null) return null;
            Gradient result = new Gradient();
            GradientColorKey[] colors = source.colorKeys;
            for (int i = 0; i < colors.Length; i++) colors[i].color = Tint(colors[i].color, tint);
            result.SetKeys(colors, source.alphaKeys);
            return result;
        }

        /// <summary>
        /// Each mode tints the colors or gradients it uses; any other mode, such as a random color,
        /// is returned unchanged.
        /// </summary>
        private static ParticleSystem.MinMaxGradient RecolorParticle(ParticleSystem.MinMaxGradient source, Color tint)
        {
            switch (source.mode)
            {
                case ParticleSystemGradientMode.Color: return new ParticleSystem.MinMaxGradient(Tint(source.color, tint));
                case ParticleSystemGradientMode.TwoColors: return new ParticleSystem.MinMaxGradient(Tint(source.colorMin, tint), Tint(source.colorMax, tint));
                case ParticleSystemGradientMode.Gradient: return new ParticleSystem.MinMaxGradient(RecolorGradient(source.gradient, tint));
                case ParticleSystemGradientMode.TwoGradients: return new ParticleSystem.MinMaxGradient(RecolorGradient(source.gradientMin, tint), RecolorGradient(source.gradientMax, tint));
                default: return source;
            }
        }

        /// <summary>
        /// Scans and tints only once per container. Later calls for the same container just disable
        /// the hidden graphics again, in case something re-enabled them.
        /// </summary>
        private static void SyncLogoPresentation(Image active)
        {
            Transform logoContainer = FindLogoContainer(null);
            if (logoContainer == null) return;
            if (_logoContainer == logoContainer)
            {
                for (int i = 0; i < Hidden.Count; i++) if (Hidden[i].Component != null) Hidden[i].Component.enabled = false;
                return;
            }
            // Undoes the previous container's changes before recording new ones, so the undo lists
            // never mix two containers.
            RestoreLogoPresentation();
            _logoContainer = logoContainer;
            for (int ci = 0; ci < logoContainer.childCount; ci++)
            {
                Transform child=logoContainer.GetChild(ci); if(child==null)continue;
                UnityEngine.UI.Graphic graphic=child.GetComponent<UnityEngine.UI.Graphic>();
                // The active Image is never hidden, even though its name could match.
                if(graphic!=null&&graphic!=active&&IsLegacyLogoGraphic(child.name)){Hidden.Add(new HiddenGraphic{Component=graphic,OriginallyEnabled=graphic.enabled});graphic.enabled=false;}
                // Only effect children and the active logo's own object are searched further;
                // inside them, each particle system or graphic still needs an effect name of its
                // own to be tinted.
                if(!IsThemeEffect(child.name)&&child!=active.transform)continue;
                ParticleSystem[] systems=child.GetComponentsInChildren<ParticleSystem>(true);
                for(int i=0;i<systems.Length;i++)
                {
                    ParticleSystem particle=systems[i]; if(particle==null||!IsThemeEffect(particle.gameObject.name))continue;
                    ParticleSystem.MainModule main=particle.main; var original=main.startColor;
                    // The original start color is stored before it is changed, so
                    // RestoreLogoPresentation can assign it back exactly.
                    TintedParticles.Add(new RecoloredParticle{Component=particle,Original=original});
                    // "Embers" anywhere in the name selects the ember purple; every other effect,
                    // snow included, gets the snow purple.
                    Color tint=particle.name.IndexOf("Embers",StringComparison.OrdinalIgnoreCase)>=0?PurpleEmbers:PurpleSnow;
                    main.startColor=RecolorParticle(original,tint);
                }
                UnityEngine.UI.Graphic[] graphics=child.GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
                for(int i=0;i<graphics.Length;i++)
                {
                    UnityEngine.UI.Graphic themed=graphics[i]; if(themed==null||themed==active||!IsThemeEffect(themed.gameObject.name))continue;
                    TintedGraphics.Add(new RecoloredGraphic{Component=themed,Original=themed.color});
                    themed.color=Tint(themed.color,themed.name.IndexOf("Embers",StringComparison.OrdinalIgnoreCase)>=0?PurpleEmbers:PurpleSnow);
                }
            }
            ModLog.Info("[ObdalixLogo] Resolved active 1.0 logo and themed Snow/Embers under " + GetHierarchyPath(logoContainer) + ". Hidden legacy logo graphics: " + Hidden.Count + ", recolored particles: " + TintedParticles.Count + ".");
        }

        private static void RestoreLogoPresentation()
        {
            // Entries whose objects were destroyed are skipped, then all lists are cleared and the
            // container forgotten, so the next SyncLogoPresentation rescans from scratch.
            for (int i=0;i<Hidden.Count;i++) if (Hidden[i].Component!=null) Hidden[i].Component.enabled=Hidden[i].OriginallyEnabled;
            for(int i=0;i<TintedGraphics.Count;i++) if(TintedGraphics[i].Component!=null) TintedGraphics[i].Component.color=TintedGraphics[i].Original;
            for(int i=0;i<TintedParticles.Count;i++){
                ParticleSystem particle=TintedParticles[i].Component; if(particle==null)continue;
                var main=particle.main; main.startColor=TintedParticles[i].Original;
            }
            Hidden.Clear(); TintedGraphics.Clear(); TintedParticles.Clear(); _logoContainer=null;
        }

        /// <summary>
        /// Walks up the parents for log output: the Logo container under GuiRoot comes out as
        /// "/GuiRoot/GUI/StartGui/Menu/Logo".
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            if (transform == null) return "<unknown>";
            string path = transform.name;
            while (transform.parent != null) { transform = transform.parent; path = transform.name + "/" + path; }
            return "/" + path;
        }

        /// <summary>
        /// Checks the two causes separately: no sprite from the registry or a loaded PNG, and no
        /// target Image. Each warning is logged once until Reset clears its flag.
        /// </summary>
        private static void ReportMissing()
        {
            if (Enabled == null || !Enabled.Value) return;
            if (AssetRegistry.GetIcon("MainMenuLogo") == null && _sprite == null && !_reportedMissingSprite)
            {
                _reportedMissingSprite = true;
                ModLog.Warning("[ObdalixLogo] Cannot load sprite 'ValheimLogoNorlazo.png' in the built brivovelnature AssetBundle (Sprite or Texture2D) or a PNG fallback. Use BepInEx/plugins/ValheimLogoNorlazo.png or rebuild the bundled asset.");
            }
            if (FindLogoImage(null) == null && !_reportedMissingTarget)
            {
                _reportedMissingTarget = true;
                ModLog.Warning("[ObdalixLogo] Main-menu UnityEngine.UI.Image not found. Expected " + LegacyLogoPath + ". Vanilla logo has been preserved.");
            }
        }

        private static bool TryLoadPngFallback(string file)
        {
            Texture2D texture = null; Sprite sprite = null;
            try
            {
                byte[] data = File.ReadAllBytes(file);
                // Empty files and files over 12 MiB (12,582,912 bytes) are rejected before
                // decoding.
                if (data.Length == 0 || data.Length > 12 * 1024 * 1024) return false;
                if (!_loadImageResolved)
                {
                    _loadImageResolved = true;
                    // The type is reached by reflection and found by assembly-qualified name; if
                    // it or both LoadImage overloads are missing, PNG fallback is unavailable.
                    Type imageConversion = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule", false);
                    if (imageConversion != null)
                    {
                        _loadImage = imageConversion.GetMethod("LoadImage", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) }, null);
                        if (_loadImage == null) _loadImage = imageConversion.GetMethod("LoadImage", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Texture2D), typeof(byte[]) }, null);
                    }
                }
                if (_loadImage == null) return false;
                // The 2×2 size is only a starting point; LoadImage resizes the texture to the
                // decoded image.
                texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // The three-parameter overload gets false as its extra argument; otherwise the
                // two-parameter form is called.
                object[] args = _loadImage.GetParameters().Length == 3 ? new object[] { texture, data, false } : new object[] { texture, data };
                bool loaded = (bool)_loadImage.Invoke(null, args);
                if (!loaded) return false;
                // Covers the whole texture with a centered pivot at 100 pixels per unit.
                sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(.5f, .5f), 100f);
                if (sprite == null) return false;
                // Restore runs before the old sprite is destroyed, so the target Image is never
                // left pointing at a destroyed sprite.
                Restore();
                if (_sprite != null) UnityEngine.Object.Destroy(_sprite);
                if (_texture != null) UnityEngine.Object.Destroy(_texture);
                _sprite = sprite; _texture = texture; _loadedFile = file;
                // Nulling the locals hands ownership to the static fields, so the finally block
                // only destroys objects from a failed or partial load.
                sprite = null; texture = null;
                return true;
            }
            catch (Exception ex) { ModLog.DebugOnce("obdalix-logo-load", "Interface", "Could not load optional Obdalix logo: " + ex.Message); return false; }
            finally { if (sprite != null) UnityEngine.Object.Destroy(sprite); if (texture != null) UnityEngine.Object.Destroy(texture); }
        }

        internal static void Restore()
        {
            if (_target != null)
            {
                bool restore = false;
                // Only fields still holding the applied sprite are reverted, and color and aspect
                // are restored only then, so a sprite that something else assigned in the meantime
                // is left alone.
                if(_target.sprite==_appliedSprite){_target.sprite=_original;restore=true;}
                if(_target.overrideSprite==_appliedSprite){_target.overrideSprite=_originalOverride;restore=true;}
                if(restore){_target.color=_originalColor;_target.preserveAspect=_originalPreserveAspect;_target.SetVerticesDirty();_target.SetMaterialDirty();}
            }
            RestoreLogoPresentation();
            // Clearing _target makes the next TryApply treat whatever Image it finds as new and
            // snapshot it again.
            _target = null; _original = null; _originalOverride = null; _appliedSprite = null; _reportedApplied = false;
        }

        /// <summary>
        /// Tears everything down: unhooks the setting handler, reverts the menu, destroys the PNG
        /// sprite and texture, and clears all caches and one-shot flags. With Enabled null, Tick
        /// and TryApply do nothing until Initialize runs again.
        /// </summary>
        internal static void Reset()
        {
            if (Enabled != null) Enabled.SettingChanged -= OnEnabledChanged;
            Restore();
            if (_sprite != null) UnityEngine.Object.Destroy(_sprite);
            if (_texture != null) UnityEngine.Object.Destroy(_texture);
            _sprite = null; _texture = null; _loadedFile = null; _fallbackPaths = null; _loadImage = null; _loadImageResolved = false;
            _reportedMissingSprite = false; _reportedMissingTarget = false; _reportedFileSource = false; _failedChecks = 0; _nextCheck = 0f; Enabled = null;
        }
    }
}
