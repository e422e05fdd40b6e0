/*
 * Part of the replacement for Path of Valheiman: custom trees registered by other mods, the nodes
 * the player takes in them, the stats those nodes grant, and the panel that shows a tree. A node's
 * rows are granted as they stand when it is taken and withdrawn when it is given back, so rows
 * rewritten on a held node count only once it is given back and taken again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valheiman.Api
{
    public enum CustomNodeKind { Start = 0, Minor = 2, Major = 3 }

    /// <summary>One stat a node grants, with the tags it applies to.</summary>
    public sealed class AttributeRow
    {
        public string Attribute { get; set; }
        public float Value { get; set; }
        public List<string> Chips { get; set; }
    }

    public sealed class CustomNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public CustomNodeKind Kind { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public List<string> Links { get; set; }
        public List<AttributeRow> Rows { get; set; }
        public Sprite Icon { get; set; }
    }

    /// <summary>A tree with the points it offers and the owner's callbacks for each node.</summary>
    public sealed class CustomTree
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public Func<int> Points { get; set; }
        public Func<string, bool> CanTake { get; set; }
        public Func<string, string> Footnote { get; set; }
        public List<CustomNode> Nodes { get; } = new List<CustomNode>();
    }

    public static class Attributes
    {
        /// <summary>The attributes the stats know, with the words they are shown with.</summary>
        private static readonly Dictionary<string, string> _known = new Dictionary<string, string>
        {
            {"StaggerResistPct", "stagger resistance"}, {"KnockbackTakenPct", "knockback reduction"},
            {"StaggerRecoveryPct", "stagger recovery"}, {"Immunity", "Immune to"},
            {"ResistancePct", "resistance"}, {"ElementalResistPct", "elemental resistance"},
            {"BlastResistPct", "blast resistance"}, {"ColdResistPct", "freezing weather resistance"},
            {"AilmentDamagePct", "ailment damage taken"}, {"AilmentResistPct", "ailment build-up resistance"},
            {"AilmentDurationPct", "ailment duration"}, {"AilmentEffectPct", "ailment effect"},
            {"GlancingChance", "chance to take glancing blows"}, {"DamageTakenPct", "damage taken"},
            {"EvasionRatingPct", "evasion rating"}, {"HealingEffectPct", "healing received"},
            {"HealthRegenPct", "life regeneration"}, {"ArmorPct", "armour"},
        };

        /// <summary>The text shown for a row, such as "+20% stagger resistance" or "Immune to Shock";
        /// "" for an attribute that is not known.</summary>
        public static string Describe(AttributeRow row)
        {
            string words;
            if (row == null || row.Attribute == null || !_known.TryGetValue(row.Attribute, out words)) return "";
            string chips = string.Join(", ", row.Chips ?? new List<string>());
            if (row.Attribute == "Immunity") return words + " " + chips;
            string pct = (row.Value >= 0 ? "+" : "") + (row.Value * 100).ToString("0.#", CultureInfo.InvariantCulture) + "% ";
            return pct + words + (chips.Length > 0 ? " (" + chips + ")" : "");
        }
    }

    /// <summary>The player's stats, summed over the rows of every node taken.</summary>
    public static class Stats
    {
        public static float Total(string attribute)
        {
            return Trees._grants.Values.SelectMany(g => g).Where(r => r.Key == attribute).Sum(r => r.Value);
        }
    }

    public static class Trees
    {
        private static readonly Dictionary<string, CustomTree> _trees = new Dictionary<string, CustomTree>();
        private static readonly Dictionary<string, List<string>> _taken = new Dictionary<string, List<string>>();
        /// <summary>The rows granted by each taken node, keyed by tree and node id.</summary>
        internal static readonly Dictionary<string, List<KeyValuePair<string, float>>> _grants = new Dictionary<string, List<KeyValuePair<string, float>>>();

        /// <summary>Raised with the tree, the node and whether it was taken or given back.</summary>
        public static event Action<string, string, bool> NodeChanged;

        /// <summary>Keeps the tree, replacing one with the same id, or refuses it with the reason
        /// logged on an [API] line.</summary>
        public static bool Register(CustomTree tree)
        {
            string why = Fault(tree);
            if (why != null)
            {
                PovPlugin.Log.LogWarning("[API] Refused the tree " + (tree == null ? "" : tree.Id) + ": " + why);
                return false;
            }
            _trees[tree.Id] = tree;
            if (!_taken.ContainsKey(tree.Id)) _taken[tree.Id] = new List<string>();
            return true;
        }

        /// <summary>The registered tree with that id, or null.</summary>
        public static CustomTree Get(string treeId)
        {
            CustomTree t;
            return treeId != null && _trees.TryGetValue(treeId, out t) ? t : null;
        }

        /// <summary>The ids of the nodes taken, in the order taken.</summary>
        public static IReadOnlyCollection<string> Taken(string treeId)
        {
            List<string> taken;
            return treeId != null && _taken.TryGetValue(treeId, out taken) ? taken.AsReadOnly() : new List<string>().AsReadOnly();
        }

        public static bool Take(string treeId, string nodeId)
        {
            CustomTree t = Get(treeId);
            CustomNode n = t == null ? null : t.Nodes.Find(x => x.Id == nodeId);
            if (n == null) return false;
            List<string> taken = _taken[treeId];
            if (taken.Contains(nodeId) || taken.Count >= t.Points() || !t.CanTake(nodeId)) return false;
            taken.Add(nodeId);
            _grants[treeId + "/" + nodeId] = (n.Rows ?? new List<AttributeRow>()).Select(r => new KeyValuePair<string, float>(r.Attribute, r.Value)).ToList();
            if (NodeChanged != null) NodeChanged(treeId, nodeId, true);
            return true;
        }

        public static bool GiveBack(string treeId, string nodeId)
        {
            List<string> taken;
            if (treeId == null || !_taken.TryGetValue(treeId, out taken) || !taken.Remove(nodeId)) return false;
            _grants.Remove(treeId + "/" + nodeId);
            if (NodeChanged != null) NodeChanged(treeId, nodeId, false);
            return true;
        }

        /// <summary>Opens the panel of a registered tree: the object PT_CustomTree_&lt;id&gt;, holding a
        /// Link image for each link, then a tile for each node showing its icon, named after the node.
        /// An open panel is returned as it is; an unknown tree gives null.</summary>
        public static GameObject Open(string treeId)
        {
            CustomTree t = Get(treeId);
            if (t == null) return null;
            GameObject root = GameObject.Find("PT_CustomTree_" + treeId);
            if (root != null) return root;
            root = new GameObject("PT_CustomTree_" + treeId, typeof(RectTransform));
            foreach (CustomNode n in t.Nodes)
                foreach (string link in n.Links) Tile(root, "Link", null, new Vector2(n.X, n.Y));
            foreach (CustomNode n in t.Nodes) Tile(root, n.Name, n.Icon, new Vector2(n.X, n.Y));
            return root;
        }

        private static void Tile(GameObject root, string name, Sprite sprite, Vector2 at)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(root.transform, false);
            ((RectTransform)go.transform).anchoredPosition = at;
            go.GetComponent<Image>().sprite = sprite;
        }

        /// <summary>Why a tree cannot be kept, or null when it can.</summary>
        private static string Fault(CustomTree tree)
        {
            if (tree == null || string.IsNullOrEmpty(tree.Id)) return "it has no id";
            var ids = new HashSet<string>();
            foreach (CustomNode n in tree.Nodes)
                if (!ids.Add(n.Id)) return "the node id " + n.Id + " is repeated";
            foreach (CustomNode n in tree.Nodes)
            {
                string missing = (n.Links ?? new List<string>()).FirstOrDefault(l => !ids.Contains(l));
                if (missing != null) return n.Id + " links to " + missing + ", which it lacks";
                AttributeRow bad = (n.Rows ?? new List<AttributeRow>()).FirstOrDefault(r => Attributes.Describe(r) == "");
                if (bad != null) return n.Id + " has a row of the unknown attribute " + bad.Attribute;
            }
            return null;
        }
    }
}
