/*
 * Defines the row and god records that the gods table is built from, and the save record with its
 * one-line text form. Parse never throws on bad text: an empty string or a wrong version gives an
 * empty save, and any malformed part is skipped. ToString writes only what Parse can read back and
 * keeps the newest runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    /// <summary>
    /// One stat a node grants: Stat names it, Value gives its amount and Text is what the player
    /// reads. For ward rows, WardMath reads Stat alone.
    /// </summary>
    public sealed class Row
    {
        public string Stat;
        public float Value;
        public string[] Chips; // the tags a row applies to
        public string Text;
    }

    // A major has four tiers and a minor two. Needs[i] is the Halls tier needed to go from tier i to tier i+1, so its
    // length is one less than its tiers.
    public sealed class God
    {
        public string Id;
        public string Name;      // "Thor"
        public string Title;     // "the Thunderer"
        public string Lore;
        public Rank Rank;
        public string BossKey;   // the creature key whose defeat unlocks this god
        public string BossName;  // the creature's name as shown to the player
        public List<Row>[] Tiers;
        public int[] Needs;      // needs[i] is what takes tiers[i] to tiers[i+1]
    }

    // The whole save as one line: a version, each god's tier, the banked Halls tiers and the ids of the last runs.
    public sealed class SaveData
    {
        /// <summary>
        /// ToString keeps only the last 64 run ids, so 70 stored runs are written as the newest 64;
        /// Parse does not cap the list.
        /// </summary>
        public const int MaxRuns = 64;

        public static SaveData Parse(string s)
        {
            var d = new SaveData();
            if (string.IsNullOrEmpty(s)) return d;
            // Example: v1;g=thor:2,idun:1;b=3,0;r=a|b gives thor tier 2, idun tier 1, a bank of 3
            // then 0, and the runs a and b.
            string[] tok = s.Split(';');
            if (tok[0] != "v1") return d;
            for (int i = 1; i < tok.Length; i++)
            {
                int eq = tok[i].IndexOf('=');
                if (eq < 0) continue;
                string k = tok[i].Substring(0, eq), v = tok[i].Substring(eq + 1);
                // An empty value, such as the b= written for an empty bank, is skipped.
                if (v.Length == 0) continue;
                if (k == "g")
                {
                    foreach (string pair in v.Split(','))
                    {
                        int c = pair.IndexOf(':'), n;
                        // The check c > 0 requires a non-empty id, and a repeated id keeps its
                        // last tier.
                        if (c > 0 && TryInt(pair.Substring(c + 1), out n)) d.Tiers[pair.Substring(0, c)] = n;
                    }
                }
                else if (k == "b")
                {
                    foreach (string t in v.Split(','))
                    {
                        int n;
                        if (TryInt(t, out n)) d.Bank.Add(n);
                    }
                }
                else if (k == "r")
                {
                    foreach (string id in v.Split('|')) if (id.Length > 0) d.Runs.Add(id);
                }
            }
            return d;
        }

        private static bool TryInt(string s, out int v)
        {
            // NumberStyles.None refuses signs, spaces and group separators, so negative or padded
            // numbers are dropped rather than parsed.
            return int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out v);
        }

        // Ids holding a separator and negative numbers are left out, so what is written can be read back.
        private static bool Safe(string id, string bad) { return !string.IsNullOrEmpty(id) && id.IndexOfAny(bad.ToCharArray()) < 0; }
        public override string ToString()
        {
            var inv = CultureInfo.InvariantCulture;
            // A null field writes an empty section rather than failing.
            var g = (Tiers ?? new Dictionary<string, int>()).Where(kv => Safe(kv.Key, ";,:=") && kv.Value >= 0).Select(kv => kv.Key + ":" + kv.Value.ToString(inv));
            var b = (Bank ?? new List<int>()).Where(t => t >= 0).Select(t => t.ToString(inv));
            var runs = (Runs ?? new List<string>()).Where(id => Safe(id, ";|")).ToList();
            var keep = runs.Skip(Math.Max(0, runs.Count - MaxRuns));
            return "v1;g=" + string.Join(",", g) + ";b=" + string.Join(",", b) + ";r=" + string.Join("|", keep);
        }
        public Dictionary<string, int> Tiers = new Dictionary<string, int>();
        public List<int> Bank = new List<int>();
        public List<string> Runs = new List<string>();
    }
}
