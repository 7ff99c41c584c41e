using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Blacksmithing raises crafting station levels, stamps crafted gear with the crafter's
    // level for extra durability, allows repairing worn gear anywhere, and can allow one
    // extra upgrade level on gear.
    internal static class BlacksmithingLayer
    {
        /// <summary>
        /// Items stamped under an earlier key lose their durability bonus if this string changes.
        /// </summary>
        private const string Key = "stp_bs";

        /// <summary>
        /// Shared item data already given +1 max quality, so repeated UpdateRecipe calls bump each
        /// type only once.
        /// </summary>
        private static readonly HashSet<ItemDrop.ItemData.SharedData> BumpedQuality = new HashSet<ItemDrop.ItemData.SharedData>();

        // Weapons and armor - the gear qualified to get tougher and sturdier.
        private static bool IsGear(ItemDrop.ItemData.SharedData item)
        {
            // One-handed weapons that consume themselves on attack are left out.
            return item.m_itemType == ItemDrop.ItemData.ItemType.Bow
                || item.m_itemType == ItemDrop.ItemData.ItemType.Chest
                || item.m_itemType == ItemDrop.ItemData.ItemType.Hands
                || item.m_itemType == ItemDrop.ItemData.ItemType.Helmet
                || item.m_itemType == ItemDrop.ItemData.ItemType.Legs
                || item.m_itemType == ItemDrop.ItemData.ItemType.Shield
                || item.m_itemType == ItemDrop.ItemData.ItemType.Shoulder
                || item.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || item.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || (item.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon && !item.m_attack.m_consumeItem);
        }

        // Extra station levels unlocked by Blacksmithing, per station family; each tier
        // is its own configured threshold (0 disables it).
        private static int StationBonus(string name, int level)
        {
            // The forge test excludes names containing "black", so black forge stations fall
            // through to their own branch. Keep this order. Matching is by substring and ignores
            // case, so suffixes on instance names still match.
            if (name.IndexOf("forge", StringComparison.OrdinalIgnoreCase) >= 0
                && name.IndexOf("black", StringComparison.OrdinalIgnoreCase) < 0)
            {
                // Tier 2 is tested first, so the higher tier wins once both thresholds are
                // reached.
                if (SkillsConfig.Forge2.Value > 0 && level >= SkillsConfig.Forge2.Value) return 2;
                if (SkillsConfig.Forge1.Value > 0 && level >= SkillsConfig.Forge1.Value) return 1;
            }
            else if (name.IndexOf("blackforge", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("black_forge", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (SkillsConfig.BlackForge2.Value > 0 && level >= SkillsConfig.BlackForge2.Value) return 2;
                if (SkillsConfig.BlackForge1.Value > 0 && level >= SkillsConfig.BlackForge1.Value) return 1;
            }
            else if (name.IndexOf("galdr", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (SkillsConfig.Galdr2.Value > 0 && level >= SkillsConfig.Galdr2.Value) return 2;
                if (SkillsConfig.Galdr1.Value > 0 && level >= SkillsConfig.Galdr1.Value) return 1;
            }
            else if (name.IndexOf("piece_workbench", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Workbench", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (SkillsConfig.Wb2.Value > 0 && level >= SkillsConfig.Wb2.Value) return 2;
                if (SkillsConfig.Wb1.Value > 0 && level >= SkillsConfig.Wb1.Value) return 1;
            }
            // Stations matching no family get no bonus.
            return 0;
        }

        // Adds the local player's unlocked levels to the station's level.
        [HarmonyPatch(typeof(CraftingStation), "GetLevel")]
        private static class StationLevel
        {
            private static void Postfix(CraftingStation __instance, ref int __result)
            {
                // Uses the local player's level, so each client sees its own bonus.
                if (Player.m_localPlayer == null) return;
                // Rounded to compare against whole-number thresholds; 49.6 counts as 50.
                int level = Mathf.RoundToInt(SkillRegistry.Level(Player.m_localPlayer, Plugin.BlacksmithingSkill));
                __result += StationBonus(__instance.name, level);
            }
        }

        // Stamps crafted gear with the crafter's Blacksmithing level for Durability, and
        // grants Blacksmithing XP.
        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class CraftXp
        {
            private static void Prefix(InventoryGui __instance, out ItemDrop.ItemData __state)
            {
                __state = null;
                if (__instance.m_craftRecipe == null || Player.m_localPlayer == null) return;
                // Runs before DoCrafting, so the stamp goes on the recipe's item data, which the
                // craft copies, and on the item an upgrade keeps. Postfix takes it off the recipe.
                ItemDrop.ItemData crafted = __instance.m_craftRecipe.m_item.m_itemData;
                if (!IsGear(crafted.m_shared)) return;

                int level = Mathf.RoundToInt(SkillRegistry.Level(Player.m_localPlayer, Plugin.BlacksmithingSkill));
                if (crafted.m_customData == null) crafted.m_customData = new Dictionary<string, string>();
                // Stored as text because m_customData maps strings to strings. Durability parses
                // it back.
                crafted.m_customData[Key] = level.ToString();
                __state = crafted;
                ItemDrop.ItemData upgraded = __instance.m_craftUpgradeItem;
                if (upgraded != null)
                {
                    if (upgraded.m_customData == null) upgraded.m_customData = new Dictionary<string, string>();
                    upgraded.m_customData[Key] = level.ToString();
                }

                // XP falls with how often this item has been crafted, floored at zero;
                // the first craft earns a bonus.
                Game.instance.m_playerProfile.m_playerStats[0].m_itemCraftStats.TryGetValue(crafted.m_shared.m_name, out float itemCrafts);
                // Example: threshold 10, factor 0.5, 4 earlier crafts gives 15 × (1 − 0.4 × 0.5) =
                // 12 XP. At 20 crafts it floors at 0. A threshold of 0 or less turns the falloff
                // off.
                float xp = 15f * (SkillsConfig.XpReduceThreshold.Value > 0
                    ? Mathf.Max(1f - itemCrafts / SkillsConfig.XpReduceThreshold.Value * SkillsConfig.XpReduceFactor.Value, 0f)
                    : 1f);
                // A missing stats entry leaves itemCrafts at 0, which also counts as a first
                // craft.
                if (itemCrafts <= 0f)
                    xp += SkillsConfig.FirstCraftBonus.Value;
                Player.m_localPlayer.RaiseSkill(Plugin.BlacksmithingSkill, xp);
            }

            private static void Postfix(ItemDrop.ItemData __state)
            {
                __state?.m_customData.Remove(Key);
            }
        }

        // Higher Blacksmithing -> more durability on gear crafted at a higher level.
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetMaxDurability", new Type[] { typeof(int) })]
        private static class Durability
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                // Unstamped items, or ones whose stamp doesn't parse, keep their vanilla
                // durability.
                if (__instance.m_customData == null) return;
                if (!__instance.m_customData.TryGetValue(Key, out string levelText)) return;
                if (!int.TryParse(levelText, out int level)) return;
                // Example: BaseDurability 1, DurabilityFactor 2: level 50 gives ×1.5, level 100
                // gives ×2. BaseDurability applies even to a level 0 stamp.
                __result *= SkillsConfig.BaseDurability.Value * (1f + (level / 100f) * (SkillsConfig.DurabilityFactor.Value - 1f));
            }
        }

        // Past RepairLevel, worn gear counts as repairable anywhere.
        [HarmonyPatch(typeof(InventoryGui), "HaveRepairableItems")]
        private static class InventoryRepair
        {
            private static void Postfix(ref bool __result)
            {
                // Only turns false into true; a vanilla true is never overridden. A RepairLevel of
                // 0 or less turns this off.
                if (__result || Player.m_localPlayer == null || SkillsConfig.RepairLevel.Value <= 0) return;
                if (SkillRegistry.Level(Player.m_localPlayer, Plugin.BlacksmithingSkill) >= SkillsConfig.RepairLevel.Value)
                {
                    List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();
                    // Any worn item counts here, with no station involved.
                    Player.m_localPlayer.GetInventory().GetWornItems(items);
                    __result = items.Count > 0;
                }
            }
        }

        // Past ExtraUpgradeLevel, the selected gear recipe gets one extra quality level,
        // applied once per item type.
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        private static class ExtraUpgrade
        {
            private static void Prefix()
            {
                if (Player.m_localPlayer == null || InventoryGui.instance == null || InventoryGui.instance.m_selectedRecipe.Recipe == null) return;

                ItemDrop.ItemData.SharedData shared = InventoryGui.instance.m_selectedRecipe.Recipe.m_item.m_itemData.m_shared;
                if (SkillsConfig.ExtraUpgradeLevel.Value <= 0
                    || !IsGear(shared)
                    || SkillRegistry.Level(Player.m_localPlayer, Plugin.BlacksmithingSkill) < SkillsConfig.ExtraUpgradeLevel.Value)
                    return;

                // The bump is on shared data, so it raises max quality for every item of that
                // type. It stays for the session even if the level later falls below the
                // threshold.
                if (BumpedQuality.Add(shared))
                    shared.m_maxQuality++;
            }
        }
    }
}
