/*
 * Declares the mod's tunable settings as static BepInEx ConfigEntry fields and binds them all to
 * one ConfigFile in Bind. Each entry ties a section and key in the config file to a typed value
 * with a default, and readers get the current setting through the field's Value. Every field is
 * null until Bind has run, so Bind must be called before anything reads a setting. Two helpers
 * build the descriptions: most entries get an IsAdminOnly tag, and some also get an
 * AcceptableValueRange that bounds their value.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Pelsavex.SkillsToPayBills;

/// <summary>
/// Only Bind assigns these fields. Because they are static, every reader in the process sees the
/// same entry objects, and calling Bind again would replace them with entries from whatever
/// ConfigFile is passed.
/// </summary>
internal static class SkillsConfig
{
    /// <summary>
    /// The null-forgiving null! only silences nullable warnings; this field and every field below
    /// stay null until Bind runs, and reading Value earlier throws a NullReferenceException.
    /// </summary>
    internal static ConfigEntry<bool> LoggingEnabled = null!;

    // Constitution
    internal static ConfigEntry<float> ConBaseHealth = null!;
    internal static ConfigEntry<float> ConBaseStamina = null!;
    internal static ConfigEntry<float> ConFoodHealthGain = null!;
    internal static ConfigEntry<float> ConFoodStaminaGain = null!;
    internal static ConfigEntry<float> ConHealthPerPoint = null!;
    internal static ConfigEntry<float> ConStaminaPerPoint = null!;
    internal static ConfigEntry<float> ConActivityToSkill = null!;

    // Vitality
    internal static ConfigEntry<float> VitMaxHealth = null!;
    internal static ConfigEntry<float> VitHealthRegen = null!;
    internal static ConfigEntry<float> VitMaxStamina = null!;
    internal static ConfigEntry<float> VitMaxEitr = null!;
    internal static ConfigEntry<float> VitStaminaRegen = null!;
    internal static ConfigEntry<float> VitEitrRegen = null!;
    internal static ConfigEntry<float> VitStaminaDelay = null!;
    internal static ConfigEntry<float> VitJumpCost = null!;
    internal static ConfigEntry<float> VitSwimCost = null!;
    /// <summary>
    /// This field has no Vit prefix but is bound in the Vitality section under the key
    /// BlockStaminaRegenInWater, with a default of true.
    /// </summary>
    internal static ConfigEntry<bool> BlockStaminaRegenInWater = null!;
    internal static ConfigEntry<float> VitWalkSpeed = null!;
    internal static ConfigEntry<float> VitRunSpeed = null!;
    internal static ConfigEntry<float> VitSwimSpeed = null!;
    internal static ConfigEntry<float> VitCarry = null!;
    internal static ConfigEntry<float> VitJumpHeight = null!;
    internal static ConfigEntry<float> VitFallDamage = null!;
    /// <summary>
    /// This switch is bound under Vitality with the key DoubleJumpFallDamageReset, which differs
    /// from the field name. Search the config file by the key, not by the field.
    /// </summary>
    internal static ConfigEntry<bool> VitDoubleJumpFallReset = null!;
    internal static ConfigEntry<float> VitWoodcutting = null!;
    internal static ConfigEntry<float> VitMining = null!;
    internal static ConfigEntry<float> VitSkillGain = null!;
    internal static ConfigEntry<float> VitWorkDamageGain = null!;

    // Body death loss (shared by con+vit)
    internal static ConfigEntry<int> BodySkillDeathLoss = null!;

    // Tenacity
    internal static ConfigEntry<float> TenacityGain = null!;
    internal static ConfigEntry<float> TenacityEffect = null!;
    /// <summary>
    /// In each skill group the loss setting is an int percentage capped to 0..100 by its range. The
    /// gain and effect settings are floats.
    /// </summary>
    internal static ConfigEntry<int> TenacityLoss = null!;

    // PackHorse
    internal static ConfigEntry<float> PackHorseGain = null!;
    internal static ConfigEntry<float> PackHorseEffect = null!;
    internal static ConfigEntry<int> PackHorseLoss = null!;

    // Blacksmithing
    internal static ConfigEntry<int> Wb1 = null!, Wb2 = null!, Forge1 = null!, Forge2 = null!;
    /// <summary>
    /// These are blacksmithing level thresholds, and their descriptions say 0 disables the feature.
    /// They are bound without a range, so negative values or values above 100 are stored exactly as
    /// written.
    /// </summary>
    internal static ConfigEntry<int> BlackForge1 = null!, BlackForge2 = null!, Galdr1 = null!, Galdr2 = null!;
    internal static ConfigEntry<int> RepairLevel = null!, ExtraUpgradeLevel = null!;
    /// <summary>
    /// Per their descriptions, these two floats are the durability values at skill 0 and at skill
    /// 100. Neither has a range.
    /// </summary>
    internal static ConfigEntry<float> BaseDurability = null!, DurabilityFactor = null!;
    /// <summary>
    /// FirstCraftBonus is an XP amount. XpReduceThreshold is a craft count, and its description
    /// says 0 turns the reduction off.
    /// </summary>
    internal static ConfigEntry<int> FirstCraftBonus = null!, XpReduceThreshold = null!;
    internal static ConfigEntry<float> XpReduceFactor = null!, BlacksmithingGain = null!;
    internal static ConfigEntry<int> BlacksmithingLoss = null!;

    // Mining
    internal static ConfigEntry<float> MiningDamage = null!, MiningYield = null!, MiningExplodeChance = null!, MiningGain = null!;
    internal static ConfigEntry<int> MiningExplodeLevel = null!, MiningLoss = null!;
    /// <summary>
    /// A KeyboardShortcut entry is stored as text in the file, and a default built in code is
    /// written out when the key is missing.
    /// </summary>
    internal static ConfigEntry<KeyboardShortcut> MiningExplodeHotkey = null!;

    // Lumberjacking
    internal static ConfigEntry<float> TreeYield = null!, TreeDamage = null!, TreeFallDmg = null!, ForestSpeed = null!, LumberjackingGain = null!;
    internal static ConfigEntry<int> LumberjackingLoss = null!;

    // Foraging
    internal static ConfigEntry<string> ForagingScope = null!;
    internal static ConfigEntry<float> ForagingYield = null!, ForagingRespawnSpeed = null!, ForagingGain = null!;
    internal static ConfigEntry<int> ForagingRespawnDisplay = null!, ForagingLoss = null!;

    // Farming
    internal static ConfigEntry<float> GrowSpeed = null!, CropYield = null!, FarmingGain = null!;
    /// <summary>
    /// All four are ints. Only FarmingLoss has a range, so the three level and percentage values
    /// accept any int.
    /// </summary>
    internal static ConfigEntry<int> ShowProgressLevel = null!, IgnoreBiomeLevel = null!, StaminaReducePerLevel = null!, FarmingLoss = null!;

    // Ranching
    internal static ConfigEntry<float> RanchDrop = null!, RanchTame = null!, RanchingGain = null!;
    /// <summary>
    /// RanchLevelUpChance is an int with no range, unlike RanchingLoss, which is capped to 0..100.
    /// </summary>
    internal static ConfigEntry<int> RanchFoodLevel = null!, RanchCalmLevel = null!, RanchPregLevel = null!, RanchLevelUpLevel = null!, RanchLevelUpChance = null!, RanchingLoss = null!;

    // Cooking
    internal static ConfigEntry<int> CookTimeReduce = null!, HappyLevel = null!, HappyMinutes = null!, CookingLoss = null!;
    /// <summary>
    /// HappySpeed is a plain multiplier with a default of 1.05, bound without a range.
    /// </summary>
    internal static ConfigEntry<float> HappySpeed = null!, CookingGain = null!;

    // Sailing
    internal static ConfigEntry<float> ShipSpeed = null!, ExploreRadius = null!, ShipHealth = null!, NudgeForce = null!, SailingGain = null!;
    /// <summary>
    /// AllowNudge is admin-tagged like the other Sailing settings, but the key it works with is
    /// not.
    /// </summary>
    internal static ConfigEntry<bool> AllowNudge = null!;
    /// <summary>
    /// NudgeKey is bound with a plain string description, so it has no IsAdminOnly tag.
    /// </summary>
    internal static ConfigEntry<KeyboardShortcut> NudgeKey = null!;
    internal static ConfigEntry<int> SailingLoss = null!;

    /// <summary>
    /// Builds a description with no value constraint and a new ConfigurationManagerAttributes whose
    /// IsAdminOnly is set. Each call creates its own attributes object, so no two entries share
    /// one.
    /// </summary>
    private static ConfigDescription Admin(string desc) =>
        new(desc, null, new ConfigurationManagerAttributes { IsAdminOnly = true });

    /// <summary>
    /// Works like Admin but also attaches the given range. BepInEx clamps values that are loaded or
    /// assigned into that range. For example, a loss of 150 in the file reads back as 100, and a
    /// gain factor of 0 becomes 0.01.
    /// </summary>
    private static ConfigDescription AdminRange(string desc, AcceptableValueBase range) =>
        new(desc, range, new ConfigurationManagerAttributes { IsAdminOnly = true });

    /// <summary>
    /// Registers every entry against the given file. For each Bind call, BepInEx looks up the
    /// section and key, uses the saved value if one is present and parses, and otherwise uses the
    /// default. The section and key strings are a setting's identity. Renaming either one, even to
    /// fix wording, makes an existing file's value go unused and brings back the default.
    /// </summary>
    internal static void Bind(ConfigFile config)
    {
        // Logging is bound with a plain string rather than through Admin, so this switch carries
        // no admin-only tag.
        LoggingEnabled = config.Bind("Logging", "Logging Enabled", false, "Enable extra log lines.");

        // The defaults are float literals because Bind infers the entry type from the default.
        // Writing 10 instead of 10f would produce ConfigEntry<int>, which does not compile against
        // these float fields.
        ConBaseHealth = config.Bind("Constitution", "BaseHealthAdjust", 10f, Admin("Health added to the base pool."));
        ConBaseStamina = config.Bind("Constitution", "BaseStaminaAdjust", 10f, Admin("Stamina added to the base pool."));
        ConFoodHealthGain = config.Bind("Constitution", "ConstitutionGainHealthModifier", 0.2f, Admin("Food-health constitution XP."));
        ConFoodStaminaGain = config.Bind("Constitution", "ConstitutionGainStaminaModifier", 0.2f, Admin("Food-stamina constitution XP."));
        ConHealthPerPoint = config.Bind("Constitution", "HealthPerConstitution", 0.5f, Admin("Health per constitution level."));
        ConStaminaPerPoint = config.Bind("Constitution", "StaminaPerConstitution", 0.5f, Admin("Stamina per constitution level."));
        // The key text is matched exactly against saved files. It must stay spelled as written for
        // existing values to keep loading.
        ConActivityToSkill = config.Bind("Constitution", "ActivityToSkillModifer", 1f, Admin("Stamina spent before food XP applies."));

        // The Vitality descriptions give each effect at vitality 100. Nothing in this class scales
        // or checks them, and none of them has a range.
        VitMaxHealth = config.Bind("Vitality", "MaxIncrease", 125f, Admin("Extra max health at vitality 100."));
        VitHealthRegen = config.Bind("Vitality", "RegenerationIncrease", 100f, Admin("Health regen increase % at vitality 100."));
        VitMaxStamina = config.Bind("Vitality", "MaxStaminaIncrease", 150f, Admin("Extra max stamina at vitality 100."));
        VitMaxEitr = config.Bind("Vitality", "MaxEitrIncrease", 40f, Admin("Extra max eitr at vitality 100."));
        VitStaminaRegen = config.Bind("Vitality", "StaminaRegenerationIncrease", 24f, Admin("Stamina regen increase % at vitality 100."));
        VitEitrRegen = config.Bind("Vitality", "EitrRegenerationIncrease", 72f, Admin("Eitr regen increase % at vitality 100."));
        VitStaminaDelay = config.Bind("Vitality", "RegenerationDelayReduction", 50f, Admin("Stamina regen delay reduction % at vitality 100."));
        VitJumpCost = config.Bind("Vitality", "JumpCostReduction", 50f, Admin("Jump stamina cost reduction % at vitality 100."));
        VitSwimCost = config.Bind("Vitality", "SwimCostReduction", 75f, Admin("Swim stamina cost reduction % at vitality 100."));
        // Its default is true, so stamina regen is blocked while swimming off the ground unless an
        // admin turns this off.
        BlockStaminaRegenInWater = config.Bind("Vitality", "BlockStaminaRegenInWater", true, Admin("Force stamina regen to 0 while swimming not on ground."));
        VitWalkSpeed = config.Bind("Vitality", "WalkingBase", 12.5f, Admin("Walk speed increase at vitality 100."));
        VitRunSpeed = config.Bind("Vitality", "RunBase", 12.5f, Admin("Run speed increase at vitality 100."));
        VitSwimSpeed = config.Bind("Vitality", "SwimBase", 100f, Admin("Swim speed increase % at vitality 100."));
        VitCarry = config.Bind("Vitality", "Carryweight", 400f, Admin("Extra carry weight at vitality 100."));
        VitJumpHeight = config.Bind("Vitality", "JumpHeight", 10f, Admin("Jump height increase % at vitality 100."));
        VitFallDamage = config.Bind("Vitality", "FallDamageReduction", 10f, Admin("Fall damage reduction % at vitality 100."));
        // The bool defaults in this section are written as true and false literals, which makes
        // these ConfigEntry<bool> to match their fields.
        VitDoubleJumpFallReset = config.Bind("Vitality", "DoubleJumpFallDamageReset", true, Admin("Reset fall height on jump."));
        VitWoodcutting = config.Bind("Vitality", "WoodcuttingIncrease", 25f, Admin("Chop damage increase % at vitality 100."));
        VitMining = config.Bind("Vitality", "MiningIncrease", 25f, Admin("Pickaxe damage increase % at vitality 100."));
        VitSkillGain = config.Bind("Vitality", "GeneralMultiplier", 1f, Admin("Vitality XP multiplier."));
        VitWorkDamageGain = config.Bind("Vitality", "WorkDamageMultiplier", 1f, Admin("Extra vitality XP from tool damage."));

        // The Death section holds one setting shared by Vitality and Constitution, capped to
        // 0..100. A saved value of -5 is clamped to 0, which means no loss.
        BodySkillDeathLoss = config.Bind("Death", "Vitality and Constitution death loss", 5, AdminRange("Percent of Vitality and Constitution lost on death (floored).", new AcceptableValueRange<int>(0, 100)));

        // The lower bound is 0.01, not 0, so gain cannot be set to zero from the file: a 0 is
        // clamped up to 0.01.
        TenacityGain = config.Bind("Tenacity", "Skill gain factor", 1f, AdminRange("XP rate.", new AcceptableValueRange<float>(0.01f, 5f)));
        TenacityEffect = config.Bind("Tenacity", "Skill effect factor", 0.1f, AdminRange("Power vs default 20% DR at 100.", new AcceptableValueRange<float>(0.01f, 5f)));
        // Tenacity and PackHorse reuse the same key strings. This is valid because keys only need
        // to be unique within a section.
        TenacityLoss = config.Bind("Tenacity", "Skill loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        PackHorseGain = config.Bind("PackHorse", "Skill gain factor", 1f, AdminRange("XP rate.", new AcceptableValueRange<float>(0.01f, 5f)));
        // Per its description, the carry multiplier at 100 is 1 plus this factor. The default 0.2
        // therefore means 1.2.
        PackHorseEffect = config.Bind("PackHorse", "Skill effect factor", 0.2f, AdminRange("Carry multiplier power (1 + factor at 100).", new AcceptableValueRange<float>(0.01f, 5f)));
        PackHorseLoss = config.Bind("PackHorse", "Skill loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        // These workstation thresholds use Admin without a range, so 0, which the descriptions
        // call disabled, and any other int are accepted.
        Wb1 = config.Bind("Blacksmithing", "Skill Level for first Workbench Upgrade", 10, Admin("0 disables."));
        Wb2 = config.Bind("Blacksmithing", "Skill Level for second Workbench Upgrade", 20, Admin("0 disables."));
        Forge1 = config.Bind("Blacksmithing", "Skill Level for first Forge Upgrade", 30, Admin("0 disables."));
        Forge2 = config.Bind("Blacksmithing", "Skill Level for second Forge Upgrade", 40, Admin("0 disables."));
        BlackForge1 = config.Bind("Blacksmithing", "Skill Level for first Black Forge Upgrade", 50, Admin("0 disables."));
        BlackForge2 = config.Bind("Blacksmithing", "Skill Level for second Black Forge Upgrade", 60, Admin("0 disables."));
        // The Galdr defaults of 50 and 60 match the Black Forge defaults, so both tables' upgrades
        // unlock at the same levels unless changed.
        Galdr1 = config.Bind("Blacksmithing", "Skill Level for first Galdr Table Upgrade", 50, Admin("0 disables."));
        Galdr2 = config.Bind("Blacksmithing", "Skill Level for second Galdr Table Upgrade", 60, Admin("0 disables."));
        RepairLevel = config.Bind("Blacksmithing", "Skill Level for Inventory Repair", 70, Admin("0 disables."));
        ExtraUpgradeLevel = config.Bind("Blacksmithing", "Skill Level for Extra Upgrade Level", 80, Admin("0 disables."));
        BaseDurability = config.Bind("Blacksmithing", "Base Durability Factor", 1f, Admin("Durability at skill 0."));
        DurabilityFactor = config.Bind("Blacksmithing", "Durability Factor", 2f, Admin("Durability at skill 100."));
        FirstCraftBonus = config.Bind("Blacksmithing", "First Craft Bonus", 75, Admin("Bonus XP first craft of an item."));
        // This is a craft count before the XP cut begins, and its description says 0 turns the cut
        // off. It has no range, so negative values are kept.
        XpReduceThreshold = config.Bind("Blacksmithing", "Experience Reduction Threshold", 5, Admin("Crafts before XP drops. 0 off."));
        // According to its description, this cut is additive and applies once per threshold step.
        XpReduceFactor = config.Bind("Blacksmithing", "Experience Reduction Factor", 0.5f, Admin("Additive XP cut per threshold."));
        // Every "Skill Experience Gain Factor" entry shares the 0.01..5 range, and every matching
        // loss entry shares 0..100.
        BlacksmithingGain = config.Bind("Blacksmithing", "Skill Experience Gain Factor", 0.2f, AdminRange("XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        BlacksmithingLoss = config.Bind("Blacksmithing", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        MiningDamage = config.Bind("Mining", "Mining Damage Factor", 3f, Admin("Pickaxe damage at 100."));
        MiningYield = config.Bind("Mining", "Mining Yield Factor", 2f, Admin("Ore yield at 100."));
        // This is a level requirement, and its description says 0 disables it. It has no range.
        MiningExplodeLevel = config.Bind("Mining", "Mining Explosion Level Requirement", 50, Admin("0 disables."));
        MiningExplodeChance = config.Bind("Mining", "Mining Explosion Chance", 1f, Admin("Chance at 100."));
        // The default shortcut is T with LeftControl as its modifier. It is bound with a plain
        // string, so it has no admin-only tag.
        MiningExplodeHotkey = config.Bind("Mining", "Toggle Explosive Mining Hotkey", new KeyboardShortcut(KeyCode.T, KeyCode.LeftControl), "Stand still to toggle.");
        MiningGain = config.Bind("Mining", "Skill Experience Gain Factor", 0.2f, AdminRange("XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        MiningLoss = config.Bind("Mining", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        TreeYield = config.Bind("Lumberjacking", "Tree item yield modifier at level 100", 2f, Admin("Yield at 100."));
        TreeDamage = config.Bind("Lumberjacking", "Damage to trees modifier at level 100", 3f, Admin("Chop at 100."));
        // The default here is 0.3, below 1, while the other Lumberjacking factors default above 1.
        // Its description defines it as damage taken.
        TreeFallDmg = config.Bind("Lumberjacking", "Tree fall damage modifier at level 100", 0.3f, Admin("Falling-tree damage taken at 100."));
        ForestSpeed = config.Bind("Lumberjacking", "Movement speed modifier in forests at level 100", 1.1f, Admin("Forest move at 100."));
        LumberjackingGain = config.Bind("Lumberjacking", "Skill Experience Gain Factor", 0.2f, AdminRange("XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        LumberjackingLoss = config.Bind("Lumberjacking", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        // The default is the word Foraging, one of the three values listed in the description.
        ForagingScope = config.Bind("Foraging", "Foraging Scope", "Foraging", Admin("Foraging, NoCrops, or Everything."));
        ForagingYield = config.Bind("Foraging", "Foraging Yield Factor", 2f, Admin("Yield at 100."));
        // Respawn display unlocks at this level, and its description says 0 disables it.
        ForagingRespawnDisplay = config.Bind("Foraging", "Minimum Level Respawn Display", 30, Admin("0 disables."));
        ForagingRespawnSpeed = config.Bind("Foraging", "Multiplier for Respawn Speed", 2f, Admin("Respawn speed at 100."));
        ForagingGain = config.Bind("Foraging", "Skill Experience Gain Factor", 0.2f, AdminRange("XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        ForagingLoss = config.Bind("Foraging", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        GrowSpeed = config.Bind("Farming", "Grow Speed Factor", 3f, Admin("Grow speed at farming 100."));
        CropYield = config.Bind("Farming", "Crop Yield Factor", 2f, Admin("Yield at 100."));
        ShowProgressLevel = config.Bind("Farming", "Show Progress Level", 30, Admin("0 disables."));
        IgnoreBiomeLevel = config.Bind("Farming", "Ignore Biome Level", 50, Admin("0 disables."));
        // This is an int percentage per farming level with no range, so a large value is stored as
        // is.
        StaminaReducePerLevel = config.Bind("Farming", "Stamina Reduction per Level", 1, Admin("% stamina cut per farming level."));
        // This gain factor's description is the only one that mentions the vanilla farming XP
        // step.
        FarmingGain = config.Bind("Farming", "Skill Experience Gain Factor", 0.2f, AdminRange("Vanilla farming XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        FarmingLoss = config.Bind("Farming", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        RanchDrop = config.Bind("Ranching", "Item Drop Factor", 2f, Admin("Tame drop at 100."));
        RanchTame = config.Bind("Ranching", "Taming Factor", 2f, Admin("Tame speed at 100."));
        // The Ranching level requirements default to 10, 20, 40 and 50, and their descriptions say
        // 0 disables each one.
        RanchFoodLevel = config.Bind("Ranching", "Food Level Requirement", 10, Admin("0 disables."));
        RanchCalmLevel = config.Bind("Ranching", "Calming Level Requirement", 20, Admin("0 disables."));
        RanchPregLevel = config.Bind("Ranching", "Pregnancy Level Requirement", 40, Admin("0 disables."));
        RanchLevelUpLevel = config.Bind("Ranching", "Level Up Level Requirement", 50, Admin("0 disables."));
        // The description calls this the chance of an offspring gaining one extra star. It is an
        // int without a range.
        RanchLevelUpChance = config.Bind("Ranching", "Level Up Chance", 5, Admin("Offspring +1 star chance."));
        RanchingGain = config.Bind("Ranching", "Skill Experience Gain Factor", 0.2f, AdminRange("XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        RanchingLoss = config.Bind("Ranching", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        // This is an int percentage at level 100 and is not bounded here. Its description defines
        // it as a craft time cut.
        CookTimeReduce = config.Bind("Cooking", "Crafting Time Reduction", 30, Admin("% craft time cut at 100."));
        HappyLevel = config.Bind("Cooking", "Happy Required Level", 75, Admin("0 disables."));
        // The description gives this in minutes. It is an int, so fractional durations cannot be
        // set.
        HappyMinutes = config.Bind("Cooking", "Happy Buff Duration", 3, Admin("Minutes."));
        HappySpeed = config.Bind("Cooking", "Happy Buff Strength", 1.05f, Admin("Move speed with Happy."));
        CookingGain = config.Bind("Cooking", "Skill Experience Gain Factor", 0.2f, AdminRange("XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        CookingLoss = config.Bind("Cooking", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));

        // The description says this applies at level 100 to all ships.
        ShipSpeed = config.Bind("Sailing", "Ship Speed Factor", 1.5f, Admin("Speed at 100 for all ships."));
        ExploreRadius = config.Bind("Sailing", "Exploration Radius Factor", 5f, Admin("Explore radius at 100."));
        ShipHealth = config.Bind("Sailing", "Ship Health Factor", 2f, Admin("Ship HP at 100."));
        AllowNudge = config.Bind("Sailing", "Allow Ship Nudge", true, Admin("Unstick ships."));
        // This is the impulse strength used when nudging is allowed. It is a float with no range.
        NudgeForce = config.Bind("Sailing", "Ship Nudge Force", 10f, Admin("Nudge impulse."));
        // The default is LeftShift with no modifier keys. Like the mining hotkey, it has a plain
        // description and no admin tag.
        NudgeKey = config.Bind("Sailing", "Ship Nudge Modifier Key", new KeyboardShortcut(KeyCode.LeftShift), "Hold to nudge.");
        SailingGain = config.Bind("Sailing", "Skill Experience Gain Factor", 0.2f, AdminRange("XP step.", new AcceptableValueRange<float>(0.01f, 5f)));
        // This is the last binding. Every field declared above has now been assigned once.
        SailingLoss = config.Bind("Sailing", "Skill Experience Loss", 5, AdminRange("Death loss %.", new AcceptableValueRange<int>(0, 100)));
    }
}
