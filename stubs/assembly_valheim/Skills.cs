// Stand-in for the game Valheim (skills): each player's skills, raised by steps and lowered at death.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0,
        Pickaxes = 12,
        WoodCutting = 13,
        Run = 102,
        Swim = 103,
        Cooking = 105,
        Farming = 106,
        Crafting = 107,
        Ride = 110
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public Sprite m_icon;
        public string m_description;
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info) { m_info = info; }

        // Adds the step times the factor; a full accumulator raises the level by one.
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor;
            if (m_accumulator < GetNextLevelRequirement()) return false;
            m_level += 1f;
            m_accumulator = 0f;
            return true;
        }

        private float GetNextLevelRequirement() => (float)Math.Pow(m_level + 1f, 1.5) * 0.5f + 0.5f;
    }

    public List<SkillDef> m_skills = new List<SkillDef>();
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    public float m_DeathLowerFactor = 0.25f;

    // Adds the game's own skill definitions, each with its icon.
    public void Awake()
    {
        foreach (SkillType type in Enum.GetValues(typeof(SkillType)).Cast<SkillType>().Where(t => t != SkillType.None))
            m_skills.Add(new SkillDef { m_skill = type, m_icon = new Sprite { name = type.ToString() }, m_description = type.ToString() });
    }

    // A skill with no definition is unknown: null.
    public Skill GetSkill(SkillType skillType)
    {
        if (m_skillData.TryGetValue(skillType, out Skill skill)) return skill;
        SkillDef def = m_skills.Find(d => d.m_skill == skillType);
        if (def == null) return null;
        return m_skillData[skillType] = new Skill(def);
    }

    public float GetSkillFactor(SkillType skillType) => Math.Min(1f, (GetSkill(skillType)?.m_level ?? 0f) / 100f);

    public bool RaiseSkill(SkillType skillType, float factor) => GetSkill(skillType)?.Raise(factor) ?? false;

    // Every skill loses its death factor of its level and the progress toward the next.
    public void OnDeath()
    {
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level -= skill.m_level * m_DeathLowerFactor;
            skill.m_accumulator = 0f;
        }
    }
}
