/*
 * Keeps one set of per-animal config entries for each prefab name, held in three dictionaries and
 * created by Bind. The three getters fall back to 0, an empty string or false for an animal that
 * was never bound. Exclusion is worked out separately from the comma-separated ExcludedAnimals
 * setting on every call, so it needs no binding. Each entry lives in the shared ConfigFile, so a
 * value saved there outlasts later changes to the default passed to Bind.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace QuickBreeding
{
    /// <summary>
    /// Per-animal settings, each bound once.
    /// </summary>
    internal class AnimalOverrides
    {
        /// <summary>
        /// The same ConfigFile the plugin's global Config binds into, so the per-animal sections
        /// sit next to the global ones.
        /// </summary>
        private readonly ConfigFile _file;
        /// <summary>
        /// Also serves as the record of which prefabs are bound: IsBound and the duplicate check in
        /// Bind both look only here.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<int>> _maxCreatures =
            new Dictionary<string, ConfigEntry<int>>();
        private readonly Dictionary<string, ConfigEntry<string>> _breedingFoods =
            new Dictionary<string, ConfigEntry<string>>();
        /// <summary>
        /// Holds only animals bound with offerGeneratedItem true, so ShouldGenerateFeed is false
        /// for every other animal.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<bool>> _generateFeed =
            new Dictionary<string, ConfigEntry<bool>>();

        public AnimalOverrides(ConfigFile file)
        {
            _file = file;
        }

        public bool IsBound(string prefabName)
        {
            return prefabName != null && _maxCreatures.ContainsKey(prefabName);
        }

        /// <summary>
        /// The listed internal names, without needing them bound.
        /// </summary>
        public bool IsExcluded(string prefabName)
        {
            // A null or empty name counts as excluded, so callers skip anything that has no prefab
            // name.
            if (string.IsNullOrEmpty(prefabName))
            {
                return true;
            }

            // Settings is null until the plugin has built it; that yields null here, and then
            // nothing is excluded.
            string raw = QuickBreedingPlugin.Settings?.ExcludedAnimals?.Value;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return false;
            }

            // Entries are trimmed and compared case-insensitively, so " wolf " matches Wolf; an
            // empty entry from a doubled comma matches nothing, because prefabName is not empty
            // here.
            foreach (string name in raw.Split(','))
            {
                if (string.Equals(name.Trim(), prefabName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <param name="defaultFood">
        /// Comma-separated PREFAB names written to this animal's BreedingFoods on first bind,
        /// which only happens the first time each one loads. Changing this in code updates the
        /// DEFAULT, not an existing config.
        /// </param>
        public void Bind(string prefabName, string displayName, string defaultFood, bool offerGeneratedItem)
        {
            // A repeat call returns early, so the first caller's display name and default food are
            // the ones used.
            if (string.IsNullOrEmpty(prefabName) || _maxCreatures.ContainsKey(prefabName))
            {
                return;
            }

            // With prefab "Boar" and a null display name, the section becomes "5 - Animal: Boar".
            string label = string.IsNullOrWhiteSpace(displayName) ? prefabName : displayName;
            const string section = "5 - Animal: ";
            _maxCreatures[prefabName] = _file.Bind(
                section + label,
                "MaxCreatures",
                0,
                new ConfigDescription(
                    "Population cap for this animal. 0 = use the global setting.",
                    new AcceptableValueRange<int>(0, 50),
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // A null default food is stored as empty, which the entry's description treats as no
            // hand-feed breeding for this animal.
            _breedingFoods[prefabName] = _file.Bind(
                section + label,
                "BreedingFoods",
                defaultFood ?? string.Empty,
                new ConfigDescription(
                    "Foods that trigger breeding for this animal when hand-fed. " +
                    "Blank = this animal cannot be hand-fed into breeding at all.",
                    null,
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            if (offerGeneratedItem)
            {
                _generateFeed[prefabName] = _file.Bind(
                    section + label,
                    "GenerateFeedItem",
                    true,
                    "Whether to create this animal's feed item. Turn off if you would " +
                    "rather use something you already have, then set BreedingFoods above to that item.");
            }
        }

        public int MaxCreatures(string prefabName)
        {
            ConfigEntry<int> entry;
            // An unbound animal gets 0, the value the entry describes as "use the global setting".
            return prefabName != null && _maxCreatures.TryGetValue(prefabName, out entry) ? entry.Value : 0;
        }

        public string BreedingFoods(string prefabName)
        {
            ConfigEntry<string> entry;
            return prefabName != null && _breedingFoods.TryGetValue(prefabName, out entry)
                ? entry.Value
                : string.Empty;
        }

        public bool ShouldGenerateFeed(string prefabName)
        {
            ConfigEntry<bool> entry;
            return prefabName != null && _generateFeed.TryGetValue(prefabName, out entry) && entry.Value;
        }
    }
}
