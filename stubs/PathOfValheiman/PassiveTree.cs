/*
 * Part of the replacement for Path of Valheiman: the bosses a player has slain and the Halls runs.
 * A run covers a round area, belongs to a party of player ids and stays valid until it ends;
 * ending it raises HallsEnded while it still holds its players.
 */
using System.Collections.Generic;
using UnityEngine;
using Valheiman.Api;

namespace PassiveTree
{
    public static class Dungeons
    {
        /// <summary>Whether that player has earned that boss key.</summary>
        public static bool BossSlain(Player p, string key) { return p != null && p.m_bossKeys.Contains(key); }
    }
}

namespace PassiveTree.Encounters.HallMaps
{
    public sealed class HallMapRun
    {
        /// <summary>Every run begun, ended ones included.</summary>
        public static List<HallMapRun> Runs = new List<HallMapRun>();

        private Vector3 _centre;
        private float _radius;

        public bool Valid { get; private set; }
        public string RunId { get; private set; }
        /// <summary>1 Hearth, 2 Stone, 3 Mist, 4 Ash.</summary>
        public int Tier { get; private set; }
        public List<long> Party { get; private set; }

        /// <summary>Opens a run over the area around centre for the given player ids.</summary>
        public static HallMapRun Begin(string runId, int tier, Vector3 centre, float radius, params long[] party)
        {
            var run = new HallMapRun { RunId = runId, Tier = tier, _centre = centre, _radius = radius, Party = new List<long>(party), Valid = true };
            Runs.Add(run);
            return run;
        }

        public bool Inside(Vector3 point) { return (point - _centre).sqrMagnitude <= _radius * _radius; }

        /// <summary>Raises HallsEnded, then makes the run invalid.</summary>
        public void End(bool won)
        {
            Events.RaiseHallsEnded(won);
            Valid = false;
        }
    }
}
