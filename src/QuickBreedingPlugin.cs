/*
 * Loads the plugin. In Awake it fills the static handles (instance, log, settings, per-animal
 * overrides) that the rest of the code reads, schedules feed-item registration, applies the
 * Harmony patches, and makes every later local or synced setting change reapply to the creatures
 * already present. It also runs a delayed coroutine that makes two tameables hungry again.
 */
using System;
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace QuickBreeding
{
    /// <summary>
    /// Entry point: binds the settings, registers the feed items and applies the patches.
    /// </summary>
    [BepInPlugin(Guid, "Quick Breeding", "1.8.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Minor)]
    public class QuickBreedingPlugin : BaseUnityPlugin
    {
        public const string Guid = "garledex.quickbreeding";

        internal static ManualLogSource Log;
        internal static Config Settings;
        internal static QuickBreedingPlugin Instance;
        internal static AnimalOverrides Animals;

        private void Awake()
        {
            Instance = this;
            Log = base.Logger;
            // Settings and Animals are built before the patches are applied or any change handler
            // is subscribed.
            Settings = new Config(Config);
            Animals = new AnimalOverrides(Config);

            BreedingItems.Register();

            // Applies every [HarmonyPatch] class in this assembly.
            new Harmony(Guid).PatchAll();

            Config.SettingChanged += (_, __) => ReapplyTunables();
            SynchronizationManager.OnConfigurationSynchronized += (_, __) => ReapplyTunables();
        }

        /// <summary>
        /// Push re-read settings into the creatures already in the scene. Needed because the
        /// config is synced from the server after they were created.
        /// </summary>
        internal static void ReapplyTunables()
        {
            if (!Active)
            {
                return;
            }
            // FindObjectsOfType returns only active objects in loaded scenes, so this reaches only
            // creatures present right now.
            foreach (Procreation p in UnityEngine.Object.FindObjectsOfType<Procreation>())
            {
                ProcreationAwakePatch.Apply(p, false);
            }
            foreach (Growup g in UnityEngine.Object.FindObjectsOfType<Growup>())
            {
                // The hand-feed affordance depends on a setting too.
                BabyGrowth.Apply(g);
                BabyGrowth.Attach(g);
            }
        }

        internal static bool Active
        {
            // False until Awake has created Settings, so every path guarded by it does nothing
            // before then.
            get { return Settings != null && Settings.EnableMod.Value; }
        }

        internal static void MakeHungryAfterBirth(Tameable a, Tameable b, float delay)
        {
            if (Instance != null)
            {
                // The coroutine runs on the plugin's own MonoBehaviour; with no instance, nothing
                // happens.
                Instance.StartCoroutine(HungerRoutine(a, b, delay));
            }
        }

        private static IEnumerator HungerRoutine(Tameable a, Tameable b, float delay)
        {
            // WaitForSeconds counts scaled game time, and both tameables are made hungry together
            // once it ends.
            yield return new WaitForSeconds(delay);
            TameableAccess.MakeHungry(a);
            TameableAccess.MakeHungry(b);
        }
    }
}
