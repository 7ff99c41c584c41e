// Stand-in for the game Valheim (characters and players): the stats, food, stamina, movement and
// damage rules in their plainest form. The host sets the state (position, ground contact, swimming,
// running) and calls the updates the game's loop would call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class Character : MonoBehaviour
{
    public ZNetView m_nview;
    public float m_health = 100f;
    public int m_level = 1;
    public bool m_tamed;
    public Vector3 m_currentVel;
    public float m_maxAirAltitude;
    public bool m_groundContact = true;
    public bool m_swimming;
    public bool m_running;
    public float m_jumpForce = 10f;
    public float m_swimSpeed = 2f;
    public float m_swimTurnSpeed = 100f;

    protected virtual void Awake() { m_nview = GetComponent<ZNetView>(); }

    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;
    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    public int GetLevel() => m_level;
    public void SetLevel(int level) => m_level = level;
    public bool IsSwimming() => m_swimming;
    public bool InWater() => m_swimming;
    public bool IsOnGround() => m_groundContact;
    public bool IsRunning() => m_running;
    public bool IsFlying() => false;

    public void RPC_Damage(long sender, HitData hit)
    {
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f) OnDeath();
    }

    public virtual void OnDeath() { }

    public void UpdateWalking(float dt) { transform.position += m_currentVel * dt; }

    // In the air the highest point is kept; on landing a fall of more than 4 m hurts.
    public void UpdateGroundContact(float dt)
    {
        float y = transform.position.y;
        if (!m_groundContact)
        {
            m_maxAirAltitude = Math.Max(m_maxAirAltitude, y);
            return;
        }
        float fall = m_maxAirAltitude - y;
        if (fall > 4f) m_health -= Math.Min(1f, (fall - 4f) / 16f) * 100f;
        m_maxAirAltitude = y;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();

    public class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time;
    }

    public Skills m_skills;
    public SEMan m_seman;
    public Inventory m_inventory = new Inventory();
    public List<Food> m_foods = new List<Food>();
    public float m_baseHP = 25f, m_baseStamina = 50f;
    public float m_maxHealth = 25f, m_stamina = 50f, m_maxStamina = 50f, m_eitr, m_maxEitr;
    public float m_staminaRegen = 5f, m_staminaRegenDelay = 1f, m_staminaRegenTimer, m_eiterRegen = 2f;
    public float m_jumpStaminaUsage = 10f, m_swimStaminaDrainMinSkill = 5f, m_swimStaminaDrainMaxSkill = 2f;
    public float m_maxCarryWeight = 300f;
    public float m_foodRegenTimer;
    public Ship m_standingOnShip;
    public CraftingStation m_currentStation;
    public ItemDrop.ItemData m_rightItem;

    protected override void Awake()
    {
        base.Awake();
        m_skills = GetComponent<Skills>();
        m_seman = new SEMan(this);
        s_players.Add(this);
    }

    public static List<Player> GetAllPlayers() => s_players;

    public static Player GetClosestPlayer(Vector3 point, float maxRange) =>
        s_players.Where(p => Vector3.Distance(p.transform.position, point) <= maxRange)
            .OrderBy(p => Vector3.Distance(p.transform.position, point)).FirstOrDefault();

    public override bool IsPlayer() => true;
    public Skills GetSkills() => m_skills;
    public float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public SEMan GetSEMan() => m_seman;
    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public Ship GetStandingOnShip() => m_standingOnShip;

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (m_skills.RaiseSkill(skill, value))
            OnSkillLevelup(skill, m_skills.GetSkill(skill).m_level);
    }

    /// <summary>
    /// Empty here; the game plays a level-up effect and shows a message.
    /// </summary>
    public void OnSkillLevelup(Skills.SkillType skill, float level) { }

    // The saved player is the one the host built.
    public void Load() { }

    /// <summary>
    /// Does nothing here, unlike the game's player, which handles input and its per-frame updates
    /// in Update.
    /// </summary>
    public void Update() { }

    /// <summary>
    /// Shows nothing here, while the game puts the text on the HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg) { }

    public override void OnDeath() { m_skills.OnDeath(); }

    // Burns the foods, heals every 10 units of time, and sets the maxima from the foods.
    public void UpdateFood(float dt, bool forceUpdate)
    {
        foreach (Food food in m_foods.ToList())
        {
            food.m_time -= dt;
            if (food.m_time <= 0f) m_foods.Remove(food);
        }
        m_foodRegenTimer += dt;
        if (m_foodRegenTimer >= 10f)
        {
            m_foodRegenTimer = 0f;
            m_health = Math.Min(m_maxHealth, m_health + m_foods.Sum(f => f.m_item.m_shared.m_foodRegen));
        }
        GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        SetMaxHealth(hp, true);
        SetMaxStamina(stamina, true);
        SetMaxEitr(eitr, true);
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_item.m_shared.m_food;
            stamina += food.m_item.m_shared.m_foodStamina;
            eitr += food.m_item.m_shared.m_foodEitr;
        }
    }

    public float GetBaseFoodHP() => m_baseHP;
    public void SetMaxHealth(float health, bool flashBar) { m_maxHealth = health; }
    public void SetMaxStamina(float stamina, bool flashBar) { m_maxStamina = stamina; }
    public void SetMaxEitr(float eitr, bool flashBar) { m_maxEitr = eitr; }

    // Stamina comes back after the regen delay, at the rate the status effects allow; eitr always.
    public void UpdateStats(float dt)
    {
        m_staminaRegenTimer -= dt;
        if (m_stamina < m_maxStamina && m_staminaRegenTimer <= 0f)
        {
            float staminaMultiplier = 1f;
            m_seman.ModifyStaminaRegen(ref staminaMultiplier);
            m_stamina = Math.Min(m_maxStamina, m_stamina + m_staminaRegen * staminaMultiplier * dt);
        }
        m_eitr = Math.Min(m_maxEitr, m_eitr + m_eiterRegen * dt);
    }

    public float GetStamina() => m_stamina;
    public float GetStaminaPercentage() => m_maxStamina > 0f ? m_stamina / m_maxStamina : 0f;
    public bool HaveStamina(float amount) => m_stamina >= amount;

    public void UseStamina(float v)
    {
        m_stamina = Math.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    /// <summary>
    /// Always 0 here; the game sums the jump stamina modifiers of the equipment worn.
    /// </summary>
    public float GetEquipmentJumpStaminaModifier() => 0f;

    public void OnJump()
    {
        float cost = (m_jumpStaminaUsage - m_jumpStaminaUsage * GetEquipmentJumpStaminaModifier()) * Game.m_moveStaminaRate;
        if (!HaveStamina(cost)) return;
        UseStamina(cost);
        m_currentVel.y = m_jumpForce;
    }

    /// <summary>
    /// Both factors are fixed at 1 here, while the game adds the equipment's movement modifiers.
    /// </summary>
    public float GetJogSpeedFactor() => 1f;
    public float GetRunSpeedFactor() => 1f;
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    // Standing in the open: fully seen.
    public float GetStealthFactor() => 1f;

    public bool PlacePiece(Piece piece)
    {
        Object.Instantiate(piece.gameObject, transform.position + transform.forward, Quaternion.identity);
        return true;
    }

    // Up to three different foods at once.
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (m_foods.Count >= 3 || m_foods.Any(f => f.m_item.m_shared.m_name == item.m_shared.m_name)) return false;
        m_foods.Add(new Food { m_item = item, m_time = item.m_shared.m_foodBurnTime });
        return true;
    }
}

public class SEMan
{
    public Character m_character;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    // No status effect of the stand-in changes the regen.
    public void ModifyStaminaRegen(ref float staminaMultiplier) { }

    /// <summary>
    /// The same instance is stored and resetTime is ignored; the game's SEMan adds a clone of the
    /// effect and can restart the time of one already running.
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime)
    {
        if (!m_statusEffects.Contains(statusEffect)) m_statusEffects.Add(statusEffect);
        return statusEffect;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name;
    public float m_ttl;
}

public class SE_Stats : StatusEffect
{
    public float m_speedModifier;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center }
}
