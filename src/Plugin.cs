/*
 * Registers the mod's custom skills with Jotunn at startup, binds the shared settings, and gives
 * each skill an icon and a death loss before applying every Harmony patch in the assembly. The
 * other layers read the static skill-type fields filled here whenever their patches run. Awake
 * assigns all of them before PatchAll, so none of this assembly's patches can see them unset. Icon
 * pairings and death-loss values are taken from config only once, during Awake.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Registers the skills that replace the standalone skill plugins listed below,
    // binds their shared config, maps their icons and death losses, and applies
    // the Harmony patches.
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    // The standalone skill plugins this mod replaces register the same skills, so
    // they can't be loaded alongside it.
    [BepInIncompatibility("Pelsavex.vigor")]
    [BepInIncompatibility("org.bepinex.plugins.tenacity")]
    [BepInIncompatibility("org.bepinex.plugins.packhorse")]
    [BepInIncompatibility("org.bepinex.plugins.blacksmithing")]
    [BepInIncompatibility("org.bepinex.plugins.mining")]
    [BepInIncompatibility("org.bepinex.plugins.lumberjacking")]
    [BepInIncompatibility("org.bepinex.plugins.foraging")]
    [BepInIncompatibility("org.bepinex.plugins.farming")]
    [BepInIncompatibility("org.bepinex.plugins.ranching")]
    [BepInIncompatibility("org.bepinex.plugins.cooking")]
    [BepInIncompatibility("org.bepinex.plugins.sailing")]
    [BepInIncompatibility("VitalityRewrite")]
    [BepInIncompatibility("modauthor.constitution")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance id in Awake, so every patch applied there is grouped
        /// under this identifier.
        /// </summary>
        public const string PluginGUID = "Pelsavex.skillstopaybills";
        public const string PluginName = "SkillsToPayBills";
        public const string PluginVersion = "1.0.3";

        /// <summary>
        /// Set first thing in Awake; until then LogWarning silently drops its messages.
        /// </summary>
        internal static Plugin Instance;
        /// <summary>
        /// Holds the Harmony instance that applied this assembly's patches.
        /// </summary>
        internal static Harmony Harmony;

        // Skill types assigned by Jotunn at registration.
        internal static Skills.SkillType VitalitySkill;
        internal static Skills.SkillType ConstitutionSkill;
        internal static Skills.SkillType TenacitySkill;
        internal static Skills.SkillType PackHorseSkill;
        internal static Skills.SkillType BlacksmithingSkill;
        internal static Skills.SkillType MiningSkill;
        internal static Skills.SkillType LumberjackingSkill;
        internal static Skills.SkillType ForagingSkill;
        internal static Skills.SkillType RanchingSkill;
        internal static Skills.SkillType CookingSkill;
        internal static Skills.SkillType SailingSkill;

        private void Awake()
        {
            Instance = this;
            // Bind must run before the registrations below, because most of them read their
            // increase step from a configured gain in SkillsConfig.
            SkillsConfig.Bind(Config);
            // Vitality reads its settings only when it is applied, so a changed setting is applied
            // to every player at once.
            Config.SettingChanged += (sender, args) => VitalityLayer.ApplyAllPlayers();

            // Vitality and Constitution use a fixed increase step of 1 and dotted identifiers,
            // while the other skills take their step from config; the identifier is the key Jotunn
            // registers each skill under.
            VitalitySkill = AddNamedSkill(
                "Pelsavex.vigor.vitality", "Vitality",
                "Travel and hard labor raise your base body. Stacks with Constitution.",
                1f);
            ConstitutionSkill = AddNamedSkill(
                "Pelsavex.vigor.constitution", "Constitution",
                "Honest meals and spent stamina harden the body. Stacks with Vitality.",
                1f);
            TenacitySkill = AddNamedSkill(
                "Tenacity", "Tenacity",
                "Reduces damage taken slightly.",
                SkillsConfig.TenacityGain.Value);
            PackHorseSkill = AddNamedSkill(
                "PackHorse", "Pack Horse",
                "Increases the maximum carry weight.",
                SkillsConfig.PackHorseGain.Value);
            BlacksmithingSkill = AddNamedSkill(
                "Blacksmithing", "Blacksmithing",
                "Increases the durability of crafted armor and weapons.",
                SkillsConfig.BlacksmithingGain.Value);
            MiningSkill = AddNamedSkill(
                "Mining", "Mining",
                "Increases mining damage and ore yield.",
                SkillsConfig.MiningGain.Value);
            LumberjackingSkill = AddNamedSkill(
                "Lumberjacking", "Lumberjacking",
                "Increases chop damage and tree yield.",
                SkillsConfig.LumberjackingGain.Value);
            ForagingSkill = AddNamedSkill(
                "Foraging", "Foraging",
                "Increases forage yield and respawn speed.",
                SkillsConfig.ForagingGain.Value);
            RanchingSkill = AddNamedSkill(
                "Ranching", "Ranching",
                "Tames faster and increases tame drops.",
                SkillsConfig.RanchingGain.Value);
            CookingSkill = AddNamedSkill(
                "Cooking", "Cooking",
                "Cooks faster and can cook happy meals.",
                SkillsConfig.CookingGain.Value);
            SailingSkill = AddNamedSkill(
                "Sailing", "Sailing",
                "Improves ship speed, health, and exploration.",
                SkillsConfig.SailingGain.Value);

            // Map only records a pairing; icons are swapped later when Skills.Awake runs. Donors
            // can be shared, e.g. Vitality and Pack Horse both take the Run icon, and Constitution
            // and Cooking both take the built-in Cooking icon.
            SkillIcons.Map(VitalitySkill, Skills.SkillType.Run);
            SkillIcons.Map(ConstitutionSkill, Skills.SkillType.Cooking);
            // Tenacity has no built-in donor and gets an icon embedded in the assembly instead; if
            // that resource is missing or fails to decode, no icon is recorded for it.
            SkillIcons.LoadTenacityIcon(TenacitySkill);
            SkillIcons.Map(PackHorseSkill, Skills.SkillType.Run);
            SkillIcons.Map(BlacksmithingSkill, Skills.SkillType.Crafting);
            SkillIcons.Map(MiningSkill, Skills.SkillType.Pickaxes);
            SkillIcons.Map(LumberjackingSkill, Skills.SkillType.WoodCutting);
            SkillIcons.Map(ForagingSkill, Skills.SkillType.Farming);
            SkillIcons.Map(RanchingSkill, Skills.SkillType.Ride);
            SkillIcons.Map(CookingSkill, Skills.SkillType.Cooking);
            SkillIcons.Map(SailingSkill, Skills.SkillType.Swim);

            // These values are read from config at startup, and a later settings change does not
            // rewrite the entries here. Vitality and Constitution share one setting, and Farming
            // is keyed by the built-in Farming skill rather than a registered one.
            SkillRegistry.DeathLoss[VitalitySkill] = SkillsConfig.BodySkillDeathLoss.Value;
            SkillRegistry.DeathLoss[ConstitutionSkill] = SkillsConfig.BodySkillDeathLoss.Value;
            SkillRegistry.DeathLoss[TenacitySkill] = SkillsConfig.TenacityLoss.Value;
            SkillRegistry.DeathLoss[PackHorseSkill] = SkillsConfig.PackHorseLoss.Value;
            SkillRegistry.DeathLoss[BlacksmithingSkill] = SkillsConfig.BlacksmithingLoss.Value;
            SkillRegistry.DeathLoss[MiningSkill] = SkillsConfig.MiningLoss.Value;
            SkillRegistry.DeathLoss[LumberjackingSkill] = SkillsConfig.LumberjackingLoss.Value;
            SkillRegistry.DeathLoss[ForagingSkill] = SkillsConfig.ForagingLoss.Value;
            SkillRegistry.DeathLoss[RanchingSkill] = SkillsConfig.RanchingLoss.Value;
            SkillRegistry.DeathLoss[CookingSkill] = SkillsConfig.CookingLoss.Value;
            SkillRegistry.DeathLoss[SailingSkill] = SkillsConfig.SailingLoss.Value;
            SkillRegistry.DeathLoss[Skills.SkillType.Farming] = SkillsConfig.FarmingLoss.Value;

            // Patching comes last, after every skill field is assigned, since the patches read
            // those fields when the patched game methods run.
            Harmony = new Harmony(PluginGUID);
            Harmony.PatchAll(Assembly.GetExecutingAssembly());
            // Logs the numeric ids Jotunn assigned to three of the skills.
            Logger.LogInfo($"{PluginName} {PluginVersion} loaded. Tenacity={(int)TenacitySkill} Constitution={(int)ConstitutionSkill} Vitality={(int)VitalitySkill}");
        }

        // Registers a skill through Jotunn and tracks it in the skill registry.
        private static Skills.SkillType AddNamedSkill(string identifier, string name, string description, float increaseStep)
        {
            // SkillManager returns the game skill type for the new skill, and IncreaseStep sets
            // how fast that skill gains.
            Skills.SkillType skillId = SkillManager.Instance.AddSkill(new SkillConfig
            {
                Identifier = identifier,
                Name = name,
                Description = description,
                IncreaseStep = increaseStep
            });
            // Each skill registered here is also passed to SkillRegistry.Track before its type is
            // returned to Awake.
            SkillRegistry.Track(skillId);
            return skillId;
        }

        /// <summary>
        /// Treats an unset LoggingEnabled entry as off, so Log does not throw if it is called
        /// before the config is bound.
        /// </summary>
        internal static bool Logging => SkillsConfig.LoggingEnabled != null && SkillsConfig.LoggingEnabled.Value;
        internal static void Log(string message) { if (Logging) Instance.Logger.LogInfo(message); }
        /// <summary>
        /// Warnings ignore the logging setting and are dropped only while Instance is unset.
        /// </summary>
        internal static void LogWarning(string message) { if (Instance != null) Instance.Logger.LogWarning(message); }
    }
}
