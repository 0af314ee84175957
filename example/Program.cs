using System;
using Jotunn.Managers;
using QuickBreeding;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's part, on the stand-ins: loads the game's prefabs, starts the plugin as BepInEx
    /// does, says the prefabs are ready, then spawns a tame pair and a newborn.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ZNetScene scene = GamePrefabs.Load();
            var plugin = new GameObject("BepInEx_Manager").AddComponent<QuickBreedingPlugin>();
            PrefabManager.RaiseVanillaPrefabsAvailable();

            Console.WriteLine("Settings: " + plugin.Config.ConfigFilePath);
            foreach (var item in ItemManager.Instance.Items)
            {
                Console.WriteLine("Feed item: " + item.ItemPrefab.name + " (" + item.ItemDrop.m_itemData.m_shared.m_name + ")");
            }

            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer.GetInventory().AddItem(PrefabManager.Instance.GetPrefab("QB_EnrichedRawMeat"), 2);
            Player.m_localPlayer.GetInventory().AddItem(scene.GetPrefab("MushroomYellow"), 1);
            foreach (string name in new[] { "Wolf", "Wolf", "Wolf_cub", "Boar_piggy" })
            {
                GameObject creature = UnityEngine.Object.Instantiate(scene.GetPrefab(name), new Vector3(0f, 0f, 0f));
                creature.GetComponent<Character>().SetTamed(true);
                Console.WriteLine(creature.name + ": " + creature.GetComponent<Character>().GetHoverText());
            }
        }
    }
}
