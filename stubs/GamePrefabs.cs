// Stand-in for the game's content, which cannot be had here: the prefabs the plugin names, built
// as plain inactive objects with blank placeholder icons and display-name tokens. The example and
// the tests both load them.
using UnityEngine;

public static class GamePrefabs
{
    /// <summary>
    /// Food prefab, display name.
    /// </summary>
    private static readonly string[,] Foods =
    {
        { "Vineberry", "Vineberry cluster" }, { "Dandelion", "Dandelion" }, { "Cloudberry", "Cloudberries" },
        { "Lingonberry", "Lingonberries" }, { "RawMeat", "Boar meat" }, { "MushroomYellow", "Yellow mushroom" },
    };

    /// <summary>
    /// Animal, its food, its baby, and whether the baby is tameable.
    /// </summary>
    private static readonly string[,] Animals =
    {
        { "Asksvin", "Vineberry", "Asksvin_hatchling", "" }, { "Hen", "Dandelion", "Chicken", "" },
        { "Lox", "Cloudberry", "Lox_Calf", "" }, { "Moose", "Lingonberry", "Moose_calf", "" },
        { "Wolf", "RawMeat", "Wolf_cub", "tameable" }, { "Boar", "MushroomYellow", "Boar_piggy", "" },
    };

    /// <summary>
    /// A fresh scene holding the game's prefabs in ZNetScene.instance.
    /// </summary>
    public static ZNetScene Load()
    {
        GameObject.ClearScene();
        ZNetScene.instance = new ZNetScene();
        for (int i = 0; i < Foods.GetLength(0); i++)
        {
            ItemDrop.ItemData.SharedData food = Prefab(Foods[i, 0]).AddComponent<ItemDrop>().m_itemData.m_shared;
            food.m_name = Token("item_", Foods[i, 0], Foods[i, 1]);
            food.m_description = Token("item_", Foods[i, 0] + "_description", "Something to eat.");
            food.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            food.m_maxStackSize = 20;
            food.m_food = 10f;
            food.m_foodStamina = 10f;
            food.m_foodEitr = 5f;
            food.m_foodBurnTime = 600f;
            food.m_foodRegen = 1f;
            food.m_consumeStatusEffect = new StatusEffect();
            food.m_icons = new[] { BlankIcon() };
        }
        for (int i = 0; i < Animals.GetLength(0); i++)
        {
            GameObject baby = Creature(Animals[i, 2], Animals[i, 1], Animals[i, 3] != "");
            GameObject adult = Creature(Animals[i, 0], Animals[i, 1], true);
            Growup growup = baby.AddComponent<Growup>();
            growup.m_growTime = 3000f;
            growup.m_grownPrefab = adult;
            adult.AddComponent<Procreation>().m_offspring = baby;
        }
        GameObject table = Prefab("piece_preptable");
        table.AddComponent<Piece>();
        table.AddComponent<CraftingStation>().m_name = Token("piece_", "preptable", "Food preparation table");
        return ZNetScene.instance;
    }

    private static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.SetActive(false);
        ZNetScene.instance.m_prefabs.Add(prefab);
        return prefab;
    }

    private static GameObject Creature(string name, string food, bool tameable)
    {
        GameObject prefab = Prefab(name);
        prefab.AddComponent<ZNetView>();
        prefab.AddComponent<Character>().m_name = Token("enemy_", name, name.Replace('_', ' '));
        prefab.AddComponent<MonsterAI>().m_consumeItems.Add(ZNetScene.instance.GetPrefab(food).GetComponent<ItemDrop>());
        if (tameable)
        {
            prefab.AddComponent<Tameable>();
        }
        return prefab;
    }

    private static string Token(string prefix, string name, string word)
    {
        string key = prefix + name.ToLowerInvariant();
        Localization.instance.AddWord(key, word);
        return "$" + key;
    }

    private static Sprite BlankIcon()
    {
        var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        var pixels = new Color[16];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new Color(0.5f, 0.5f, 0.5f);
        }
        texture.SetPixels(pixels);
        return Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
    }
}
