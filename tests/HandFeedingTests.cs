/*
 * Drives hand feeding through Tameable.Interact with a player holding a food stack, then reads the
 * last centred message and the stack left. One test feeds a pair to readiness, pregnancy and
 * birth. Another has a feed refused and the food kept for a cooldown, a missing partner, a
 * pregnancy and a full area. The last checks which foods count and that the game's own interact
 * returns when the mod is off.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace QuickBreeding.Tests
{
    public class HandFeedingTests
    {
        [Fact]
        public void FeedingATamePairBreedsIt()
        {
            // Two feeds make a wolf ready, a zero cooldown lets them come back to back, and the 1s
            // check interval is what the birth timing below depends on.
            Host.Start("[2 - Breeding]\nFeedsRequired = 2\nHandFeedCooldown = 0\nCheckInterval = 1\n");
            GameObject a = Host.Spawn("Wolf");
            GameObject b = Host.Spawn("Wolf", 5f);
            // Another client owns this one until it is fed.
            a.GetComponent<ZNetView>().GetZDO().SetOwner(2);
            Player player = Host.PlayerWith("QB_EnrichedRawMeat", 4);

            Assert.True(a.GetComponent<Tameable>().Interact(player, false, false));
            Assert.Equal("[Center] Wolf fed (1 of 2)", Host.LastLine());
            // The first feed is expected to move ownership to this client, so the animal's state
            // can be written here.
            Assert.True(a.GetComponent<ZNetView>().IsOwner());
            a.GetComponent<Tameable>().Interact(player, false, false);
            Assert.Equal("[Center] Wolf is ready to breed", Host.LastLine());
            b.GetComponent<Tameable>().Interact(player, false, false);
            b.GetComponent<Tameable>().Interact(player, false, false);
            Assert.Equal("[Center] Wolf is pregnant", Host.LastLine());
            // Four items, two for each wolf, all eaten.
            Assert.Equal(0, Host.Count(player, "QB_EnrichedRawMeat"));
            Assert.False(a.GetComponent<Tameable>().IsHungry());

            // Born at the first check past the 2s pregnancy, as the check runs every second.
            Time.Advance(3.5f);
            // FindObjectsOfType skips the inactive prefabs, so this counts only spawned babies:
            // one pregnancy gives one baby, not one per parent.
            Assert.Single(Object.FindObjectsOfType<Growup>());
            // Giving birth is expected to make both parents hungry again.
            Assert.True(a.GetComponent<Tameable>().IsHungry());
            Assert.True(b.GetComponent<Tameable>().IsHungry());
        }

        [Fact]
        public void CooldownCapPregnancyAndNoPartnerKeepTheFood()
        {
            // With FeedsRequired left unset, one feed makes a wolf ready; the 20 range takes in
            // the wolf spawned at 15 below.
            Host.Start("[3 - Ranges]\nTotalCheckRange = 20\n");
            GameObject wolf = Host.Spawn("Wolf");
            Player player = Host.PlayerWith("QB_EnrichedRawMeat", 5);
            Tameable tameable = wolf.GetComponent<Tameable>();
            tameable.Interact(player, false, false);
            Assert.Equal("[Center] Wolf is ready to breed", Host.LastLine());

            tameable.Interact(player, false, false);
            Assert.Equal("[Center] Wolf can be fed again in 1m 0s", Host.LastLine());
            // The default cooldown shows as 1m 0s, so 61s passes it.
            Time.Advance(61f);
            tameable.Interact(player, false, false);
            Assert.Equal("[Center] Wolf is ready, but no ready partner is near", Host.LastLine());
            // MakePregnant is private, so reflection makes the wolf pregnant without a partner.
            AccessTools.Method(typeof(Procreation), "MakePregnant").Invoke(wolf.GetComponent<Procreation>(), null);
            tameable.Interact(player, false, false);
            Assert.Equal("[Center] Wolf is already pregnant", Host.LastLine());
            QuickBreedingPlugin.Settings.MaxCreatures.Value = 2;
            Host.Spawn("Wolf", 15f).GetComponent<Tameable>().Interact(player, false, false);
            // The two wolves inside the 20 range meet the cap of 2.
            Assert.Equal("[Center] Wolf has too many of its kind nearby (2 of 2)", Host.LastLine());
            // Only the first feed ate anything (5 to 4); each refusal kept the food.
            Assert.Equal(4, Host.Count(player, "QB_EnrichedRawMeat"));
        }

        [Fact]
        public void WhichFoodsCountAndEnableModOffLeavesTheGamesInteract()
        {
            QuickBreedingPlugin plugin = Host.Start("[2 - Breeding]\nFeedsRequired = 5\n");
            Tameable wolf = Host.Spawn("Wolf").GetComponent<Tameable>();
            Player player = Host.PlayerWith("RawMeat", 3);
            const string petted = "[Center] Wolf likes being petted";

            wolf.Interact(player, false, false);
            // With BreedingFoodOnly on, raw meat is not counted and the game's own interact runs.
            Assert.Equal(petted, Host.LastLine());
            // Turned off, the wolf's own consume item, raw meat, counts as a feed.
            QuickBreedingPlugin.Settings.BreedingFoodOnly.Value = false;
            wolf.Interact(player, false, false);
            Assert.Equal("[Center] Wolf fed (1 of 5)", Host.LastLine());

            // No cooldown, so the feeds below are not refused for waiting.
            QuickBreedingPlugin.Settings.HandFeedCooldown.Value = 0f;
            var foods = plugin.Config.Bind("5 - Animal: Wolf", "BreedingFoods", "", "");
            // A BreedingFoods entry holding only a space is expected to stop raw meat counting
            // even with BreedingFoodOnly off.
            foods.Value = " ";
            wolf.Interact(player, false, false);
            Assert.Equal(petted, Host.LastLine());
            foods.Value = "rawmeat";
            QuickBreedingPlugin.Settings.BreedingFoodOnly.Value = true;
            QuickBreedingPlugin.Settings.EnableMod.Value = false;
            wolf.Interact(player, false, false);
            Assert.Equal(petted, Host.LastLine());
            // Three were given and only the feed at the second interact ate one.
            Assert.Equal(2, Host.Count(player, "RawMeat"));
        }
    }
}
