/*
 * Holds the fixed table of twelve gods, built through small factory helpers: four majors with four
 * tiers and eight minors with two. Each god names the boss key that unlocks it, its rows for each
 * tier and the Halls tier each step up needs. The tree, the footnotes, the save rules and the ward
 * maths all read this one list, and the tree's nodes are added in its order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    public static class Gods
    {
        /// <summary>
        /// Every id needs an exactly matching entry in PantheonTree.Layout, or the tree is not
        /// registered. Thor's needs {0,2,3} are read step by step: tier 1 comes from any won run,
        /// tier 2 from a run of Halls tier 2 or higher, and tier 3 from tier 3 or higher. Each
        /// needs array has one entry per step, Tiers.Length - 1, because the footnote indexes it
        /// without a bound check. Rows that lessen something carry negative values and resistances
        /// carry positive ones. Ward rows carry 0 because WardMath takes their amounts from its own
        /// constants. One boss key can unlock both a major and a minor.
        /// </summary>
        public static readonly List<God> All = new List<God>
        {
            // ---------------- Majors ----------------
            Major("thor", "Thor", "the Thunderer",
                  "The storm's son stands firm against any blow.",
                  "defeated_eikthyr", "Eikthyr", new[]{0,2,3},
                L(R("StaggerResistPct", .20f, "+20% stagger resistance"),
                  R("KnockbackTakenPct", .20f, "20% less knockback taken")),
                L(R("StaggerRecoveryPct", .20f, "+20% stagger recovery")),
                L(R("Immunity", 1, "Cannot be shocked", "Shock")),
                L(R("ResistancePct", .12f, "+12% lightning resistance", "Lightning"))),

            Major("hel", "Hel", "Queen of the Dead",
                  "Rot and fire fade at the touch of the queen below.",
                  "defeated_bonemass", "Bonemass", new[]{1,2,3},
                L(R("AilmentDamagePct", -.12f, "12% less damage from burning on you", "Burning", "Self"),
                  R("AilmentDamagePct", -.12f, "12% less damage from poison on you", "Poisoning", "Self")),
                L(R("AilmentResistPct", .20f, "20% less poison build-up on you", "Poisoning")),
                L(R("AilmentDurationPct", -.25f, "Ignite on you expires 25% faster", "Burning", "Self"),
                  R("AilmentDurationPct", -.25f, "Poison on you expires 25% faster", "Poisoning", "Self")),
                L(R("ResistancePct", .15f, "+15% spirit resistance", "Spirit"))),

            Major("tyr", "Tyr", "Lord of Single Combat",
                  "One foe, one fight: the one-handed god asks no more.",
                  "defeated_goblinking", "Yagluth", new[]{1,2,3},
                L(R("ward:duel", 0, "6% less damage taken while only one enemy is within 6 m"),
                  R("BlastResistPct", .15f, "15% less damage from blasts")),
                L(R("ElementalResistPct", .08f, "+8% elemental resistance")),
                L(R("GlancingChance", .06f, "+6% chance to take glancing blows")),
                L(R("AilmentResistPct", .15f, "15% less ailment build-up on you", "Ailment"))),

            Major("odin", "Odin", "the All-Father",
                  "The more who come for you, the more the All-Father sees.",
                  "defeated_dragon", "Moder", new[]{1,2,3},
                L(R("ward:crowd", 0, "1% more movement speed and 1% less damage taken per enemy within 6 m, up to 8% each")),
                L(R("DamageTakenPct", -.08f, "8% less projectile damage taken", "Projectile")),
                L(R("EvasionRatingPct", .15f, "+15% increased evasion rating")),
                L(R("DamageTakenPct", -.07f, "A further 7% less projectile damage taken", "Projectile"))),

            // ---------------- Minors ----------------
            Minor("idun", "Idun", "keeper of the apples",
                  "Her apples keep the gods young and you whole.",
                  "defeated_eikthyr", "Eikthyr", 1,
                L(R("HealingEffectPct", .15f, "+15% increased healing received")),
                L(R("HealthRegenPct", .10f, "+10% increased life regeneration"))),

            Minor("forseti", "Forseti", "the judge",
                  "The judge weighs every blow and lightens it.",
                  "defeated_gdking", "The Elder", 1,
                L(R("DamageTakenPct", -.04f, "4% less melee damage taken", "Melee")),
                L(R("AilmentResistPct", .10f, "10% less ailment build-up on you", "Ailment"))),

            Minor("vidar", "Vidar", "the silent",
                  "The silent god hardens with every blow he takes.",
                  "defeated_rungard", "Rungard", 2,
                L(R("ward:hits", 0, "1% less damage taken per hit taken in the last 4 s, up to 5%")),
                L(R("ArmorPct", .15f, "+15% increased armour"))),

            Minor("heimdall", "Heimdall", "the watchman",
                  "The watchman never moves, and nothing gets past him.",
                  "defeated_morgrim", "Morgrim", 2,
                L(R("ward:still", 0, "3% less damage taken per second standing still, up to 9%")),
                L(R("ward:regen", 0, "Regenerate 0.5% of max life per second while standing still"))),

            Minor("eir", "Eir", "the healer",
                  "The healer draws the venom from your veins.",
                  "defeated_mistmother", "Mist Mother", 3,
                L(R("AilmentDurationPct", -.50f, "Poison on you lasts 50% less", "Poisoning", "Self")),
                L(R("ResistancePct", .12f, "+12% poison resistance", "Poison"))),

            Minor("ullr", "Ullr", "the hunter",
                  "The hunter knows every wound and how to close it.",
                  "defeated_queen", "The Queen", 3,
                L(R("AilmentResistPct", .25f, "25% less bleed build-up on you", "Bleeding")),
                L(R("Immunity", 1, "Cannot be made to bleed", "Bleeding"))),

            Minor("logi", "Logi", "the wildfire",
                  "Wildfire itself will not burn its friends for long.",
                  "defeated_fader", "Fader", 4,
                L(R("AilmentDurationPct", -.50f, "Ignite on you lasts 50% less", "Burning", "Self")),
                L(R("ResistancePct", .12f, "+12% fire resistance", "Fire"))),

            Minor("skadi", "Skadi", "of the winter",
                  "The winter's huntress walks through cold unslowed.",
                  "defeated_frozenking", "Frozen King", 4,
                L(R("AilmentEffectPct", -.50f, "Chill slows your actions 50% less", "Chill", "Self")),
                L(R("ResistancePct", .12f, "+12% frost resistance", "Frost"),
                  R("ColdResistPct", .25f, "+25% resistance to freezing weather"))),
        };

        /// <summary>
        /// Tree callbacks receive node ids and find their god through this lookup.
        /// </summary>
        public static God Get(string id)
        {
            if (id == null) return null;
            // The search is linear and ignores case, so THOR finds thor; the first match wins, and
            // an unknown id such as the start node's gives null.
            foreach (God g in All) if (string.Equals(g.Id, id, System.StringComparison.OrdinalIgnoreCase)) return g;
            return null;
        }

        /// <summary>
        /// Tags come after the text as params, so a row with none gets an empty array, never null.
        /// </summary>
        private static Row R(string stat, float value, string text, params string[] chips)
        { return new Row { Stat = stat, Value = value, Chips = chips, Text = text }; }
        /// <summary>
        /// Each call makes a new list, so no two tiers share one.
        /// </summary>
        private static List<Row> L(params Row[] rows) { return new List<Row>(rows); }
        /// <summary>
        /// The four lists become Tiers[0] to Tiers[3] in order, and tier 0 is what the node holds
        /// until a tier is raised. The needs array is stored as given and is not checked against
        /// the tier count.
        /// </summary>
        private static God Major(string id, string name, string title, string lore, string bossKey, string bossName, int[] needs,
            List<Row> t0, List<Row> t1, List<Row> t2, List<Row> t3)
        { return new God { Id = id, Name = name, Title = title, Lore = lore, Rank = Rank.Major, BossKey = bossKey, BossName = bossName, Tiers = new[] { t0, t1, t2, t3 }, Needs = needs }; }
        /// <summary>
        /// A minor has one step up, so its single need is stored as a one-entry Needs array; a need
        /// of 4 asks for a won Halls run of Ash.
        /// </summary>
        private static God Minor(string id, string name, string title, string lore, string bossKey, string bossName, int need, List<Row> t0, List<Row> t1)
        { return new God { Id = id, Name = name, Title = title, Lore = lore, Rank = Rank.Minor, BossKey = bossKey, BossName = bossName, Tiers = new[] { t0, t1 }, Needs = new[] { need } }; }
    }
}
