/*
 * Checks that the breeding settings reach each spawned animal's Procreation component. They are
 * set from the config text at start, follow an entry changed while the animal lives, and follow a
 * server sync. The second test covers which source wins: the animal's own entry, zero, an excluded
 * animal, or the mod turned off.
 */
using Jotunn.Managers;
using Xunit;

namespace QuickBreeding.Tests
{
    public class BreedingSettingsTests
    {
        [Fact]
        public void SettingsReachAnimalsSpawnedChangedLiveAndSynced()
        {
            // The config text sets only the range section's cap, so the 2s pregnancy and 10 range
            // asserted next come from entries it leaves unset.
            QuickBreedingPlugin plugin = Host.Start("[3 - Ranges]\nMaxCreatures = 6\n");
            Procreation wolf = Host.Spawn("Wolf").GetComponent<Procreation>();
            Assert.Equal(2f, wolf.m_pregnancyDuration);
            Assert.Equal(10f, wolf.m_partnerCheckRange);
            Assert.Equal(6, wolf.m_maxCreatures);

            QuickBreedingPlugin.Settings.PregnancyDuration.Value = 30f;
            Assert.Equal(30f, wolf.m_pregnancyDuration);

            // ApplyServerValues writes only entries tagged admin-only, so these asserts expect
            // both entries to carry that tag; BreedChance is expected to land in
            // m_pregnancyChance.
            SynchronizationManager.ApplyServerValues(plugin.Config, ("3 - Ranges", "PartnerCheckRange", 25f), ("2 - Breeding", "BreedChance", 0.9f));
            Assert.Equal(25f, wolf.m_partnerCheckRange);
            Assert.Equal(0.9f, wolf.m_pregnancyChance);
        }

        [Fact]
        public void ZeroRestoresVanillaTheAnimalsCapWinsExcludedAndOffAreLeftAlone()
        {
            Host.Start("[5 - Animal: Wolf]\nMaxCreatures = 3\n[3 - Ranges]\nMaxCreatures = 6\n[1 - General]\nExcludedAnimals = Boar\n");
            Procreation wolf = Host.Spawn("Wolf").GetComponent<Procreation>();
            Procreation boar = Host.Spawn("Boar").GetComponent<Procreation>();

            // The wolf's own section says 3 and the range section says 6, so the animal's entry is
            // expected to win.
            Assert.Equal(3, wolf.m_maxCreatures);
            QuickBreedingPlugin.Settings.PregnancyDuration.Value = 0f;
            // Zero is expected to give back the prefab's own pregnancy time, here 10.
            Assert.Equal(10f, wolf.m_pregnancyDuration);
            Assert.Equal(3f, boar.m_partnerCheckRange);
            QuickBreedingPlugin.Settings.EnableMod.Value = false;
            // With EnableMod off, a newly spawned hen keeps the same 3 range as the excluded boar.
            Assert.Equal(3f, Host.Spawn("Hen").GetComponent<Procreation>().m_partnerCheckRange);
        }
    }
}
