/*
 * A small working replacement for Path of Valheiman, the mod this add-on extends: its plug-in, its
 * API level and features, its events and whether the local player is in the Halls. The plug-in
 * reports a character loaded on the first frame that finds a new local player.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using PassiveTree.Encounters.HallMaps;

namespace Valheiman
{
    [BepInPlugin("treextr.pathofvalheiman", "Path of Valheiman", "7.5.0")]
    public sealed class PovPlugin : BaseUnityPlugin
    {
        /// <summary>The log of the API's own lines, which exists before the plug-in does.</summary>
        internal static readonly ManualLogSource Log = new ManualLogSource("Path of Valheiman");
        private Player _loaded;

        private void Update()
        {
            Player p = Player.m_localPlayer;
            if (p == null || p == _loaded) return;
            _loaded = p;
            Api.Events.RaiseCharacterLoaded(p);
        }
    }
}

namespace Valheiman.Api
{
    public static class Pov
    {
        /// <summary>The API level; the host may change it.</summary>
        public static Version Level = new Version(1, 14);
        /// <summary>The features offered; the host may change them.</summary>
        public static readonly HashSet<string> Features = new HashSet<string> { "trees.custom", "stats", "events", "halls" };

        public static bool AtLeast(int major, int minor) { return Level >= new Version(major, minor); }
        public static bool Has(string feature) { return Features.Contains(feature); }
    }

    public static class Events
    {
        public static event Action<Player> CharacterLoaded;
        /// <summary>Raised when a Halls run ends, while the run still holds the player.</summary>
        public static event Action<bool> HallsEnded;

        internal static void RaiseCharacterLoaded(Player p) { if (CharacterLoaded != null) CharacterLoaded(p); }
        internal static void RaiseHallsEnded(bool won) { if (HallsEnded != null) HallsEnded(won); }
    }

    public static class Halls
    {
        /// <summary>Whether the local player stands in a valid Halls run.</summary>
        public static bool Inside
        {
            get
            {
                Player p = Player.m_localPlayer;
                return p != null && HallMapRun.Runs.Exists(r => r.Valid && r.Inside(p.transform.position));
            }
        }
    }
}
