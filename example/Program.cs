/*
 * Does the host's part, as the loader and the game would: loads Path of Valheiman's replacement
 * and the add-on, spawns the local player in a player base with the boss keys named on the command
 * line and the saved pantheon text given as the first argument in its custom data, runs some
 * frames, and prints the Pantheon tree as Path of Valheiman holds it and the player's saved text.
 * Usage: example [saved pantheon text] [boss key ...]
 */
using System;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Valheiman.Api;

// The key under which the add-on keeps its save in the character's custom data.
const string SaveKey = "povplus.pantheon";

Chainloader.Start(typeof(Valheiman.PovPlugin), typeof(PoVPlus.Pantheon.Plugin));
FrameLoop.Step(1f / 30f);

EffectArea playerBase = new GameObject("Base").AddComponent<EffectArea>();
playerBase.m_type = EffectArea.Type.PlayerBase;
playerBase.m_radius = 20f;
Player player = new GameObject("Player").AddComponent<Player>();
player.m_bossKeys.UnionWith(args.Skip(1));
if (args.Length > 0) player.m_customData[SaveKey] = args[0];
Player.m_localPlayer = player;

for (int frame = 0; frame < 60; frame++) FrameLoop.Step(1f / 30f);

CustomTree tree = Trees.Get("pantheon");
foreach (CustomNode node in tree?.Nodes ?? Enumerable.Empty<CustomNode>())
{
    Console.WriteLine(node.Name);
    foreach (AttributeRow row in node.Rows) Console.WriteLine("    " + Attributes.Describe(row));
    string footnote = tree.Footnote(node.Id);
    if (footnote != "") Console.WriteLine("    (" + footnote + ")");
}
Console.WriteLine("Saved pantheon: " + (player.m_customData.TryGetValue(SaveKey, out string saved) ? saved : "(none)"));
