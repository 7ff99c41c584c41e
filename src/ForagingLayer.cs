using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Foraging: picking collectibles has a Foraging-scaled chance of a bigger
    // haul and a shorter respawn timer, replacing the Foraging BepInEx plugin.
    internal static class ForagingLayer
    {
        // What counts as foraging, by SkillsConfig.ForagingScope: "Everything" is
        // every pickable, "NoCrops" leaves out planted crops (piece_nonsolid) and
        // multi-item drops on the item layer, anything else counts respawning
        // pickables other than wood and dragon eggs.
        internal static bool IsForaging(Pickable pickable)
        {
            if (pickable == null || pickable.m_itemPrefab == null) return false;
            string scope = SkillsConfig.ForagingScope.Value;
            if (string.Equals(scope, "Everything", System.StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(scope, "NoCrops", System.StringComparison.OrdinalIgnoreCase))
            {
                int plant = LayerMask.NameToLayer("piece_nonsolid");
                int drop = LayerMask.NameToLayer("item");
                int layer = pickable.gameObject.layer;
                // Item-layer pickables still count when they give a single item.
                return layer != plant && (layer != drop || pickable.m_amount <= 1);
            }
            // Wood and dragon eggs are matched by prefab name.
            return pickable.m_respawnTimeMinutes > 0f && pickable.m_itemPrefab.name != "Wood"
                && pickable.m_itemPrefab.name != "DragonEgg";
        }

        // Mirror the player's skill factor for the owner-only pick check below.
        [HarmonyPatch(typeof(Player), "Update")]
        private static class Sync
        {
            private static void Postfix(Player __instance)
            {
                // Written to the player's ZDO every frame, so whichever peer owns a pickable can
                // read the picker's factor.
                if (__instance == Player.m_localPlayer)
                    __instance.m_nview.GetZDO().Set("Foraging Skill Factor", SkillRegistry.Factor(__instance, Plugin.ForagingSkill));
            }
        }

        // A pick gives Foraging XP and maybe a bigger stack; the timer comes later.
        [HarmonyPatch(typeof(Pickable), "RPC_Pick")]
        private static class Pick
        {
            private static void Prefix(Pickable __instance, long sender, ref int __state)
            {
                // -1 means no boost. Otherwise this holds the original amount for Postfix and
                // Finalizer.
                __state = -1;
                // Only the owner handles the pick; picked or non-foraging pickables are ignored.
                if (!__instance.m_nview.IsOwner() || __instance.m_picked || !IsForaging(__instance)) return;

                // The picker is found by matching the RPC sender to the user id on the player's
                // ZDO. No match means no XP and no boost.
                Player player = Player.s_players.Find((Player p) => p.m_nview.GetZDO().m_uid.UserID == sender);
                if (player == null) return;
                player.RaiseSkill(Plugin.ForagingSkill);

                // A factor that was never synced reads 0, so the pick is never boosted.
                float factor = player.m_nview.GetZDO().GetFloat("Foraging Skill Factor", 0f);
                if (Random.Range(0f, 1f) < factor)
                {
                    __state = __instance.m_amount;
                    int multiply = Mathf.FloorToInt(SkillsConfig.ForagingYield.Value);
                    // ForagingYield 2.5 multiplies the amount by 2, with a 50% chance of ×3
                    // instead.
                    __instance.m_amount *= multiply + (Random.Range(0f, 1f) < SkillsConfig.ForagingYield.Value - multiply ? 1 : 0);
                }
            }

            // A boosted pick also moves the picked time back, shortening the respawn
            // by the picker's factor.
            private static void Postfix(Pickable __instance, long sender, int __state)
            {
                if (__state < 0 || !IsForaging(__instance)) return;

                Player player = Player.s_players.Find((Player p) => p.m_nview.GetZDO().m_uid.UserID == sender);
                if (player == null) return;

                long picked = __instance.m_nview.GetZDO().GetLong("picked_time", 0L);
                float factor = player.m_nview.GetZDO().GetFloat("Foraging Skill Factor", 0f);
                ZDO zdo = __instance.m_nview.GetZDO();
                // Ticks are 100 ns, so one minute is 6e8. Example: 60-minute respawn,
                // ForagingRespawnSpeed 2, factor 0.5 moves it 60 × 0.5 × 0.5 = 15 minutes earlier.
                // The result never goes below DateTime.MinValue.
                zdo.Set("picked_time", System.Math.Max(System.DateTime.MinValue.Ticks,
                    picked - (long)(__instance.m_respawnTimeMinutes * 6e8f * (1d - 1d / SkillsConfig.ForagingRespawnSpeed.Value) * factor)));
            }

            private static void Finalizer(Pickable __instance, int __state)
            {
                // Finalizer runs even if the pick throws. It restores the amount so the multiplier
                // never stays on the pickable.
                if (__state > -1) __instance.m_amount = __state;
            }
        }

        // Past ForagingRespawnDisplay, the hover text shows the time left until respawn.
        [HarmonyPatch(typeof(Pickable), "GetHoverText")]
        private static class Hover
        {
            private static void Postfix(Pickable __instance, ref string __result)
            {
                // Shown only once the local factor reaches ForagingRespawnDisplay as a percentage;
                // 50 needs factor 0.5.
                if (__instance.m_nview.IsValid() && __instance.m_picked && __instance.m_respawnTimeMinutes > 0f
                    && SkillsConfig.ForagingRespawnDisplay.Value > 0
                    && SkillRegistry.Factor(Player.m_localPlayer, Plugin.ForagingSkill) >= SkillsConfig.ForagingRespawnDisplay.Value / 100f)
                {
                    System.DateTime picked = new System.DateTime(__instance.m_nview.GetZDO().GetLong("picked_time", 0L));
                    System.TimeSpan left = System.TimeSpan.FromMinutes(__instance.m_respawnTimeMinutes) - (ZNet.instance.GetTime() - picked);
                    // Sub-second ticks are dropped. The "c" format prints [-][d.]hh:mm:ss.
                    __result += "\nRespawn in: " + (left - new System.TimeSpan(left.Ticks % System.TimeSpan.TicksPerSecond)).ToString("c");
                }
            }
        }
    }
}
