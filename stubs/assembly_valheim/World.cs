// Stand-in for the game Valheim (the world): network objects and their data, hits, rocks, trees,
// pickables, plants, ships and the map, each doing the plain game work. The host sets the clock,
// the biome and where forests are.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public struct ZDOID
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }

    public static bool operator ==(ZDOID a, ZDOID b) => a.UserID == b.UserID && a.ID == b.ID;
    public static bool operator !=(ZDOID a, ZDOID b) => !(a == b);
    public override bool Equals(object obj) => obj is ZDOID other && this == other;
    public override int GetHashCode() => UserID.GetHashCode() ^ ID.GetHashCode();
}

public class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public void Set(string name, float value) => values[name] = value;
    public void Set(string name, int value) => values[name] = value;
    public void Set(string name, long value) => values[name] = value;
    public float GetFloat(string name, float defaultValue) => values.TryGetValue(name, out object v) && v is float f ? f : defaultValue;
    public int GetInt(string name, int defaultValue) => values.TryGetValue(name, out object v) && v is int i ? i : defaultValue;
    public long GetLong(string name, long defaultValue) => values.TryGetValue(name, out object v) && v is long l ? l : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    // This machine's peer id; what it creates, it owns.
    public static long s_localPeer = 1L;
    private static uint s_nextID;
    public ZDO m_zdo;

    /// <summary>
    /// Each view makes its own fresh record owned by this peer, with ids counting up from 1; the
    /// game's views get their records through the network scene.
    /// </summary>
    public void Awake() { m_zdo = new ZDO { m_uid = new ZDOID(s_localPeer, ++s_nextID), m_owner = s_localPeer }; }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == s_localPeer;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    // The world's clock, which the host advances.
    public DateTime m_netTime = new DateTime(2026, 1, 1);

    public void Awake() { instance = this; }
    public DateTime GetTime() => m_netTime;
}

public class HitData
{
    public enum HitType { Undefined, Tree }

    public struct DamageTypes
    {
        public float m_damage, m_chop, m_pickaxe;

        public float GetTotalDamage() => m_damage + m_chop + m_pickaxe;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
        }
    }

    public DamageTypes m_damage;
    public ZDOID m_attacker;
    public Skills.SkillType m_skill;
    public int m_toolTier;
    public HitType m_hitType;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);
}

public class DropTable
{
    // One entry per item dropped.
    public List<GameObject> m_drops = new List<GameObject>();

    /// <summary>
    /// Every entry drops exactly once, while the game's drop table rolls a chance and a count for
    /// each drop.
    /// </summary>
    public List<GameObject> GetDropList() => new List<GameObject>(m_drops);

    internal void Drop(Vector3 position)
    {
        foreach (GameObject item in GetDropList())
            Object.Instantiate(item, position, Quaternion.identity);
    }

    // Takes the damage from the object's health; with none left it drops the items and is gone.
    internal void Damage(Component owner, ref float health, float damage)
    {
        if (health <= 0f) return;
        health -= damage;
        if (health > 0f) return;
        Drop(owner.transform.position);
        Object.Destroy(owner.gameObject);
    }
}

public class MineRock5 : MonoBehaviour
{
    public class HitArea
    {
        public float m_health = 50f;
    }

    public List<HitArea> m_hitAreas = new List<HitArea>();
    public DropTable m_dropItems = new DropTable();

    // An area that loses all its health drops the rock's items.
    public bool DamageArea(int hitAreaIndex, HitData hit)
    {
        HitArea area = m_hitAreas[hitAreaIndex];
        if (area.m_health <= 0f) return false;
        area.m_health -= hit.m_damage.m_pickaxe;
        if (area.m_health <= 0f) m_dropItems.Drop(transform.position);
        return true;
    }
}

public class Destructible : MonoBehaviour
{
    public float m_health = 10f;
    public DropTable m_dropWhenDestroyed = new DropTable();

    /// <summary>
    /// There is no tool tier check here, while the game's destructibles ignore a hit from a tool
    /// below their minimum tier.
    /// </summary>
    public void Damage(HitData hit)
    {
        m_dropWhenDestroyed.Damage(this, ref m_health, hit.m_damage.m_pickaxe + hit.m_damage.m_chop);
    }
}

public class TreeBase : MonoBehaviour
{
    public float m_health = 100f;
    public int m_minToolTier;
    public DropTable m_dropWhenDestroyed = new DropTable();

    // A tool below the tree's tier does nothing.
    public void Damage(HitData hit)
    {
        if (hit.m_toolTier >= m_minToolTier) m_dropWhenDestroyed.Damage(this, ref m_health, hit.m_damage.m_chop);
    }
}

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;
    public int m_minToolTier;
    public DropTable m_dropWhenDestroyed = new DropTable();

    public void Damage(HitData hit)
    {
        if (hit.m_toolTier >= m_minToolTier) m_dropWhenDestroyed.Damage(this, ref m_health, hit.m_damage.m_chop);
    }
}

public class Pickable : MonoBehaviour
{
    public ZNetView m_nview;
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public float m_respawnTimeMinutes;
    public bool m_picked;

    public void Awake() { m_nview = GetComponent<ZNetView>(); }

    // The owner drops the amount of its item and keeps the time it was picked.
    public void RPC_Pick(long sender)
    {
        if (!m_nview.IsOwner() || m_picked) return;
        for (int i = 0; i < m_amount; i++)
            Object.Instantiate(m_itemPrefab, transform.position, Quaternion.identity);
        m_picked = true;
        m_nview.GetZDO().Set("picked_time", ZNet.instance.GetTime().Ticks);
    }

    public string GetHoverText() => m_itemPrefab.name;
}

public class Piece : MonoBehaviour { }

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome { Meadows = 1, Mountain = 2 }

    // The host sets the biome of the world around the player.
    public static Biome s_biome = Biome.Meadows;

    public static Biome FindBiome(Vector3 point) => s_biome;
}

public static class WorldGenerator
{
    // The host sets where forests are.
    public static Predicate<Vector3> s_forests = point => false;

    public static bool InForest(Vector3 pos) => s_forests(pos);
}

public class Plant : MonoBehaviour
{
    public ZNetView m_nview;
    public float m_growTime = 3000f;
    public GameObject m_grownPrefab;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview.GetZDO().GetLong("plantTime", 0L) == 0L)
            m_nview.GetZDO().Set("plantTime", ZNet.instance.GetTime().Ticks);
    }

    /// <summary>
    /// A fixed time here; the game picks the grow time between a minimum and a maximum for each
    /// plant.
    /// </summary>
    public float GetGrowTime() => m_growTime;

    public double TimeSincePlanted() =>
        (ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong("plantTime", 0L))).TotalSeconds;

    // Grows once its time has passed, in a biome it can grow in.
    public void SUpdate()
    {
        // Only time and biome are checked; the game also needs enough free space around the plant
        // before it grows.
        if (TimeSincePlanted() > GetGrowTime() && (m_biome & Heightmap.FindBiome(transform.position)) != 0)
            Grow();
    }

    public void Grow()
    {
        Object.Instantiate(m_grownPrefab, transform.position, Quaternion.identity);
        Object.Destroy(gameObject);
    }

    public string GetHoverText() => name;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 1000f;
}

public class Ship : MonoBehaviour
{
    public ZNetView m_nview;
    public Rigidbody m_body;
    public float m_sailForceFactor = 0.1f;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
    }

    public float GetSpeed() => m_body.linearVelocity.magnitude;

    public Vector3 GetSailForce(float sailSize) => transform.forward * (m_sailForceFactor * sailSize);
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public float m_pixelSize = 64f;
    private readonly HashSet<(int, int)> m_explored = new HashSet<(int, int)>();

    public void Awake() { instance = this; }

    // Marks every map cell within the radius of p.
    public void Explore(Vector3 p, float radius)
    {
        int r = Mathf.CeilToInt(radius / m_pixelSize);
        (int cx, int cz) = Cell(p);
        for (int x = cx - r; x <= cx + r; x++)
            for (int z = cz - r; z <= cz + r; z++)
                if (Vector3.Distance(new Vector3(x * m_pixelSize, 0f, z * m_pixelSize), new Vector3(p.x, 0f, p.z)) <= radius)
                    m_explored.Add((x, z));
    }

    public bool IsExplored(Vector3 worldPos) => m_explored.Contains(Cell(worldPos));

    private (int, int) Cell(Vector3 p) => (Mathf.RoundToInt(p.x / m_pixelSize), Mathf.RoundToInt(p.z / m_pixelSize));
}
