/*
 * Stand-in for the game's status effects, the manager that holds a character's effects, the
 * object database that lists them and the message display, which writes to the console.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public float m_ttl;
    public Sprite m_icon;
    public bool m_hidden;
    /// <summary>The character the effect is bound to.</summary>
    protected internal Character m_character;
    /// <summary>Seconds since the effect was added.</summary>
    protected internal float m_time;

    /// <summary>Effects with the same object name share a name hash.</summary>
    public int NameHash() { return (name ?? "").GetHashCode(); }

    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    /// <summary>An effect with a time to live ends when it has run out; one without never ends.</summary>
    public virtual bool IsDone() { return m_ttl > 0f && m_time >= m_ttl; }
    public virtual void OnDamaged(HitData hit, Character attacker) { }
    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { }
    public virtual string GetIconText() { return ""; }
    public virtual string GetTooltipString() { return ""; }
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    public bool HaveStatusEffect(int nameHash) { return Get(nameHash) != null; }
    public List<StatusEffect> GetStatusEffects() { return m_statusEffects; }

    /// <summary>Adds a copy of the effect bound to this character; one that is already there is
    /// kept, its time restarted when resetTime is set.</summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false)
    {
        StatusEffect have = Get(statusEffect.NameHash());
        if (have != null)
        {
            if (resetTime) have.m_time = 0f;
            return have;
        }
        StatusEffect copy = UnityEngine.Object.Instantiate(statusEffect);
        copy.m_character = m_character;
        copy.m_time = 0f;
        m_statusEffects.Add(copy);
        return copy;
    }

    /// <summary>Runs every effect for dt seconds and removes those that are done.</summary>
    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray()) se.UpdateStatusEffect(dt);
        m_statusEffects.RemoveAll(se => se.IsDone());
    }

    public void OnDamaged(HitData hit, Character attacker)
    {
        foreach (StatusEffect se in m_statusEffects) se.OnDamaged(hit, attacker);
    }

    public void ModifySpeed(float baseSpeed, ref float speed)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifySpeed(baseSpeed, ref speed, m_character, new Vector3());
    }

    private StatusEffect Get(int nameHash) { return m_statusEffects.Find(se => se.NameHash() == nameHash); }
}

/// <summary>The game's list of every status effect.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public ObjectDB() { instance = this; }
}

/// <summary>Shows messages to the player; here they are written to the console.</summary>
public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center }

    public static MessageHud instance { get; private set; }

    public MessageHud() { instance = this; }

    public void ShowMessage(MessageType type, string text, int amount, Sprite icon) { Console.WriteLine(text); }
}
