using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // The plugin's own skills, the level and factor reads the layers share, and the configured
    // death loss that replaces the game's for the skills that have one.
    internal static class SkillRegistry
    {
        /// <summary>
        /// Whole percentages of the level lost at death, keyed by skill. Skills without an entry
        /// lose what the game takes.
        /// </summary>
        internal static readonly Dictionary<Skills.SkillType, int> DeathLoss = new Dictionary<Skills.SkillType, int>();

        private static readonly HashSet<Skills.SkillType> Tracked = new HashSet<Skills.SkillType>();

        internal static void Track(Skills.SkillType skill) => Tracked.Add(skill);

        // The player's level in the skill; 0 for no player or an unknown skill.
        internal static float Level(Player player, Skills.SkillType skill)
        {
            if (player == null) return 0f;
            Skills.Skill data = player.GetSkills().GetSkill(skill);
            return data != null ? data.m_level : 0f;
        }

        // The level as the game's 0..1 skill factor; 0 for no player.
        internal static float Factor(Player player, Skills.SkillType skill) =>
            player == null ? 0f : player.GetSkillFactor(skill);

        // The game lowers every skill at death; a skill with a configured loss is then set to its
        // level before death less that percentage, the levels lost floored.
        [HarmonyPatch(typeof(Skills), nameof(Skills.OnDeath))]
        private static class DeathLossPatch
        {
            private static void Prefix(Dictionary<Skills.SkillType, Skills.Skill> ___m_skillData, out Dictionary<Skills.SkillType, float> __state)
            {
                __state = new Dictionary<Skills.SkillType, float>();
                foreach (KeyValuePair<Skills.SkillType, int> loss in DeathLoss)
                    if (___m_skillData.TryGetValue(loss.Key, out Skills.Skill skill))
                        __state[loss.Key] = skill.m_level;
            }

            private static void Postfix(Dictionary<Skills.SkillType, Skills.Skill> ___m_skillData, Dictionary<Skills.SkillType, float> __state)
            {
                foreach (KeyValuePair<Skills.SkillType, float> before in __state)
                {
                    Skills.Skill skill = ___m_skillData[before.Key];
                    skill.m_level = before.Value - Mathf.FloorToInt(before.Value * DeathLoss[before.Key] / 100f);
                    skill.m_accumulator = 0f;
                }
            }
        }
    }
}
