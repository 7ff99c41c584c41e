/*
 * Swaps icons onto the custom skills' definitions. Map and LoadTenacityIcon fill two tables during
 * plugin startup. The Skills.Awake postfix then hands the built definition list to Apply, which
 * copies each donor skill's sprite onto its mapped custom skill and then lays any embedded sprite
 * on top. The embedded PNG is read from the assembly's manifest resources and decoded through
 * ImageConversion.LoadImage, which is found by reflection. A missing resource or a failed decode
 * leaves that skill without an embedded icon.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills
{
    // Maps each custom skill to the built-in skill whose icon it takes, applied when
    // Skills.Awake has built its definitions. Skills without a built-in donor can take
    // a bespoke icon embedded in the assembly.
    internal static class SkillIcons
    {
        private const string TenacityIconResource = "Pelsavex.SkillsToPayBills.Assets.tenacity-icon.png";

        /// <summary>
        /// Keyed by custom skill and valued by donor skill; mapping the same custom skill twice
        /// keeps the last donor.
        /// </summary>
        private static readonly Dictionary<Skills.SkillType, Skills.SkillType> FromVanilla =
            new Dictionary<Skills.SkillType, Skills.SkillType>();

        /// <summary>
        /// Cached so repeat calls to LoadTenacityIcon decode the PNG only once; it stays null after
        /// a failed load, so the next call tries again.
        /// </summary>
        private static Sprite _tenacitySprite;

        // Bespoke icons shipped in the mod's own assembly, for skills with no vanilla one.
        private static readonly Dictionary<Skills.SkillType, Sprite> Embedded =
            new Dictionary<Skills.SkillType, Sprite>();

        internal static void Map(Skills.SkillType custom, Skills.SkillType vanilla)
        {
            FromVanilla[custom] = vanilla;
        }

        internal static void LoadTenacityIcon(Skills.SkillType tenacity)
        {
            if (_tenacitySprite == null)
                _tenacitySprite = LoadSpriteFromEmbedded(TenacityIconResource);
            if (_tenacitySprite != null)
                Embedded[tenacity] = _tenacitySprite;
        }

        internal static void Apply(List<Skills.SkillDef> skills)
        {
            if (skills == null || skills.Count == 0) return;

            // Donor sprites are gathered first, so a custom skill whose donor sits later in the
            // list still gets its icon; with duplicate skill types, the last non-null icon wins.
            Dictionary<Skills.SkillType, Sprite> byType = new Dictionary<Skills.SkillType, Sprite>();
            for (int n = 0; n < skills.Count; n++)
            {
                Skills.SkillDef def = skills[n];
                if (def != null && def.m_icon != null)
                    byType[def.m_skill] = def.m_icon;
            }

            foreach (KeyValuePair<Skills.SkillType, Skills.SkillType> pair in FromVanilla)
            {
                // A donor with no icon in this list is skipped, and the custom skill keeps its
                // current icon.
                if (!byType.TryGetValue(pair.Value, out Sprite donor)) continue;
                for (int n = 0; n < skills.Count; n++)
                {
                    Skills.SkillDef def = skills[n];
                    if (def != null && def.m_skill == pair.Key)
                        def.m_icon = donor;
                }
            }

            // Embedded sprites are applied after the donor pass, so for a skill present in both
            // tables the embedded icon wins.
            foreach (KeyValuePair<Skills.SkillType, Sprite> pair in Embedded)
            {
                for (int n = 0; n < skills.Count; n++)
                {
                    Skills.SkillDef def = skills[n];
                    if (def != null && def.m_skill == pair.Key && pair.Value != null)
                        def.m_icon = pair.Value;
                }
            }
        }

        private static Sprite LoadSpriteFromEmbedded(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Plugin.LogWarning($"Skill icon not found in assembly: {resourceName}");
                    return null;
                }
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);

                // On success, LoadImage replaces the 2x2 starting size with the PNG's own
                // dimensions, which the rectangle below then covers.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!TryDecodePng(texture, data))
                {
                    // On a failed decode the texture is destroyed, so the unused object does not
                    // linger.
                    Object.Destroy(texture);
                    return null;
                }

                // The pivot is at the center and the scale is 100 pixels per unit; the rectangle
                // spans the whole decoded image.
                return Sprite.Create(texture,
                    new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f), 100f);
            }
        }

        // UnityEngine.ImageConversion.LoadImage(Texture2D, byte[]) without a hard
        // link to the UnityEngine.ImageConversionModule assembly, resolved at
        // runtime through AccessTools.
        private static bool TryDecodePng(Texture2D texture, byte[] data)
        {
            System.Type imageConversion = AccessTools.TypeByName("UnityEngine.ImageConversion");
            if (imageConversion == null) return false;

            MethodInfo loadImage = AccessTools.Method(imageConversion, "LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
            if (loadImage == null) return false;

            object result = loadImage.Invoke(null, new object[] { texture, data });
            // Anything other than a true return, including a null result, counts as a failed
            // decode.
            return result is bool ok && ok;
        }

        // Once Skills.Awake has built its skill definitions, give the custom skills
        // their mapped icons.
        [HarmonyPatch(typeof(Skills), "Awake")]
        private static class SkillsAwakePatch
        {
            /// <summary>
            /// The three-underscore parameter is Harmony's injection of the private m_skills field
            /// of the Skills instance.
            /// </summary>
            private static void Postfix(List<Skills.SkillDef> ___m_skills)
            {
                Apply(___m_skills);
            }
        }
    }
}
