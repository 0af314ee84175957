/*
 * Binds every global setting into the plugin's config file under numbered sections, with numeric
 * limits enforced by AcceptableValueRange. Every entry except DebugLogging carries the admin-only
 * attribute that Jotunn's configuration sync relies on, so servers push those values to clients.
 * Most numeric settings treat 0 as leaving the game's own value in place.
 */
using BepInEx.Configuration;

namespace QuickBreeding
{
    internal class Config
    {
        public ConfigEntry<bool> EnableMod { get; }
        public ConfigEntry<float> HandFeedCooldown { get; }
        public ConfigEntry<int> RequiredLovePoints { get; }
        public ConfigEntry<float> PregnancyChance { get; }
        public ConfigEntry<float> PregnancyDuration { get; }
        public ConfigEntry<float> GrowUpFeedReduction { get; }
        public ConfigEntry<float> CheckInterval { get; }
        public ConfigEntry<float> PartnerCheckRange { get; }
        public ConfigEntry<float> TotalCheckRange { get; }
        public ConfigEntry<int> MaxCreatures { get; }
        public ConfigEntry<bool> BreedingFoodOnly { get; }
        public ConfigEntry<string> ExcludedAnimals { get; }
        public ConfigEntry<bool> DebugLogging { get; }

        /// <summary>
        /// A new attributes object on each access, so no two entries share one.
        /// </summary>
        private static ConfigurationManagerAttributes Synced =>
            new ConfigurationManagerAttributes { IsAdminOnly = true };

        public Config(ConfigFile file)
        {
            EnableMod = file.Bind("1 - General", "EnableMod", true,
                new ConfigDescription("Master switch. Off = vanilla breeding.", null, Synced));

            HandFeedCooldown = file.Bind("2 - Breeding", "HandFeedCooldown", 60f, new ConfigDescription(
                "Seconds before an animal can be hand-fed into breeding again. 0 = no cooldown.",
                new AcceptableValueRange<float>(0f, 3600f), Synced));
            // Saved under the key FeedsRequired; the property name is not what appears in the
            // file.
            RequiredLovePoints = file.Bind("2 - Breeding", "FeedsRequired", 1, new ConfigDescription(
                "Hand-feeds needed before an animal is ready to breed.",
                new AcceptableValueRange<int>(1, 20), Synced));
            PregnancyDuration = file.Bind("2 - Breeding", "PregnancyDuration", 2f, new ConfigDescription(
                "Seconds between conceiving and the baby appearing. Affects ground feeding. 0 = leave vanilla.",
                new AcceptableValueRange<float>(0f, 600f), Synced));

            // The cap of 99 means a fed newborn keeps at least 1% of its grow time;
            // BabyGrowth.Apply clamps to the same range.
            GrowUpFeedReduction = file.Bind("2 - Breeding", "GrowUpFeedReduction", 50f, new ConfigDescription(
                "Percent taken off a newborn's grow time when it is hand-fed, once per animal. " +
                "0 = newborns cannot be fed.",
                new AcceptableValueRange<float>(0f, 99f), Synced));

            CheckInterval = file.Bind("2 - Breeding", "CheckInterval", 0f, new ConfigDescription(
                "Seconds between breeding checks. Affects ground feeding. 0 = leave vanilla.",
                new AcceptableValueRange<float>(0f, 120f), Synced));
            // Saved under the key BreedChance, as a probability from 0 to 1.
            PregnancyChance = file.Bind("2 - Breeding", "BreedChance", 0f, new ConfigDescription(
                "Chance per check of progress toward conceiving. Affects ground feeding. 0 = leave vanilla.",
                new AcceptableValueRange<float>(0f, 1f), Synced));

            // Defaults to 10, so this range takes effect out of the box, while the other ranges
            // here default to 0 and leave the game's value.
            PartnerCheckRange = file.Bind("3 - Ranges", "PartnerCheckRange", 10f, new ConfigDescription(
                "How far apart two animals can be and still pair up. 0 = leave vanilla.",
                new AcceptableValueRange<float>(0f, 40f), Synced));
            TotalCheckRange = file.Bind("3 - Ranges", "TotalCheckRange", 0f, new ConfigDescription(
                "Radius used to count nearby animals against MaxCreatures. 0 = leave vanilla.",
                new AcceptableValueRange<float>(0f, 60f), Synced));
            MaxCreatures = file.Bind("3 - Ranges", "MaxCreatures", 0, new ConfigDescription(
                "Population cap before breeding stops. 0 = leave vanilla.",
                new AcceptableValueRange<int>(0, 50), Synced));

            BreedingFoodOnly = file.Bind("4 - Breeding food", "BreedingFoodOnly", true, new ConfigDescription(
                "On: only the items assigned to each animal work when hand-fed, even if the " +
                "animal would not normally eat them. Off: any food the animal normally eats " +
                "also works.",
                null, Synced));

            // Read as raw text by AnimalOverrides.IsExcluded on every check, so an edit affects
            // later checks without any rebinding.
            ExcludedAnimals = file.Bind("1 - General", "ExcludedAnimals", "Placeable_HardRock,Wolf_spiritcaller", new ConfigDescription(
                "Comma-separated creatures this mod should leave completely alone. " +
                "Uses internal names, which the log lists when DebugLogging is on.",
                null, Synced));
            // No admin-only attribute, so each client keeps its own logging choice.
            DebugLogging = file.Bind("9 - Debug", "DebugLogging", false,
                "Logs hand-feeding details, including each item's exact name.");
        }
    }
}
