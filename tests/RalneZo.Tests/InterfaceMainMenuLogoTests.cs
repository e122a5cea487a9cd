/*
 * Checks that the main menu logo service swaps in the plug-in's logo while the menu exists. It
 * must also put the menu's own sprite, colour and legacy image back when the menu goes away or the
 * setting is turned off. MakeMenu builds the GuiRoot/GUI/StartGui/Menu/Logo chain by hand, and
 * RunFramesUntil drives frames in real time until a condition holds. Each test ends by calling
 * Restore and destroying the menu, so no swapped sprite or local-player change is left behind.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Brivovel.Core.Assets;
using Brivovel.Features.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceMainMenuLogoTests
    {
        /// <summary>
        /// The menu part the service looks for: GuiRoot/GUI/StartGui/Menu/Logo holding the active
        /// logo Image and the legacy "LOGO" Image.
        /// </summary>
        private static GameObject MakeMenu(out Image active, out Image legacy, out Sprite original)
        {
            GameObject guiRoot = new GameObject("GuiRoot");
            Transform parent = guiRoot.transform;
            // Each name becomes a child of the one before, giving one deep chain rather than
            // siblings.
            foreach (string name in new[] { "GUI", "StartGui", "Menu", "Logo" })
            {
                Transform child = new GameObject(name).transform;
                child.SetParent(parent);
                parent = child;
            }
            // A named original sprite and a grey colour are set so the restore can be checked
            // against known values.
            original = Sprite.Create(new Texture2D(4, 2) { name = "menu_logo" }, new Rect(0f, 0f, 4f, 2f), new Vector2(0.5f, 0.5f));
            active = new GameObject("Logo DeepNorth1 .0").AddComponent<Image>();
            active.transform.SetParent(parent);
            active.sprite = original;
            active.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            legacy = new GameObject("LOGO").AddComponent<Image>();
            legacy.transform.SetParent(parent);
            return guiRoot;
        }

        /// <summary>Runs game frames until done() holds; the service checks at most every half second of real time.</summary>
        private static bool RunFramesUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Three seconds of real time, checking after every frame, gives a half-second throttle
            // about six chances; the result is false if done never holds.
            while (clock.Elapsed.TotalSeconds < 3.0)
            {
                Frames.Run(1);
                if (done())
                    return true;
                // The sleep lets real time pass between frames, since the throttle counts real
                // time and frames alone could finish too quickly.
                Thread.Sleep(10);
            }
            return false;
        }

        [Fact]
        public void MainMenuShowsThePluginLogoAndLeavingTheMenuPutsTheOriginalBack()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject guiRoot = MakeMenu(out Image active, out Image legacy, out Sprite original);
            Sprite logo = AssetRegistry.GetIcon("MainMenuLogo");
            // No local player, as at the main menu; the real one is put back in finally.
            Player.m_localPlayer = null;
            try
            {
                Assert.NotNull(logo);

                Assert.True(RunFramesUntil(() => active.sprite == logo));
                Assert.Same(logo, active.overrideSprite);
                // The logo shows in plain white and the legacy LOGO image is turned off while it
                // is swapped.
                Assert.Equal(Color.white, active.color);
                Assert.False(legacy.enabled);

                // Leaving the menu: GuiRoot is no longer found, so the next check restores.
                guiRoot.SetActive(false);
                Assert.True(RunFramesUntil(() => active.sprite == original));
                Assert.Same(original, active.overrideSprite);
                // Back to the grey set by MakeMenu, so the colour was saved before the swap and
                // restored after.
                Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), active.color);
                Assert.True(legacy.enabled);
            }
            finally
            {
                Player.m_localPlayer = player;
                MainMenuLogoService.Restore();
                UnityEngine.Object.DestroyImmediate(guiRoot);
            }
        }

        [Fact]
        public void TurningTheSettingOffRestoresTheOriginalLogoAtOnce()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject guiRoot = MakeMenu(out Image active, out Image legacy, out Sprite original);
            Sprite logo = AssetRegistry.GetIcon("MainMenuLogo");
            Player.m_localPlayer = null;
            try
            {
                Assert.True(RunFramesUntil(() => active.sprite == logo));

                // The checks that follow run with no frame in between, so turning the setting off
                // must restore at once.
                MainMenuLogoService.Enabled.Value = false;

                Assert.Same(original, active.sprite);
                Assert.True(legacy.enabled);
                // One frame later the plug-in logo has still not come back while the setting is
                // off.
                Frames.Run(1);
                Assert.Same(original, active.sprite);
            }
            finally
            {
                // The setting is turned back on for the other tests before Restore runs.
                MainMenuLogoService.Enabled.Value = true;
                Player.m_localPlayer = player;
                MainMenuLogoService.Restore();
                UnityEngine.Object.DestroyImmediate(guiRoot);
            }
        }
    }
}
