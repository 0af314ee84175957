using System.Collections.Generic;
using HarmonyLib;

namespace QuickBreeding
{
    /// <summary>
    /// Where the breeding settings meet an animal: written into its Procreation as it wakes, and
    /// again by ReapplyTunables.
    /// </summary>
    [HarmonyPatch(typeof(Procreation), "Awake")]
    internal static class ProcreationAwakePatch
    {
        private class Tunables
        {
            public float PregnancyDuration;
            public float UpdateInterval;
            public float PregnancyChance;
            public float PartnerCheckRange;
            public float TotalCheckRange;
            public int MaxCreatures;
        }

        /// <summary>
        /// Each animal's own values, taken per prefab the first time one is seen and before
        /// anything is written, so a setting of 0 restores them and repeated Apply calls never
        /// compound.
        /// </summary>
        private static readonly Dictionary<string, Tunables> Vanilla = new Dictionary<string, Tunables>();

        private static void Postfix(Procreation __instance)
        {
            Apply(__instance, true);
        }

        private static Tunables VanillaFor(Procreation p, string key)
        {
            Tunables values;
            if (!Vanilla.TryGetValue(key, out values))
            {
                values = new Tunables
                {
                    PregnancyDuration = p.m_pregnancyDuration,
                    UpdateInterval = p.m_updateInterval,
                    PregnancyChance = p.m_pregnancyChance,
                    PartnerCheckRange = p.m_partnerCheckRange,
                    TotalCheckRange = p.m_totalCheckRange,
                    MaxCreatures = p.m_maxCreatures,
                };
                Vanilla[key] = values;
            }
            return values;
        }

        /// <param name="log">True from Awake only, so a reapply does not log every animal again.</param>
        internal static void Apply(Procreation p, bool log)
        {
            if (!QuickBreedingPlugin.Active || p == null)
            {
                return;
            }
            string key = Utils.GetPrefabName(p.gameObject);
            if (QuickBreedingPlugin.Animals.IsExcluded(key))
            {
                return;
            }

            Config settings = QuickBreedingPlugin.Settings;
            Tunables vanilla = VanillaFor(p, key);
            p.m_pregnancyDuration = Pick(settings.PregnancyDuration.Value, vanilla.PregnancyDuration);
            p.m_updateInterval = Pick(settings.CheckInterval.Value, vanilla.UpdateInterval);
            p.m_pregnancyChance = Pick(settings.PregnancyChance.Value, vanilla.PregnancyChance);
            p.m_partnerCheckRange = Pick(settings.PartnerCheckRange.Value, vanilla.PartnerCheckRange);
            p.m_totalCheckRange = Pick(settings.TotalCheckRange.Value, vanilla.TotalCheckRange);
            // The animal's own cap wins over the global one.
            int cap = QuickBreedingPlugin.Animals.MaxCreatures(key);
            p.m_maxCreatures = cap > 0 ? cap : settings.MaxCreatures.Value > 0 ? settings.MaxCreatures.Value : vanilla.MaxCreatures;

            // The game schedules its breeding check once, in Awake, with the interval it had then.
            p.CancelInvoke("Procreate");
            p.InvokeRepeating("Procreate", p.m_updateInterval, p.m_updateInterval);

            if (log && settings.DebugLogging.Value)
            {
                QuickBreedingPlugin.Log.LogInfo(string.Format(
                    "breeding settings for {0}: pregnancy {1}s, check every {2}s, chance {3}, " +
                    "partner range {4}, total range {5}, max creatures {6}", key, p.m_pregnancyDuration,
                    p.m_updateInterval, p.m_pregnancyChance, p.m_partnerCheckRange, p.m_totalCheckRange,
                    p.m_maxCreatures));
            }
        }

        /// <summary>
        /// A setting of 0 leaves the vanilla value.
        /// </summary>
        private static float Pick(float setting, float vanilla)
        {
            return setting > 0f ? setting : vanilla;
        }
    }
}
