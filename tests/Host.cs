using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

// The plugin, the game and the engine's scene are all static, as in the game itself.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickBreeding.Tests
{
    /// <summary>
    /// The host's part, as the example does it, from a fresh scene and settings file each time.
    /// </summary>
    internal static class Host
    {
        internal static StringWriter Output;

        internal static QuickBreedingPlugin Start(string config = "", params string[] missingPrefabs)
        {
            // Each start patches again, so the last start's patches go first.
            new Harmony(QuickBreedingPlugin.Guid).UnpatchAll(QuickBreedingPlugin.Guid);
            string path = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", QuickBreedingPlugin.Guid + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, config);
            ItemManager.Instance.Items.Clear();
            GamePrefabs.Load().m_prefabs.RemoveAll(p => missingPrefabs.Contains(p.name));
            Output = new StringWriter();
            Console.SetOut(Output);
            var plugin = new GameObject("BepInEx_Manager").AddComponent<QuickBreedingPlugin>();
            PrefabManager.RaiseVanillaPrefabsAvailable();
            return plugin;
        }

        internal static GameObject Spawn(string prefab, float x = 0f)
        {
            GameObject creature = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(x, 0f, 0f));
            creature.GetComponent<Character>().SetTamed(true);
            return creature;
        }

        internal static Player PlayerWith(string item, int amount)
        {
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer.GetInventory().AddItem(PrefabManager.Instance.GetPrefab(item), amount);
            return Player.m_localPlayer;
        }

        internal static int Count(Player player, string item)
        {
            return player.GetInventory().GetAllItems().Where(i => i.m_dropPrefab.name == item).Sum(i => i.m_stack);
        }

        internal static string LastLine()
        {
            return Output.ToString().TrimEnd().Split('\n').Last();
        }
    }
}
