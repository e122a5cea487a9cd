/*
 * Checks how the plug-in's translations reach the game's Localization. Setting up a language
 * merges the shipped English table, and a selected language overlays English using trimmed keys.
 * An unknown language falls back to English, and runtime text is registered under a token.
 */
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Translation;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreTranslationTests
    {
        public CoreTranslationTests()
        {
            Assert.NotNull(Host.Instance.Console);
        }

        [Fact]
        public void LanguageSetUpPutsTheShippedTableIntoTheGame()
        {
            // Removing the key first proves that SetupLanguage puts it back.
            Localization.instance.m_translations.Remove("msg_repairall_none_bal");

            Localization.instance.SetupLanguage("English");

            Assert.Equal("Nothing needs repair.", Localization.instance.Localize("$msg_repairall_none_bal"));
        }

        [Fact]
        public void SelectedLanguageOverlaysEnglishWithNormalizedKeys()
        {
            // This key has spaces and a leading $, but the lookup below uses the plain token. The
            // overlay must therefore store it trimmed, under the same key the game uses without $.
            BrivovelTranslator.SetLanguage("Testish", new Dictionary<string, string> { { " $msg_repairall_none_bal ", "Rien" } });
            try
            {
                Localization.instance.SetupLanguage("Testish");

                Assert.Equal("Rien", Localization.instance.Localize("$msg_repairall_none_bal"));
                // A key missing from the Testish table still gives the English text.
                Assert.Equal("Repaired {0} items.", Localization.instance.Localize("$msg_repairall_multiple_bal"));
            }
            finally
            {
                // Reloads the shipped tables and sets up English again, so the check after finally
                // sees the original text.
                Launch.jsonLoader.LoadJson();
                Localization.instance.SetupLanguage("English");
            }
            Assert.Equal("Nothing needs repair.", Localization.instance.Localize("$msg_repairall_none_bal"));
        }

        [Fact]
        public void LanguageWithoutTableFallsBackToEnglish()
        {
            Localization.instance.m_translations.Remove("msg_repairall_none_bal");
            try
            {
                Localization.instance.SetupLanguage("Klingon");

                Assert.Equal("Nothing needs repair.", Localization.instance.Localize("$msg_repairall_none_bal"));
            }
            finally
            {
                Localization.instance.SetupLanguage("English");
            }
        }

        [Fact]
        public void RuntimeTextIsRegisteredUnderItsToken()
        {
            // The doubled $ becomes one $ in the returned token. The text is stored under the key
            // without $, which finally removes.
            string token = TranslationRuntimeService.RegisterRuntimeLiteral("$$test_runtime_literal_bal", "Made at runtime");
            try
            {
                Assert.Equal("$test_runtime_literal_bal", token);
                Assert.Equal("Made at runtime", Localization.instance.Localize(token));
            }
            finally
            {
                Localization.instance.m_translations.Remove("test_runtime_literal_bal");
            }
        }
    }
}
