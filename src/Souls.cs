/*
 * Keeps the pantheon's save on the local character and turns won Halls runs into souls. A won run
 * pays once per run id: SoulRules.Pay either raises a held god or banks the soul, the save is
 * written at once, and the raised god's node is refreshed. Taking a god in the tree spends its
 * banked souls and queues a refresh. Tick, run from Plugin.Update, performs the queued refreshes
 * later with one save for the whole queue. Load replaces the data and clears the caches and the
 * queue when a character loads.
 */
using BepInEx.Bootstrap;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    internal static class Souls
    {
        public const string Key = "povplus.pantheon";
        /// <summary>
        /// Starts from an empty parse so that Data can be used before any character loads.
        /// </summary>
        public static SaveData Data { get; private set; } = SaveData.Parse("");

        /// <summary>Boss-kill answers per god, cached for <see cref="CacheSeconds"/> so they are
        /// not asked every frame.</summary>
        private static readonly Dictionary<string, float> unlockAt = new Dictionary<string, float>();
        private static readonly Dictionary<string, bool> unlockVal = new Dictionary<string, bool>();
        private const float CacheSeconds = 2f;
        private static bool unlockErrorLogged;

        public static bool Unlocked(God g)
        {
            Player p = Player.m_localPlayer;
            if (p == null || g == null) return false;
            // A cached answer is reused for under two seconds: if it was asked at 10.0, a call at
            // 11.5 reuses it and a call at 12.0 asks again.
            if (unlockAt.TryGetValue(g.Id, out float at) && Time.time - at < CacheSeconds && unlockVal.TryGetValue(g.Id, out bool v)) return v;

            try { v = PovSide.BossSlain(p, g.BossKey); }
            catch (Exception e)
            {
                // Only the first failure is logged, and a failed answer is still cached as locked
                // for the same two seconds.
                if (!unlockErrorLogged) Plugin.Log.LogWarning("Could not read the boss kill for " + g.Name + "; it stays locked: " + e.Message);
                unlockErrorLogged = true;
                v = false;
            }

            unlockAt[g.Id] = Time.time;
            unlockVal[g.Id] = v;
            return v;
        }

        public static void Load(Player p)
        {
            if (p == null) return;
            // Only the local player's save is loaded.
            if (Player.m_localPlayer != null && p != Player.m_localPlayer) return;
            string text;
            Data = SaveData.Parse(p.m_customData.TryGetValue(Key, out text) ? text : "");
            // The boss answers and queued refreshes belonged to the previous character, so they
            // are dropped.
            unlockAt.Clear(); unlockVal.Clear();
            pending.Clear();
            Plugin.Log.LogInfo("Loaded the pantheon save: " + Data);
        }

        // Stored in the character's custom data, so the pantheon is saved with the character.
        public static void Save()
        {
            Player p = Player.m_localPlayer;
            if (p == null) return;
            // Writes the whole data as text under Key, replacing what was stored there before.
            p.m_customData[Key] = Data.ToString();
        }

        /// <summary>A won Halls run pays a soul when the local player stands in it and is in its party.</summary>
        public static void OnHallsEnded(bool won)
        {
            if (!won) return;
            Player p = Player.m_localPlayer;
            string runId; int tier; bool inParty;
            if (!PovSide.CurrentRun(p, out runId, out tier, out inParty))
            {
                Plugin.Log.LogInfo("Halls won, but no run holds the player; no soul paid.");
                return;
            }
            // Standing in a run's area is not enough; the player's ID must also be in its party.
            if (!inParty)
            {
                Plugin.Log.LogInfo("Halls run " + runId + " won, but the player is not in its party; no soul paid.");
                return;
            }
            PayRun(runId, tier);
        }

        public static bool PayRun(string runId, int tier)
        {
            if (string.IsNullOrEmpty(runId)) return false;
            // Run ids are recorded in Data, so a second win reported for the same run pays
            // nothing.
            if (Data.Runs.Contains(runId))
            {
                Plugin.Log.LogInfo("Halls run " + runId + " already paid.");
                return false;
            }
            // The id is recorded before paying, so the same Save writes it together with the soul.
            Data.Runs.Add(runId);
            // Pay's answer resolving to no god means the soul was banked rather than spent.
            God raised = Gods.Get(SoulRules.Pay(Data, tier, PantheonTree.HeldMajor(), PantheonTree.HeldMinor()));
            Save();
            if (raised != null)
            {
                Plugin.Log.LogInfo("Halls run " + runId + " (tier " + tier + ") raised " + raised.Name + ".");
                PantheonTree.Refresh(raised.Id);
                Show(raised.Name + "'s favour grows");
            }
            else
            {
                Plugin.Log.LogInfo("Halls run " + runId + " (tier " + tier + ") banked a soul.");
                Show("A soul is kept for a god who can use it.");
            }
            return true;
        }

        /// <summary>Taking a god spends its banked souls. The refresh itself waits
        /// for <see cref="Tick"/>, outside the click handling.</summary>
        public static void OnNodeChanged(string tree, string node, bool on)
        {
            // Changes from other trees, from the tree's own refresh and from giving a god back are
            // ignored, so a refresh cannot spend souls again.
            if (tree != PantheonTree.Id || PantheonTree.Refreshing || !on) return;
            God g = Gods.Get(node);
            if (g == null) return;
            int banked = SoulRules.SpendBank(Data, g);
            if (banked <= 0) return;
            Plugin.Log.LogInfo(g.Name + " took " + banked + " banked soul(s).");
            // Only the refresh and the save are queued; SpendBank has already moved the souls.
            pending.Add(g.Id);
        }

        private static readonly HashSet<string> pending = new HashSet<string>();

        public static void Tick()
        {
            if (pending.Count == 0) return;
            // The queue is copied and emptied before refreshing, so the refreshes run over a fixed
            // list.
            List<string> due = pending.ToList();
            pending.Clear();
            Save();
            foreach (string id in due) PantheonTree.Refresh(id);
        }

        private static void Show(string text)
        {
            // Without a message HUD the note is skipped.
            if (MessageHud.instance) MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text, 0, null);
        }
    }
}
