// Stand-in for the game Valheim (items, inventory, crafting): a craft copies the recipe's item
// into the inventory and is counted in the player's stats.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType
        {
            None, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Legs, Hands,
            TwoHandedWeapon, Shoulder, TwoHandedWeaponLeft
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f;
            public float m_weight = 1f;
            public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime = 1800f, m_foodRegen;
            public Attack m_attack = new Attack();
        }

        public SharedData m_shared = new SharedData();
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public int m_quality = 1;
        public float m_durability = 100f;

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Math.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
    }
}

public class Attack
{
    public bool m_consumeItem;
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public float m_totalWeight;

    public void AddItem(ItemDrop.ItemData item)
    {
        // Always appends and reports nothing, unlike the game's inventory, which stacks items,
        // looks for a free slot and returns false when full.
        m_inventory.Add(item);
        m_totalWeight += item.m_shared.m_weight;
    }

    public void GetWornItems(List<ItemDrop.ItemData> worn)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_durability < item.GetMaxDurability(item.m_quality)) worn.Add(item);
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
}

public struct RecipeDataPair
{
    public Recipe Recipe;
}

public class CraftingStation : MonoBehaviour
{
    // A station with no extensions around it.
    public int GetLevel() => 1;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RecipeDataPair m_selectedRecipe;
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;
    public float m_craftTimer = -1f;
    public float m_craftDuration = 2f;

    public void Awake() { instance = this; }

    // A running craft (timer at 0 or more) finishes when the timer is full.
    public void UpdateRecipe(Player player, float dt)
    {
        if (m_craftTimer < 0f) return;
        m_craftTimer += dt;
        if (m_craftTimer < m_craftDuration) return;
        m_craftTimer = -1f;
        DoCrafting(player);
    }

    // An upgrade raises the chosen item's quality in place; a craft adds a copy of the recipe's item.
    public void DoCrafting(Player player)
    {
        // No resources are checked or taken from the inventory here, unlike crafting in the game.
        ItemDrop.ItemData item = m_craftUpgradeItem ?? m_craftRecipe.m_item.m_itemData.Clone();
        if (m_craftUpgradeItem != null) item.m_quality++;
        else player.GetInventory().AddItem(item);
        item.m_durability = item.GetMaxDurability(item.m_quality);
        Dictionary<string, float> crafts = Game.instance.m_playerProfile.m_playerStats[0].m_itemCraftStats;
        crafts.TryGetValue(item.m_shared.m_name, out float count);
        crafts[item.m_shared.m_name] = count + 1f;
    }

    // Worn items can be repaired only at a station.
    public bool HaveRepairableItems()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.GetCurrentCraftingStation() == null) return false;
        List<ItemDrop.ItemData> worn = new List<ItemDrop.ItemData>();
        player.GetInventory().GetWornItems(worn);
        return worn.Count > 0;
    }
}

public class PlayerStats
{
    public Dictionary<string, float> m_itemCraftStats = new Dictionary<string, float>();
}

public class PlayerProfile
{
    public PlayerStats[] m_playerStats = { new PlayerStats() };
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_moveStaminaRate = 1f;
    public PlayerProfile m_playerProfile = new PlayerProfile();

    public void Awake() { instance = this; }
}
