/*
 * Shortens a newborn's grow time once it has been hand-fed, and adds the interaction and hover
 * text for doing so. The state they share is an int flag in the object's ZDO: MarkFed writes it
 * once it has ownership, and Apply reads it to set m_growTime from a cached base time cut by
 * GrowUpFeedReduction percent. A Harmony postfix on Growup.Start runs Apply and then Attach, which
 * adds a NewbornFeeder when nothing else is interactable. Interacting with it calls TryFeed, which
 * finds food through TameableInteractPatch.FindFood, marks the baby and removes one item. Hover
 * text on both Character and Tameable goes through one Append helper.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace QuickBreeding
{
    /// <summary>
    /// Feeding a newborn shortens its grow-up.
    /// </summary>
    internal static class BabyGrowth
    {
        /// <summary>
        /// ZDO key for the fed flag; any value above 0 counts as fed, and MarkFed only ever writes
        /// 1.
        /// </summary>
        private static readonly int FedKey = "garledex_qb_fastGrow".GetStableHashCode();

        /// <summary>
        /// Each baby's real grow time, taken the first time it is seen so Apply can run
        /// repeatedly without shrinking the newborn further every time. Keyed by prefab:
        /// that is one entry per animal type rather than one per baby.
        /// </summary>
        private static readonly Dictionary<string, float> BaseTime = new Dictionary<string, float>();

        /// <summary>
        /// The first Growup of a prefab to reach here fixes the base time for every later one of
        /// that prefab; Apply calls this before it overwrites m_growTime.
        /// </summary>
        internal static float BaseSeconds(Growup growup)
        {
            string key = Utils.GetPrefabName(growup.gameObject);
            float seconds;
            if (!BaseTime.TryGetValue(key, out seconds))
            {
                seconds = growup.m_growTime;
                BaseTime[key] = seconds;
            }
            return seconds;
        }

        internal static void Apply(Growup growup)
        {
            if (!QuickBreedingPlugin.Active || growup == null)
            {
                return;
            }

            if (IsExcluded(growup))
            {
                return;
            }

            ZNetView view = growup.GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
            {
                return;
            }

            ZDO zdo = view.GetZDO();
            if (zdo == null)
            {
                return;
            }

            // Example: with a 3000 s base and a reduction of 50, a fed baby gets 3000 × (1 − 0.5)
            // = 1500 s. An unfed baby is reset to the full 3000 s.
            float seconds = BaseSeconds(growup);
            if (zdo.GetInt(FedKey) > 0)
            {
                // Clamped to the same 0–99 range as the setting, so the multiplier stays between
                // 0.01 and 1 and the grow time never reaches zero.
                float percent = Mathf.Clamp(QuickBreedingPlugin.Settings.GrowUpFeedReduction.Value,
                                            0f, 99f);
                seconds *= (1f - percent / 100f);
            }

            growup.m_growTime = seconds;
        }

        internal static bool IsExcluded(Growup growup)
        {
            // Checking both names because either side can be the one that is listed.
            AnimalOverrides animals = QuickBreedingPlugin.Animals;
            // Counts as excluded while the plugin's per-animal settings are not yet created, so
            // Apply, Attach, HoverSuffix and TryFeed all do nothing then.
            if (growup == null || animals == null)
            {
                return true;
            }
            if (animals.IsExcluded(Utils.GetPrefabName(growup.gameObject)))
            {
                return true;
            }
            // For a baby with a grown prefab, listing the adult's name excludes the baby too.
            return growup.m_grownPrefab != null && animals.IsExcluded(Utils.GetPrefabName(growup.m_grownPrefab));
        }

        /// <summary>
        /// A reduction of 0 turns off newborn feeding, both the prompt and TryFeed.
        /// </summary>
        internal static bool FeedingEnabled
        {
            get
            {
                return QuickBreedingPlugin.Active
                    && QuickBreedingPlugin.Settings.GrowUpFeedReduction.Value > 0f;
            }
        }

        /// <summary>
        /// Only reads the flag and claims no ownership, so any client can show a baby as fed.
        /// </summary>
        internal static bool IsFed(Growup growup)
        {
            ZNetView view = growup == null ? null : growup.GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
            {
                return false;
            }
            ZDO zdo = view.GetZDO();
            return zdo != null && zdo.GetInt(FedKey) > 0;
        }

        /// <summary>
        /// The flag is written only after Ownership.Claim confirms this client owns the object; if
        /// the claim does not take, this returns false and the baby stays unfed.
        /// </summary>
        private static bool MarkFed(Growup growup)
        {
            ZNetView view = growup == null ? null : growup.GetComponent<ZNetView>();
            if (!Ownership.Claim(view))
            {
                return false;
            }

            ZDO zdo = view.GetZDO();
            if (zdo == null)
            {
                return false;
            }
            zdo.Set(FedKey, 1);
            // Apply runs at once, so m_growTime drops now instead of at the next Start or
            // ReapplyTunables.
            Apply(growup);
            return true;
        }

        /// <summary>
        /// Seconds until this one turns into its grown form, computed from the time since it
        /// spawned. Zero when it has no AI or the time is already up.
        /// </summary>
        internal static double RemainingSeconds(Growup growup)
        {
            BaseAI ai = growup == null ? null : growup.GetComponent<BaseAI>();
            if (ai == null)
            {
                return 0;
            }
            // Example: an m_growTime of 1500 s and 400 s since spawn leave 1100 s. Age is counted
            // from spawn, so shortening m_growTime shortens the remaining time by the same amount.
            double left = growup.m_growTime - ai.GetTimeSinceSpawned().TotalSeconds;
            return left > 0 ? left : 0;
        }

        /// <summary>
        /// Food is matched against the adult prefab when there is one, so a baby takes the same
        /// breeding foods as its grown form.
        /// </summary>
        private static string FoodKey(Growup growup)
        {
            return growup.m_grownPrefab != null ? Utils.GetPrefabName(growup.m_grownPrefab)
                                                : Utils.GetPrefabName(growup.gameObject);
        }

        private static GameObject FoodSource(Growup growup)
        {
            return growup.m_grownPrefab != null ? growup.m_grownPrefab : growup.gameObject;
        }

        /// <summary>
        /// logCandidates is false for hover text, which is built repeatedly, and true only for an
        /// actual feed attempt.
        /// </summary>
        private static ItemDrop.ItemData FoodFor(Player player, Growup growup, bool logCandidates)
        {
            if (player == null || growup == null)
            {
                return null;
            }
            return TameableInteractPatch.FindFood(player, FoodSource(growup), FoodKey(growup), logCandidates);
        }

        internal static string HoverSuffix(Growup growup)
        {
            if (!QuickBreedingPlugin.Active || growup == null || IsExcluded(growup))
            {
                return string.Empty;
            }

            // A fed baby shows its countdown in place of the prompt, whatever the player is
            // carrying.
            if (IsFed(growup))
            {
                double left = RemainingSeconds(growup);
                return left > 0
                    ? "\nGrows up in " + TameableInteractPatch.FormatSeconds(left)
                    : "\nGrowing up";
            }

            // The prompt appears only when the local player carries a matching food, so a baby
            // with nothing usable in the inventory shows nothing extra.
            if (!FeedingEnabled || FoodFor(Player.m_localPlayer, growup, false) == null)
            {
                return string.Empty;
            }
            // Localize replaces $KEY_Use with the key bound to use.
            return Localization.instance.Localize("\n[<color=yellow><b>$KEY_Use</b></color>] Feed to grow faster");
        }

        internal static bool TryFeed(Player player, Humanoid user, Growup growup)
        {
            if (!FeedingEnabled || growup == null || IsExcluded(growup))
            {
                return false;
            }

            Character creature = growup.GetComponent<Character>();
            if (creature == null || player == null || user == null)
            {
                return false;
            }

            // Without food this returns false, and nothing is taken or shown.
            ItemDrop.ItemData food = FoodFor(player, growup, true);
            if (food == null)
            {
                return false;
            }

            string name = Localization.instance.Localize(creature.m_name);
            // The already-fed and already-grown cases return true with a message, so the
            // interaction counts as handled and no food is taken.
            if (IsFed(growup))
            {
                user.Message(MessageHud.MessageType.Center, name + " is already growing faster");
                return true;
            }

            double before = RemainingSeconds(growup);
            if (before <= 0)
            {
                user.Message(MessageHud.MessageType.Center, name + " is already growing up");
                return true;
            }

            // Food is removed only after the flag is written, so a failed ownership claim costs
            // the player nothing.
            if (!MarkFed(growup))
            {
                return false;
            }
            player.GetInventory().RemoveItem(food, 1);

            double after = RemainingSeconds(growup);
            // before and after are both taken from spawn time, so their difference equals the grow
            // time that was cut.
            if (QuickBreedingPlugin.Settings.DebugLogging.Value)
            {
                QuickBreedingPlugin.Log.LogInfo(
                    "fed newborn " + Utils.GetPrefabName(growup.gameObject) + ": grow time " +
                    string.Format("{0:0.#}s -> {1:0.#}s, ", BaseSeconds(growup), growup.m_growTime) +
                    string.Format("remaining {0:0.#}s -> {1:0.#}s", before, after));
            }

            user.Message(MessageHud.MessageType.Center, after > 0
                ? name + " grows up in " + TameableInteractPatch.FormatSeconds(after)
                : name + " is growing up");
            return true;
        }

        internal static void Attach(Growup growup)
        {
            // Exclusion is checked again here because ReapplyTunables also calls Attach, not only
            // Start.
            if (growup == null || !FeedingEnabled || IsExcluded(growup))
            {
                return;
            }
            // Searches the object and its children, inactive ones included, and counts a
            // NewbornFeeder added earlier, so repeated calls never add a second one.
            if (growup.GetComponentInChildren<Interactable>(true) != null)
            {
                return;
            }
            growup.gameObject.AddComponent<NewbornFeeder>();
        }
    }

    /// <summary>
    /// Lets a newborn be fed by interacting with it.
    /// Added only when nothing else is interactable on them, because adding a second
    /// Interactable to anything changes what E means there.
    /// </summary>
    internal class NewbornFeeder : MonoBehaviour, Interactable
    {
        private Growup _growup;

        private void Awake()
        {
            // Cached once; if the Growup is missing, every interaction returns false.
            _growup = GetComponent<Growup>();
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Only a plain press feeds; hold and alternate presses are left unhandled.
            if (hold || alt || _growup == null)
            {
                return false;
            }
            // A user that is not a Player is passed as a null player, which TryFeed rejects.
            return BabyGrowth.TryFeed(user as Player, user, _growup);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // Using an item on the newborn is never handled here; feeding goes through Interact.
            return false;
        }
    }

    [HarmonyPatch(typeof(Growup), "Start")]
    internal static class GrowupStartPatch
    {
        private static void Postfix(Growup __instance)
        {
            // Every newborn passes through here when it starts, including one loaded whose ZDO
            // already carries the fed flag, so its shortened time is restored.
            BabyGrowth.Apply(__instance);
            BabyGrowth.Attach(__instance);
        }
    }

    [HarmonyPatch(typeof(Character), "GetHoverText")]
    internal static class CharacterHoverTextPatch
    {
        private static void Postfix(Character __instance, ref string __result)
        {
            if (!QuickBreedingPlugin.Active)
            {
                return;
            }
            // A tameable baby has its own path, which already says everything this would.
            if (__instance.GetComponent<Tameable>() != null)
            {
                return;
            }
            Append(__instance.GetComponent<Growup>(), ref __result);
        }

        /// <summary>
        /// Shared with the Tameable path.
        /// </summary>
        internal static void Append(Growup growup, ref string __result)
        {
            if (growup == null)
            {
                return;
            }

            string suffix = BabyGrowth.HoverSuffix(growup);
            if (string.IsNullOrEmpty(suffix))
            {
                return;
            }

            // When the base text is empty, the suffix loses its leading newline, so the text does
            // not begin with a blank line.
            if (string.IsNullOrEmpty(__result))
            {
                __result = suffix.TrimStart('\n');
            }
            else
            {
                __result = __result + suffix;
            }
        }
    }

    [HarmonyPatch(typeof(Tameable), "GetHoverText")]
    internal static class TameableHoverTextPatch
    {
        /// <summary>
        /// The path a tameable baby takes, which CharacterHoverTextPatch leaves to this.
        /// </summary>
        private static void Postfix(Tameable __instance, ref string __result)
        {
            if (!QuickBreedingPlugin.Active)
            {
                return;
            }
            // No check for a Tameable is needed here, since this is the Tameable's own hover text.
            CharacterHoverTextPatch.Append(__instance.GetComponent<Growup>(), ref __result);
        }
    }
}
