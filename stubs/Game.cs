// Stand-in for the game's own classes, which can't be had here: the item database and recipes,
// the players with their bag, stamina and fishing skill, a plain world, the input layer, the HUD,
// and the game's start (Game.Start). Methods that the plug-in's Harmony patches target are kept
// from being inlined.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

/// <summary>
/// The item prefabs and recipes. Awake makes it the instance.
/// </summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private readonly Dictionary<string, GameObject> m_itemByName = new Dictionary<string, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        UpdateRegisters();
    }

    /// <summary>
    /// Refreshes the lookup by name after m_items changed.
    /// </summary>
    public void UpdateRegisters()
    {
        m_itemByName.Clear();
        foreach (GameObject item in m_items) m_itemByName[item.name] = item;
    }

    public GameObject GetItemPrefab(string name)
    {
        GameObject item;
        return m_itemByName.TryGetValue(name, out item) ? item : null;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

/// <summary>
/// Sits on each item prefab. In a bag, an ItemData is one slot and m_stack its count.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack;

        public enum ItemType { None, Material, Consumable, Tool, Trophy, Fish }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
        }
    }
}

public class Humanoid : MonoBehaviour
{
    /// <summary>
    /// The item held in the right hand, or null.
    /// </summary>
    public ItemDrop.ItemData RightItem;

    /// <summary>
    /// True when an attack with the item in the right hand starts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack()
    {
        Attack attack = new Attack();
        attack.m_character = this;
        return attack.Start();
    }
}

public class Attack
{
    public Humanoid m_character;

    /// <summary>
    /// An attack starts with any item in hand; the stand-in's items take no ammo.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start()
    {
        return m_character.RightItem != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveAmmo()
    {
        return m_character != null;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public float m_health = 100f;
    public float m_stamina = 100f;
    private readonly Inventory m_inventory = new Inventory(4);
    private readonly Dictionary<Skills.SkillType, float> m_skillLevels = new Dictionary<Skills.SkillType, float>();

    public bool IsDead()
    {
        return m_health <= 0f;
    }

    public bool HaveStamina(float amount)
    {
        return m_stamina >= amount;
    }

    public void UseStamina(float amount)
    {
        m_stamina = Mathf.Clamp(m_stamina - amount, 0f, 100f);
    }

    /// <summary>
    /// The skill's level, 0 to 100, as a factor from 0 to 1.
    /// </summary>
    public float GetSkillFactor(Skills.SkillType skill)
    {
        float level;
        m_skillLevels.TryGetValue(skill, out level);
        return level / 100f;
    }

    /// <summary>
    /// Use raises the level by the value given, up to 100.
    /// </summary>
    public void RaiseSkill(Skills.SkillType skill, float value)
    {
        m_skillLevels[skill] = Mathf.Clamp(GetSkillFactor(skill) * 100f + value, 0f, 100f);
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public Vector3 GetLookDir()
    {
        return transform.forward;
    }

    /// <summary>
    /// True where water covers the ground and stands above the player's feet.
    /// </summary>
    public bool InWater()
    {
        WaterVolume volume = null;
        float level = Floating.GetWaterLevel(transform.position, ref volume);
        return volume != null && level > transform.position.y;
    }

    /// <summary>
    /// Fills the list with the enabled recipes of ObjectDB.instance, in its order.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available.Clear();
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            if (recipe.m_enabled) available.Add(recipe);
    }
}

public class Skills
{
    public enum SkillType { None, Fishing }
}

/// <summary>
/// A bag with a fixed number of slots. Items stack by prefab, without limit.
/// </summary>
public class Inventory
{
    private readonly int m_slots;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(int slots)
    {
        m_slots = slots;
    }

    public bool CanAddItem(GameObject prefab, int amount)
    {
        return amount > 0 && (Slot(prefab) != null || m_inventory.Count < m_slots);
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        if (!CanAddItem(prefab, amount)) return false;
        ItemDrop.ItemData slot = Slot(prefab);
        if (slot == null)
        {
            slot = new ItemDrop.ItemData();
            slot.m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            slot.m_dropPrefab = prefab;
            m_inventory.Add(slot);
        }
        slot.m_stack += amount;
        return true;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    private ItemDrop.ItemData Slot(GameObject prefab)
    {
        return m_inventory.Find(item => item.m_dropPrefab == prefab);
    }
}

/// <summary>
/// The plain world: flat land that drops to a sea floor at the shore line x = m_shoreX, one
/// liquid level everywhere, and one biome.
/// </summary>
public class ZoneSystem
{
    public static ZoneSystem instance;
    public float m_landHeight = 1f;
    public float m_seaFloor = -4f;
    public float m_shoreX = 5f;
    public float m_waterLevel = 0f;
    public WaterVolume m_water = new WaterVolume();
    public Heightmap.Biome m_biome = Heightmap.Biome.Ocean;

    public float GetGroundHeight(Vector3 point)
    {
        return point.x < m_shoreX ? m_landHeight : m_seaFloor;
    }
}

public class Floating
{
    /// <summary>
    /// The liquid level at the point; the volume is set where the liquid covers the ground, else
    /// null.
    /// </summary>
    public static float GetWaterLevel(Vector3 point, ref WaterVolume volume)
    {
        ZoneSystem world = ZoneSystem.instance;
        volume = world.m_waterLevel > world.GetGroundHeight(point) ? world.m_water : null;
        return world.m_waterLevel;
    }
}

public class WaterVolume
{
    public LiquidType m_liquidType = LiquidType.Water;

    public LiquidType GetLiquidType()
    {
        return m_liquidType;
    }
}

public enum LiquidType { Water, Tar }

public class Heightmap
{
    public enum Biome { None, Ocean }

    public static Biome FindBiome(Vector3 point)
    {
        return ZoneSystem.instance.m_biome;
    }
}

/// <summary>
/// The game's input layer over the engine's mouse and keys; the Attack button is the left mouse
/// button.
/// </summary>
public static class ZInput
{
    public static bool GetButton(string name)
    {
        return name == "Attack" && Input.GetMouseButton(0);
    }

    public static bool GetButtonDown(string name)
    {
        return name == "Attack" && Input.GetMouseButtonDown(0);
    }

    public static bool GetButtonUp(string name)
    {
        return name == "Attack" && Input.GetMouseButtonUp(0);
    }

    public static bool GetMouseButton(int button)
    {
        return Input.GetMouseButton(button);
    }

    public static bool GetMouseButtonDown(int button)
    {
        return Input.GetMouseButtonDown(button);
    }

    public static bool GetMouseButtonUp(int button)
    {
        return Input.GetMouseButtonUp(button);
    }

    public static bool GetKeyDown(KeyCode key, bool logWarning)
    {
        return Input.GetKeyDown(key);
    }
}

/// <summary>
/// The message in the centre of the screen, and the feed at the top left.
/// </summary>
public class MessageHud
{
    public static MessageHud instance;
    public string m_centerText = "";
    public readonly List<string> m_feed = new List<string>();

    public enum MessageType { TopLeft, Center }

    public void ShowMessage(MessageType type, string text, int amount, Sprite icon, bool localize, bool keep)
    {
        if (type == MessageType.Center) m_centerText = text;
        else m_feed.Add(text);
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    /// <summary>
    /// The recipes that the crafting panel shows, in order.
    /// </summary>
    public List<Recipe> m_recipeList = new List<Recipe>();
    private bool m_visible;

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    /// <summary>
    /// Opens the inventory at crafting, listing the local player's available recipes.
    /// </summary>
    public void Show()
    {
        m_visible = true;
        List<Recipe> available = new List<Recipe>();
        Player.m_localPlayer.GetAvailableRecipes(ref available);
        UpdateRecipeList(available);
    }

    public void Hide()
    {
        m_visible = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        m_recipeList = new List<Recipe>(recipes);
    }
}

/// <summary>
/// The game's console; m_visible is set while it is open.
/// </summary>
public class Console
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
}

public class Localization
{
    public static Localization instance;
    /// <summary>
    /// The game's words for each $token.
    /// </summary>
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$\w+", token => m_words.ContainsKey(token.Value) ? m_words[token.Value] : token.Value);
    }
}

public static class Game
{
    /// <summary>
    /// The game's start: the item database with two workbench recipes and none for the fishing
    /// rod, the world, the HUD, and the local player on the shore, with the camera on its head, a
    /// small bag and the rod in hand. The player faces +z along the land; the sea lies towards +x.
    /// </summary>
    public static void Start()
    {
        Localization.instance = new Localization();
        ZoneSystem.instance = new ZoneSystem();
        MessageHud.instance = new MessageHud();
        Console.m_visible = false;

        GameObject main = new GameObject("_GameMain");
        main.SetActive(false);
        ObjectDB db = main.AddComponent<ObjectDB>();
        GameObject rod = Item(db, "FishingRod", "Fishing rod", ItemType.Tool);
        Item(db, "Wood", "Wood", ItemType.Material);
        Item(db, "Resin", "Resin", ItemType.Material);
        Item(db, "Fish1", "Perch", ItemType.Fish);
        Item(db, "Fish2", "Pike", ItemType.Fish);
        Item(db, "Fish3", "Trout", ItemType.Fish);
        Item(db, "SerpentMeat", "Serpent meat", ItemType.Consumable);
        Item(db, "SerpentScale", "Serpent scale", ItemType.Material);
        Item(db, "TrophySerpent", "Serpent trophy", ItemType.Trophy);
        Item(db, "Chitin", "Chitin", ItemType.Material);
        Item(db, "NeckTail", "Neck tail", ItemType.Consumable);
        Item(db, "Bloodbag", "Blood bag", ItemType.Material);
        Item(db, "Leech", "Leech", ItemType.Consumable);
        Item(db, "Hammer", "Hammer", ItemType.Tool);
        Item(db, "Torch", "Torch", ItemType.Tool);
        CraftingStation bench = new GameObject("piece_workbench").AddComponent<CraftingStation>();
        AddRecipe(db, "Hammer", bench);
        AddRecipe(db, "Torch", bench);
        InventoryGui.instance = main.AddComponent<InventoryGui>();
        // As a loaded scene object, the database wakes once its items are set.
        main.SetActive(true);

        Player player = new GameObject("Player").AddComponent<Player>();
        player.transform.position = new Vector3(0f, 1f, 0f);
        Transform bone = new GameObject("FishingRod_bone").transform;
        bone.parent = player.transform;
        bone.localPosition = new Vector3(0.3f, 1.2f, 0.3f);
        Transform tip = new GameObject("_RodTop").transform;
        tip.parent = bone;
        tip.localPosition = new Vector3(0f, 0.4f, 1.5f);
        GameCamera.instance = new GameObject("Camera").AddComponent<GameCamera>();
        GameCamera.instance.transform.parent = player.transform;
        player.GetInventory().AddItem(rod, 1);
        player.RightItem = player.GetInventory().GetAllItems()[0];
        Player.m_localPlayer = player;
    }

    private static GameObject Item(ObjectDB db, string prefab, string word, ItemType type)
    {
        GameObject item = new GameObject(prefab);
        ItemDrop drop = item.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = "$item_" + prefab.ToLowerInvariant();
        drop.m_itemData.m_shared.m_itemType = type;
        drop.m_itemData.m_dropPrefab = item;
        Localization.instance.m_words[drop.m_itemData.m_shared.m_name] = word;
        db.m_items.Add(item);
        return item;
    }

    private static void AddRecipe(ObjectDB db, string prefab, CraftingStation station)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + prefab;
        recipe.m_item = db.m_items.Find(item => item.name == prefab).GetComponent<ItemDrop>();
        recipe.m_craftingStation = station;
        db.m_recipes.Add(recipe);
    }
}
