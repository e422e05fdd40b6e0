/*
 * Stand-in for the game's characters: health, velocity, a faction and status effects. A hit from
 * an attacker goes through the target's status effects before it lowers health, and each frame a
 * character updates its effects. The local player also holds its custom data and the boss keys it
 * has earned. Nothing here fights, moves or thinks; the host sets what the game would.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, Monsters }

    private static readonly List<Character> s_characters = new List<Character>();
    private readonly SEMan m_seman;

    public Faction m_faction;
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public Vector3 m_velocity;

    public Character()
    {
        m_seman = new SEMan(this);
        s_characters.Add(this);
    }

    /// <summary>Every character that has been spawned.</summary>
    public static List<Character> GetAllCharacters() { return s_characters; }
    public bool IsDead() { return m_health <= 0f; }
    public Vector3 GetVelocity() { return m_velocity; }
    public float GetMaxHealth() { return m_maxHealth; }
    public SEMan GetSEMan() { return m_seman; }

    /// <summary>Raises health by hp, up to the maximum; the dead are not healed.</summary>
    public void Heal(float hp, bool showText = true)
    {
        if (!IsDead()) m_health = Math.Min(m_maxHealth, m_health + hp);
    }

    /// <summary>The status effects may change the hit before it lowers health.</summary>
    public void Damage(HitData hit)
    {
        m_seman.OnDamaged(hit, hit.m_attacker);
        m_health -= hit.m_damage;
    }

    private void Update() { m_seman.Update(Time.deltaTime); }
}

public class Player : Character
{
    private static long s_nextID = 1;
    private readonly long m_playerID = s_nextID++;

    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    /// <summary>The boss keys this player has earned.</summary>
    public HashSet<string> m_bossKeys = new HashSet<string>();
    /// <summary>Whether this player has PvP switched on, so other players may strike them.</summary>
    public bool m_pvp;

    public long GetPlayerID() { return m_playerID; }
    public bool IsPVPEnabled() { return m_pvp; }
}

/// <summary>One hit: its damage and who dealt it.</summary>
public class HitData
{
    public float m_damage;
    public Character m_attacker;

    public void ApplyModifier(float multiplier) { m_damage *= multiplier; }
}

public static class BaseAI
{
    /// <summary>Characters of different factions are enemies.</summary>
    public static bool IsEnemy(Character a, Character b) { return a.m_faction != b.m_faction; }
}

/// <summary>An area of the world with a radius, such as a player base.</summary>
public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type { PlayerBase = 1 }

    private static readonly List<EffectArea> s_areas = new List<EffectArea>();

    public Type m_type;
    public float m_radius;

    public EffectArea() { s_areas.Add(this); }

    /// <summary>An area of the type that holds the point, widened by radius, or null.</summary>
    public static EffectArea IsPointInsideArea(Vector3 point, Type type, float radius)
    {
        return s_areas.Find(a => (a.m_type & type) != 0 && (point - a.transform.position).sqrMagnitude <= (a.m_radius + radius) * (a.m_radius + radius));
    }
}
