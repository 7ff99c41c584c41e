/*
 * Harmony patches that turn five skills into gameplay bonuses: sailing, farming, ranching,
 * tenacity and pack horse. Most bonuses scale as 1 + factor × (config − 1), so the config value is
 * the full multiplier at a factor of 1 and has no effect at 0. Farming stores the planter's skill
 * on the plant's ZDO when it is placed, and later growth, crop yield and hover text read it back
 * from there. Ranching writes the local player's factor to the player ZDO every frame, so patches
 * that only find a nearby Player can read it. The static flags Planting, GrowSkill and
 * GettingTamed are set in a Prefix and cleared in a Finalizer, so patches on nested calls know the
 * surrounding context.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Sailing: seafarer XP + charting + optional nudge
    internal static class SailingLayer
    {
        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        private static class XpAndNudge
        {
            /// <summary>
            /// Seconds spent on a moving ship since the last sailing XP award. The value is kept
            /// while the ship is slow, so partial progress carries over.
            /// </summary>
            private static float acc;
            private static void Postfix(Player __instance)
            {
                // Only the local player's own character earns XP, reveals the map and can nudge
                // the ship.
                if (__instance != Player.m_localPlayer) return;
                Ship ship = __instance.GetStandingOnShip();
                if (ship == null) return;
                // Only time on a ship faster than 0.5 counts toward XP.
                if (ship.GetSpeed() > 0.5f)
                {
                    acc += Time.deltaTime;
                    // Resetting to 0 instead of subtracting 1 drops the frame's overshoot, so
                    // awards come slightly less often than once per second.
                    if (acc >= 1f) { acc = 0f; __instance.RaiseSkill(Plugin.SailingSkill, 1f); }
                }
                // Map reveal radius starts at 100 and grows with skill. With ExploreRadius 2 and
                // factor 0.5 it is 100 × (1 + 0.5 × 1) = 150.
                float total = SkillRegistry.Factor(__instance, Plugin.SailingSkill);
                if (total > 0)
                    Minimap.instance.Explore(__instance.transform.position,
                        100f * (1f + total * (SkillsConfig.ExploreRadius.Value - 1f)));

                // Only the client that owns the ship's network object applies the nudge.
                if (SkillsConfig.AllowNudge.Value && SkillsConfig.NudgeKey.Value.IsPressed() &&
                    ship.m_nview.IsOwner())
                {
                    Rigidbody rb = ship.GetComponent<Rigidbody>();
                    // The impulse goes along the player's facing direction, and only when the ship
                    // is almost still (speed under 0.2).
                    if (rb != null && rb.linearVelocity.magnitude < 0.2f)
                        rb.AddForce(__instance.transform.forward * SkillsConfig.NudgeForce.Value, ForceMode.Impulse);
                }
            }
        }

        [HarmonyPatch(typeof(Ship), nameof(Ship.GetSailForce))]
        private static class Speed
        {
            /// <summary>
            /// Scales sail force for any ship simulated here by the local player's factor, not by
            /// who is aboard. With ShipSpeed 1.5 and factor 0.4, force is ×1.2.
            /// </summary>
            private static void Postfix(ref Vector3 __result)
            {
                Player p = Player.m_localPlayer;
                if (p == null) return;
                float total = SkillRegistry.Factor(p, Plugin.SailingSkill);
                __result *= 1f + total * (SkillsConfig.ShipSpeed.Value - 1f);
            }
        }

        [HarmonyPatch(typeof(Ship), nameof(Ship.Awake))]
        private static class Health
        {
            /// <summary>
            /// Runs once when the ship spawns and uses the local player's factor at that moment.
            /// Ships that spawn before a local player exists keep their normal health.
            /// </summary>
            private static void Postfix(Ship __instance)
            {
                WearNTear wnt = __instance.GetComponent<WearNTear>();
                if (wnt == null || Player.m_localPlayer == null) return;
                float total = SkillRegistry.Factor(Player.m_localPlayer, Plugin.SailingSkill);
                wnt.m_health *= 1f + total * (SkillsConfig.ShipHealth.Value - 1f);
            }
        }
    }

    // Farming
    internal static class FarmingLayer
    {
        private const Skills.SkillType FarmingSkill = Skills.SkillType.Farming;

        /// <summary>
        /// True only while PlacePiece runs, so Plant.Awake can tell a newly planted plant from one
        /// loaded from the world.
        /// </summary>
        internal static bool Planting;
        /// <summary>
        /// Stored farming level of the plant being grown, kept during Plant.Grow so that the
        /// Pickable it spawns can read it in Awake.
        /// </summary>
        internal static float GrowSkill;

        // skill XP step from config
        [HarmonyPatch(typeof(Skills), nameof(Skills.Awake))]
        private static class FarmingXpStep
        {
            /// <summary>
            /// Replaces the XP increment step of the Farming skill definition with the configured
            /// value.
            /// </summary>
            private static void Postfix(Skills __instance)
            {
                foreach (var def in __instance.m_skills)
                    if (def.m_skill == FarmingSkill) def.m_increseStep = SkillsConfig.FarmingGain.Value;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
        private static class PlaceFlag
        {
            private static void Prefix() => Planting = true;
            /// <summary>
            /// A Finalizer runs even when PlacePiece throws, so the flag cannot stay set.
            /// </summary>
            private static void Finalizer() => Planting = false;
        }

        [HarmonyPatch(typeof(Plant), nameof(Plant.Awake))]
        private static class SaveSkill
        {
            private static void Postfix(Plant __instance)
            {
                // The tiny addend keeps the stored value above zero even at skill 0. This way
                // GrowSkill > 0 later marks crops grown from plants placed under this patch. Each
                // planting also gives one XP raise.
                if (Planting && Player.m_localPlayer != null && __instance.m_nview != null && __instance.m_nview.GetZDO() != null)
                {
                    __instance.m_nview.GetZDO().Set("Farming Skill Level",
                        Player.m_localPlayer.GetSkillFactor(FarmingSkill) + 1e-14f);
                    Player.m_localPlayer.RaiseSkill(FarmingSkill, 1f);
                }
                // The config is on a 0–100 scale and the stored value is a factor. For example,
                // IgnoreBiomeLevel 50 needs a stored value of at least 0.5.
                if (SkillsConfig.IgnoreBiomeLevel.Value > 0 && __instance.m_nview != null && __instance.m_nview.GetZDO() != null &&
                    __instance.m_nview.GetZDO().GetFloat("Farming Skill Level", 0f) >= SkillsConfig.IgnoreBiomeLevel.Value / 100f)
                {
                    // Casting −1 sets every bit of the biome flags, so the plant's allowed-biome
                    // mask includes every biome.
                    __instance.m_biome = (Heightmap.Biome)(-1);
                }
            }
        }

        [HarmonyPatch(typeof(Plant), nameof(Plant.GetGrowTime))]
        private static class GrowFaster
        {
            private static void Postfix(Plant __instance, ref float __result)
            {
                if (__instance.m_nview == null || __instance.m_nview.GetZDO() == null) return;
                // Divides grow time by 1 + stored × (GrowSpeed − 1). With GrowSpeed 3 and stored
                // 0.5 the divisor is 2, so growth takes half the time. Plants with no stored value
                // keep the vanilla time.
                __result /= 1f + __instance.m_nview.GetZDO().GetFloat("Farming Skill Level", 0f) * (SkillsConfig.GrowSpeed.Value - 1f);
            }
        }

        [HarmonyPatch(typeof(Plant), nameof(Plant.Grow))]
        private static class GrowYield
        {
            private static void Prefix(Plant __instance)
            {
                GrowSkill = __instance.m_nview != null && __instance.m_nview.GetZDO() != null
                    ? __instance.m_nview.GetZDO().GetFloat("Farming Skill Level", 0f) : 0f;
            }
            private static void Finalizer() => GrowSkill = 0f;
        }

        [HarmonyPatch(typeof(Pickable), nameof(Pickable.Awake))]
        private static class CropYield
        {
            private static void Postfix(Pickable __instance)
            {
                if (__instance.m_nview == null || __instance.m_nview.GetZDO() == null) return;
                ZDO z = __instance.m_nview.GetZDO();
                // The roll is saved on the pickable's ZDO (default 1), so a reloaded pickable
                // keeps its earlier multiplier instead of rolling again.
                int yield = z.GetInt("Farming Yield Multiplier", 1);
                // Only pickables spawned inside Plant.Grow roll, because GrowSkill is nonzero only
                // there.
                if (GrowSkill > 0f)
                {
                    if (UnityEngine.Random.Range(0f, 1f) < GrowSkill)
                    {
                        int floor = Mathf.FloorToInt(SkillsConfig.CropYield.Value);
                        // The whole part of CropYield is always given and the fraction is a
                        // chance. CropYield 2.3 gives 2, plus 1 more 30% of the time. A failed
                        // skill roll keeps the previous yield.
                        yield = floor + (UnityEngine.Random.Range(0f, 1f) < SkillsConfig.CropYield.Value - floor ? 1 : 0);
                    }
                    z.Set("Farming Yield Multiplier", yield);
                }
                // Math.Max keeps the amount from dropping to zero when CropYield is below 1.
                __instance.m_amount *= Math.Max(1, yield);
            }
        }

        [HarmonyPatch(typeof(Plant), nameof(Plant.GetHoverText))]
        private static class Progress
        {
            private static void Postfix(Plant __instance, ref string __result)
            {
                if (SkillsConfig.ShowProgressLevel.Value <= 0 || Player.m_localPlayer == null) return;
                // Shown only when the local player's farming factor reaches ShowProgressLevel /
                // 100.
                if (Player.m_localPlayer.GetSkillFactor(FarmingSkill) < SkillsConfig.ShowProgressLevel.Value / 100f) return;
                // Uses GetGrowTime, so the shown percentage already includes the GrowFaster
                // reduction. The value is capped at 100.
                float pct = (float)(__instance.TimeSincePlanted() / __instance.GetGrowTime() * 100);
                __result += "\n" + Math.Min(100, Math.Round(pct)) + "% grown";
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.UseStamina))]
        private static class PlantStamina
        {
            private static void Prefix(Player __instance, ref float v)
            {
                if (v <= 0 || SkillsConfig.StaminaReducePerLevel.Value <= 0) return;
                if (__instance.GetRightItem() == null || __instance.GetRightItem().m_shared.m_skillType != FarmingSkill) return;
                // Uses the skill level, not the factor. At level 50 with 1% per level the
                // reduction is 0.5, halving the cost. Reductions above 100% are clamped so the
                // cost is zero.
                float reduction = SkillRegistry.Level(__instance, FarmingSkill) * SkillsConfig.StaminaReducePerLevel.Value / 100f;
                v *= Math.Max(0f, 1f - reduction);
            }
        }
    }

    // Ranching
    internal static class RanchingLayer
    {
        /// <summary>
        /// True while MonsterAI.UpdateAI runs for a creature that has some tameness progress.
        /// </summary>
        internal static bool GettingTamed;

        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        private static class Sync
        {
            private static void Postfix(Player __instance)
            {
                // The value is refreshed every frame, so other players' patches read the current
                // factor from this ZDO.
                if (__instance == Player.m_localPlayer)
                    __instance.m_nview.GetZDO().Set("Ranching Skill", SkillRegistry.Factor(__instance, Plugin.RanchingSkill));
            }
        }

        [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
        private static class TameDrops
        {
            private static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result)
            {
                // Extra drops only for tamed creatures. The player closest within 50 units
                // supplies the skill and receives 50 XP.
                if (!__instance.m_character.IsTamed()) return;
                Player p = Player.GetClosestPlayer(__instance.transform.position, 50f);
                if (p == null) return;
                float extra = p.m_nview.GetZDO().GetFloat("Ranching Skill", 0f) * (SkillsConfig.RanchDrop.Value - 1f);
                // The whole part of extra is always added and the fraction is a chance. With
                // factor 0.8 and RanchDrop 3, extra is 1.6, so every stack is multiplied by 2, or
                // by 3 with 60% chance.
                int bonus = (UnityEngine.Random.Range(0f, 1f) < extra % 1f ? 1 : 0) + (int)extra;
                for (int i = 0; i < __result.Count; i++)
                    __result[i] = new KeyValuePair<GameObject, int>(__result[i].Key, __result[i].Value * (1 + bonus));
                p.RaiseSkill(Plugin.RanchingSkill, 50f);
            }
        }

        [HarmonyPatch(typeof(Tameable), nameof(Tameable.DecreaseRemainingTime))]
        private static class TameFaster
        {
            private static void Prefix(Tameable __instance, ref float time)
            {
                Player p = Player.GetClosestPlayer(__instance.transform.position, 10f);
                if (p == null) return;
                // Scales the amount taken off the remaining taming time. RanchTame 2 at factor 1
                // doubles it. The integer Range(0, 10) returns 0–9, so XP comes on one call in
                // ten.
                time *= 1f + p.m_nview.GetZDO().GetFloat("Ranching Skill", 0f) * (SkillsConfig.RanchTame.Value - 1f);
                if (UnityEngine.Random.Range(0, 10) == 0) p.RaiseSkill(Plugin.RanchingSkill, 7f);
            }
        }

        [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.UpdateAI))]
        private static class TameFlag
        {
            private static void Prefix(MonsterAI __instance)
            {
                Tameable tameable = __instance.m_character != null ? __instance.m_character.GetComponent<Tameable>() : null;
                GettingTamed = tameable != null && tameable.GetTameness() > 0;
            }
            /// <summary>
            /// Clears the flag after UpdateAI, even if it throws, so stealth goes back to normal
            /// outside taming AI.
            /// </summary>
            private static void Finalizer() => GettingTamed = false;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetStealthFactor))]
        private static class Calm
        {
            private static bool Prefix(Player __instance, ref float __result)
            {
                // While a creature being tamed runs its AI, a player at or above the calm level
                // counts as fully stealthy. Returning false skips the vanilla calculation.
                if (GettingTamed && SkillsConfig.RanchCalmLevel.Value > 0 &&
                    SkillRegistry.Factor(__instance, Plugin.RanchingSkill) >= SkillsConfig.RanchCalmLevel.Value / 100f)
                {
                    __result = 0f;
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Tameable), nameof(Tameable.GetStatusString))]
        private static class Info
        {
            private static void Postfix(Tameable __instance, ref string __result)
            {
                if (!__instance.m_character.IsTamed() || Player.m_localPlayer == null) return;
                float skill = SkillRegistry.Factor(Player.m_localPlayer, Plugin.RanchingSkill);
                Procreation proc = __instance.GetComponent<Procreation>();
                if (proc != null && SkillsConfig.RanchPregLevel.Value > 0 && skill >= SkillsConfig.RanchPregLevel.Value / 100f)
                {
                    if (proc.IsPregnant()) __result += ", Pregnant";
                    else
                    {
                        // Love points as a share of the requirement. For example, 2 of 4 points
                        // shows 50%.
                        int pct = Mathf.RoundToInt(__instance.m_nview.GetZDO().GetInt("lovePoints", 0) / (float)proc.m_requiredLovePoints * 100);
                        __result += ", Pre-Pregnancy: " + pct + "%";
                    }
                }
                if (!__instance.IsHungry() && SkillsConfig.RanchFoodLevel.Value > 0 && skill >= SkillsConfig.RanchFoodLevel.Value / 100f)
                {
                    // Last-feeding ticks plus fed duration, minus the current network time, gives
                    // the time until hunger.
                    TimeSpan t = new DateTime(__instance.m_nview.GetZDO().GetLong("TameLastFeeding", 0L))
                        .AddSeconds(__instance.m_fedDuration) - ZNet.instance.GetTime();
                    __result += ", Hungry in: " + t.ToString("hh\\:mm\\:ss");
                }
            }
        }

        [HarmonyPatch(typeof(Procreation), nameof(Procreation.Procreate))]
        private static class Offspring
        {
            /// <summary>
            /// Original m_minOffspringLevel saved while Procreate runs. A value of −1 means there
            /// is nothing to restore.
            /// </summary>
            private static int cached = -1;
            private static void Prefix(Procreation __instance)
            {
                if (SkillsConfig.RanchLevelUpLevel.Value <= 0) return;
                float skill = 0f;
                // Uses the highest Ranching factor published by any player in the player list.
                foreach (Player p in Player.s_players) skill = Math.Max(skill, p.m_nview.GetZDO().GetFloat("Ranching Skill", 0f));
                if (skill >= SkillsConfig.RanchLevelUpLevel.Value / 100f && UnityEngine.Random.value <= SkillsConfig.RanchLevelUpChance.Value / 100f)
                {
                    cached = __instance.m_minOffspringLevel;
                    // Forces the offspring to at least one level above the parent. Without a
                    // character it uses max(1, current minimum) + 1.
                    int lvl = __instance.m_character != null ? __instance.m_character.GetLevel() : Math.Max(1, __instance.m_minOffspringLevel);
                    __instance.m_minOffspringLevel = lvl + 1;
                }
            }
            private static void Finalizer(Procreation __instance)
            {
                // Puts back the saved minimum so the prefab's value is not permanently raised.
                if (cached >= 0) { __instance.m_minOffspringLevel = cached; cached = -1; }
            }
        }
    }

    // Tenacity
    internal static class TenacityLayer
    {
        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        private static class ReduceDamage
        {
            private static void Prefix(Character __instance, HitData hit)
            {
                Player player = __instance as Player;
                if (player == null) return;
                // Resist is read before this hit's XP is added. The hit's damage is scaled by 1 −
                // 0.2 × resist, so factor 1 with effect 1 takes 80%. XP is the square root of
                // total damage: 25 damage gives 5.
                float resist = SkillRegistry.Factor(player, Plugin.TenacitySkill) * SkillsConfig.TenacityEffect.Value;
                player.RaiseSkill(Plugin.TenacitySkill, (float)Math.Sqrt(Math.Max(0f, hit.GetTotalDamage())));
                hit.ApplyModifier(1f - resist * 0.2f);
            }
        }
    }

    // Pack Horse
    internal static class PackHorseLayer
    {
        /// <summary>
        /// Seconds of heavily loaded movement since the last Pack Horse XP award.
        /// </summary>
        private static float gain;

        [HarmonyPatch(typeof(Character), "UpdateWalking")]
        private static class Gain
        {
            private static void Postfix(Character __instance, float dt)
            {
                Player player = __instance as Player;
                if (player == null || player != Player.m_localPlayer) return;
                // Counts only while moving and carrying at least 90% of max carry. That maximum
                // already includes this layer's Carry bonus.
                if (player.m_currentVel.magnitude > 0.1f && player.GetMaxCarryWeight() * 0.9f <= player.m_inventory.m_totalWeight)
                {
                    gain += dt;
                    if (gain > 1f) { gain = 0f; player.RaiseSkill(Plugin.PackHorseSkill, 1f); }
                }
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
        private static class Carry
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                // Multiplies carry capacity for whichever player is queried. Factor 0.5 with
                // effect 0.5 gives ×1.25.
                __result *= 1f + SkillRegistry.Factor(__instance, Plugin.PackHorseSkill) * SkillsConfig.PackHorseEffect.Value;
            }
        }
    }
}
