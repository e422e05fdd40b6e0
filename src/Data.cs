/*
 * Holds the plain fields of one tree node, which PovSide.Register copies into Path of Valheiman's
 * own node type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    /// <summary>Whether a god is held as the major or the minor one.</summary>
    public enum Rank { Major = 0, Minor = 1 }

    internal sealed class NodeSpec
    {
        public string Id, Name, Description;
        public int Kind;
        public float X, Y;
        public List<string> Links;
        public List<Row> Rows;
        public Sprite Icon;
    }
}
