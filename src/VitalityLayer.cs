/*
 * Turns the Vitality skill into player stat bonuses and awards its XP. Apply rewrites the player's
 * movement, regen, swim, jump and carry fields, and fills statics with flat and percentage
 * bonuses. Harmony patches read those statics to adjust max health, stamina and eitr, walk and run
 * speed, fall height, health regen timing, and mining and chopping damage. XP comes through Gain
 * from jumping, running, swimming and damaging rocks and trees. Loading a player resets the
 * captured bases and re-applies, and a Vitality or Constitution level-up re-applies.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    /// <summary>
    /// Applies the Vitality skill. Each stat is rebuilt from base values captured once, so calling
    /// Apply repeatedly never stacks bonuses. The computed bonuses live in statics that hold the
    /// local player's values, which the patches below read.
    /// </summary>
    internal static class VitalityLayer
    {
        /// <summary>
        /// runSwimSkill collects fractional XP from running and swimming until it reaches 1.
        /// </summary>
        private static float skillFactor, walkBonus, runBonus, healthBonus, staminaBonus,
                             eitrBonus, miningMul, woodMul, fallReduce, runSwimSkill;
        /// <summary>
        /// Stamina percentage seen on the previous swimming update. A change means stamina is
        /// actively draining or refilling.
        /// </summary>
        private static float lastSwimStamina;
        private static float baseJumpForce, baseMaxCarry, baseJumpStamina, baseStaminaDelay,
                             baseStaminaRegen, baseEitrRegen, baseSwimDrainMin, baseSwimDrainMax,
                             baseSwimSpeed, baseSwimTurn;
        /// <summary>
        /// Stays true after the first Capture until LoadPatch clears it, so base values are read
        /// only once per load.
        /// </summary>
        private static bool captured;

        internal static void ApplyAllPlayers()
        {
            foreach (Player p in Player.GetAllPlayers())
                Apply(p);
        }

        internal static void Apply(Player player)
        {
            if (player == null) return;
            // The captured bases come from whichever player reaches Apply first and are then
            // shared by every player Apply handles.
            if (!captured) Capture(player);

            // These statics hold one player's values, so another player's Apply ends by applying
            // the local player again.
            skillFactor   = player.GetSkillFactor(Plugin.VitalitySkill);
            // Percentage configs are divided by 100, while health, stamina and eitr bonuses are
            // flat. VitMaxHealth 50 at factor 0.5 adds 25.
            walkBonus     = skillFactor * SkillsConfig.VitWalkSpeed.Value / 100f;
            runBonus      = skillFactor * SkillsConfig.VitRunSpeed.Value / 100f;
            healthBonus   = skillFactor * SkillsConfig.VitMaxHealth.Value;
            staminaBonus  = skillFactor * SkillsConfig.VitMaxStamina.Value;
            eitrBonus     = skillFactor * SkillsConfig.VitMaxEitr.Value;
            miningMul     = 1f + skillFactor * SkillsConfig.VitMining.Value / 100f;
            woodMul       = 1f + skillFactor * SkillsConfig.VitWoodcutting.Value / 100f;
            fallReduce    = skillFactor * SkillsConfig.VitFallDamage.Value / 100f;

            ConstitutionLayer.Refresh(player);

            if (Plugin.Logging) Plugin.Log($"Vitality skillFactor={skillFactor}");

            player.m_jumpForce    = baseJumpForce    * (1 + skillFactor * SkillsConfig.VitJumpHeight.Value / 100f);
            player.m_staminaRegen = baseStaminaRegen * (1 + skillFactor * SkillsConfig.VitStaminaRegen.Value / 100f);
            SetEitrRegen(player, baseEitrRegen * (1 + skillFactor * SkillsConfig.VitEitrRegen.Value / 100f));
            player.m_swimStaminaDrainMinSkill = baseSwimDrainMin * (1 - skillFactor * SkillsConfig.VitSwimCost.Value / 100f);
            player.m_swimStaminaDrainMaxSkill = baseSwimDrainMax * (1 - skillFactor * SkillsConfig.VitSwimCost.Value / 100f);
            player.m_maxCarryWeight           = baseMaxCarry     + skillFactor * SkillsConfig.VitCarry.Value;
            player.m_jumpStaminaUsage         = baseJumpStamina  * (1 - skillFactor * SkillsConfig.VitJumpCost.Value / 100f);
            player.m_staminaRegenDelay        = baseStaminaDelay * (1 - skillFactor * SkillsConfig.VitStaminaDelay.Value / 100f);
            player.m_swimSpeed                = baseSwimSpeed    * (1 + skillFactor * SkillsConfig.VitSwimSpeed.Value / 100f);
            player.m_swimTurnSpeed            = baseSwimTurn     * (1 + skillFactor * SkillsConfig.VitSwimSpeed.Value / 100f);
            // If no local player exists, the recursive call returns at the null check.
            if (player != Player.m_localPlayer) Apply(Player.m_localPlayer);
        }

        private static void Capture(Player player)
        {
            baseJumpForce    = player.m_jumpForce;
            baseStaminaRegen = player.m_staminaRegen;
            baseEitrRegen    = GetEitrRegen(player);
            baseSwimDrainMin = player.m_swimStaminaDrainMinSkill;
            baseSwimDrainMax = player.m_swimStaminaDrainMaxSkill;
            baseMaxCarry     = player.m_maxCarryWeight;
            baseJumpStamina  = player.m_jumpStaminaUsage;
            baseStaminaDelay = player.m_staminaRegenDelay;
            baseSwimSpeed    = player.m_swimSpeed;
            baseSwimTurn     = player.m_swimTurnSpeed;
            captured = true;
        }

        // Looks up m_eiterRegen, falling back to the m_eitrRegen spelling.
        private static float GetEitrRegen(Player player)
        {
            ResolveEitrField();
            // If neither field is found, base eitr regen is 0 and SetEitrRegen does nothing.
            return eitrRegenField != null ? (float)eitrRegenField.GetValue(player) : 0f;
        }

        private static void SetEitrRegen(Player player, float value)
        {
            ResolveEitrField();
            eitrRegenField?.SetValue(player, value);
        }

        private static bool eitrFieldResolved;
        private static FieldInfo eitrRegenField;

        /// <summary>
        /// The lookup result, even null, is cached after the first call, so a missing field is not
        /// searched again.
        /// </summary>
        private static void ResolveEitrField()
        {
            if (eitrFieldResolved) return;
            eitrRegenField = AccessTools.Field(typeof(Player), "m_eiterRegen")
                          ?? AccessTools.Field(typeof(Player), "m_eitrRegen");
            eitrFieldResolved = true;
        }

        private static void Gain(Player player, float value)
        {
            // Every Vitality XP award is scaled by VitSkillGain.
            player.RaiseSkill(Plugin.VitalitySkill, value * SkillsConfig.VitSkillGain.Value);
        }

        // === Health / Stamina / Eitr bonuses ===

        [HarmonyPatch(typeof(Player), "UpdateFood")]
        private static class HealthRegenPatch
        {
            private static void Prefix(ref float ___m_foodRegenTimer)
            {
                if (___m_foodRegenTimer != 0f) return;
                // When the food regen timer has just reset to 0, it starts partway through
                // instead. With total 2 the timer starts at 5, leaving 10 / total of the 10-second
                // span.
                float total = skillFactor * SkillsConfig.VitHealthRegen.Value / 100 + 1;
                if (total > 0f)
                    ___m_foodRegenTimer = 10f - 10f / total;
            }
        }

        [HarmonyPatch(typeof(Player), "SetMaxHealth")]
        private static class MaxHealthPatch
        {
            private static void Prefix(ref float health) { health += healthBonus; }
        }

        [HarmonyPatch(typeof(Player), "SetMaxStamina")]
        private static class MaxStaminaPatch
        {
            private static void Prefix(ref float stamina) { stamina += staminaBonus; }
        }

        [HarmonyPatch(typeof(Player), "SetMaxEitr")]
        private static class MaxEitrPatch
        {
            private static void Prefix(ref float eitr)
            {
                // The bonus is added only when the player already has some eitr, so it never
                // creates an eitr pool from nothing.
                if (eitr > 0) eitr += eitrBonus;
            }
        }

        // === Walk / run speed (postfix adds bonus to vanilla return) ===

        [HarmonyPatch(typeof(Player), "GetJogSpeedFactor")]
        private static class WalkSpeedPatch
        {
            /// <summary>
            /// Additive, so a walk bonus of 0.1 raises a 1.0 jog factor to 1.1.
            /// </summary>
            private static void Postfix(ref float __result) { __result += walkBonus; }
        }

        [HarmonyPatch(typeof(Player), "GetRunSpeedFactor")]
        private static class RunSpeedPatch
        {
            private static void Postfix(ref float __result) { __result += runBonus; }
        }

        [HarmonyPatch(typeof(Character), "UpdateGroundContact")]
        private static class FallDamagePatch
        {
            private static void Prefix(Character __instance, ref float ___m_maxAirAltitude, bool ___m_groundContact)
            {
                // Acts on the frame the player touches ground. Falls over 4 units are shortened by
                // fallReduce: a 20-unit fall at 50% becomes 10.
                if (!___m_groundContact || !(__instance is Player)) return;
                float fallDistance = ___m_maxAirAltitude - __instance.transform.position.y;
                if (fallDistance > 4f)
                    ___m_maxAirAltitude -= fallDistance * fallReduce;
            }
        }

        [HarmonyPatch(typeof(Player), "OnJump")]
        private static class JumpPatch
        {
            private static void Prefix(Player __instance)
            {
                // Recomputes the jump's stamina cost after the equipment modifier, so XP is
                // granted only when the player can afford the jump.
                float jumpCost = __instance.m_jumpStaminaUsage
                               - __instance.m_jumpStaminaUsage
                               * __instance.GetEquipmentJumpStaminaModifier();
                if (__instance.HaveStamina(jumpCost * Game.m_moveStaminaRate))
                    Gain(__instance, 0.14f);
            }

            private static void Postfix(Player __instance, ref float ___m_maxAirAltitude)
            {
                // Measures the next fall from the jump height instead of the earlier peak, so a
                // double jump can reset fall distance.
                if (SkillsConfig.VitDoubleJumpFallReset.Value)
                    ___m_maxAirAltitude = __instance.transform.position.y;
            }
        }

        // When enabled, stops stamina regeneration while the player swims.
        [HarmonyPatch(typeof(SEMan), "ModifyStaminaRegen")]
        [HarmonyPriority(Priority.Last)]
        private static class SwimStaminaRegenPatch
        {
            private static void Postfix(SEMan __instance, ref float staminaMultiplier)
            {
                // The config entry is null-checked because the patch may run before it is bound.
                if (SkillsConfig.BlockStaminaRegenInWater == null ||
                    !SkillsConfig.BlockStaminaRegenInWater.Value)
                    return;

                Character character = __instance.m_character;
                if (character == null || !character.IsPlayer())
                    return;

                // Stamina regen stops only while swimming and not standing on the ground.
                if (character.IsSwimming() && !character.IsOnGround())
                    staminaMultiplier = 0f;
            }
        }

        [HarmonyPatch(typeof(Player), "UpdateStats", typeof(float))]
        private static class UpdateStatsPatch
        {
            private static void Prefix(Player __instance, float dt, out float __state)
            {
                // __state keeps the stamina from before UpdateStats so the Postfix can undo any
                // gain while swimming.
                __state = __instance.GetStamina();

                if (__instance.IsFlying())
                    return;

                if (__instance.IsRunning() && __instance.IsOnGround())
                    runSwimSkill += 0.1f * dt;

                if (__instance.InWater() && !__instance.IsOnGround())
                {
                    float currentStamina = __instance.GetStaminaPercentage();
                    // Swimming counts only while the stamina percentage is changing, at 0.25 per
                    // second.
                    if (!Mathf.Approximately(lastSwimStamina, currentStamina))
                        runSwimSkill += 0.25f * dt;
                    lastSwimStamina = currentStamina;
                }

                if (runSwimSkill >= 1f)
                {
                    // Pays out the whole accumulated amount, which can be slightly above 1, then
                    // starts over.
                    Gain(__instance, runSwimSkill);
                    runSwimSkill = 0f;
                }
            }

            [HarmonyPriority(Priority.Last)]
            private static void Postfix(Player __instance, float __state)
            {
                if (SkillsConfig.BlockStaminaRegenInWater == null ||
                    !SkillsConfig.BlockStaminaRegenInWater.Value)
                    return;

                // Any stamina gained during this update while swimming off the ground is undone.
                if (__instance.IsSwimming() && !__instance.IsOnGround() &&
                    __instance.GetStamina() > __state)
                    __instance.m_stamina = __state;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load))]
        private static class LoadPatch
        {
            private static void Postfix(Player __instance)
            {
                // Clearing captured makes Apply read fresh base values from the loaded player
                // before applying bonuses.
                captured = false;
                Apply(__instance);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnSkillLevelup))]
        private static class LevelUpPatch
        {
            private static void Postfix(Player __instance, Skills.SkillType skill)
            {
                // Both skills change values computed in Apply, so either level-up triggers a
                // recompute.
                if (skill == Plugin.VitalitySkill || skill == Plugin.ConstitutionSkill)
                    Apply(__instance);
            }
        }

        [HarmonyPatch(typeof(MineRock5), "DamageArea")]
        private static class MineRockPatch
        {
            private static void Prefix(MineRock5 __instance, HitData hit)
            {
                Player player = Player.m_localPlayer;
                // Only the local player's pickaxe hits count. XP uses the boosted damage: 100
                // damage with gain 1 gives 0.04 + 0.075 = 0.115.
                if (player == null || player.GetZDOID() != hit.m_attacker ||
                    hit.m_skill != Skills.SkillType.Pickaxes) return;
                hit.m_damage.m_pickaxe *= miningMul;
                Gain(player, 0.04f + hit.m_damage.m_pickaxe * 0.00075f * SkillsConfig.VitWorkDamageGain.Value);
                if (Plugin.Logging) Plugin.Log($"MineRock5 {__instance.name} dmg={hit.m_damage.m_pickaxe}");
            }
        }

        [HarmonyPatch(typeof(Destructible), "Damage")]
        private static class DestructiblePatch
        {
            private static void Prefix(Destructible __instance, HitData hit)
            {
                Player player = Player.m_localPlayer;
                if (player == null || player.GetZDOID() != hit.m_attacker) return;
                // A destructible counts as mining only if its object name contains "rock" (any
                // case). Other woodcutting hits on destructibles take the chop path, where 50 chop
                // damage gives 0.15 XP.
                if (hit.m_skill == Skills.SkillType.Pickaxes &&
                    __instance.name.IndexOf("rock", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    hit.m_damage.m_pickaxe *= miningMul;
                    Gain(player, 0.1f + hit.m_damage.m_pickaxe * 0.001f * SkillsConfig.VitWorkDamageGain.Value);
                }
                else if (hit.m_skill == Skills.SkillType.WoodCutting)
                {
                    hit.m_damage.m_chop *= woodMul;
                    Gain(player, 0.1f + hit.m_damage.m_chop * 0.001f * SkillsConfig.VitWorkDamageGain.Value);
                }
            }
        }

        [HarmonyPatch(typeof(TreeBase), "Damage")]
        private static class TreePatch
        {
            private static void Prefix(TreeBase __instance, HitData hit)
            {
                Player player = Player.m_localPlayer;
                if (player == null || player.GetZDOID() != hit.m_attacker) return;
                // The bonus and XP apply only when the tool tier reaches the tree's minimum.
                if (hit.m_skill == Skills.SkillType.WoodCutting && hit.m_toolTier >= __instance.m_minToolTier)
                {
                    hit.m_damage.m_chop *= woodMul;
                    Gain(player, 0.1f + hit.m_damage.m_chop * 0.001f * SkillsConfig.VitWorkDamageGain.Value);
                }
            }
        }

        [HarmonyPatch(typeof(TreeLog), "Damage")]
        private static class TreeLogPatch
        {
            private static void Prefix(TreeLog __instance, HitData hit)
            {
                Player player = Player.m_localPlayer;
                if (player == null || player.GetZDOID() != hit.m_attacker) return;
                // Same rule as trees: woodcutting hits at or above the log's minimum tool tier get
                // the chop multiplier and XP.
                if (hit.m_skill == Skills.SkillType.WoodCutting && hit.m_toolTier >= __instance.m_minToolTier)
                {
                    hit.m_damage.m_chop *= woodMul;
                    Gain(player, 0.1f + hit.m_damage.m_chop * 0.001f * SkillsConfig.VitWorkDamageGain.Value);
                }
            }
        }
    }
}
