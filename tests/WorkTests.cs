/*
 * Tests the work skills Mining, Lumberjacking, Blacksmithing and Cooking by hitting rocks, trees
 * and logs, crafting through InventoryGui and eating food. Rock builds a multi-area rock with 30
 * health per area that drops the named ore; PressToggle presses Ctrl+T for a single player update
 * to flip explosive mining and always clears both key sets. Drops are counted scene-wide with
 * World.Dropped, so each test uses its own ore or wood name to keep counts apart. Frame time, the
 * forest check and the toggle are put back in finally blocks.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Pelsavex.SkillsToPayBills.Tests
{
    [Collection("Game")]
    public class WorkTests
    {
        private static MineRock5 Rock(string ore, int areas)
        {
            MineRock5 rock = World.Spawn<MineRock5>("rock_" + ore);
            for (int i = 0; i < areas; i++) rock.m_hitAreas.Add(new MineRock5.HitArea { m_health = 30f });
            rock.m_dropItems.m_drops.Add(new GameObject(ore));
            return rock;
        }

        private static void PressToggle(Player player)
        {
            // T counts as pressed this frame while left Control is held.
            Input.Pressed.Add(KeyCode.T);
            Input.Held.Add(KeyCode.LeftControl);
            try { player.Update(); }
            finally { Input.Pressed.Clear(); Input.Held.Clear(); }
        }

        [Fact]
        public void Mining_HitsHarder_EarnsXp_MoreOre_ExplosiveMiningBreaksTheRock()
        {
            Player miner = World.NewPlayer((Plugin.MiningSkill, 50f));
            MineRock5 rock = Rock("CopperOre", 1);
            rock.DamageArea(0, World.Hit(miner, Skills.SkillType.Pickaxes, 5f));
            // Mining 50 doubles the 5 pickaxe damage, leaving 20 of the area's 30.
            Assert.Equal(30f - 5f * 2f, rock.m_hitAreas[0].m_health, 3);
            Assert.True(World.Skill(miner, Plugin.MiningSkill).m_accumulator > 0f);

            Player master = World.NewPlayer((Plugin.MiningSkill, 100f));
            rock = Rock("TinOre", 3);
            rock.DamageArea(0, World.Hit(master, Skills.SkillType.Pickaxes, 10f));
            // One hit at Mining 100 gives 2 tin ore drops.
            Assert.Equal(2, World.Dropped("TinOre"));

            master.m_currentVel = new Vector3(1f, 0f, 0f);
            // A toggle pressed while moving is ignored, so the next 1-damage hit leaves area 1
            // standing.
            PressToggle(master);
            rock.DamageArea(1, World.Hit(master, Skills.SkillType.Pickaxes, 1f));
            Assert.True(rock.m_hitAreas[1].m_health > 0f);

            master.m_currentVel = Vector3.zero;
            // Standing still, the toggle turns explosive mining on; one 1-damage hit then breaks
            // every area, and the press in finally turns it off again.
            PressToggle(master);
            try
            {
                rock.DamageArea(1, World.Hit(master, Skills.SkillType.Pickaxes, 1f));
                Assert.All(rock.m_hitAreas, area => Assert.True(area.m_health <= 0f));
                // 2 drops from the first hit plus 2 for each of the two remaining areas make 6.
                Assert.Equal(6, World.Dropped("TinOre"));
            }
            finally { PressToggle(master); }
        }

        [Fact]
        public void Lumberjacking_ChopsHarder_MoreWood_SoftensFallingTrees_QuickerInForests()
        {
            Player cutter = World.NewPlayer((Plugin.LumberjackingSkill, 50f));
            TreeBase tree = World.Spawn<TreeBase>("Beech");
            tree.m_minToolTier = 2;
            // Tool tier 1 is below the tree's minimum of 2, so the hit does no damage and earns
            // nothing.
            tree.Damage(World.Hit(cutter, Skills.SkillType.WoodCutting, 10f, 1));
            Assert.Equal(100f, tree.m_health);
            Assert.Equal(0f, World.Skill(cutter, Plugin.LumberjackingSkill).m_accumulator);
            // Tier 2 reaches the tree, and Lumberjacking 50 doubles the 10 chop damage to 20.
            tree.Damage(World.Hit(cutter, Skills.SkillType.WoodCutting, 10f, 2));
            Assert.Equal(100f - 20f, tree.m_health, 3);
            Assert.True(World.Skill(cutter, Plugin.LumberjackingSkill).m_accumulator > 0f);

            Player master = World.NewPlayer((Plugin.LumberjackingSkill, 100f));
            TreeLog log = World.Spawn<TreeLog>("BeechLog");
            log.m_dropWhenDestroyed.m_drops.Add(new GameObject("BeechWood"));
            // At level 100 the log drops 2 BeechWood.
            log.Damage(World.Hit(master, Skills.SkillType.WoodCutting, 30f));
            Assert.Equal(2, World.Dropped("BeechWood"));

            // A falling-tree hit of 20 is cut to 30 %, 6 damage.
            master.RPC_Damage(0L, new HitData { m_hitType = HitData.HitType.Tree, m_damage = { m_damage = 20f } });
            Assert.Equal(100f - 20f * 0.3f, master.m_health, 3);

            float outside = master.GetRunSpeedFactor();
            // Treating every point as forest raises run speed by 10 %; finally sets the check back
            // to no forests.
            WorldGenerator.s_forests = point => true;
            try { Assert.Equal(outside * 1.1f, master.GetRunSpeedFactor(), 3); }
            finally { WorldGenerator.s_forests = point => false; }
        }

        [Fact]
        public void Blacksmithing_StationLevels_StampedDurability_XpFalloff_RepairAnywhere_ExtraUpgrade()
        {
            Player smith = World.NewPlayer((Plugin.BlacksmithingSkill, 35f));
            // At Blacksmithing 35 the workbench reports level 3, the forge 2 and the black forge
            // 1.
            Assert.Equal(3, World.Spawn<CraftingStation>("piece_workbench").GetLevel());
            Assert.Equal(2, World.Spawn<CraftingStation>("forge").GetLevel());
            Assert.Equal(1, World.Spawn<CraftingStation>("blackforge").GetLevel());

            InventoryGui gui = InventoryGui.instance;
            gui.m_craftRecipe = World.Recipe("SwordBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon);
            Skills.Skill blacksmithing = World.Skill(smith, Plugin.BlacksmithingSkill);
            gui.DoCrafting(smith);
            ItemDrop.ItemData sword = smith.GetInventory().m_inventory.Last();
            // The crafted copy is stamped with the smith's level 35 and gets 35 % more maximum
            // durability.
            Assert.Equal("35", sword.m_customData["stp_bs"]);
            Assert.Equal(100f * 1.35f, sword.GetMaxDurability(1), 3);
            // (15 + 75 first-craft bonus) × step 0.2, then 15 × (1 − 1 / 5 × 0.5) × 0.2.
            Assert.Equal(18f, blacksmithing.m_accumulator, 3);
            // Only the crafted copy is stamped; the recipe's template item stays unmarked.
            Assert.False(gui.m_craftRecipe.m_item.m_itemData.m_customData.ContainsKey("stp_bs"));
            blacksmithing.m_level = 40f;
            gui.m_craftUpgradeItem = sword;
            // Upgrading at level 40 re-stamps the sword with 40 and adds 2.7 progress.
            gui.DoCrafting(smith);
            gui.m_craftUpgradeItem = null;
            Assert.Equal("40", sword.m_customData["stp_bs"]);
            Assert.Equal(18f + 2.7f, blacksmithing.m_accumulator, 3);

            sword.m_durability = 10f;
            // At level 40 the damaged sword does not count as repairable here; at 70 it does.
            Assert.False(gui.HaveRepairableItems());
            blacksmithing.m_level = 70f;
            Assert.True(gui.HaveRepairableItems());

            blacksmithing.m_level = 80f;
            gui.m_selectedRecipe = new RecipeDataPair { Recipe = gui.m_craftRecipe };
            gui.UpdateRecipe(smith, 0f);
            // After two recipe updates at level 80 the sword's maximum quality must be 2.
            gui.UpdateRecipe(smith, 0f);
            Assert.Equal(2, sword.m_shared.m_maxQuality);
        }

        [Fact]
        public void Cooking_FoodXpOnly_FasterFoodCrafts_HappyMealPastTheLevel()
        {
            Player cook = World.NewPlayer((Plugin.CookingSkill, 50f));
            InventoryGui gui = InventoryGui.instance;
            Recipe stew = World.Recipe("CarrotSoup", ItemDrop.ItemData.ItemType.Consumable, 20f);
            gui.m_craftRecipe = World.Recipe("AxeBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon);
            // An axe earns no Cooking progress, while the soup, a consumable with food, does.
            gui.DoCrafting(cook);
            Assert.Equal(0f, World.Skill(cook, Plugin.CookingSkill).m_accumulator);
            gui.m_craftRecipe = stew;
            gui.DoCrafting(cook);
            Assert.True(World.Skill(cook, Plugin.CookingSkill).m_accumulator > 0f);

            gui.m_selectedRecipe = new RecipeDataPair { Recipe = stew };
            gui.m_craftTimer = 0f;
            float frame = Time.deltaTime;
            Time.deltaTime = 0.1f;
            float timer;
            try
            {
                // With a 0.1 s frame, Cooking 50 adds 0.1 × 0.5 × 0.3 = 0.015, so the timer ends
                // at 0.115.
                gui.UpdateRecipe(cook, 0.1f);
                timer = gui.m_craftTimer;
            }
            finally { Time.deltaTime = frame; gui.m_craftTimer = -1f; }
            Assert.Equal(0.1f + 0.1f * 0.5f * 0.3f, timer, 3);

            ItemDrop.ItemData meal = stew.m_item.m_itemData;
            Assert.True(cook.EatFood(meal));
            // At Cooking 50 eating adds no effect; at 100 the same meal adds a single Happy effect
            // lasting 180 seconds with a 0.05 speed modifier.
            Assert.Empty(cook.GetSEMan().m_statusEffects);
            Player chef = World.NewPlayer((Plugin.CookingSkill, 100f));
            Assert.True(chef.EatFood(meal));
            SE_Stats happy = (SE_Stats)chef.GetSEMan().m_statusEffects.Single();
            Assert.Equal("Happy", happy.m_name);
            Assert.Equal(180f, happy.m_ttl);
            Assert.Equal(0.05f, happy.m_speedModifier, 3);
        }
    }
}
