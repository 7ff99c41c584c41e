using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Cooking makes you a faster cook and a happier eater, replacing the Cooking
    // BepInEx plugin. Cooking XP fires when food is crafted.
    internal static class CookingLayer
    {
        /// <summary>
        /// Built once and cached. HappyMinutes and HappySpeed are read only on first use, so later
        /// config changes don't reach the buff.
        /// </summary>
        internal static StatusEffect Happy()
        {
            if (happy != null) return happy;
            happy = ScriptableObject.CreateInstance<SE_Stats>();
            happy.name = "SkillsToPayBills Happy";
            happy.m_name = "Happy";
            happy.m_ttl = SkillsConfig.HappyMinutes.Value * 60f;
            ((SE_Stats)happy).m_speedModifier = SkillsConfig.HappySpeed.Value - 1f;
            return happy;
        }

        // Cooking XP, 1 per crafted food item.
        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class CookXp
        {
            private static void Prefix(InventoryGui __instance)
            {
                if (__instance.m_craftRecipe == null || Player.m_localPlayer == null) return;
                ItemDrop.ItemData.SharedData shared = __instance.m_craftRecipe.m_item.m_itemData.m_shared;
                // Any positive health, stamina or eitr value counts as food.
                if (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f) return;
                Player.m_localPlayer.RaiseSkill(Plugin.CookingSkill, 1f);
            }
        }

        // Faster cook: the craft timer for food advances faster with Cooking.
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        private static class FasterCook
        {
            private static void Postfix(InventoryGui __instance)
            {
                // Nothing is added while the timer is negative.
                if (Player.m_localPlayer == null || __instance.m_craftTimer < 0f) return;
                Recipe recipe = __instance.m_selectedRecipe.Recipe;
                if (recipe == null) return;
                ItemDrop.ItemData.SharedData shared = recipe.m_item.m_itemData.m_shared;
                if (shared.m_food <= 0 && shared.m_foodStamina <= 0) return;

                float factor = SkillRegistry.Factor(Player.m_localPlayer, Plugin.CookingSkill);
                // Adds a fraction of each frame on top of the normal advance. Factor 0.5 with
                // CookTimeReduce 50 makes the timer run 1.25× as fast.
                __instance.m_craftTimer += Time.deltaTime * factor * SkillsConfig.CookTimeReduce.Value / 100f;
            }
        }

        // Happy Meal: past HappyLevel, eating food has a chance equal to the Cooking
        // factor to grant the Happy buff.
        [HarmonyPatch(typeof(Player), "EatFood")]
        private static class HappyEat
        {
            private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                // Only successful meals with positive health count.
                if (!__result || item == null || item.m_shared.m_food <= 0) return;
                if (SkillsConfig.HappyLevel.Value <= 0) return;

                float factor = SkillRegistry.Factor(__instance, Plugin.CookingSkill);
                // HappyLevel is a percentage of the factor. At 60 the factor must reach 0.6, which
                // is then also at least a 60% chance.
                if (factor * 100f < SkillsConfig.HappyLevel.Value) return;

                if (UnityEngine.Random.value < factor)
                    __instance.GetSEMan().AddStatusEffect(Happy(), true);
            }
        }

        private static StatusEffect happy;
    }
}
