// The start: plays the host's part and no more. BepInEx's: a config folder, the plugin's GameObject
// and AddComponent, whose Awake runs as Unity runs it. The game's: a player with Skills that wakes
// and loads. Then it prints the plugin's skills as that player has them.
using System;
using System.IO;
using BepInEx;
using Pelsavex.SkillsToPayBills;
using UnityEngine;

Paths.ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Console.WriteLine($"Config: {plugin.Config.ConfigFilePath}");

GameObject body = new GameObject("Player");
body.AddComponent<ZNetView>();
Skills skills = body.AddComponent<Skills>();
Player player = body.AddComponent<Player>();
Player.m_localPlayer = player;
player.Load();

foreach (Skills.SkillDef def in skills.m_skills)
{
    if (Enum.IsDefined(typeof(Skills.SkillType), def.m_skill)) continue;
    string icon = def.m_icon == null ? "none"
        : def.m_icon.name ?? $"embedded {def.m_icon.texture.width}x{def.m_icon.texture.height}";
    Console.WriteLine($"type={(int)def.m_skill} level={skills.GetSkill(def.m_skill).m_level} icon={icon}: {def.m_description}");
}
