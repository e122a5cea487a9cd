/*
 * Maps short UI keys for the fletching screens to English or Polish display strings, choosing the
 * language afresh on every call from the game's selected language.
 */
using Brivovel.Core.Diagnostics; 

namespace Brivovel.Fletcher
{
    internal static class FletcherText
    {
        /// <summary>
        /// Checks the language on each lookup instead of caching it, so a language switch affects
        /// the very next call without any reset.
        /// </summary>
        internal static string T(string key)
        {
            // Polish is picked only when the localization singleton exists and its selected
            // language is exactly "Polish"; with no instance, or any other language, every key
            // gets its English text.
            bool pl = Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Polish";
            switch (key)
            {
                case "tab": return pl ? "Amunicja" : "Ammunition";
                case "craft": return pl ? "Stwórz" : "Craft";
                case "improve": return pl ? "Przerób amunicję" : "Improve ammunition";
                case "native": return pl ? "Zwykły crafting" : "Normal crafting";
                case "wood": return pl ? "Drewno" : "Wood";
                case "tip": return pl ? "Grot" : "Tip";
                case "offset": return pl ? "Dodatek" : "Offset";
                case "binding": return pl ? "Wiązanie" : "Binding";
                case "feathers": return pl ? "Pióra" : "Feathers";
                case "none": return pl ? "Brak" : "None";
                case "batches": return pl ? "Partie" : "Batches";
                case "sourcepick": return pl ? "Wybierz stos amunicji" : "Select ammunition stack";
                case "unusable": return pl ? "Stacja jest niedostępna." : "Station is unavailable.";
                case "batch": return pl ? "Wybierz 1–100 pełnych partii." : "Choose 1–100 full batches.";
                case "assets": return pl ? "Wariant niedostępny: brak materiału, template'u lub rejestracji." : "Variant unavailable: missing material, template or registration.";
                case "level": return pl ? "Wymagany poziom stacji:" : "Required station level:";
                case "source": return pl ? "Wybierz wystarczający stos bez modyfikacji; można tylko dodawać brakujące części." : "Select sufficient unmodified ammunition; only missing components can be added.";
                case "missing": return pl ? "Brakuje:" : "Missing:";
                case "full": return pl ? "Brak miejsca na całą partię." : "Insufficient space for the complete batch.";
                case "crafting": return pl ? "Wytwarzanie..." : "Crafting...";
                case "missing_materials": return pl ? "Brak materiałów" : "Missing materials";
                case "busy": return pl ? "Trwa zatwierdzanie." : "Transaction in progress.";
                case "ready": return pl ? "Gotowe do wytworzenia." : "Ready to craft.";
                case "done": return pl ? "Gotowe." : "Done.";
                case "rollback": return pl ? "Operacja cofnięta." : "Transaction rolled back.";
                case "cost": return pl ? "Koszt:" : "Cost:";
                case "select": return pl ? "Kliknij składnik, aby wybrać." : "Click an ingredient to choose.";
                // An unrecognised key comes back unchanged, so T("foo") yields "foo" and a
                // misspelled key shows up as raw text instead of throwing.
                default: return key;
            }
        }
    }
}
