// Stand-in for Jotunn (the modding library the plugin depends on): its GUID, the network
// compatibility attribute, and the skill manager. A skill added here gets a type derived from its
// identifier, the same on every start, and exists in every Skills that wakes afterwards.
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion) { }
    }
}

namespace Jotunn.Configs
{
    public class SkillConfig
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public float IncreaseStep { get; set; } = 1f;
    }
}

namespace Jotunn.Entities
{
    // A registered skill: the definition every Skills gets.
    public class CustomSkill
    {
        public Skills.SkillDef SkillDef { get; }

        public CustomSkill(SkillConfig skillConfig, Skills.SkillType type)
        {
            SkillDef = new Skills.SkillDef { m_skill = type, m_description = skillConfig.Description, m_increseStep = skillConfig.IncreaseStep };
        }
    }
}

namespace Jotunn.Managers
{
    public class SkillManager
    {
        private static SkillManager instance;
        private static readonly Dictionary<Skills.SkillType, CustomSkill> CustomSkills = new Dictionary<Skills.SkillType, CustomSkill>();

        public static SkillManager Instance => instance ??= new SkillManager();

        private SkillManager()
        {
            new Harmony(Main.ModGuid).Patch(AccessTools.Method(typeof(Skills), "Awake"),
                prefix: new HarmonyMethod(typeof(SkillManager), nameof(AddCustomSkills)));
        }

        public Skills.SkillType AddSkill(SkillConfig skillConfig)
        {
            Skills.SkillType type = (Skills.SkillType)StableHash(skillConfig.Identifier);
            CustomSkills[type] = new CustomSkill(skillConfig, type);
            return type;
        }

        // FNV-1a over the identifier's characters, kept positive.
        private static int StableHash(string identifier)
        {
            uint hash = 2166136261;
            foreach (char c in identifier) hash = (hash ^ c) * 16777619;
            return (int)(hash & 0x7fffffff);
        }

        private static void AddCustomSkills(List<Skills.SkillDef> ___m_skills)
        {
            foreach (CustomSkill skill in CustomSkills.Values)
                if (!___m_skills.Contains(skill.SkillDef)) ___m_skills.Add(skill.SkillDef);
        }
    }
}
