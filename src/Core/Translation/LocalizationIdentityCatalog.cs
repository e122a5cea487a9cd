using System.Collections.Generic;
using Brivovel.Equipment;

namespace Brivovel.Core.Translation
{
    /// <summary>
    /// The name and description tags of one catalog item, as the item data stores them.
    /// </summary>
    internal sealed class LocalizationIdentity
    {
        internal readonly string NameTag;
        internal readonly string DescriptionTag;

        internal LocalizationIdentity(string nameTag, string descriptionTag)
        {
            NameTag = nameTag;
            DescriptionTag = descriptionTag;
        }
    }

    /// <summary>
    /// Tags that the item catalogs build at run time. The translation tables may spell them with
    /// other case, so TranslationRuntimeService adds the exact spelling as an alias.
    /// </summary>
    internal static class LocalizationIdentityCatalog
    {
        internal static readonly LocalizationIdentity[] Entries = Build();

        private static LocalizationIdentity[] Build()
        {
            List<LocalizationIdentity> entries = new List<LocalizationIdentity>();
            entries.Add(ForPrefab(SoulblightCatalog.ResourcePrefabName));
            foreach (SoulblightWeaponDefinition weapon in SoulblightCatalog.Weapons)
                entries.Add(ForPrefab(weapon.PrefabName));
            return entries.ToArray();
        }

        private static LocalizationIdentity ForPrefab(string prefabName)
        {
            return new LocalizationIdentity(
                SoulblightCatalog.GetLocalizationNameTag(prefabName),
                SoulblightCatalog.GetLocalizationDescriptionTag(prefabName));
        }
    }
}
