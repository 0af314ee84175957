using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace QuickBreeding
{
    /// <summary>
    /// Pressing E on a tame adult with its breeding food feeds it toward breeding; a newborn is
    /// handed to BabyGrowth first. Anything else goes on to the game's own Interact.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "Interact")]
    internal static class TameableInteractPatch
    {
        /// <summary>
        /// Feeds so far and the last feed's time, stored on the networked object so other clients
        /// and later loads see them.
        /// </summary>
        private static readonly int FeedsKey = "garledex_qb_feeds".GetStableHashCode();
        private static readonly int LastFeedKey = "garledex_qb_lastFeed".GetStableHashCode();

        // The game keeps these private.
        private static readonly MethodInfo IsPregnant = AccessTools.Method(typeof(Procreation), "IsPregnant");
        private static readonly MethodInfo MakePregnant = AccessTools.Method(typeof(Procreation), "MakePregnant");

        private static bool Prefix(Tameable __instance, Humanoid user, bool hold, bool alt, ref bool __result)
        {
            if (!QuickBreedingPlugin.Active || hold || alt)
            {
                return true;
            }
            Player player = user as Player;
            Growup growup = __instance.GetComponent<Growup>();
            if (growup != null && BabyGrowth.TryFeed(player, user, growup))
            {
                __result = true;
                return false;
            }

            Character animal = __instance.GetComponent<Character>();
            Procreation procreation = __instance.GetComponent<Procreation>();
            string key = Utils.GetPrefabName(__instance.gameObject);
            if (player == null || animal == null || procreation == null || growup != null || !animal.IsTamed() ||
                QuickBreedingPlugin.Animals.IsExcluded(key))
            {
                return true;
            }
            ItemDrop.ItemData food = FindFood(player, __instance.gameObject, key, true);
            ZNetView view = __instance.GetComponent<ZNetView>();
            // Without ownership nothing is written, so the food stays and the game handles the press.
            if (food == null || !Ownership.Claim(view))
            {
                return true;
            }

            string outcome = Feed(player, __instance, procreation, view.GetZDO(), food);
            string name = Localization.instance.Localize(animal.m_name);
            player.Message(MessageHud.MessageType.Center, name + " " + outcome);
            if (QuickBreedingPlugin.Settings.DebugLogging.Value)
            {
                QuickBreedingPlugin.Log.LogInfo("hand-fed " + key + ": " + outcome);
            }
            __result = true;
            return false;
        }

        /// <summary>
        /// The outcome as the centre message tells it after the animal's name. A refusal keeps
        /// the food.
        /// </summary>
        private static string Feed(Player player, Tameable tameable, Procreation procreation, ZDO zdo, ItemDrop.ItemData food)
        {
            if ((bool)IsPregnant.Invoke(procreation, null))
            {
                return "is already pregnant";
            }
            float cooldown = QuickBreedingPlugin.Settings.HandFeedCooldown.Value;
            long last = zdo.GetLong(LastFeedKey);
            double wait = cooldown - (ZNet.instance.GetTime() - new DateTime(last)).TotalSeconds;
            if (cooldown > 0f && last != 0 && wait > 0)
            {
                return "can be fed again in " + FormatSeconds(wait);
            }
            int count = CountNearby(procreation);
            if (count >= procreation.m_maxCreatures)
            {
                return "has too many of its kind nearby (" + count + " of " + procreation.m_maxCreatures + ")";
            }
            int required = QuickBreedingPlugin.Settings.RequiredLovePoints.Value;
            int feeds = zdo.GetInt(FeedsKey);
            // A partner matters only once this feed makes it ready.
            Procreation partner = feeds + 1 >= required ? FindPartner(procreation, required) : null;
            if (feeds >= required && partner == null)
            {
                return "is ready, but no ready partner is near";
            }

            player.GetInventory().RemoveItem(food, 1);
            feeds++;
            zdo.Set(FeedsKey, feeds);
            zdo.Set(LastFeedKey, ZNet.instance.GetTime().Ticks);
            TameableAccess.ResetFeedingTimer(tameable);
            if (feeds < required)
            {
                return "fed (" + feeds + " of " + required + ")";
            }
            if (partner == null)
            {
                return "is ready to breed";
            }

            MakePregnant.Invoke(procreation, null);
            zdo.Set(FeedsKey, 0);
            ZNetView partnerView = partner.GetComponent<ZNetView>();
            if (Ownership.Claim(partnerView))
            {
                partnerView.GetZDO().Set(FeedsKey, 0);
            }
            QuickBreedingPlugin.MakeHungryAfterBirth(tameable, partner.GetComponent<Tameable>(), procreation.m_pregnancyDuration);
            return "is pregnant";
        }

        /// <summary>
        /// Its kind and their offspring within the total check range, itself included.
        /// </summary>
        private static int CountNearby(Procreation procreation)
        {
            string kind = Utils.GetPrefabName(procreation.gameObject);
            string offspring = procreation.m_offspring != null ? Utils.GetPrefabName(procreation.m_offspring) : null;
            int count = 0;
            foreach (Character c in Character.GetAllCharacters())
            {
                string name = Utils.GetPrefabName(c.gameObject);
                if ((name == kind || name == offspring) &&
                    Vector3.Distance(c.transform.position, procreation.transform.position) <= procreation.m_totalCheckRange)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// A tame, ready, not pregnant animal of the same prefab within the partner check range.
        /// </summary>
        private static Procreation FindPartner(Procreation procreation, int required)
        {
            string kind = Utils.GetPrefabName(procreation.gameObject);
            foreach (Character c in Character.GetAllCharacters())
            {
                Procreation other = c.GetComponent<Procreation>();
                ZNetView view = c.GetComponent<ZNetView>();
                if (other != null && other != procreation && c.IsTamed() && view != null && view.IsValid() &&
                    Utils.GetPrefabName(c.gameObject) == kind && view.GetZDO().GetInt(FeedsKey) >= required &&
                    !(bool)IsPregnant.Invoke(other, null) &&
                    Vector3.Distance(c.transform.position, procreation.transform.position) <= procreation.m_partnerCheckRange)
                {
                    return other;
                }
            }
            return null;
        }

        /// <summary>
        /// The first item carried that this animal takes: one of its BreedingFoods, or with
        /// BreedingFoodOnly off also one it normally eats. Blank BreedingFoods takes nothing.
        /// </summary>
        internal static ItemDrop.ItemData FindFood(Player player, GameObject animal, string key, bool logCandidates)
        {
            string listed = QuickBreedingPlugin.Animals.BreedingFoods(key);
            if (player == null || string.IsNullOrWhiteSpace(listed))
            {
                return null;
            }
            var foods = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in listed.Split(','))
            {
                foods.Add(name.Trim());
            }
            MonsterAI ai = animal == null ? null : animal.GetComponent<MonsterAI>();
            if (!QuickBreedingPlugin.Settings.BreedingFoodOnly.Value && ai != null)
            {
                foreach (ItemDrop eaten in ai.m_consumeItems)
                {
                    if (eaten != null)
                    {
                        foods.Add(Utils.GetPrefabName(eaten.gameObject));
                    }
                }
            }

            bool log = logCandidates && QuickBreedingPlugin.Settings.DebugLogging.Value;
            ItemDrop.ItemData found = null;
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                string name = item.m_dropPrefab != null ? Utils.GetPrefabName(item.m_dropPrefab) : null;
                bool counts = name != null && foods.Contains(name);
                if (log)
                {
                    QuickBreedingPlugin.Log.LogInfo("food for " + key + ": '" + name + "' " + (counts ? "counts" : "does not count"));
                }
                if (counts && found == null)
                {
                    found = item;
                }
            }
            return found;
        }

        /// <summary>
        /// As a player reads it: "45s", "2m 5s", "1h 3m". Rounded up, so a moment left is not "0s".
        /// </summary>
        internal static string FormatSeconds(double seconds)
        {
            int total = (int)Math.Ceiling(seconds);
            if (total < 60)
            {
                return total + "s";
            }
            if (total < 3600)
            {
                return total / 60 + "m " + total % 60 + "s";
            }
            return total / 3600 + "h " + total % 3600 / 60 + "m";
        }
    }
}
