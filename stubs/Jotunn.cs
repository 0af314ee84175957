// Stand-in for Jotunn, the modding library, which cannot be had here: only the members that the
// plugin and its host call.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

/// <summary>
/// IsAdminOnly entries take the server's values on a sync.
/// </summary>
public class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        ClientMustHaveMod = 1,
    }

    public enum VersionStrictness
    {
        Minor = 2,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; } = 1;
        public int StackSize { get; set; } = 1;
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
        public Sprite Icon { get; set; }
    }
}

namespace Jotunn.Entities
{
    /// <summary>
    /// A copy of its base prefab carrying the config's name, description, stack size and icon,
    /// and the recipe that crafts it.
    /// </summary>
    public class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            Managers.PrefabManager prefabs = Managers.PrefabManager.Instance;
            ItemPrefab = UnityEngine.Object.Copy(prefabs.GetPrefab(basePrefabName), name);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = ItemDrop.m_itemData.m_shared;
            shared.m_name = itemConfig.Name;
            shared.m_description = itemConfig.Description;
            shared.m_maxStackSize = itemConfig.StackSize;
            if (itemConfig.Icon != null)
            {
                shared.m_icons = new[] { itemConfig.Icon };
            }
            Recipe = new Recipe
            {
                m_item = ItemDrop,
                m_amount = itemConfig.Amount,
                m_craftingStation = prefabs.GetPrefab(itemConfig.CraftingStation)?.GetComponent<CraftingStation>(),
                m_resources = itemConfig.Requirements.Select(r => new Piece.Requirement
                {
                    m_resItem = prefabs.GetPrefab(r.Item)?.GetComponent<ItemDrop>(),
                    m_amount = r.Amount,
                }).ToArray(),
            };
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public Recipe Recipe { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>
        /// The host's word that the game's prefabs are loaded.
        /// </summary>
        public static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        /// <summary>
        /// Registered items first, then the game's own prefabs.
        /// </summary>
        public GameObject GetPrefab(string name)
        {
            return ItemManager.Instance.Items.Find(i => i.ItemPrefab.name == name)?.ItemPrefab ??
                   ZNetScene.instance?.GetPrefab(name);
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public List<CustomItem> Items { get; } = new List<CustomItem>();

        public bool AddItem(CustomItem customItem)
        {
            Items.Add(customItem);
            return true;
        }
    }

    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
    }

    public class SynchronizationManager
    {
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        /// <summary>
        /// The host's part of a sync: the server's values go into the admin-only entries, the way
        /// a load would, then the event is raised.
        /// </summary>
        public static void ApplyServerValues(ConfigFile config, params (string section, string key, object value)[] values)
        {
            foreach (var (section, key, value) in values)
            {
                ConfigEntryBase entry = config.Find(section, key);
                if (entry != null && entry.Description.Tags.OfType<ConfigurationManagerAttributes>().Any(a
                    => a.IsAdminOnly == true))
                {
                    entry.SetSilently(value);
                }
            }
            OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs());
        }
    }
}
