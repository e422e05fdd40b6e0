/*
 * Keeps a never-ending status effect on the local player that turns the held gods' ward rows into
 * damage reduction, extra speed and healing while standing still. Ensure adds the effect whenever
 * it is absent. Every quarter second, Tick gathers the ward rows of the held major and minor gods,
 * counts nearby enemies and recent hits, and lets WardMath set Reduction and SpeedBonus. OnDamaged
 * and ModifySpeed then apply those values, which are static and shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    internal sealed class SE_PantheonWard : StatusEffect
    {
        private static SE_PantheonWard s_template;

        /// <summary>
        /// Times of recent hits on the local player, trimmed to the last HitWindow seconds on each
        /// Tick.
        /// </summary>
        private static readonly List<float> s_hits = new List<float>();
        private static readonly List<Row> s_rows = new List<Row>();
        private static bool s_hasHit;
        private static bool s_regen;
        private static float s_lastHit;

        private float m_tick;
        private float m_still;
        private bool m_iconTried;
        private const float TickEvery = 0.25f, Range = 6f, HitWindow = 4f, StillSpeed = 0.1f, RegenRate = 0.005f;

        /// <summary>
        /// Reads float.MaxValue until the first hit, so any test of time since the last hit treats
        /// it as long ago.
        /// </summary>
        public static float SecondsSinceHit { get { return s_hasHit ? Time.time - s_lastHit : float.MaxValue; } }
        public static float Reduction { get; private set; }
        public static float SpeedBonus { get; private set; }

        public static void Ensure(Player p)
        {
            if (p == null || p.IsDead()) return;
            // One template is made on first use and reused each time the effect is added
            // afterwards.
            if (s_template == null)
            {
                s_template = ScriptableObject.CreateInstance<SE_PantheonWard>();
                s_template.name = "SE_PantheonWard";
                s_template.m_name = "Pantheon";
                s_template.m_ttl = 0f;
            }
            var man = p.GetSEMan();
            if (!man.HaveStatusEffect(s_template.NameHash()))
                man.AddStatusEffect(s_template, resetTime: false);
        }

        private bool IsLocal { get { return m_character != null && m_character == Player.m_localPlayer; } }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // Only the local player's copy measures stillness, ticks and heals, so the shared
            // static state follows that player alone.
            if (!IsLocal) return;

            Vector3 v = m_character.GetVelocity();
            // Stillness counts the seconds of horizontal speed under 0.1 and drops to zero as soon
            // as the player moves; vertical speed is ignored.
            m_still = new Vector2(v.x, v.z).magnitude < StillSpeed ? m_still + dt : 0f;

            m_tick -= dt;
            if (m_tick <= 0f) { m_tick = TickEvery; Tick(); }

            // Heals 0.5% of maximum health per second; with 200 maximum health that is 1 point a
            // second.
            if (s_regen && m_still > 0f)
                m_character.Heal(m_character.GetMaxHealth() * RegenRate * dt, showText: false);
        }

        private void Tick()
        {
            // The icon is borrowed once from the status effect named Rested, and the attempt waits
            // until ObjectDB exists.
            if (!m_iconTried && ObjectDB.instance != null)
            {
                m_iconTried = true;
                foreach (var se in ObjectDB.instance.m_StatusEffects)
                    if (se != null && se.name == "Rested") { m_icon = se.m_icon; break; }
            }

            var me = m_character;
            var at = me.transform.position;
            int near = 0;
            foreach (var c in Character.GetAllCharacters())
                if (c != null && c != me && !c.IsDead() && (c.transform.position - at).sqrMagnitude <= Range * Range && BaseAI.IsEnemy(me, c)) near++;

            float now = Time.time;
            // Hits older than four seconds are dropped before being counted.
            s_hits.RemoveAll(t => now - t > HitWindow);

            s_rows.Clear();
            AddRows(PantheonTree.HeldMajor());
            AddRows(PantheonTree.HeldMinor());
            s_regen = s_rows.Exists(r => r.Stat == "ward:regen");
            // With no ward rows the effect stays on but is hidden.
            m_hidden = s_rows.Count == 0;

            WardMath.Compute(s_rows, near, m_still, s_hits.Count, out float red, out float spd);
            Reduction = red;
            SpeedBonus = spd;
        }

        private static void AddRows(God god)
        {
            if (god?.Tiers == null) return;
            SaveData d = Souls.Data;
            // Rows are taken from tier 0 up to the god's saved tier, inclusive. With a saved tier
            // of 2 and four tiers that gives tiers 0, 1 and 2; with no saved tier, only tier 0.
            int savedTier = d != null && d.Tiers != null && d.Tiers.TryGetValue(god.Id, out int t) ? t : 0;
            for (int i = 0; i <= savedTier && i < god.Tiers.Length; i++)
                if (god.Tiers[i] != null)
                    foreach (Row r in god.Tiers[i])
                        if (r != null && r.Stat != null && r.Stat.StartsWith("ward:")) s_rows.Add(r);
        }

        public override void OnDamaged(HitData hit, Character attacker)
        {
            base.OnDamaged(hit, attacker);
            // A hit counts only when it has an attacker. It is recorded before the reduction
            // check, so it adds to the recent-hit count even when Reduction is zero.
            if (!IsLocal || attacker == null) return;
            s_lastHit = Time.time; s_hasHit = true;
            s_hits.Add(s_lastHit);
            if (Reduction <= 0f) return;
            // A Reduction of 0.25 scales the hit to 0.75 of its damage.
            hit.ApplyModifier(1f - Reduction);
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            base.ModifySpeed(baseSpeed, ref speed, character, dir);
            // A SpeedBonus of 0.1 makes the speed 1.1 times what it was.
            if (IsLocal) speed *= 1f + SpeedBonus;
        }

        public override bool IsDone() { return false; }
        public override string GetIconText()
        {
            // A Reduction of 0.234 shows as 23%.
            return Reduction > 0f ? Mathf.RoundToInt(Reduction * 100f) + "%" : "";
        }

        public override string GetTooltipString()
        {
            var lines = new List<string>();
            foreach (Row r in s_rows)
                if (!string.IsNullOrEmpty(r.Text)) lines.Add(r.Text);
            return string.Join("\n", lines.ToArray());
        }
    }
}
