/*
 * Tests Foraging and Farming through picking, the foraging scope setting, planting, growing and
 * the stamina cost of cultivating. Bush builds a pickable with a network view, an item prefab
 * named after the item and a respawn time in minutes; tests pick it or plant saplings, then read
 * back drops and stored ZDO values. The global biome and network time change only where a test
 * needs them, and the biome is restored in finally.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Pelsavex.SkillsToPayBills.Tests
{
    [Collection("Game")]
    public class GatheringTests
    {
        private static Pickable Bush(string item, float respawnMinutes = 60f)
        {
            // Naming the object item plus "Bush" means a copy made from it shows up as, e.g.,
            // "CarrotBush(Clone)", which the farming test looks for.
            Pickable pickable = World.Spawn<Pickable>(item + "Bush", typeof(ZNetView));
            pickable.m_itemPrefab = new GameObject(item);
            pickable.m_respawnTimeMinutes = respawnMinutes;
            return pickable;
        }

        [Fact]
        public void Foraging_PickEarnsXp_BiggerHaulAndShorterRespawn_HoverShowsRespawn()
        {
            Player forager = World.NewPlayer((Plugin.ForagingSkill, 50f));
            forager.Update();
            Bush("Blueberries").RPC_Pick(forager.GetZDOID().UserID);
            Assert.True(World.Skill(forager, Plugin.ForagingSkill).m_accumulator > 0f);

            Player master = World.NewPlayer((Plugin.ForagingSkill, 100f));
            master.Update();
            Pickable bush = Bush("Raspberry");
            long now = ZNet.instance.GetTime().Ticks;
            bush.RPC_Pick(master.GetZDOID().UserID);
            // At Foraging 100 one pick drops 2 raspberries, leaves 1 on the bush and backdates
            // picked_time so the bush respawns sooner.
            Assert.Equal(2, World.Dropped("Raspberry"));
            Assert.Equal(1, bush.m_amount);
            // 60 minutes × (1 − 1 / 2) × factor 1 earlier.
            long expected = now - TimeSpan.FromMinutes(30).Ticks;
            // A one-second window each side absorbs the time that passes between reading now and
            // the pick.
            Assert.InRange(bush.m_nview.GetZDO().GetLong("picked_time", 0L), expected - TimeSpan.TicksPerSecond, expected + TimeSpan.TicksPerSecond);
            Assert.Contains("Respawn in:", bush.GetHoverText());
        }

        [Fact]
        public void ForagingScope_DecidesWhatCounts()
        {
            Pickable berries = Bush("Cloudberry");
            Pickable wood = Bush("Wood");
            Pickable once = Bush("Flint", 0f);
            Pickable crop = Bush("Turnip", 0f);
            crop.gameObject.layer = LayerMask.NameToLayer("piece_nonsolid");
            Pickable pile = Bush("Stone", 0f);
            pile.gameObject.layer = LayerMask.NameToLayer("item");
            pile.m_amount = 3;

            // The default scope counts berries but not wood or a pickable with no respawn time.
            Assert.True(ForagingLayer.IsForaging(berries));
            Assert.False(ForagingLayer.IsForaging(wood));
            Assert.False(ForagingLayer.IsForaging(once));
            using (World.Set(SkillsConfig.ForagingScope, "NoCrops"))
            {
                // NoCrops also counts one-time pickables like Flint, but still not a crop on the
                // piece_nonsolid layer or a stack on the item layer.
                Assert.True(ForagingLayer.IsForaging(once));
                Assert.False(ForagingLayer.IsForaging(crop));
                Assert.False(ForagingLayer.IsForaging(pile));
            }
            using (World.Set(SkillsConfig.ForagingScope, "Everything"))
                Assert.True(ForagingLayer.IsForaging(crop) && ForagingLayer.IsForaging(pile) && ForagingLayer.IsForaging(wood));
        }

        [Fact]
        public void Farming_StepFromSettings_PlanterSkillStored_FasterAnyBiomeBiggerCrops_CheaperCultivating()
        {
            Piece sapling = World.Spawn<Piece>("sapling_carrot", typeof(ZNetView));
            Plant plant = sapling.gameObject.AddComponent<Plant>();
            Pickable ripe = Bush("Carrot", 0f);
            plant.m_grownPrefab = ripe.gameObject;

            Player farmer = World.NewPlayer((Skills.SkillType.Farming, 50f));
            // The game's own Farming skill takes its increase step from the FarmingGain setting.
            Assert.Equal(SkillsConfig.FarmingGain.Value, World.Skill(farmer, Skills.SkillType.Farming).m_info.m_increseStep);
            farmer.PlacePiece(sapling);
            Assert.True(World.Skill(farmer, Skills.SkillType.Farming).m_accumulator > 0f);

            Player master = World.NewPlayer((Skills.SkillType.Farming, 100f));
            // Planting in the Mountain biome checks, as the test name states, that the crop grows
            // outside its usual biome at Farming 100.
            Heightmap.s_biome = Heightmap.Biome.Mountain;
            try
            {
                master.PlacePiece(sapling);
                Plant placed = Object.FindObjectsOfType<Plant>().Last(p => p.name == "sapling_carrot(Clone)");
                // The planter's level is stored on the plant's ZDO, as 1 for level 100.
                Assert.Equal(1f, placed.m_nview.GetZDO().GetFloat("Farming Skill Level", 0f), 3);
                // Grow time 3000 is cut to a third at level 100, 1000 seconds, so moving network
                // time 1001 seconds ahead lets the next update finish the plant.
                Assert.Equal(3000f / 3f, placed.GetGrowTime(), 3);
                Assert.Contains("% grown", placed.GetHoverText());
                ZNet.instance.m_netTime = ZNet.instance.m_netTime.AddSeconds(1001);
                placed.SUpdate();
            }
            finally { Heightmap.s_biome = Heightmap.Biome.Meadows; }
            // Farming 100 makes the grown bush hold 2.
            Assert.Equal(2, Object.FindObjectsOfType<Pickable>().Single(p => p.name == "CarrotBush(Clone)").m_amount);

            // A Farming-type item in the right hand makes this stamina use count as cultivating,
            // after which 50 stamina must remain.
            master.m_rightItem = new ItemDrop.ItemData { m_shared = { m_skillType = Skills.SkillType.Farming } };
            master.UseStamina(10f);
            Assert.Equal(50f, master.GetStamina());
        }
    }
}
