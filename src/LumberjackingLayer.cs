using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Lumberjacking: chops hit harder and fell trees into more wood, falling trees hurt less, and
    // forests are quicker to cross. Replaces the Lumberjacking BepInEx plugin.
    internal static class LumberjackingLayer
    {
        /// <summary>
        /// Set while a local chop runs, so what the tree or log drops grows. The Finalizers clear it.
        /// </summary>
        internal static bool Chopping;

        // Only chops by the local player with a tool of at least the tree's tier count, as in
        // VitalityLayer.
        private static void Chop(HitData hit, int minToolTier)
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.GetZDOID() != hit.m_attacker ||
                hit.m_skill != Skills.SkillType.WoodCutting || hit.m_toolTier < minToolTier) return;
            float factor = SkillRegistry.Factor(player, Plugin.LumberjackingSkill);
            hit.m_damage.m_chop *= 1f + factor * (SkillsConfig.TreeDamage.Value - 1f);
            player.RaiseSkill(Plugin.LumberjackingSkill);
            Chopping = true;
        }

        private static float ForestFactor(Player player) =>
            WorldGenerator.InForest(player.transform.position)
                ? 1f + SkillRegistry.Factor(player, Plugin.LumberjackingSkill) * (SkillsConfig.ForestSpeed.Value - 1f)
                : 1f;

        [HarmonyPatch(typeof(TreeBase), "Damage")]
        private static class TreeChop
        {
            private static void Prefix(TreeBase __instance, HitData hit) => Chop(hit, __instance.m_minToolTier);
            private static void Finalizer() => Chopping = false;
        }

        [HarmonyPatch(typeof(TreeLog), "Damage")]
        private static class LogChop
        {
            private static void Prefix(TreeLog __instance, HitData hit) => Chop(hit, __instance.m_minToolTier);
            private static void Finalizer() => Chopping = false;
        }

        [HarmonyPatch(typeof(DropTable), nameof(DropTable.GetDropList))]
        private static class Yield
        {
            private static void Postfix(ref List<GameObject> __result)
            {
                if (!Chopping || Player.m_localPlayer == null) return;
                __result = MiningLayer.MoreDrops(__result, SkillRegistry.Factor(Player.m_localPlayer, Plugin.LumberjackingSkill) * (SkillsConfig.TreeYield.Value - 1f));
            }
        }

        // Damage from a falling tree or log, scaled by the hit player's own skill.
        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        private static class FallingTree
        {
            private static void Prefix(Character __instance, HitData hit)
            {
                if (!(__instance is Player player) || hit.m_hitType != HitData.HitType.Tree) return;
                hit.ApplyModifier(1f + SkillRegistry.Factor(player, Plugin.LumberjackingSkill) * (SkillsConfig.TreeFallDmg.Value - 1f));
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetJogSpeedFactor))]
        private static class ForestJog
        {
            private static void Postfix(Player __instance, ref float __result) { __result *= ForestFactor(__instance); }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetRunSpeedFactor))]
        private static class ForestRun
        {
            private static void Postfix(Player __instance, ref float __result) { __result *= ForestFactor(__instance); }
        }
    }
}
