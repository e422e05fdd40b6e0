/*
 * Builds the pantheon tree for the core: a start node plus one node per god, placed from a fixed
 * layout, with callbacks that decide whether a god may be taken and what its footnote says. Each
 * god node's rows are all of its tiers up to the tier stored in the save. A raised tier therefore
 * takes effect by rewriting those rows and, for a held god, giving it back and taking it again.
 * Register must run first, and Rebuild and Refresh read the save through Souls.Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    internal static class PantheonTree
    {
        public const string Id = "pantheon";
        private const string StartId = "world-tree";

        /// <summary>
        /// Every god id in Gods.All needs an entry here, or Register logs an error and refuses the
        /// whole tree.
        /// </summary>
        private static readonly Dictionary<string, Vector2> Layout = new Dictionary<string, Vector2>
        {
            {"odin", new Vector2(-1,  448)},
            {"thor", new Vector2(-313, 369)},
            {"tyr",  new Vector2( 299, 372)},
            {"heimdall", new Vector2(-422, 250)}, {"idun", new Vector2(421, 247)},
            {"forseti",  new Vector2(-411, 72)},  {"ullr", new Vector2(410, 75)},
            {"skadi",    new Vector2(-417, -263)}, {"vidar", new Vector2(318, -363)},
            {"eir",  new Vector2(-347, -378)}, {"logi",  new Vector2(368, -233)},
            {"hel",  new Vector2(8, -443)},
        };

        /// <summary>
        /// Indexed by a need value from God.Needs, with 1 for Hearth up to 4 for Ash. Index 0 is
        /// never shown, because a need of 0 or less prints the any-run text instead.
        /// </summary>
        private static readonly string[] HallsTiers = { "", "Hearth", "Stone", "Mist", "Ash" };

        public static bool Refreshing { get; private set; }
        private static bool _canTakeWarned, _footnoteWarned;

        // Set only by the selftest that proves a bad row is refused.
        internal static bool BadRow { get; set; }

        public static bool Register()
        {
            // With BadRow set, the start node carries a row whose stat the core is expected to
            // refuse, so registration fails as the selftest needs.
            List<Row> startRows = BadRow
                ? new List<Row> { new Row { Stat = "StaggerResistPctt", Value = 0.10f, Chips = new string[0], Text = "" } }
                : new List<Row>();

            var nodes = new List<NodeSpec>
            {
                new NodeSpec { Id = StartId, Name = "The World Tree", Description = "",
                    Kind = 0, X = -1, Y = -18,
                    Links = new List<string>(), Rows = startRows,
                    Icon = Art.Load("nodes.world-tree.png") },
            };

            foreach (God g in Gods.All)
            {
                Vector2 p;
                if (!Layout.TryGetValue(g.Id, out p))
                {
                    Plugin.Log.LogError("No tree position for " + g.Id + ". The mod stands down.");
                    return false;
                }
                // Nodes are first given the rows of every tier; Apply(g, 0) after registration
                // trims them to tier 0 until Rebuild writes the saved tiers.
                nodes.Add(new NodeSpec
                {
                    Id = g.Id, Name = g.Name + ", " + g.Title, Description = g.Lore,
                    Kind = g.Rank == Rank.Major ? 3 : 2,
                    X = p.x, Y = p.y, Icon = Art.Load("nodes." + g.Id + ".png"), Links = new List<string> { StartId },
                    Rows = g.Tiers.SelectMany(t => t).ToList(),
                });
            }

            if (!PovSide.Register(Id, "Pantheon", nodes, () => 2, CanTake, Footnote))
            {
                // The core said why through [API]; this line only places it on the mod's own label.
                Plugin.Log.LogError("Path of Valheiman refused the Pantheon tree; its reason is in the [API] line above. The mod stands down.");
                return false;
            }

            foreach (God g in Gods.All) Apply(g, 0);
            return true;
        }

        public static God HeldMajor() { return Held(Rank.Major); }
        public static God HeldMinor() { return Held(Rank.Minor); }

        // Writes every tier the save's record has reached into each god's node, then refreshes the held ones.
        public static void Rebuild()
        {
            foreach (God g in Gods.All) Apply(g, Tier(g));
            // ToList, because Refresh puts the node back straight into a list being walked.
            foreach (God g in Gods.All.Where(IsHeld).ToList()) Refresh(g.Id);
        }

        // Puts a held god back and takes it again, so the core applies its new rows.
        public static void Refresh(string godId)
        {
            God g = Gods.Get(godId);
            if (g == null) return;
            // Apply runs even for a god that is not held, so its node still shows the current
            // tier.
            Apply(g, Tier(g));
            if (!IsHeld(g)) return;
            // Refreshing is set only around the give-back and retake, so CanTake skips the safety
            // check for this retake alone; finally clears it even if the core throws.
            Refreshing = true;
            try
            {
                PovSide.GiveBack(Id, g.Id);
                if (!PovSide.Take(Id, g.Id)) Plugin.Log.LogWarning("Could not take " + g.Name + " back after refreshing its rows; take it again by hand.");
            }
            finally { Refreshing = false; }
        }

        // The four things a god can be taken for, checked once so the footnote and CanTake cannot say different things.
        public static bool SafeParts(Player p, out bool inBase, out bool calm, out bool noAttack, out bool notHalls)
        {
            inBase = calm = noAttack = notHalls = false;
            if (p == null) return false;

            inBase = EffectArea.IsPointInsideArea(p.transform.position, EffectArea.Type.PlayerBase, 0f) != null;

            // Ten seconds since the last hit counts as out of combat.
            calm = SE_PantheonWard.SecondsSinceHit >= 10f;

            // PvP must be off, so no other player can strike while a god is taken.
            noAttack = !p.IsPVPEnabled();

            notHalls = !PovSide.InHalls();
            // Every flag is filled in even when an earlier one fails, so the caller can tell which
            // conditions are missing; a null player leaves all four false.
            return inBase && calm && noAttack && notHalls;
        }

        // Everything the core asks before it lights the tile and takes the stat. One god of each rank at a time.
        private static bool CanTake(string nodeId)
        {
            try
            {
                God g = Gods.Get(nodeId);
                if (g == null || !Souls.Unlocked(g)) return false;
                // The start node and unknown ids are not gods and get false. Under the rank rule,
                // if thor is taken then odin is refused while idun may still be taken, and
                // retaking the same god passes because its own id is skipped.
                if (PovSide.Taken(Id).Any(id => id != g.Id && Gods.Get(id)?.Rank == g.Rank)) return false;

                // A refresh puts a held god back and takes it again, so it is not held to the safety check.
                if (Refreshing) return true;
                return SafeParts(Player.m_localPlayer, out _, out _, out _, out _);
            }
            catch (Exception ex)
            {
                if (!_canTakeWarned) Plugin.Log.LogWarning("CanTake failed: " + ex);
                _canTakeWarned = true;
                // A failure refuses the take, and only the first failure is logged so a repeating
                // error cannot flood the log.
                return false;
            }
        }

        private static string Footnote(string nodeId)
        {
            try
            {
                God g = Gods.Get(nodeId);
                if (g == null) return "";
                if (!Souls.Unlocked(g)) return "Defeat " + g.BossName + " to call on " + g.Name + ".";
                // A held god keeps showing its progress anywhere; only a god not yet held shows
                // the safety message when a condition fails.
                if (!IsHeld(g) && !SafeParts(Player.m_localPlayer, out _, out _, out _, out _)) return "Return to your base, out of combat, to call on a god.";

                int next = Tier(g) + 1;
                if (next >= g.Tiers.Length) return "Fully empowered.";

                // Example: thor at tier 1 has next 2 and need Needs[1] = 2, so the footnote names
                // Stone. At tier 0 the need is 0 and any won run is named. A need above 4 still
                // prints Ash.
                int need = g.Needs[next - 1];
                string gate = need <= 0 ? "Earned by any won Halls run"
                            : "Earned by a won Halls run of " + HallsTiers[Math.Min(need, 4)] + " or higher";
                return "Next: " + string.Join(", ", g.Tiers[next].Select(r => r.Text)) + ". " + gate + ".";
            }
            catch (Exception ex)
            {
                if (!_footnoteWarned) Plugin.Log.LogWarning("Footnote failed: " + ex);
                _footnoteWarned = true;
                return "";
            }
        }

        // Every tier up to this one is what the god is. The texts of its ward rows are added to the node's description.
        private static void Apply(God g, int tier)
        {
            // Tier 0 takes only the first list; for a major at tier 2, the rows of tiers 0, 1 and
            // 2 are joined in that order.
            List<Row> rows = g.Tiers.Take(tier + 1).SelectMany(t => t).ToList();
            PovSide.SetRows(Id, g.Id, rows);
            string[] wards = rows.Where(r => r.Stat.StartsWith("ward:", StringComparison.Ordinal)).Select(r => r.Text).ToArray();
            // The lore is the first line, and each active ward row's text follows on its own line.
            PovSide.SetDescription(Id, g.Id, string.Join("\n", new[] { g.Lore }.Concat(wards)));
        }

        private static int Tier(God g)
        {
            int t;
            Dictionary<string, int> tiers = Souls.Data == null ? null : Souls.Data.Tiers;
            // A missing save, a missing entry or an out-of-range value ends up between 0 and
            // Tiers.Length - 1, so a stored 9 for a two-tier minor reads as 1.
            return tiers != null && tiers.TryGetValue(g.Id, out t) ? Math.Max(0, Math.Min(t, g.Tiers.Length - 1)) : 0;
        }

        private static bool IsHeld(God g) { return PovSide.Taken(Id).Contains(g.Id); }

        private static God Held(Rank rank)
        {
            // If several taken ids share a rank, the first one the core lists wins; ids that are
            // not gods are skipped.
            return PovSide.Taken(Id).Select(Gods.Get).FirstOrDefault(g => g != null && g.Rank == rank);
        }
    }
}
