// Stand-in for the game Valheim (creatures): drops, taming, alertness and breeding.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amount = 1;
    }

    public Character m_character;
    public List<Drop> m_drops = new List<Drop>();

    public void Awake() { m_character = GetComponent<Character>(); }

    // What the dying character drops, prefab and amount.
    public List<KeyValuePair<GameObject, int>> GenerateDropList() =>
        m_drops.Select(d => new KeyValuePair<GameObject, int>(d.m_prefab, d.m_amount)).ToList();
}

public class Tameable : MonoBehaviour
{
    public ZNetView m_nview;
    public Character m_character;
    public float m_tamingTime = 1800f;
    public float m_fedDuration = 600f;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
    }

    public float GetRemainingTime() => m_nview.GetZDO().GetFloat("TameTimeLeft", m_tamingTime);

    // The animal is tamed when no taming time is left.
    public void DecreaseRemainingTime(float time)
    {
        float left = Math.Max(0f, GetRemainingTime() - time);
        m_nview.GetZDO().Set("TameTimeLeft", left);
        if (left <= 0f) m_character.m_tamed = true;
    }

    public int GetTameness() => (int)((1f - GetRemainingTime() / m_tamingTime) * 100f);

    public bool IsHungry() =>
        ZNet.instance.GetTime() > new DateTime(m_nview.GetZDO().GetLong("TameLastFeeding", 0L)).AddSeconds(m_fedDuration);

    public string GetStatusString() => !m_character.IsTamed() ? "Wild" : IsHungry() ? "Hungry" : "Happy";
}

public class MonsterAI : MonoBehaviour
{
    public Character m_character;
    public float m_viewRange = 30f;
    public bool m_alerted;

    public void Awake() { m_character = GetComponent<Character>(); }

    // A player is noticed within the view range scaled by how well the player is seen.
    public void UpdateAI(float dt)
    {
        Player player = Player.GetClosestPlayer(transform.position, m_viewRange);
        m_alerted = player != null &&
            Vector3.Distance(player.transform.position, transform.position) < m_viewRange * player.GetStealthFactor();
    }
}

public class Procreation : MonoBehaviour
{
    public ZNetView m_nview;
    public Character m_character;
    public GameObject m_offspring;
    public int m_minOffspringLevel;
    public int m_requiredLovePoints = 4;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
    }

    public bool IsPregnant() => m_nview.GetZDO().GetLong("pregnant", 0L) != 0L;

    // The offspring comes at the parent's level, or the minimum if that is higher.
    public void Procreate()
    {
        GameObject child = Object.Instantiate(m_offspring, transform.position, Quaternion.identity);
        child.GetComponent<Character>().SetLevel(Math.Max(m_minOffspringLevel, m_character.GetLevel()));
    }
}
