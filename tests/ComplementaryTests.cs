/*
 * Covers Tenacity, Pack Horse, Ranching and Sailing by calling the game methods each skill changes
 * and checking damage, carry weight, drops, taming, breeding and ship values. Each test makes its
 * own local player at a fixed level and spawns what it needs through World.Spawn, adding the
 * listed components before the one returned. Frame time and held keys are process-wide, so the
 * sailing test sets them and puts them back in try/finally blocks.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Pelsavex.SkillsToPayBills.Tests
{
    [Collection("Game")]
    public class ComplementaryTests
    {
        [Fact]
        public void Tenacity_ReducesDamage_AndEarnsTheSquareRootOfIt()
        {
            Player player = World.NewPlayer((Plugin.TenacitySkill, 50f));
            // Tenacity 50 cuts damage by 0.5 × 0.1 × 0.2 = 1 %, so 16 becomes 15.84 and health
            // ends at 84.16; progress is the square root of the raw 16, which is 4.
            player.RPC_Damage(0L, new HitData { m_damage = { m_damage = 16f } });
            Assert.Equal(100f - 16f * (1f - 0.5f * 0.1f * 0.2f), player.m_health, 3);
            Assert.Equal(4f, World.Skill(player, Plugin.TenacitySkill).m_accumulator, 3);
        }

        [Fact]
        public void PackHorse_CarriesMore_AndEarnsXpOnlyWhileWalkingLoaded()
        {
            Player player = World.NewPlayer((Plugin.PackHorseSkill, 50f));
            // Pack Horse 50 raises the 300 base carry weight by 10 %, to 330.
            Assert.Equal(300f * 1.1f, player.GetMaxCarryWeight(), 3);
            player.m_currentVel = new Vector3(1f, 0f, 0f);

            player.m_inventory.m_totalWeight = 100f;
            // 100 of 330 is too light a load: 1.2 seconds of walking must earn nothing.
            for (int i = 0; i < 60; i++) player.UpdateWalking(0.02f);
            Assert.Equal(0f, World.Skill(player, Plugin.PackHorseSkill).m_accumulator);

            // 0.9 × 330 = 297 counts as loaded, so the same walk now earns progress.
            player.m_inventory.m_totalWeight = 0.9f * 330f;
            for (int i = 0; i < 60; i++) player.UpdateWalking(0.02f);
            Assert.True(World.Skill(player, Plugin.PackHorseSkill).m_accumulator > 0f);
        }

        [Fact]
        public void Ranching_MoreDrops_FasterCalmTaming_Status_OffspringLevelUp()
        {
            Player rancher = World.NewPlayer((Plugin.RanchingSkill, 100f));
            rancher.Update();

            CharacterDrop tame = World.Spawn<CharacterDrop>("Boar", typeof(ZNetView), typeof(Character));
            tame.m_character.m_tamed = true;
            tame.m_drops.Add(new CharacterDrop.Drop { m_prefab = new GameObject("RawMeat"), m_amount = 2 });
            // Ranching 100 doubles the tame boar's drop of 2 meat to 4.
            Assert.Equal(4, tame.GenerateDropList().Single().Value);

            Tameable wild = World.Spawn<Tameable>("WildBoar", typeof(ZNetView), typeof(Character), typeof(MonsterAI));
            // Taming time runs down twice as fast at Ranching 100: 10 seconds take 20 from 1800.
            wild.DecreaseRemainingTime(10f);
            Assert.Equal(1800f - 20f, wild.GetRemainingTime(), 3);
            MonsterAI taming = wild.GetComponent<MonsterAI>();
            // The boar being tamed stays calm, while a boar whose taming was never started becomes
            // alerted on the same update.
            taming.UpdateAI(0.02f);
            Assert.False(taming.m_alerted);
            MonsterAI untouched = World.Spawn<MonsterAI>("OtherBoar", typeof(ZNetView), typeof(Character), typeof(Tameable));
            untouched.UpdateAI(0.02f);
            Assert.True(untouched.m_alerted);

            Procreation parent = World.Spawn<Procreation>("TameBoar", typeof(ZNetView), typeof(Character), typeof(Tameable));
            parent.m_character.m_tamed = true;
            parent.m_nview.GetZDO().Set("lovePoints", 2);
            parent.m_nview.GetZDO().Set("TameLastFeeding", ZNet.instance.GetTime().Ticks);
            // The status text is built from the stored love points and last feeding time, giving
            // pregnancy progress and the time until hunger.
            string status = parent.GetComponent<Tameable>().GetStatusString();
            Assert.Contains("Pre-Pregnancy: 50%", status);
            Assert.Contains("Hungry in: 00:10:00", status);

            GameObject piglet = new GameObject("Piglet");
            piglet.AddComponent<ZNetView>();
            piglet.AddComponent<Character>();
            parent.m_offspring = piglet;
            parent.m_minOffspringLevel = 1;
            // With the level-up chance at 100, the offspring spawns one level above the minimum of
            // 1, and the parent's minimum must still be 1 afterwards.
            using (World.Set(SkillsConfig.RanchLevelUpChance, 100)) parent.Procreate();
            Assert.Equal(2, Object.FindObjectsOfType<Character>().Single(c => c.name == "Piglet(Clone)").GetLevel());
            Assert.Equal(1, parent.m_minOffspringLevel);
        }

        [Fact]
        public void Sailing_EarnsXpAndExplores_NudgesAnOwnedStoppedShip_StrongerShips()
        {
            Player sailor = World.NewPlayer((Plugin.SailingSkill, 50f));
            Ship ship = World.Spawn<Ship>("Karve", typeof(ZNetView), typeof(Rigidbody), typeof(WearNTear));
            // Sailing 50 gives the ship 50 % more health and 25 % more sail force.
            Assert.Equal(1000f * 1.5f, ship.GetComponent<WearNTear>().m_health, 3);
            Assert.Equal(0.1f * 1.25f, ship.GetSailForce(1f).magnitude, 3);

            sailor.m_standingOnShip = ship;
            ship.m_body.linearVelocity = new Vector3(0f, 0f, 2f);
            float frame = Time.deltaTime;
            Time.deltaTime = 0.1f;
            // Eleven updates of 0.1 s while standing on a moving ship earn progress and explore
            // the map around the player.
            try { for (int i = 0; i < 11; i++) sailor.Update(); }
            finally { Time.deltaTime = frame; }
            Assert.True(World.Skill(sailor, Plugin.SailingSkill).m_accumulator > 0f);
            // 100 × (1 + 0.5 × (5 − 1)) = 300 around the player.
            Assert.True(Minimap.instance.IsExplored(new Vector3(250f, 0f, 0f)));

            ship.m_body.linearVelocity = Vector3.zero;
            // Holding left shift on a stopped ship nudges it only when the local peer owns its
            // ZDO; with owner 2 the speed stays zero.
            Input.Held.Add(KeyCode.LeftShift);
            try
            {
                ship.m_nview.GetZDO().m_owner = 2L;
                sailor.Update();
                Assert.Equal(0f, ship.m_body.linearVelocity.magnitude);
                ship.m_nview.GetZDO().m_owner = ZNetView.s_localPeer;
                sailor.Update();
            }
            finally { Input.Held.Clear(); }
            // After ownership passes to the local peer, the nudge leaves the ship moving at speed
            // 10.
            Assert.Equal(10f, ship.m_body.linearVelocity.magnitude, 3);
        }
    }
}
