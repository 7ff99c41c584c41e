/*
 * Checks what the plugin sets up at load: eleven skills, the config file and its binding, admin
 * tags, logging, skill icons and per-skill death loss. The shared GameFixture arrives through the
 * constructor so tests can reach the plugin's config file. The settings test rewrites that file
 * and rebinds, then restores both the text and the binding in finally so later tests read the
 * original values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace Pelsavex.SkillsToPayBills.Tests
{
    [Collection("Game")]
    public class LoadTests
    {
        private readonly GameFixture fixture;

        public LoadTests(GameFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Builds a new array on each read; Distinct over it checks that no two plugin skills share
        /// an id.
        /// </summary>
        private static Skills.SkillType[] PluginSkills => new[]
        {
            Plugin.VitalitySkill, Plugin.ConstitutionSkill, Plugin.TenacitySkill, Plugin.PackHorseSkill,
            Plugin.BlacksmithingSkill, Plugin.MiningSkill, Plugin.LumberjackingSkill, Plugin.ForagingSkill,
            Plugin.RanchingSkill, Plugin.CookingSkill, Plugin.SailingSkill
        };

        [Fact]
        public void Load_RegistersElevenStableSkills_ThatExistInAWakingSkills()
        {
            Assert.Equal(11, PluginSkills.Distinct().Count());
            // Registering the same identifier again returns the existing Vitality id, so ids stay
            // stable for the same name.
            Assert.Equal(Plugin.VitalitySkill, SkillManager.Instance.AddSkill(new SkillConfig { Identifier = "Pelsavex.vigor.vitality", IncreaseStep = 1f }));

            Player player = World.NewPlayer();
            foreach (Skills.SkillType skill in PluginSkills)
                Assert.NotNull(World.Skill(player, skill));
            // Mining's increase step comes from the MiningGain setting.
            Assert.Equal(SkillsConfig.MiningGain.Value, World.Skill(player, Plugin.MiningSkill).m_info.m_increseStep);
            Assert.True(File.Exists(fixture.Plugin.Config.ConfigFilePath));
        }

        [Fact]
        public void Settings_EditedFileIsRead_RangesClamp_AdminOnlyIsMarked_LoggingSwitches()
        {
            string path = fixture.Plugin.Config.ConfigFilePath;
            string saved = File.ReadAllText(path);
            Assert.Contains("[Sailing]", saved);
            try
            {
                // Carry 250 lies within range and is read as written, while death loss 150 must
                // clamp to 100.
                File.WriteAllText(path, saved.Replace("Carryweight = 400", "Carryweight = 250")
                    .Replace("Vitality and Constitution death loss = 5", "Vitality and Constitution death loss = 150"));
                // Binding a new ConfigFile on the path reads the text just written; finally puts
                // the text back and binds the plugin's own config again.
                SkillsConfig.Bind(new ConfigFile(path, true));
                Assert.Equal(250f, SkillsConfig.VitCarry.Value);
                Assert.Equal(100, SkillsConfig.BodySkillDeathLoss.Value);
            }
            finally
            {
                File.WriteAllText(path, saved);
                SkillsConfig.Bind(fixture.Plugin.Config);
            }
            // VitCarry carries a ConfigurationManagerAttributes tag marked admin-only, while the
            // explode hotkey has no tags at all.
            Assert.True(((ConfigurationManagerAttributes)SkillsConfig.VitCarry.Description.Tags[0]).IsAdminOnly);
            Assert.Empty(SkillsConfig.MiningExplodeHotkey.Description.Tags);

            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured so the test can see that Plugin.Log writes only while
            // LoggingEnabled is true; finally restores the console.
            Console.SetOut(output);
            try
            {
                using (World.Set(SkillsConfig.LoggingEnabled, true)) Plugin.Log("logged-while-on");
                Plugin.Log("logged-while-off");
            }
            finally { Console.SetOut(console); }
            Assert.Contains("logged-while-on", output.ToString());
            Assert.DoesNotContain("logged-while-off", output.ToString());
        }

        [Fact]
        public void Icons_CustomSkillsTakeTheirDonors_TenacityTheEmbeddedPng()
        {
            // Maps each skill to the icon the player's skills hold; ToDictionary throws if a skill
            // type appears twice.
            Dictionary<Skills.SkillType, Sprite> icons = World.NewPlayer().GetSkills().m_skills.ToDictionary(d => d.m_skill, d => d.m_icon);
            (Skills.SkillType custom, Skills.SkillType donor)[] mapped =
            {
                (Plugin.VitalitySkill, Skills.SkillType.Run), (Plugin.ConstitutionSkill, Skills.SkillType.Cooking),
                (Plugin.PackHorseSkill, Skills.SkillType.Run), (Plugin.BlacksmithingSkill, Skills.SkillType.Crafting),
                (Plugin.MiningSkill, Skills.SkillType.Pickaxes), (Plugin.LumberjackingSkill, Skills.SkillType.WoodCutting),
                (Plugin.ForagingSkill, Skills.SkillType.Farming), (Plugin.RanchingSkill, Skills.SkillType.Ride),
                (Plugin.CookingSkill, Skills.SkillType.Cooking), (Plugin.SailingSkill, Skills.SkillType.Swim)
            };
            foreach ((Skills.SkillType custom, Skills.SkillType donor) in mapped)
                Assert.Same(icons[donor], icons[custom]);
            Assert.Equal("Run", icons[Skills.SkillType.Run].name);
            // Tenacity has no donor; its icon is a 64 by 64 image.
            Assert.Equal(64, icons[Plugin.TenacitySkill].texture.width);
            Assert.Equal(64f, icons[Plugin.TenacitySkill].rect.height);
        }

        [Fact]
        public void DeathLoss_EachSkillLosesItsOwnShare_OthersWhatTheGameTakes()
        {
            Player player = World.NewPlayer((Plugin.VitalitySkill, 50f), (Plugin.TenacitySkill, 33f),
                (Skills.SkillType.Farming, 20f), (Skills.SkillType.Swim, 40f));
            World.Skill(player, Plugin.VitalitySkill).m_accumulator = 3f;
            int tenacityLoss = SkillRegistry.DeathLoss[Plugin.TenacitySkill];
            // Tenacity's own death loss is set to 0 for this death only and put back in finally,
            // so the shared SkillRegistry table is unchanged for other tests.
            SkillRegistry.DeathLoss[Plugin.TenacitySkill] = 0;
            try { player.OnDeath(); }
            finally { SkillRegistry.DeathLoss[Plugin.TenacitySkill] = tenacityLoss; }

            // Vitality 50 falls to 48 with its accumulator cleared, Tenacity keeps 33 under its
            // zeroed share, Farming 20 loses 1 and Swim 40 loses 10.
            Assert.Equal(48f, World.Skill(player, Plugin.VitalitySkill).m_level);
            Assert.Equal(0f, World.Skill(player, Plugin.VitalitySkill).m_accumulator);
            Assert.Equal(33f, World.Skill(player, Plugin.TenacitySkill).m_level);
            Assert.Equal(19f, World.Skill(player, Skills.SkillType.Farming).m_level);
            Assert.Equal(30f, World.Skill(player, Skills.SkillType.Swim).m_level);
        }
    }
}
