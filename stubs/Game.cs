// Stand-in for the game's own assembly, which cannot be had here: only the types and members that
// the plugin and its host call, under the game's names, doing the work the plugin's jobs rest on
// and no game logic beyond it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>
    /// The same on every run and machine, unlike string.GetHashCode.
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            // This gives other numbers than the game's hash, which runs even and odd characters
            // through two sums and then combines them, so hashes here do not match the game's.
            int hash = 5381;
            foreach (char c in str)
            {
                hash = hash * 33 ^ c;
            }
            return hash;
        }
    }
}

public static class Utils
{
    /// <summary>
    /// The name without the "(Clone)" that Instantiate adds.
    /// </summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }
}

public static class ZDOVars
{
    public static readonly int s_tameLastFeeding = "TameLastFeeding".GetStableHashCode();
}

public static class ZDOMan
{
    /// <summary>
    /// The ID is fixed in this stub, while the game returns the running session's own ID, so here
    /// every object is owned by the one session.
    /// </summary>
    public static long GetSessionID() => 1;
}

public class ZDO
{
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    private long m_owner;

    public long GetOwner() => m_owner;

    public void SetOwner(long uid) => m_owner = uid;

    public void Set(int hash, int value) => m_values[hash] = value;

    public void Set(int hash, long value) => m_values[hash] = value;

    public int GetInt(int hash, int defaultValue = 0)
    {
        return m_values.TryGetValue(hash, out object value) ? (int)value : defaultValue;
    }

    public long GetLong(int hash, long defaultValue = 0)
    {
        return m_values.TryGetValue(hash, out object value) ? (long)value : defaultValue;
    }
}

public class ZNet
{
    public static ZNet instance { get; } = new ZNet();

    /// <summary>
    /// Network time, read off the one clock.
    /// </summary>
    public DateTime GetTime() => new DateTime(2026, 1, 1).AddSeconds(Time.time);
}

/// <summary>
/// Whoever spawns an object owns it, as in the game.
/// </summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
        ClaimOwnership();
    }

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    public bool IsOwner() => m_zdo.GetOwner() == ZDOMan.GetSessionID();

    public void ClaimOwnership() => m_zdo.SetOwner(ZDOMan.GetSessionID());
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public class Localization
{
    public static Localization instance { get; } = new Localization();
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string> { { "KEY_Use", "E" } };

    public void AddWord(string key, string value) => m_words[key] = value;

    /// <summary>
    /// Replaces each $token it knows and leaves the others as they are.
    /// </summary>
    public string Localize(string text)
        => Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);

    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class StatusEffect
{
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public enum ItemType
        {
            Material = 1,
            Consumable = 2,
        }

        /// <summary>
        /// Items of one kind share their SharedData, as in the game.
        /// </summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_consumeStatusEffect;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// <summary>
    /// This always appends a new stack, with no merging into existing stacks and no size or space
    /// check, unlike the game's inventory.
    /// </summary>
    public void AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = amount;
        item.m_dropPrefab = prefab;
        m_inventory.Add(item);
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        return true;
    }
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    private bool m_tamed;

    public static List<Character> GetAllCharacters() => FindObjectsOfType<Character>().ToList();

    public bool IsTamed() => m_tamed;

    public void SetTamed(bool tamed) => m_tamed = tamed;

    /// <summary>
    /// A tame creature shows its Tameable's text; others show none.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        Tameable tameable = GetComponent<Tameable>();
        return tameable != null && IsTamed() ? tameable.GetHoverText() : "";
    }

    /// <summary>
    /// This prints to the console here, while the game's Character ignores messages and only Player
    /// shows them on the HUD.
    /// </summary>
    public virtual void Message(MessageHud.MessageType type, string msg) => Console.WriteLine("[" + type + "] " + msg);
}

public class Humanoid : Character
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class BaseAI : MonoBehaviour
{
    private static readonly int s_spawnTime = "spawntime".GetStableHashCode();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview.GetZDO().GetLong(s_spawnTime) == 0)
        {
            m_nview.GetZDO().Set(s_spawnTime, ZNet.instance.GetTime().Ticks);
        }
    }

    public TimeSpan GetTimeSinceSpawned() => ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong(s_spawnTime));
}

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
}

/// <summary>
/// Growing up itself is not the plugin's, and is left out.
/// </summary>
public class Growup : MonoBehaviour
{
    public float m_growTime = 60f;
    public GameObject m_grownPrefab;

    /// <summary>
    /// Start does nothing in this stub, while the game's Growup starts its repeating grow-up check
    /// here, which swaps the young for m_grownPrefab after m_growTime.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class Tameable : MonoBehaviour, Interactable
{
    public float m_fedDuration = 30f;
    private Character m_character;
    private ZNetView m_nview;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    public bool IsHungry()
    {
        DateTime fed = new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_tameLastFeeding));
        return (ZNet.instance.GetTime() - fed).TotalSeconds > m_fedDuration;
    }

    private void ResetFeedingTimer() => m_nview.GetZDO().Set(ZDOVars.s_tameLastFeeding, ZNet.instance.GetTime().Ticks);

    /// <summary>
    /// The game's own press on a tame creature pets it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (!m_character.IsTamed())
        {
            return false;
        }
        user.Message(MessageHud.MessageType.Center, Localization.instance.Localize(m_character.m_name) + " likes being petted");
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string name = Localization.instance.Localize(m_character.m_name);
        return name + (IsHungry() ? " ( Tame, Hungry )" : " ( Tame, Happy )");
    }
}

public class Procreation : MonoBehaviour
{
    private static readonly int s_pregnant = "pregnant".GetStableHashCode();
    public float m_updateInterval = 10f;
    public float m_totalCheckRange = 10f;
    public int m_maxCreatures = 4;
    public float m_partnerCheckRange = 3f;
    public float m_pregnancyChance = 0.5f;
    public float m_pregnancyDuration = 10f;
    public GameObject m_offspring;
    private ZNetView m_nview;
    private Character m_character;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
        InvokeRepeating("Procreate", m_updateInterval, m_updateInterval);
    }

    /// <summary>
    /// The repeating check births a due pregnancy. The game's progress toward conceiving from
    /// food eaten off the ground is not the plugin's, and is left out.
    /// </summary>
    private void Procreate()
    {
        if (!m_nview.IsOwner() || !IsPregnant() || !IsDue())
        {
            return;
        }
        ResetPregnancy();
        Instantiate(m_offspring, transform.position).GetComponent<Character>().SetTamed(m_character.IsTamed());
    }

    private bool IsDue()
    {
        DateTime conceived = new DateTime(m_nview.GetZDO().GetLong(s_pregnant));
        return (ZNet.instance.GetTime() - conceived).TotalSeconds > m_pregnancyDuration;
    }

    private bool IsPregnant() => m_nview.GetZDO().GetLong(s_pregnant) != 0;

    private void MakePregnant() => m_nview.GetZDO().Set(s_pregnant, ZNet.instance.GetTime().Ticks);

    private void ResetPregnancy() => m_nview.GetZDO().Set(s_pregnant, 0L);
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}
