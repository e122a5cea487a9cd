/*
 * Maps string keys to PNG file names for status icons, piece icons and a few other images, each
 * paired with a flag that says whether a missing file should raise a warning. The constants give
 * each key a single spelling, so callers and the Entries table use the same text. The table pairs
 * each key with its file through ExplicitIconResource. Keys from ArmorHarmonyLight through
 * ComboFlow4 pass false for the flag, and the earlier keys take the default of true.
 */
namespace Brivovel.Core.Assets
{
    /// <summary>
    /// All three fields are readonly, so a value cannot change after construction. As a struct, an
    /// element read from the array into a local is a copy.
    /// </summary>
    internal struct ExplicitIconResource
    {
        /// <summary>
        /// In Entries, this is always one of the constants declared below.
        /// </summary>
        internal readonly string Key;
        /// <summary>
        /// This is a bare file name with its extension and no directory. Several names do not
        /// follow their key's spelling (MistSickness uses "mistlanddizzy_ico.png"), so match
        /// entries by Key and do not build the name from it.
        /// </summary>
        internal readonly string FileName;
        /// <summary>
        /// Records whether an absent file for this entry should produce a warning.
        /// </summary>
        internal readonly bool WarnIfMissing;

        /// <summary>
        /// Because the third argument is optional, most table rows can leave out the flag and get
        /// true.
        /// </summary>
        internal ExplicitIconResource(string key, string fileName, bool warnIfMissing = true)
        {
            Key = key;
            FileName = fileName;
            WarnIfMissing = warnIfMissing;
        }
    }

    internal static class ExplicitIconList
    {
        internal const string ScrapCopper = "ScrapCopper";
        internal const string IronNails = "IronNails";
        internal const string BetrayerMark = "BetrayerMark";
        internal const string MistSickness = "MistSickness";
        internal const string PlainsHeat = "PlainsHeat";
        internal const string Waterproof = "Waterproof";
        internal const string Tired = "Tired";
        internal const string Awake = "Awake";
        internal const string Scorched = "Scorched";
        internal const string Chilled = "Chilled";
        internal const string Enfeebled = "Enfeebled";
        internal const string StaticCharge = "StaticCharge";
        internal const string SoulSapped = "SoulSapped";
        internal const string Fractured = "Fractured";
        internal const string Lacerated = "Lacerated";
        internal const string Punctured = "Punctured";
        internal const string FirstAid = "FirstAid";
        internal const string Bleeding = "Bleeding";
        internal const string Sick = "Sick";
        internal const string HaldorBasePiece = "HaldorBasePiece";
        internal const string HildirBasePiece = "HildirBasePiece";
        internal const string ArmorHarmonyLight = "ArmorHarmonyLight";
        internal const string ArmorHarmonyMedium = "ArmorHarmonyMedium";
        internal const string ArmorHarmonyHeavy = "ArmorHarmonyHeavy";
        internal const string ArmorHarmonyHybrid = "ArmorHarmonyHybrid";
        internal const string Inspired = "Inspired";
        internal const string PathTravel = "PathTravel";
        internal const string RepairKit = "RepairKit";
        internal const string MainMenuLogo = "MainMenuLogo";
        /// <summary>
        /// Unlike the other keys, the four ComboFlow values end in "_bal". Each equals its file
        /// name without ".png", for example "ComboFlow1_bal" and "ComboFlow1_bal.png".
        /// </summary>
        internal const string ComboFlow1 = "ComboFlow1_bal";
        internal const string ComboFlow2 = "ComboFlow2_bal";
        internal const string ComboFlow3 = "ComboFlow3_bal";
        internal const string ComboFlow4 = "ComboFlow4_bal";
        /// <summary>
        /// The static initializer fills this table. Each of the 33 constants appears exactly once,
        /// in declaration order, so a search by Key finds at most one entry.
        /// </summary>
        internal static readonly ExplicitIconResource[] Entries = new ExplicitIconResource[]
        {
            new ExplicitIconResource(ScrapCopper, "scrapCopperIco_bal.png"), new ExplicitIconResource(IronNails, "ironNailsIco_bal.png"), new ExplicitIconResource(BetrayerMark, "betrayermark_ico.png"), new ExplicitIconResource(MistSickness, "mistlanddizzy_ico.png"),
            new ExplicitIconResource(PlainsHeat, "plainsheat_ico.png"), new ExplicitIconResource(Waterproof, "wateproof_ico.png"), new ExplicitIconResource(Tired, "resting_ico.png"), new ExplicitIconResource(Awake, "resting_ico1.png"),
            new ExplicitIconResource(Scorched, "status_scorched_ico.png"), new ExplicitIconResource(Chilled, "status_chilled_ico.png"), new ExplicitIconResource(Enfeebled, "status_enfeebled_ico.png"), new ExplicitIconResource(StaticCharge, "status_staticcharged_ico.png"),
            new ExplicitIconResource(SoulSapped, "status_soulsapped_ico.png"), new ExplicitIconResource(Fractured, "status_fractured_ico.png"), new ExplicitIconResource(Lacerated, "status_lancerate_ico.png"), new ExplicitIconResource(Punctured, "status_punctured_ico.png"),
            new ExplicitIconResource(FirstAid, "status_firstaid_ico.png"), new ExplicitIconResource(Bleeding, "status_bleeding_ico.png"), new ExplicitIconResource(Sick, "status_sick_ico.png"), new ExplicitIconResource(HaldorBasePiece, "haldor_base_piece_ico.png"),
            new ExplicitIconResource(HildirBasePiece, "hildir_base_piece_ico.png"), new ExplicitIconResource(ArmorHarmonyLight, "icon_armorharmony_light_bal.png", false), new ExplicitIconResource(ArmorHarmonyMedium, "icon_armorharmony_medium_bal.png", false), new ExplicitIconResource(ArmorHarmonyHeavy, "icon_armorharmony_heavy_bal.png", false),
            new ExplicitIconResource(ArmorHarmonyHybrid, "icon_armorharmony_hybrid_bal.png", false), new ExplicitIconResource(Inspired, "icon_status_inspired_bal.png", false), new ExplicitIconResource(PathTravel, "icon_status_pathtravel_bal.png", false), new ExplicitIconResource(RepairKit, "icon_status_repairkit_bal.png", false),
            new ExplicitIconResource(MainMenuLogo, "ValheimLogoNorlazo.png", false), new ExplicitIconResource(ComboFlow1, "ComboFlow1_bal.png", false), new ExplicitIconResource(ComboFlow2, "ComboFlow2_bal.png", false), new ExplicitIconResource(ComboFlow3, "ComboFlow3_bal.png", false),
            new ExplicitIconResource(ComboFlow4, "ComboFlow4_bal.png", false)
        };
    }
}
