/*
 * Joins the add-on as the program does, once for the whole test run, since it keeps static state:
 * a player base and a message display stand in the world, the loader's stand-in starts Path of
 * Valheiman's replacement and the add-on, and frames run. The console is kept so that tests can
 * read the log lines and messages. Tests run one after another.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using PoVPlus.Pantheon;
using UnityEngine;
using Valheiman;
using Valheiman.Api;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PoVPlus.Pantheon.Tests
{
    internal static class Host
    {
        public const string Tree = "pantheon";
        private static readonly StringWriter s_console = new StringWriter();

        static Host()
        {
            Console.SetOut(s_console);
            EffectArea home = new GameObject("Base").AddComponent<EffectArea>();
            home.m_type = EffectArea.Type.PlayerBase;
            home.m_radius = 20f;
            new GameObject("Hud").AddComponent<MessageHud>();
            Chainloader.Start(typeof(PovPlugin), typeof(Plugin));
            FrameLoop.Step(0.1f);
        }

        /// <summary>All that has been written to the console.</summary>
        public static string Output { get { return s_console.ToString(); } }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 10f); i++) FrameLoop.Step(0.1f);
        }

        /// <summary>Lets ten seconds pass, so no hit is recent, then loads a new character in the
        /// base with the save and boss keys, and runs the frame in which it loads.</summary>
        public static Player Load(string save, params string[] keys)
        {
            Run(10f);
            Player p = new GameObject("Player").AddComponent<Player>();
            p.m_bossKeys.UnionWith(keys);
            if (save != null) p.m_customData[Souls.Key] = save;
            Player.m_localPlayer = p;
            FrameLoop.Step(0.1f);
            return p;
        }

        public static void GiveBackAll()
        {
            foreach (string id in Trees.Taken(Tree).ToList()) Trees.GiveBack(Tree, id);
        }

        public static Character Enemy(Vector3 at)
        {
            Character c = new GameObject("Greyling").AddComponent<Character>();
            c.m_faction = Character.Faction.Monsters;
            c.transform.position = at;
            return c;
        }

        /// <summary>Starts another copy of the add-on, runs its first frame, switches it off and
        /// returns what it wrote.</summary>
        public static string StartAgain()
        {
            int mark = Output.Length;
            Chainloader.Start(typeof(Plugin));
            FrameLoop.Step(0.1f);
            Chainloader.PluginInfos[Plugin.PluginGuid].Instance.enabled = false;
            return Output.Substring(mark);
        }
    }
}
