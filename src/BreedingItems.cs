/*
 * Builds the crafted feed items and binds the per-animal settings once the game's prefabs are
 * available. Register subscribes a one-shot handler. It first binds every known animal that is not
 * excluded, then, if the prep table exists, adds one "Enriched" item for each distinct base food
 * whose animal allows generated feed. Each item is cloned from its base food, costs one base food
 * and one Enricher, yields two, gets a tinted icon, and is stripped of its food stats. Last, the
 * Enricher's description gets a breeding hint.
 */
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace QuickBreeding
{
    /// <summary>
    /// Generated feed items, crafted at the prep table from a base food and an enricher.
    /// </summary>
    internal static class BreedingItems
    {
        /// <summary>
        /// Part of every recipe, and also the Boar's plain breeding food, which is why
        /// DescribeEnricher mentions boars.
        /// </summary>
        private const string Enricher = "MushroomYellow";
        private const string PrepTable = "piece_preptable";
        /// <summary>
        /// One craft turns one base food plus one Enricher into two feed items.
        /// </summary>
        private const int Yield = 2;
        private const int StackSize = 10;

        private static readonly Color EnrichedTint = new Color(1f, 0.85f, 0.2f);
        /// <summary>
        /// Every colour channel moves 40% of the way toward the tint; a red of 0.5 becomes
        /// lerp(0.5, 1, 0.4) = 0.7.
        /// </summary>
        private const float EnrichedTintStrength = 0.4f;

        /// <summary>
        /// Animal to the base food its generated feed item is made from.
        /// </summary>
        private static readonly Dictionary<string, string> BaseFoodByAnimal =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Asksvin", "Vineberry" },
                { "Hen", "Dandelion" },
                { "Lox", "Cloudberry" },
                { "Moose", "Lingonberry" },
                { "Wolf", "RawMeat" },
            };

        // No generated item for these, so they take the game's own food item.
        private static readonly Dictionary<string, string> PlainFoodByAnimal =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Boar", "MushroomYellow" },
            };

        public static void Register()
        {
            // Has to be subscribed before the vanilla prefabs become available, because all
            // binding and item creation happen in the handler.
            PrefabManager.OnVanillaPrefabsAvailable += OnPrefabsAvailable;
        }

        private static void OnPrefabsAvailable()
        {
            // Unsubscribes first, so a later raise of the event never binds or adds items a second
            // time.
            PrefabManager.OnVanillaPrefabsAvailable -= OnPrefabsAvailable;

            // Binding comes before the station check, so per-animal settings exist even when no
            // items can be registered.
            BindKnownAnimals();

            if (PrefabManager.Instance.GetPrefab(PrepTable) == null)
            {
                QuickBreedingPlugin.Log.LogError(
                    "Crafting station '" + PrepTable + "' not found - feed items were not registered.");
                return;
            }

            var added = new HashSet<string>();
            foreach (var entry in BaseFoodByAnimal)
            {
                if (QuickBreedingPlugin.Animals.IsExcluded(entry.Key))
                {
                    continue;
                }
                // A per-animal switch.
                if (!QuickBreedingPlugin.Animals.ShouldGenerateFeed(entry.Key))
                {
                    continue;
                }
                // The set skips base foods already added, so two animals sharing one base food
                // would share a single item.
                if (added.Add(entry.Value))
                {
                    AddEnriched(entry.Value);
                }
            }

            DescribeEnricher();
        }

        private static void BindKnownAnimals()
        {
            // No separate food item exists for these, so the generated setting is meaningless
            // here and would only show a control that does nothing.
            foreach (var entry in PlainFoodByAnimal)
            {
                if (!QuickBreedingPlugin.Animals.IsExcluded(entry.Key))
                {
                    // false: these animals get no GenerateFeedItem entry.
                    QuickBreedingPlugin.Animals.Bind(
                        entry.Key, AnimalDisplayName(entry.Key), entry.Value, false);
                }
            }

            foreach (var entry in BaseFoodByAnimal)
            {
                if (!QuickBreedingPlugin.Animals.IsExcluded(entry.Key))
                {
                    // The default BreedingFoods is the generated item's name, e.g. Wolf gets
                    // QB_EnrichedRawMeat; this is bound even if GenerateFeedItem later stops the
                    // item being made.
                    QuickBreedingPlugin.Animals.Bind(
                        entry.Key, AnimalDisplayName(entry.Key), ItemName(entry.Value), true);
                }
            }
        }

        private static void AddEnriched(string baseFood)
        {
            // Without the base food prefab there is nothing to clone, so no item is made for it.
            if (PrefabManager.Instance.GetPrefab(baseFood) == null)
            {
                QuickBreedingPlugin.Log.LogWarning(
                    "Base food '" + baseFood + "' not found - skipping its feed item.");
                return;
            }

            var config = new ItemConfig
            {
                Name = "Enriched " + DisplayName(baseFood),
                Description = "Animal feed. Hand-feed a pair to encourage breeding.",
                Amount = Yield,
                StackSize = StackSize,
                CraftingStation = PrepTable,
                Requirements = new[]
                {
                    new RequirementConfig { Item = baseFood, Amount = 1 },
                    new RequirementConfig { Item = Enricher, Amount = 1 },
                },
            };

            // A tinted copy of the base food's icon; on failure the copied icon stays.
            Sprite tinted = IconFor(baseFood, EnrichedTint, EnrichedTintStrength);
            if (tinted != null)
            {
                config.Icon = tinted;
            }

            // Cloned from the base food prefab under the ItemName name, which matches the default
            // BreedingFoods bound earlier.
            var item = new CustomItem(ItemName(baseFood), baseFood, config);
            MakeAnimalFeed(item);
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// Makes it feed, not food: turns it into a material and clears the food stats and
        /// consume effect copied from the base food, so the player cannot eat it.
        /// </summary>
        private static void MakeAnimalFeed(CustomItem item)
        {
            ItemDrop.ItemData.SharedData data = item?.ItemDrop?.m_itemData?.m_shared;
            if (data == null)
            {
                return;
            }
            data.m_itemType = ItemDrop.ItemData.ItemType.Material;
            data.m_food = 0f;
            data.m_foodStamina = 0f;
            data.m_foodEitr = 0f;
            data.m_foodBurnTime = 0f;
            data.m_foodRegen = 0f;
            data.m_consumeStatusEffect = null;
        }

        private static void DescribeEnricher()
        {
            ItemDrop.ItemData.SharedData data =
                PrefabManager.Instance.GetPrefab(Enricher)?.GetComponent<ItemDrop>()?.m_itemData?.m_shared;
            if (data == null)
            {
                return;
            }
            string text = Localization.instance?.Localize(data.m_description) ?? string.Empty;
            // Stops once the hint is present, so the text is never added twice; the stored
            // description becomes localized text plus the hint, not the original token.
            if (text.IndexOf("hand-feed", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }
            data.m_description = text + "\n\nHand-feed to a pair of boars to encourage breeding.";
        }

        // Read through a blit, because the icon texture may not be readable.
        private static Sprite Tint(Sprite source, Color tint, float strength)
        {
            if (source == null)
            {
                return null;
            }
            Texture2D srcTex = source.texture;
            Rect r = source.textureRect;
            // Size comes from the sprite's own rect, so an icon packed in an atlas yields only its
            // region, and never less than 1×1.
            int w = Mathf.Max(1, (int)r.width);
            int h = Mathf.Max(1, (int)r.height);

            RenderTexture temp = RenderTexture.GetTemporary(
                srcTex.width, srcTex.height, 0, RenderTextureFormat.ARGB32);
            // The active render texture is saved so the finally block can restore it, and free the
            // temporary one, on success and failure alike.
            RenderTexture prev = RenderTexture.active;
            try
            {
                Graphics.Blit(srcTex, temp);
                RenderTexture.active = temp;
                var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                // Copies the sprite's region of the active render texture to the origin of the new
                // texture.
                tex.ReadPixels(new Rect(r.x, r.y, w, h), 0, 0);
                Color[] pixels = tex.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    Color p = pixels[i];
                    // Alpha is kept as it is, so transparent edges stay transparent.
                    pixels[i] = new Color(
                        Mathf.Lerp(p.r, tint.r, strength),
                        Mathf.Lerp(p.g, tint.g, strength),
                        Mathf.Lerp(p.b, tint.b, strength),
                        p.a);
                }
                tex.SetPixels(pixels);
                tex.Apply();
                // The pivot is centred and pixels-per-unit copied from the source, so the tinted
                // icon shows at the base icon's size.
                return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f),
                    source.pixelsPerUnit);
            }
            catch (Exception ex)
            {
                QuickBreedingPlugin.Log.LogWarning("Could not tint icon, using the original: " + ex.Message);
                return null;
            }
            finally
            {
                RenderTexture.active = prev;
                RenderTexture.ReleaseTemporary(temp);
            }
        }

        private static Sprite IconFor(string prefabName, Color tint, float strength)
        {
            Sprite[] icons = PrefabManager.Instance.GetPrefab(prefabName)?
                .GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_icons;
            // Only the first icon is tinted; with none, null keeps the icon copied from the base
            // food.
            return icons != null && icons.Length > 0 ? Tint(icons[0], tint, strength) : null;
        }

        /// <summary>
        /// Falls back to the prefab name when the token does not resolve, which Localize
        /// returns unchanged.
        /// </summary>
        private static string DisplayName(string prefabName)
        {
            return Localize(PrefabManager.Instance.GetPrefab(prefabName)?
                .GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name) ?? prefabName;
        }

        private static string AnimalDisplayName(string prefabName)
        {
            // Null when there is no localized name, and Bind then uses the prefab name for the
            // section label.
            return Localize(PrefabManager.Instance.GetPrefab(prefabName)?
                .GetComponent<Character>()?.m_name);
        }

        private static string Localize(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            string result = Localization.instance?.Localize(token);
            // A result starting with "$" counts as an unresolved token and gives null.
            return !string.IsNullOrWhiteSpace(result) && !result.StartsWith("$") ? result : null;
        }

        private static string ItemName(string baseFood)
        {
            // Example: "RawMeat" becomes "QB_EnrichedRawMeat".
            return "QB_Enriched" + baseFood;
        }
    }
}
