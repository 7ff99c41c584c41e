/*
 * Provides the shared setup for every test class: a fixture that starts the plugin and the game's
 * singletons once, and a World helper that makes players, spawns components, builds hits and
 * recipes, counts drops and changes settings for a block. All test classes join the "Game"
 * collection, so they share one GameFixture and run one at a time against the same process-wide
 * statics.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The game's statics and Harmony are per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelsavex.SkillsToPayBills.Tests
{
    // Starts the plugin once, as the example does, and the game's scene objects beside it.
    public sealed class GameFixture
    {
        public GameFixture()
        {
            // Each run writes its config under a fresh folder in the temp directory, so the
            // settings file starts from defaults and runs never share edits.
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "skillstopaybills-tests", Guid.NewGuid().ToString("N"));
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // Game, ZNet, Minimap and InventoryGui sit together on one object and are reached by
            // tests through singletons such as ZNet.instance and InventoryGui.instance.
            GameObject main = new GameObject("_GameMain");
            main.AddComponent<Game>();
            main.AddComponent<ZNet>();
            main.AddComponent<Minimap>();
            main.AddComponent<InventoryGui>();
        }

        public Plugin Plugin { get; }
    }

    /// <summary>
    /// Binds the collection name to GameFixture; xUnit creates the fixture once for the whole
    /// collection and passes it to any constructor that asks for it.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    // The game's part in the tests.
    internal static class World
    {
        // The one local player, woken and loaded as the game does, at the given levels.
        internal static Player NewPlayer(params (Skills.SkillType skill, float level)[] levels)
        {
            // Clearing s_players first drops players left by earlier tests, so they are no longer
            // listed.
            Player.s_players.Clear();
            GameObject body = new GameObject("Player");
            body.AddComponent<ZNetView>();
            body.AddComponent<Skills>();
            Player player = body.AddComponent<Player>();
            Player.m_localPlayer = player;
            foreach ((Skills.SkillType skill, float level) in levels)
                player.GetSkills().GetSkill(skill).m_level = level;
            player.Load();
            return player;
        }

        internal static Skills.Skill Skill(Player player, Skills.SkillType skill) => player.GetSkills().GetSkill(skill);

        /// <summary>
        /// Adds each type in before, in order, through the generic AddComponent by reflection, then
        /// adds T last, so the components T needs already exist.
        /// </summary>
        internal static T Spawn<T>(string name, params Type[] before) where T : Component
        {
            GameObject go = new GameObject(name);
            foreach (Type type in before)
                typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(go, null);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Damage goes into the pickaxe slot for Pickaxes and the chop slot for WoodCutting; any
        /// other skill leaves both zero.
        /// </summary>
        internal static HitData Hit(Player attacker, Skills.SkillType skill, float damage, int toolTier = 0) => new HitData
        {
            m_attacker = attacker.GetZDOID(),
            m_skill = skill,
            m_toolTier = toolTier,
            m_damage = { m_pickaxe = skill == Skills.SkillType.Pickaxes ? damage : 0f, m_chop = skill == Skills.SkillType.WoodCutting ? damage : 0f }
        };

        /// <summary>
        /// Unity names instantiated copies with a "(Clone)" suffix; the count covers every such
        /// object still in the scene, including ones left by earlier tests.
        /// </summary>
        internal static int Dropped(string prefab) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == prefab + "(Clone)");

        internal static Recipe Recipe(string name, ItemDrop.ItemData.ItemType type, float food = 0f)
        {
            ItemDrop item = Spawn<ItemDrop>(name);
            // The shared name gets the "$item_" prefix, so SwordBronze becomes $item_SwordBronze.
            item.m_itemData.m_shared.m_name = "$item_" + name;
            item.m_itemData.m_shared.m_itemType = type;
            item.m_itemData.m_shared.m_food = food;
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = item;
            return recipe;
        }

        // Sets a setting for the length of a using block.
        internal static IDisposable Set<T>(ConfigEntry<T> entry, T value)
        {
            // The old value is captured before the change and put back on Dispose; an undisposed
            // result leaves the setting changed for later tests.
            T old = entry.Value;
            entry.Value = value;
            return new Undo(() => entry.Value = old);
        }

        private sealed class Undo : IDisposable
        {
            private readonly Action undo;
            public Undo(Action undo) { this.undo = undo; }
            public void Dispose() => undo();
        }
    }
}
