/*
 * Each test starts the plugin through Host.Start with optional config text, then checks the config
 * file it writes, the custom items it registers and the messages it logs. The third test changes a
 * private static food map by reflection and puts it back in a finally block, because static state
 * would otherwise carry into later tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Jotunn.Entities;
using Jotunn.Managers;
using Xunit;

namespace QuickBreeding.Tests
{
    public class SettingsAndItemsTests
    {
        [Fact]
        public void SettingsFileIsWrittenKeepsItsValuesAndExcludes()
        {
            // The excluded names use mixed case ("Hen", "wolf"), and the file assertions show that
            // neither gets an animal section.
            QuickBreedingPlugin plugin = Host.Start("[2 - Breeding]\nFeedsRequired = 3\n[1 - General]\nExcludedAnimals = Hen, wolf\n");

            Assert.Equal(3, QuickBreedingPlugin.Settings.RequiredLovePoints.Value);
            string file = File.ReadAllText(plugin.Config.ConfigFilePath);
            Assert.Contains("[2 - Breeding]", file);
            Assert.Contains("## Seconds before an animal can be hand-fed into breeding again. 0 = no cooldown.\nHandFeedCooldown = 60", file);
            Assert.Contains("FeedsRequired = 3", file);
            Assert.Contains("[5 - Animal: Boar]", file);
            Assert.DoesNotContain("Animal: Wolf", file);
            Assert.DoesNotContain("Animal: Hen", file);
            Assert.Null(PrefabManager.Instance.GetPrefab("QB_EnrichedRawMeat"));
        }

        [Fact]
        public void FeedItemIsTintedFeedCraftedAtThePrepTable()
        {
            Host.Start();

            // Single throws if the feed item was registered more than once or not at all, so this
            // also checks there is exactly one.
            CustomItem item = ItemManager.Instance.Items.Single(i => i.ItemPrefab.name == "QB_EnrichedRawMeat");
            ItemDrop.ItemData.SharedData feed = item.ItemDrop.m_itemData.m_shared;
            Assert.Equal("Enriched Boar meat", feed.m_name);
            Assert.Equal(10, feed.m_maxStackSize);
            Assert.Equal(ItemDrop.ItemData.ItemType.Material, feed.m_itemType);
            Assert.Equal(0f, feed.m_food);
            Assert.Null(feed.m_consumeStatusEffect);
            // The base food keeps its own data.
            Assert.Equal(10f, ZNetScene.instance.GetPrefab("RawMeat").GetComponent<ItemDrop>().m_itemData.m_shared.m_food);
            // The blank grey 0.5 moves 40% toward the tint.
            UnityEngine.Color pixel = feed.m_icons[0].texture.GetPixels()[0];
            // These values are 0.5 + 0.4 × (tint − 0.5) for tint channels of 1.0 and 0.2.
            Assert.Equal(0.7f, pixel.r, 3);
            Assert.Equal(0.38f, pixel.b, 3);
            Assert.Equal("$piece_preptable", item.Recipe.m_craftingStation.m_name);
            Assert.Equal(2, item.Recipe.m_amount);
            // Assert.Equal compares the sequences element by element, so the order of the
            // ingredients is checked as well.
            Assert.Equal(new[] { "RawMeat", "MushroomYellow" }, item.Recipe.m_resources.Select(r => r.m_resItem.gameObject.name));

            // Registering and then raising the vanilla-prefabs event adds a breeding hint to the
            // enricher's existing description, separated by a blank line.
            BreedingItems.Register();
            PrefabManager.RaiseVanillaPrefabsAvailable();
            string enricher = ZNetScene.instance.GetPrefab("MushroomYellow").GetComponent<ItemDrop>().m_itemData.m_shared.m_description;
            Assert.Equal("Something to eat.\n\nHand-feed to a pair of boars to encourage breeding.", enricher);
        }

        [Fact]
        public void OneItemForASharedFoodNoneWhenOffOrMissing()
        {
            // The map is private and static, so reflection is the way to add Fox as a second
            // animal that shares RawMeat with Boar.
            var baseFoods = (Dictionary<string, string>)typeof(BreedingItems)
                .GetField("BaseFoodByAnimal", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            baseFoods["Fox"] = "RawMeat";
            try
            {
                Host.Start("[5 - Animal: Lox]\nGenerateFeedItem = false\n", "Vineberry");
            }
            finally
            {
                // Removing the entry inside finally keeps Fox out of the shared map even if
                // startup throws.
                baseFoods.Remove("Fox");
            }

            // The shared RawMeat gives one item, not two, Lox's item is turned off, and the
            // missing Vineberry adds nothing.
            Assert.Equal(new[] { "QB_EnrichedDandelion", "QB_EnrichedLingonberry", "QB_EnrichedRawMeat" },
                ItemManager.Instance.Items.Select(i => i.ItemPrefab.name));
            Assert.Contains("[Warning:Quick Breeding] Base food 'Vineberry' not found - skipping its feed item.", Host.Output.ToString());
        }
    }
}
