/*
 * Starts the Pantheon add-on only when Path of Valheiman is loaded and offers every feature and
 * member it relies on, then registers the pantheon tree and relays Path of Valheiman's events to
 * Souls. Start runs its steps in order: presence check, Bind, PantheonTree.Register, Hook. It sets
 * Bound only once Bind and Register have both succeeded, and Update does nothing until Bound is
 * true. Each frame with a living local player, Update runs a deferred tree rebuild, keeps the ward
 * status effect on the player, then lets Souls and Background do their per-frame work. PovSide is
 * the only class that calls into Path of Valheiman, and each of its methods is kept from inlining
 * so those calls stay inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    /// <summary>
    /// The dependency is soft, so the add-on still loads without Path of Valheiman; Start then
    /// checks for it at run time and stands down.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("treextr.pathofvalheiman", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid    = "synedor.povplus.pantheon";
        public const string PluginName    = "PoVPlus.Pantheon";
        public const string PluginVersion = "0.1.0";

        /// <summary>
        /// Set first thing in Start and used by every class here for logging.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// True only after Bind and PantheonTree.Register have both succeeded; Update checks it
        /// before doing anything else.
        /// </summary>
        internal static bool Bound;
        /// <summary>
        /// Set when a character loads and cleared by the first Update that finds a living local
        /// player, so the tree rebuild waits for that player.
        /// </summary>
        private static bool _rebuildPending;
        /// <summary>
        /// Keeps a failing Update from logging the same error every frame.
        /// </summary>
        private static bool _updateWarned;

        private void Start()
        {
            Log = Logger;

            // A listed plugin with no Instance did not load, and is treated the same as an absent
            // one.
            if (!Chainloader.PluginInfos.TryGetValue("treextr.pathofvalheiman", out var pov) || pov.Instance == null)
            {
                Log.LogWarning("Stood down: treextr.pathofvalheiman is not installed.");
                return;
            }

            string gap;
            // Bind returns null when everything is present, or a short description of the first
            // gap. An exception, such as a missing type when Bind is compiled, is turned into the
            // same kind of message.
            try { gap = PovSide.Bind(); }
            catch (Exception e) { gap = e.GetType().Name + ": " + e.Message; }
            if (gap != null)
            {
                Log.LogWarning("Stood down: Path of Valheiman " + pov.Metadata.Version + " lacks what Pantheon needs (7.5.0 or newer): " + gap);
                return;
            }
            Bound = true;

            // Bound is set before Register and cleared again if Register fails, so Update stays
            // idle whenever the tree is not registered.
            if (!PantheonTree.Register()) { Bound = false; return; }

            // Hook must run before the handlers below can receive anything, since it is what
            // forwards Path of Valheiman's events to PovSide's own.
            PovSide.Hook();
            // Each handler runs through Guard, so an exception is logged with the event's name
            // instead of leaving the handler.
            PovSide.CharacterLoaded += (Player p) => Guard("CharacterLoaded", delegate
            {
                Souls.Load(p);
                // The rebuild is left to Update, which runs it once a living local player exists.
                _rebuildPending = true;
            });
            PovSide.HallsEnded  += (bool won) => Guard("HallsEnded",  delegate { Souls.OnHallsEnded(won); });
            PovSide.NodeChanged += (string tree, string node, bool on) => Guard("NodeChanged", delegate { Souls.OnNodeChanged(tree, node, on); });

            Log.LogInfo("Active: the Pantheon tree is registered with Path of Valheiman.");
        }

        private void Update()
        {
            if (!Bound) return;
            try
            {
                Player p = Player.m_localPlayer;
                if (p == null || p.IsDead()) return;
                // Runs at most once per character load, and before the other per-frame steps.
                if (_rebuildPending) { _rebuildPending = false; PantheonTree.Rebuild(); }
                SE_PantheonWard.Ensure(p);
                Souls.Tick();
                Background.Tick();
            }
            catch (Exception e) { if (!_updateWarned) { Log.LogError("Update failed (logged once): " + e); _updateWarned = true; } }
        }

        /// <summary>
        /// Runs one event handler and logs any exception it raises rather than rethrowing it.
        /// </summary>
        private static void Guard(string what, Action body)
        {
            try { body(); }
            catch (Exception e) { Log.LogError(what + " handler failed: " + e); }
        }
    }

    /// <summary>
    /// The one place that names Valheiman.Api. Every two-way call lives here; everything else
    /// works with this plugin's own types, so a changed Api touches this file only.
    /// </summary>
    internal static class PovSide
    {
        /// <summary>
        /// Makes Hook subscribe only once, so a second call cannot forward each event twice.
        /// </summary>
        private static bool _hooked;

        /// <summary>
        /// Plugin's own events, raised by Hook's forwarders; they may have no subscribers.
        /// </summary>
        public static event Action<Player> CharacterLoaded;
        public static event Action<bool> HallsEnded;
        public static event Action<string, string, bool> NodeChanged;

        /// <summary>
        /// Checks, in this order, the API level, four named features, the BossSlain overload, the
        /// public static Runs field, four HallMapRun properties and the Inside(Vector3) method. It
        /// returns a name for the first one that is absent. The reflection checks cover members
        /// that CurrentRun and BossSlain later call directly. NoInlining keeps the Path of
        /// Valheiman references inside this method, so a missing assembly or type fails at this
        /// call, where Start catches it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string Bind()
        {
            if (!Valheiman.Api.Pov.AtLeast(1, 14)) return "Pov.AtLeast(1,14) is false";
            // Yields the first feature that Pov.Has reports as absent, or null when all four are
            // present.
            string gap = new[] { "trees.custom", "stats", "events", "halls" }
                .FirstOrDefault(f => !Valheiman.Api.Pov.Has(f));
            if (gap != null) return "feature '" + gap + "' missing";

            var dungeons = typeof(PassiveTree.Dungeons);
            if (dungeons.GetMethod("BossSlain", new[] { typeof(Player), typeof(string) }) == null)
                return "PassiveTree.Dungeons.BossSlain(Player,string) missing";

            var run = typeof(PassiveTree.Encounters.HallMaps.HallMapRun);
            if (run.GetField("Runs", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static) == null)
                return "HallMapRun.Runs missing";
            string miss = new[] { "Valid", "RunId", "Tier", "Party" }
                .FirstOrDefault(n => run.GetProperty(n) == null);
            if (miss != null) return "HallMapRun." + miss + " missing";
            if (run.GetMethod("Inside", new[] { typeof(Vector3) }) == null) return "HallMapRun.Inside(Vector3) missing";
            return null;
        }

        /// <summary>
        /// Forwards the three Path of Valheiman events to PovSide's own; the null checks let an
        /// event fire before anything subscribes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            Valheiman.Api.Events.CharacterLoaded += (Player p) => { if (CharacterLoaded != null) CharacterLoaded(p); };
            Valheiman.Api.Events.HallsEnded      += (bool won) => { if (HallsEnded != null) HallsEnded(won); };
            Valheiman.Api.Trees.NodeChanged      += (string tree, string node, bool on) => { if (NodeChanged != null) NodeChanged(tree, node, on); };
        }

        /// <summary>
        /// Copies each NodeSpec into a new CustomTree and records the tree only when Path of
        /// Valheiman accepts it, so SetRows and SetDescription never edit a tree it refused. Kind
        /// is cast straight from int, so NodeSpec.Kind must follow the numbering of CustomNodeKind.
        /// A null Links list becomes an empty one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool Register(string id, string title, List<NodeSpec> nodes,
            Func<int> points, Func<string, bool> canTake, Func<string, string> footnote)
        {
            var t = new Valheiman.Api.CustomTree
            {
                Id = id, Title = title, Points = points, CanTake = canTake, Footnote = footnote,
            };
            foreach (NodeSpec n in nodes)
                t.Nodes.Add(new Valheiman.Api.CustomNode
                {
                    Id = n.Id, Name = n.Name, Description = n.Description,
                    Kind = (Valheiman.Api.CustomNodeKind)n.Kind,
                    X = n.X, Y = n.Y, Links = new List<string>(n.Links ?? new List<string>()),
                    Rows = ApiRows(n.Rows), Icon = n.Icon,
                });
            if (!Valheiman.Api.Trees.Register(t)) return false;
            // A later Register with the same id replaces the stored tree.
            Trees[id] = t;
            return true;
        }

        /// <summary>
        /// Replaces a registered node's rows in place on the tree object Path of Valheiman was
        /// given; an unknown tree or node is ignored. Rows that Path of Valheiman cannot describe
        /// stay on the node and only produce a warning.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetRows(string treeId, string nodeId, List<Row> rows)
        {
            var n = Node(treeId, nodeId);
            if (n == null) return;
            n.Rows = ApiRows(rows);
            foreach (var r in n.Rows)
                if (Valheiman.Api.Attributes.Describe(r) == "")
                    Plugin.Log.LogWarning("Path of Valheiman cannot read the row " + r.Attribute + " " + r.Value + " on " + nodeId + "; it gives nothing.");
        }

        /// <summary>
        /// Edits the stored node directly; an unknown tree or node changes nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetDescription(string treeId, string nodeId, string text)
        {
            var n = Node(treeId, nodeId);
            if (n != null) n.Description = text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IReadOnlyCollection<string> Taken(string treeId) { return Valheiman.Api.Trees.Taken(treeId); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool Take(string treeId, string nodeId) { return Valheiman.Api.Trees.Take(treeId, nodeId); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GiveBack(string treeId, string nodeId) { return Valheiman.Api.Trees.GiveBack(treeId, nodeId); }

        /// <summary>
        /// Souls.Unlocked caches this answer and treats an exception as still locked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool BossSlain(Player p, string key) { return PassiveTree.Dungeons.BossSlain(p, key); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool InHalls() { return Valheiman.Api.Halls.Inside; }

        /// <summary>
        /// Finds the first valid run whose area holds the player's position and reports its id, its
        /// tier and whether the player's ID is in its party. It still returns true when the player
        /// is outside the party, leaving that decision to the caller. With a null player or no
        /// matching run, the outs stay null, 0 and false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CurrentRun(Player p, out string runId, out int tier, out bool inParty)
        {
            runId = null; tier = 0; inParty = false;
            if (p == null) return false;
            Vector3 pos = p.transform.position;
            foreach (var run in PassiveTree.Encounters.HallMaps.HallMapRun.Runs)
            {
                if (run == null || !run.Valid || !run.Inside(pos)) continue;
                runId   = run.RunId;
                tier    = run.Tier;
                inParty = run.Party.Contains(p.GetPlayerID());
                return true;
            }
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string Describe(Row r) { return Valheiman.Api.Attributes.Describe(ApiRow(r)); }

        /// <summary>
        /// Returns null when the tree was never registered here or holds no node with that id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Valheiman.Api.CustomNode Node(string treeId, string nodeId)
        {
            object o;
            return Trees.TryGetValue(treeId, out o) ? ((Valheiman.Api.CustomTree)o).Nodes.Find(n => n.Id == nodeId) : null;
        }

        // ward:* rows are this plugin's own behaviour, so they are not passed on to Path of Valheiman.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<Valheiman.Api.AttributeRow> ApiRows(List<Row> rows)
        {
            // A null list gives an empty one.
            return (rows ?? new List<Row>()).Where(r => !r.Stat.StartsWith("ward:", StringComparison.Ordinal)).Select(ApiRow).ToList();
        }

        /// <summary>
        /// Chips are copied into a new list, and null chips become an empty list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Valheiman.Api.AttributeRow ApiRow(Row r)
        {
            return new Valheiman.Api.AttributeRow
            {
                Attribute = r.Stat, Value = r.Value, Chips = new List<string>(r.Chips ?? new string[0]),
            };
        }

        /// <summary>
        /// The values are typed object, so this field names no Path of Valheiman type; Node casts
        /// them back to CustomTree.
        /// </summary>
        private static readonly Dictionary<string, object> Trees = new Dictionary<string, object>();
    }
}
