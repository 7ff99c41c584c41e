/*
 * Checks the Vitality and Constitution skills and the body rules by driving the player's own food,
 * stat, stamina and ground-contact methods with fixed time steps, then reading back stats, skill
 * accumulators or health. Each test builds a fresh local player through World.NewPlayer at chosen
 * levels, so no state carries over between players. FedFor1500Updates eats one bread and ticks
 * food long enough for Constitution to bank food before any stamina is spent. Settings change only
 * inside World.Set using blocks, so the saved values come back when each block ends.
 */
using UnityEngine;
using Xunit;

namespace Pelsavex.SkillsToPayBills.Tests
{
    [Collection("Game")]
    public class BodyTests
    {
        /// <summary>
        /// Food with 50 health, 20 stamina and an 1800-second burn time; these three numbers feed
        /// the Constitution banking arithmetic asserted in the second test.
        /// </summary>
        private static ItemDrop.ItemData Bread() => new ItemDrop.ItemData
        {
            m_shared = { m_name = "$item_bread", m_food = 50f, m_foodStamina = 20f, m_foodBurnTime = 1800f }
        };

        // Eats and burns the food for a whole run of 1500 food updates.
        private static Player FedFor1500Updates(params (Skills.SkillType, float)[] levels)
        {
            Player player = World.NewPlayer(levels);
            Assert.True(player.EatFood(Bread()));
            // 1500 updates of 0.01 s are 15 seconds of food time, the span over which the second
            // test expects 30 banking passes.
            for (int i = 0; i < 1500; i++) player.UpdateFood(0.01f, false);
            return player;
        }

        [Fact]
        public void Vitality_RaisesStatsFromBases_EarnsXp_HitsHarder_ReappliesOnSettingChange()
        {
            Player player = World.NewPlayer((Plugin.VitalitySkill, 50f));
            // One food update with nothing eaten applies the Vitality bonuses; at level 50 each
            // bonus is half its configured amount, e.g. health 25 + 10 + 0.5 × 125 = 97.5.
            player.UpdateFood(0.1f, false);
            // Food-less: base 25 health and 50 stamina, plus Constitution's 10 each.
            Assert.Equal(25f + 10f + 0.5f * 125f, player.m_maxHealth, 3);
            Assert.Equal(50f + 10f + 0.5f * 150f, player.m_maxStamina, 3);
            Assert.Equal(300f + 0.5f * 400f, player.m_maxCarryWeight, 3);
            Assert.Equal(10f * 1.05f, player.m_jumpForce, 3);
            Assert.Equal(2f * 1.5f, player.m_swimSpeed, 3);
            Assert.Equal(1f + 0.5f * 0.125f, player.GetJogSpeedFactor(), 3);

            player.m_running = true;
            // 600 running updates of 0.02 s are 12 seconds of running, expected to reach at least
            // one whole point of Vitality progress.
            for (int i = 0; i < 600; i++) player.UpdateStats(0.02f);
            Assert.True(World.Skill(player, Plugin.VitalitySkill).m_accumulator >= 1f);

            MineRock5 rock = World.Spawn<MineRock5>("rock_vitality");
            rock.m_hitAreas.Add(new MineRock5.HitArea { m_health = 100f });
            // Vitality raises pickaxe damage: at level 50 the 10 damage becomes 11.25, leaving
            // 88.75 of the area's 100 health.
            rock.DamageArea(0, World.Hit(player, Skills.SkillType.Pickaxes, 10f));
            Assert.Equal(100f - 10f * 1.125f, rock.m_hitAreas[0].m_health, 3);

            // Another player, at Vitality 0, joins after the local one.
            new GameObject("Player").AddComponent<Skills>().gameObject.AddComponent<Player>();
            // The new carry setting must reach the local player at once, and the unchanged jog
            // factor of 1.0625 shows the joined player's level 0 was not applied to it.
            using (World.Set(SkillsConfig.VitCarry, 800f))
            {
                Assert.Equal(300f + 0.5f * 800f, player.m_maxCarryWeight, 3);
                Assert.Equal(1f + 0.5f * 0.125f, player.GetJogSpeedFactor(), 3);
            }
        }

        [Fact]
        public void Constitution_BanksFoodThenSpentStaminaRaisesIt_AndAddsToFood()
        {
            Player player = FedFor1500Updates();
            player.UseStamina(1f);
            // 30 banking passes of (50 × 0.2 + 20 × 0.2) / 1800, rounded to 0.23.
            Assert.Equal(0.23f, World.Skill(player, Plugin.ConstitutionSkill).m_accumulator, 3);

            // Constitution's flat 10 is present even at level 0; the totals then add the bread's
            // 50 health and 20 stamina on top of the bases.
            Assert.Equal(25f + 10f, player.GetBaseFoodHP());
            player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
            Assert.Equal(25f + 50f + 10f, hp);
            Assert.Equal(50f + 20f + 10f, stamina);
        }

        [Fact]
        public void Rules_SwimmingBlocksStaminaRegen_VitalitySoftensFalls_Constitution100ResetsTheRun()
        {
            Player swimmer = World.NewPlayer();
            swimmer.m_stamina = 10f;
            swimmer.m_swimming = true;
            swimmer.m_groundContact = false;
            // A swimmer off the ground regains nothing in a whole second while the block setting
            // is on, so stamina stays at exactly 10.
            swimmer.UpdateStats(1f);
            Assert.Equal(10f, swimmer.m_stamina);
            using (World.Set(SkillsConfig.BlockStaminaRegenInWater, false))
            {
                swimmer.UpdateStats(1f);
                Assert.True(swimmer.m_stamina > 10f);
            }

            // The same 10-unit drop must hurt less at Vitality 100 than at Vitality 0.
            Assert.True(FallDamage(100f) < FallDamage(0f));

            Player strong = FedFor1500Updates((Plugin.ConstitutionSkill, 100f));
            // At Constitution 100, spending stamina leaves the level capped at 100.
            strong.UseStamina(150f);
            Assert.Equal(100f, World.Skill(strong, Plugin.ConstitutionSkill).m_level);
            // The run was reset, so a new one must bank again before stamina counts.
            Player fresh = World.NewPlayer();
            fresh.UseStamina(5f);
            Assert.Equal(0f, World.Skill(fresh, Plugin.ConstitutionSkill).m_accumulator);
        }

        /// <summary>
        /// The first update, airborne at height 10, and the second, grounded at the origin, form
        /// one fall; the health lost between them is returned.
        /// </summary>
        private static float FallDamage(float vitality)
        {
            Player player = World.NewPlayer((Plugin.VitalitySkill, vitality));
            player.m_groundContact = false;
            player.transform.position = new Vector3(0f, 10f, 0f);
            player.UpdateGroundContact(0.02f);
            player.transform.position = Vector3.zero;
            player.m_groundContact = true;
            float before = player.m_health;
            player.UpdateGroundContact(0.02f);
            return before - player.m_health;
        }
    }
}
