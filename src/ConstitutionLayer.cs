using System;
using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Constitution is a gain-and-use skill: eaten food banks gain over time, and spent
    // stamina turns that bank into skill. The skill level adds two layers:
    //   - a standing bonus added to the base food health, and
    //   - extra health and stamina on the total food value.
    internal static class ConstitutionLayer
    {
        /// <summary>
        /// -1 means no level is cached yet, so the first EnsureExtras call always refreshes.
        /// </summary>
        private static float extrasLevel = -1f;

        // Sets the standing bonus from the player's current level; call whenever it changes.
        internal static void Refresh(Player player)
        {
            if (player == null) return;
            Skills.Skill skill = player.GetSkills().GetSkill(Plugin.ConstitutionSkill);
            float level = skill != null ? skill.m_level : 0f;
            extrasPlayer = player;
            extrasLevel = level;
            // Example: base 5 and 0.5 per point at level 20 give 5 + 10 = 15 extra health.
            extraHealth = SkillsConfig.ConBaseHealth.Value + level * SkillsConfig.ConHealthPerPoint.Value;
            extraStamina = SkillsConfig.ConBaseStamina.Value + level * SkillsConfig.ConStaminaPerPoint.Value;
        }

        internal static float ExtraHealth(Player player)
        {
            EnsureExtras(player);
            return extraHealth;
        }

        internal static float ExtraStamina(Player player)
        {
            EnsureExtras(player);
            return extraStamina;
        }

        private static void EnsureExtras(Player player)
        {
            // The cache is keyed only on the player. A level change isn't seen until Refresh is
            // called.
            if (player == extrasPlayer && extrasLevel >= 0f) return;
            Refresh(player);
        }

        // Flat bonus on top of the food-derived base HP.
        [HarmonyPatch(typeof(Player), "GetBaseFoodHP")]
        private static class BaseFoodHpPatch
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                __result += ExtraHealth(__instance);
            }
        }

        // Adds the extra health and stamina to the total food value.
        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        private static class TotalFoodValuePatch
        {
            private static void Postfix(Player __instance, ref float hp, ref float stamina)
            {
                EnsureExtras(__instance);
                hp += extraHealth;
                stamina += extraStamina;
            }
        }

        // Every 50th food update, up to 1500 updates, each active food banks gain
        // from its health and stamina values divided by its burn time.
        [HarmonyPatch(typeof(Player), "UpdateFood")]
        private static class UpdateFoodPatch
        {
            private static void Prefix(Player __instance)
            {
                // Counting stops at 1500 and waits for UseStamina to reset it. A tick with no food
                // isn't counted.
                if (foodUpdate >= 1500 || __instance.m_foods.Count == 0) return; // leave this tick untouched
                // The counter is incremented before the modulo test, so updates 50, 100 … 1500
                // bank, giving 30 passes per run.
                if (++foodUpdate % 50 != 0) return;
                foreach (Player.Food food in __instance.m_foods)
                {
                    ItemDrop.ItemData item = food.m_item;
                    // Example: 50 health, 20 stamina, both gains 1, burn time 1800 banks 70 / 1800
                    // ≈ 0.039 per pass.
                    skillRaise += (item.m_shared.m_food * SkillsConfig.ConFoodHealthGain.Value +
                                   item.m_shared.m_foodStamina * SkillsConfig.ConFoodStaminaGain.Value) / item.m_shared.m_foodBurnTime;
                }
            }
        }

        // Once the food run is complete, spent stamina against the level-scaled requirement
        // raises Constitution by the banked gain, so a higher level needs more stamina per raise.
        [HarmonyPatch(typeof(Player), "UseStamina")]
        private static class UseStaminaPatch
        {
            private static void Prefix(Player __instance, float v)
            {
                if (foodUpdate < 1500 || v <= 0f || skillRaise <= 0f) return; // building, nothing banked, or no gain

                Skills.Skill skill = __instance.GetSkills().GetSkill(Plugin.ConstitutionSkill);
                // At level 0 the requirement is 0, so the first positive stamina use completes the
                // run.
                float requirement = skill.m_level * SkillsConfig.ConActivityToSkill.Value;
                stamUsage += v;
                if (stamUsage < requirement) return;

                // At level 100 no raise happens, but the run still resets and the bank is
                // discarded.
                if (skill.m_level < 100f && skillRaise > 0f)
                    __instance.RaiseSkill(Plugin.ConstitutionSkill, (float)Math.Round(skillRaise, 2));

                foodUpdate = 0; // start over: a new food run
                stamUsage = 0f;
                skillRaise = 0f; // unspent banked gain is dropped
            }
        }

        /// <summary>
        /// This state is static, so every player in this process shares it.
        /// </summary>
        private static float stamUsage;
        private static float skillRaise;
        private static int foodUpdate;
        private static float extraHealth;
        private static float extraStamina;
        private static Player extrasPlayer;
    }
}
