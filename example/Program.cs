/*
 * The host's part and no more: loads the plug-in as the mod loader does, from the folder of
 * LilacSkins.dll with the config folder BepInEx/config, then puts each suit named on the command
 * line on a player as the game does and prints the model that player gets.
 */
using System;
using System.IO;
using BepInEx;
using ModelReplacement;

namespace LilacSkins.Example
{
    public static class Program
    {
        public static void Main(string[] args) {
            Chainloader.Load<Plugin>(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), Path.Combine("BepInEx", "config"));
            foreach (string suit in args)
                Console.WriteLine(suit + ": " + (ModelReplacementAPI.PutOnSuit(suit)?.Model?.name ?? "no model"));
        }
    }
}
