/*
 * Checks how feeding tame newborns makes them grow faster, with a fresh host start for each test.
 * A newborn with no Tameable gets a NewbornFeeder as its Interactable, while a tame cub is fed
 * through its own Tameable. Each test spawns tame creatures, gives the local player food and
 * interacts, then checks the grow time, the hover text, the last console line and the food left.
 */
using UnityEngine;
using Xunit;

namespace QuickBreeding.Tests
{
    public class NewbornTests
    {
        [Fact]
        public void NewbornWithoutTameableIsFedOnce()
        {
            Host.Start();
            GameObject piggy = Host.Spawn("Boar_piggy");
            Player player = Host.PlayerWith("MushroomYellow", 2);
            Interactable feeder = piggy.GetComponent<Interactable>();

            Assert.IsType<NewbornFeeder>(feeder);
            Assert.Equal("[<color=yellow><b>E</b></color>] Feed to grow faster", piggy.GetComponent<Character>().GetHoverText());
            Assert.True(feeder.Interact(player, false, false));
            // The default reduction halves the 3000 s base time, giving 1500 s, which the hover
            // text shows as 25m 0s.
            Assert.Equal(1500f, piggy.GetComponent<Growup>().m_growTime);
            Assert.Equal("Grows up in 25m 0s", piggy.GetComponent<Character>().GetHoverText());
            // A second feed is refused without using food, so the two mushrooms drop only to one.
            Assert.True(feeder.Interact(player, false, false));
            Assert.Equal("[Center] Boar piggy is already growing faster", Host.LastLine());
            Assert.Equal(1, Host.Count(player, "MushroomYellow"));
        }

        [Fact]
        public void TameableNewbornIsFedThroughTameable()
        {
            Host.Start();
            GameObject cub = Host.Spawn("Wolf_cub");
            Player player = Host.PlayerWith("QB_EnrichedRawMeat", 1);
            Character character = cub.GetComponent<Character>();

            // The Tameable's own status line stays, and the feed prompt is added on the line after
            // it.
            Assert.Equal("Wolf cub ( Tame, Hungry )\n[<color=yellow><b>E</b></color>] Feed to grow faster", character.GetHoverText());
            Assert.True(cub.GetComponent<Tameable>().Interact(player, false, false));
            Assert.Equal(1500f, cub.GetComponent<Growup>().m_growTime);
            Assert.Equal("Wolf cub ( Tame, Hungry )\nGrows up in 25m 0s", character.GetHoverText());
            Assert.Equal(0, Host.Count(player, "QB_EnrichedRawMeat"));
        }

        [Fact]
        public void ReductionZeroPastGrowTimeExcludedAdultAndLiveChange()
        {
            Host.Start("[1 - General]\nExcludedAnimals = Boar\n");
            // Excluding Boar leaves its piggy with no feeder at all.
            Assert.Null(Host.Spawn("Boar_piggy").GetComponent<Interactable>());
            GameObject cub = Host.Spawn("Wolf_cub");
            GameObject late = Host.Spawn("Wolf_cub");
            Player player = Host.PlayerWith("QB_EnrichedRawMeat", 2);
            Growup growup = cub.GetComponent<Growup>();

            QuickBreedingPlugin.Settings.GrowUpFeedReduction.Value = 0f;
            cub.GetComponent<Tameable>().Interact(player, false, false);
            Assert.Equal(3000f, growup.m_growTime);
            QuickBreedingPlugin.Settings.GrowUpFeedReduction.Value = 50f;
            cub.GetComponent<Tameable>().Interact(player, false, false);
            QuickBreedingPlugin.Settings.GrowUpFeedReduction.Value = 20f;
            // 3000 × (1 − 20/100) = 2400, read after the setting changed, so the grow time follows
            // the live reduction rather than the value used at feeding.
            Assert.Equal(2400f, growup.m_growTime);

            // At 3001 s the unfed cub is past its 3000 s base time, so its feed is refused; of the
            // three feeds, only one used an item.
            Time.Advance(3001f);
            late.GetComponent<Tameable>().Interact(player, false, false);
            Assert.Equal("[Center] Wolf cub is already growing up", Host.LastLine());
            Assert.Equal(1, Host.Count(player, "QB_EnrichedRawMeat"));
        }
    }
}
