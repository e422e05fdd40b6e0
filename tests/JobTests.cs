/*
 * One test for each job of the add-on, through the add-on as the program joins it: the replacement's
 * events, Take and GiveBack act as the player would, and frames run. Each test starts with nothing
 * taken in the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using PassiveTree.Encounters.HallMaps;
using UnityEngine;
using UnityEngine.UI;
using Valheiman.Api;
using Xunit;

namespace PoVPlus.Pantheon.Tests
{
    public sealed class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this constructor gives back every node
        /// taken earlier and each test starts with nothing taken, while the add-on, console and
        /// base set up once by Host stay in place.
        /// </summary>
        public JobTests() { Host.GiveBackAll(); }

        /// <summary>
        /// True only when the tree accepts the node; false means the add-on refused it and nothing
        /// was taken.
        /// </summary>
        private static bool Take(string god) { return Trees.Take(Host.Tree, god); }
        /// <summary>
        /// Looks the node up by Id in the registered tree; Find yields null when no node has that
        /// Id.
        /// </summary>
        private static CustomNode Node(string god) { return Trees.Get(Host.Tree).Nodes.Find(n => n.Id == god); }

        [Fact]
        public void StartRegistersTheTreeOrStandsDownWithAWarning()
        {
            Assert.Contains("[Info:PoVPlus.Pantheon] Active: the Pantheon tree is registered with Path of Valheiman.", Host.Output);
            CustomTree registered = Trees.Get(Host.Tree);
            Assert.NotNull(registered);

            // The replacement's entry is taken out of PluginInfos so the second copy of the add-on
            // finds it absent, then put back before any assertion runs, so a failing check cannot
            // leave later tests without it.
            PluginInfo pov = Chainloader.PluginInfos["treextr.pathofvalheiman"];
            Chainloader.PluginInfos.Remove("treextr.pathofvalheiman");
            string absent = Host.StartAgain();
            Chainloader.PluginInfos["treextr.pathofvalheiman"] = pov;
            // The "halls" feature is removed the same way and restored right after, giving the
            // second copy a replacement that is present but lacks a feature.
            Pov.Features.Remove("halls");
            string lacking = Host.StartAgain();
            Pov.Features.Add("halls");

            Assert.Equal("[Warning:PoVPlus.Pantheon] Stood down: treextr.pathofvalheiman is not installed.", absent.Trim());
            Assert.Equal("[Warning:PoVPlus.Pantheon] Stood down: Path of Valheiman 7.5.0 lacks what Pantheon needs (7.5.0 or newer): feature 'halls' missing", lacking.Trim());
            // Neither copy that stood down replaced or removed the tree that the first start
            // registered.
            Assert.Same(registered, Trees.Get(Host.Tree));
        }

        [Fact]
        public void TheTreeHoldsTheWorldTreeAndTheGodsTrimmedToTierZero()
        {
            // Registering again succeeds, and the tree read right after is the one checked below.
            Assert.True(PantheonTree.Register());
            CustomTree tree = Trees.Get(Host.Tree);

            // The start node "world-tree" comes first, then one node per god in Gods.All order.
            Assert.Equal(new[] { "world-tree" }.Concat(Gods.All.Select(g => g.Id)), tree.Nodes.Select(n => n.Id));
            Assert.Equal((CustomNodeKind.Start, -1f, -18f), (tree.Nodes[0].Kind, tree.Nodes[0].X, tree.Nodes[0].Y));
            Assert.Equal((CustomNodeKind.Major, -313f, 369f), (Node("thor").Kind, Node("thor").X, Node("thor").Y));
            Assert.Equal((CustomNodeKind.Minor, 421f, 247f), (Node("idun").Kind, Node("idun").X, Node("idun").Y));
            // Checks that the nodes take 13 distinct positions.
            Assert.Equal(13, tree.Nodes.Select(n => (n.X, n.Y)).Distinct().Count());
            Assert.All(tree.Nodes, n => Assert.Equal(64, n.Icon.texture.width));
            // Only tier-zero rows are present: the loading test shows Thor gaining two more rows
            // once tier 2 is saved.
            Assert.Equal(new[] { "StaggerResistPct", "KnockbackTakenPct" }, Node("thor").Rows.Select(r => r.Attribute));
            Assert.Equal(new[] { "BlastResistPct" }, Node("tyr").Rows.Select(r => r.Attribute));
            // Tyr's description is its flavour line, a newline, then its row text; Hel's is the
            // flavour line alone.
            Assert.Equal("One foe, one fight: the one-handed god asks no more.\n6% less damage taken while only one enemy is within 6 m", Node("tyr").Description);
            Assert.Equal("Rot and fire fade at the touch of the queen below.", Node("hel").Description);

            int mark = Host.Output.Length;
            // BadRow is a static switch that makes Register fail; the finally clears it so later
            // registrations are unaffected, and the failure leaves an "[API]" line in the log
            // while the earlier tree stays registered.
            PantheonTree.BadRow = true;
            try { Assert.False(PantheonTree.Register()); }
            finally { PantheonTree.BadRow = false; }
            Assert.Contains("[API]", Host.Output.Substring(mark));
            Assert.Same(tree, Trees.Get(Host.Tree));
        }

        [Fact]
        public void AGodIsTakenOnlyWhenItsBossIsSlainAndThePlayerIsSafe()
        {
            CustomTree tree = Trees.Get(Host.Tree);
            // This character lacks "defeated_eikthyr", so Thor is refused and the footnote names
            // the missing boss.
            Host.Load(null, "defeated_dragon");
            Assert.False(Take("thor"));
            Assert.Equal("Defeat Eikthyr to call on Thor.", tree.Footnote("thor"));

            Player p = Host.Load(null, "defeated_eikthyr", "defeated_dragon");
            // Host's base is at the origin with radius 20 m, so 100 m out counts as away from
            // base.
            p.transform.position = new Vector3(100f, 0f, 0f);
            Assert.Equal("Return to your base, out of combat, to call on a god.", tree.Footnote("thor"));
            Assert.False(Take("thor"));
            p.transform.position = new Vector3();
            // PvP on also blocks taking a god even inside the base.
            p.m_pvp = true;
            Assert.False(Take("thor"));
            p.m_pvp = false;
            // An active Halls run for this player blocks taking; End(false) closes it unwon before
            // the next check.
            HallMapRun run = HallMapRun.Begin("inside", 1, new Vector3(), 5f, p.GetPlayerID());
            Assert.False(Take("thor"));
            run.End(false);
            // A hit from an enemy 500 m away still counts as combat: 9.5 s later Thor is refused,
            // after 0.6 s more (10.1 s in all) he is accepted.
            p.Damage(new HitData { m_damage = 1f, m_attacker = Host.Enemy(new Vector3(500f, 0f, 0f)) });
            Host.Run(9.5f);
            Assert.False(Take("thor"));
            Host.Run(0.6f);

            Assert.True(Take("thor"));
            // The footnote now shows the next tier's text and how it is earned.
            Assert.Equal("Next: +20% stagger recovery. Earned by any won Halls run.", tree.Footnote("thor"));
            // With Thor held, Odin is refused, while Idun, a Minor node, is accepted alongside
            // him.
            Assert.False(Take("odin"));
            Assert.True(Take("idun"));
            Assert.Equal(new[] { "thor", "idun" }, Trees.Taken(Host.Tree));
        }

        [Fact]
        public void LoadingACharacterShowsItsSavedTiersAndRetakesTheHeldGod()
        {
            Host.Load(null, "defeated_eikthyr");
            Assert.True(Take("thor"));
            var changes = new List<string>();
            Action<string, string, bool> record = (tree, node, on) => changes.Add(node + (on ? " taken" : " given back"));
            // The handler is removed in finally so it records only the load below and nothing from
            // later tests.
            Trees.NodeChanged += record;
            try { Host.Load("v1;g=thor:2,idun:1;b=;r=", "defeated_eikthyr"); }
            finally { Trees.NodeChanged -= record; }

            // Loading a save with thor at tier 2 gives the held Thor back and takes him again,
            // which refreshes his rows to tier 2.
            Assert.Equal(new[] { "thor given back", "thor taken" }, changes);
            Assert.Equal(new[] { "StaggerResistPct", "KnockbackTakenPct", "StaggerRecoveryPct", "Immunity" }, Node("thor").Rows.Select(r => r.Attribute));
            Assert.Equal(new[] { "HealingEffectPct", "HealthRegenPct" }, Node("idun").Rows.Select(r => r.Attribute));
            // The tier-2 row adds 1 to the Immunity total.
            Assert.Equal(1f, Stats.Total("Immunity"));
        }

        [Fact]
        public void AWonHallsRunRaisesTheHeldGodOnceOrBanksTheSoul()
        {
            Player p = Host.Load(null, "defeated_eikthyr");
            Assert.True(Take("thor"));
            int mark = Host.Output.Length;

            // A level-1 run won near the player raises the held Thor from 0 to 1 and records its
            // id in the save at once.
            HallMapRun.Begin("run-1", 1, new Vector3(), 5f, p.GetPlayerID()).End(true);
            Assert.Equal("v1;g=thor:1;b=;r=run-1", p.m_customData[Souls.Key]);
            Assert.Equal(0.2f, Stats.Total("StaggerRecoveryPct"), 3);
            Assert.Contains("Thor's favour grows", Host.Output.Substring(mark));

            // Repeating the id "run-1" pays nothing: the save is unchanged.
            HallMapRun.Begin("run-1", 1, new Vector3(), 5f, p.GetPlayerID()).End(true);
            Assert.Equal("v1;g=thor:1;b=;r=run-1", p.m_customData[Souls.Key]);
            // A new level-1 run with Thor already at 1 adds a soul of 1 to the bank instead of
            // raising him, and its id joins the run list.
            HallMapRun.Begin("run-2", 1, new Vector3(), 5f, p.GetPlayerID()).End(true);
            Assert.Equal("v1;g=thor:1;b=1;r=run-1|run-2", p.m_customData[Souls.Key]);
        }

        [Fact]
        public void ALostRunOrARunWithoutThePlayerPaysNothing()
        {
            Player p = Host.Load(null, "defeated_eikthyr");
            Assert.True(Take("thor"));

            // A lost run, a run begun 500 m from the player, and a run under another player's id
            // each pay nothing.
            HallMapRun.Begin("lost", 4, new Vector3(), 5f, p.GetPlayerID()).End(false);
            HallMapRun.Begin("elsewhere", 4, new Vector3(500f, 0f, 0f), 5f, p.GetPlayerID()).End(true);
            HallMapRun.Begin("others", 4, new Vector3(), 5f, p.GetPlayerID() + 1000).End(true);

            Assert.Equal("v1;g=;b=;r=", Souls.Data.ToString());
            // Since nothing was paid, no save was written to the character.
            Assert.False(p.m_customData.ContainsKey(Souls.Key));
        }

        [Fact]
        public void TakingAGodSpendsItsBankedSoulsAndTheNextFrameSavesAndRefreshesIt()
        {
            Player p = Host.Load("v1;g=;b=0,2;r=", "defeated_eikthyr");
            // Taking Thor does not spend the bank in the same call: the save and the Immunity
            // total are still unchanged.
            Assert.True(Take("thor"));
            Assert.Equal("v1;g=;b=0,2;r=", p.m_customData[Souls.Key]);
            Assert.Equal(0f, Stats.Total("Immunity"));

            // The next frame spends both banked souls on Thor (tier 2), empties the bank, saves
            // and refreshes the stats.
            FrameLoop.Step(0.1f);
            Assert.Equal("v1;g=thor:2;b=;r=", p.m_customData[Souls.Key]);
            Assert.Equal(1f, Stats.Total("Immunity"));
        }

        [Fact]
        public void TheWardLessensDamageSpeedsUpInACrowdAndHealsWhileStill()
        {
            Player p = Host.Load("v1;g=heimdall:1;b=;r=", "defeated_dragon", "defeated_morgrim");
            // The loaded save gives the character exactly one status effect, the ward, kept here
            // to read its texts.
            var ward = (SE_PantheonWard)p.GetSEMan().GetStatusEffects().Single();
            Assert.True(Take("odin"));
            Assert.True(Take("heimdall"));
            p.m_velocity = new Vector3(3f, 0f, 0f);
            List<Character> foes = Enumerable.Range(0, 5).Select(i => Host.Enemy(new Vector3(i, 0f, 2f))).ToList();
            try
            {
                // Half a second lets the ward see the five foes within 2 m while the player moves.
                Host.Run(0.5f);
                var hit = new HitData { m_damage = 20f, m_attacker = foes[0] };
                p.Damage(hit);
                float speed = 4f;
                p.GetSEMan().ModifySpeed(4f, ref speed);

                // Five foes give 5% less damage (20 to 19) and 5% more speed (4 to 4.2), the same
                // numbers WardMath yields for a crowd of 5.
                Assert.Equal(19f, hit.m_damage, 3);
                Assert.Equal(4.2f, speed, 3);
                Assert.Equal("5%", ward.GetIconText());
                // The tooltip joins the row texts of every taken tier, one per line, Odin's before
                // Heimdall's.
                Assert.Equal(string.Join("\n", Gods.Get("odin").Tiers[0][0].Text, Gods.Get("heimdall").Tiers[0][0].Text, Gods.Get("heimdall").Tiers[1][0].Text), ward.GetTooltipString());

                p.m_velocity = new Vector3();
                float before = p.m_health;
                Host.Run(1f);
                // Standing still for one second heals 0.5.
                Assert.Equal(before + 0.5f, p.m_health, 3);
            }
            finally { foes.ForEach(f => f.m_health = 0f); }
        }

        [Fact]
        public void TheBackgroundLiesBeneathTheOpenPanelWithItsLinksHidden()
        {
            Host.Load(null);
            Transform root = Trees.Open(Host.Tree).transform;
            // One second of frames runs after opening so the panel can finish its layout.
            Host.Run(1f);

            Image picture = root.GetChild(0).GetComponent<Image>();
            Assert.Equal("PantheonBackground", picture.name);
            Assert.Equal(512, picture.sprite.texture.width);
            // With raycastTarget off the background does not catch pointer events, leaving clicks
            // to the nodes above it.
            Assert.False(picture.raycastTarget);
            List<Transform> links = Enumerable.Range(0, root.childCount).Select(root.GetChild).Where(c => c.name == "Link").ToList();
            Assert.Equal(12, links.Count);
            // All 12 links stay in the panel but their images are disabled.
            Assert.All(links, l => Assert.False(l.GetComponent<Image>().enabled));
        }
    }
}
