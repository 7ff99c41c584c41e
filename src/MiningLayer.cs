using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Mining: pickaxe hits on rocks raise the skill, hit harder and break into more ore, and
    // explosive mining, toggled by its hotkey, can break a whole rock at once. Replaces the Mining
    // BepInEx plugin.
    internal static class MiningLayer
    {
        /// <summary>
        /// Set while a local pickaxe hit on a rock runs, so what the rock drops grows. The
        /// Finalizers clear it.
        /// </summary>
        internal static bool Mining;
        private static bool explosive;
        private static bool exploding;

        private static bool LocalPickaxeHit(HitData hit, out Player player)
        {
            player = Player.m_localPlayer;
            return player != null && player.GetZDOID() == hit.m_attacker && hit.m_skill == Skills.SkillType.Pickaxes;
        }

        private static void Hit(Player player, HitData hit)
        {
            float factor = SkillRegistry.Factor(player, Plugin.MiningSkill);
            hit.m_damage.m_pickaxe *= 1f + factor * (SkillsConfig.MiningDamage.Value - 1f);
            player.RaiseSkill(Plugin.MiningSkill);
            Mining = true;
        }

        /// <summary>
        /// Grows drops as Ranching grows tame drops. Example: extra 1.3 gives each stack × 2, with a
        /// 30% chance of × 3.
        /// </summary>
        internal static List<GameObject> MoreDrops(List<GameObject> drops, float extra)
        {
            int bonus = (UnityEngine.Random.Range(0f, 1f) < extra % 1f ? 1 : 0) + (int)extra;
            List<GameObject> more = new List<GameObject>();
            foreach (GameObject item in drops)
                for (int i = 0; i <= bonus; i++) more.Add(item);
            return more;
        }

        // The hotkey toggles explosive mining while the local player stands still.
        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        private static class Toggle
        {
            private static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer || !SkillsConfig.MiningExplodeHotkey.Value.IsDown()) return;
                // Moving is told apart as Pack Horse does.
                if (__instance.m_currentVel.magnitude > 0.1f) return;
                explosive = !explosive;
                __instance.Message(MessageHud.MessageType.Center, "Explosive mining " + (explosive ? "on" : "off"));
            }
        }

        [HarmonyPatch(typeof(MineRock5), "DamageArea")]
        private static class RockArea
        {
            private static void Prefix(HitData hit)
            {
                // The areas an explosion breaks drop with the yield, but give no more XP.
                if (exploding) Mining = true;
                else if (LocalPickaxeHit(hit, out Player player)) Hit(player, hit);
            }

            // While explosive mining is on, a hit has the chance factor × MiningExplodeChance of
            // breaking every area left. A requirement of 0 turns it off.
            private static void Postfix(MineRock5 __instance, HitData hit)
            {
                if (exploding || !explosive || !LocalPickaxeHit(hit, out Player player)) return;
                float factor = SkillRegistry.Factor(player, Plugin.MiningSkill);
                if (SkillsConfig.MiningExplodeLevel.Value <= 0 || factor < SkillsConfig.MiningExplodeLevel.Value / 100f) return;
                if (UnityEngine.Random.value >= factor * SkillsConfig.MiningExplodeChance.Value) return;
                exploding = true;
                try
                {
                    for (int i = 0; i < __instance.m_hitAreas.Count; i++)
                    {
                        float health = __instance.m_hitAreas[i].m_health;
                        if (health > 0f)
                            __instance.DamageArea(i, new HitData { m_attacker = hit.m_attacker, m_skill = hit.m_skill, m_damage = { m_pickaxe = health } });
                    }
                }
                finally { exploding = false; }
            }

            private static void Finalizer() => Mining = false;
        }

        [HarmonyPatch(typeof(Destructible), "Damage")]
        private static class RockDestructible
        {
            private static void Prefix(Destructible __instance, HitData hit)
            {
                // A Destructible counts as a rock by its name, as in VitalityLayer.
                if (LocalPickaxeHit(hit, out Player player) &&
                    __instance.name.IndexOf("rock", StringComparison.OrdinalIgnoreCase) >= 0)
                    Hit(player, hit);
            }

            private static void Finalizer() => Mining = false;
        }

        [HarmonyPatch(typeof(DropTable), nameof(DropTable.GetDropList))]
        private static class Yield
        {
            private static void Postfix(ref List<GameObject> __result)
            {
                if (!Mining || Player.m_localPlayer == null) return;
                __result = MoreDrops(__result, SkillRegistry.Factor(Player.m_localPlayer, Plugin.MiningSkill) * (SkillsConfig.MiningYield.Value - 1f));
            }
        }
    }
}
