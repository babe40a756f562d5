/*
 * Turns players into one of two Lilac body models according to the suit they wear. Awake reads
 * three settings and rewrites outdated suit names in them. It then copies the rack suit pictures,
 * loads the asset bundle into the shared static Bundle, and registers a body replacement for each
 * listed suit name, plus an optional default for every other suit. The two replacement classes
 * pull their prefab from that Bundle through Plugin.Load, so nothing is registered unless the
 * bundle loaded first.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using ModelReplacement;

namespace LilacSkins
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("meow.ModelReplacementAPI")]
    [BepInDependency("x753.More_Suits", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "dradelio.LilacSkins";
        public const string NAME = "Lilac Skins";
        public const string VERSION = "1.0.2";

        public const string BundleFile  = "lilacskins";
        public const string LeotardPrefab = "LilacLeotard";
        public const string FP2Prefab     = "LilacFP2Suit";

        // The names of the suits this mod adds to the rack (More Suits).
        public const string LeotardSuit = "Sash Lilac (Leotard)";
        public const string FP2Suit     = "Sash Lilac (FP2 Outfit)";
        // The old names they could still be hiding under in your config.
        private const string OldLeotardSuit = "Lilac Leotard";
        private const string OldFP2Suit     = "Lilac FP2 Suit";

        internal static AssetBundle Bundle;
        internal static ManualLogSource Log;

        /// <summary>
        /// everyoneElse only accepts "None", "Leotard" or "FP2 Suit", because of the
        /// AcceptableValueList given when it is bound.
        /// </summary>
        private ConfigEntry<string> leotardSuits, fp2Suits, everyoneElse;

        void Awake()
        {
            Log = Logger;

            leotardSuits = Config.Bind("Suits", "Leotard suits", LeotardSuit,
                "Suit names (comma-separated) that turn the wearer into Lilac in her Leotard. " +
                "\"" + LeotardSuit + "\" is the suit this mod adds to the rack; add vanilla ones too if you like, " +
                "e.g. " + LeotardSuit + ", Orange suit");
            fp2Suits = Config.Bind("Suits", "FP2 Suit suits", FP2Suit,
                "Suit names (comma-separated) that turn the wearer into Lilac in her FP2 Outfit. " +
                "\"" + FP2Suit + "\" is the suit this mod adds to the rack; add vanilla ones too if you like, " +
                "e.g. " + FP2Suit + ", Green suit");
            everyoneElse = Config.Bind("Suits", "Every other suit", "None",
                new ConfigDescription("Give every suit NOT listed above a Lilac model too: None, Leotard or FP2 Suit (the FP2 Outfit)",
                    new AcceptableValueList<string>("None", "Leotard", "FP2 Suit")));

            // Renaming happens before registration, so suits are registered under the new names
            // even when the config still holds old ones.
            Rename(leotardSuits, OldLeotardSuit, LeotardSuit);
            Rename(fp2Suits,     OldFP2Suit,     FP2Suit);

            // Info.Location is the path of the plugin's own dll, so dir is the mod folder that the
            // pictures and the bundle are looked up in.
            string dir = Path.GetDirectoryName(Info.Location);

            // Put the rack suit pictures into More Suits' "moresuits" folder
            // out of this mod's own folder if that folder doesn't have them yet.
            EnsureRackSuits(dir);

            string bundlePath = Path.Combine(dir, BundleFile);
            // Returning here skips every registration, so no suit gets a Lilac model, but the
            // settings and rack pictures are already handled.
            if (!File.Exists(bundlePath)) {
                Log.LogError("Lilac Skins: the model bundle \"" + BundleFile + "\" isn't next to LilacSkins.dll ("
                    + dir + "). Build it in Unity with Tools > Lilac Lethal Company > Build Mod, then copy the whole "
                    + "output folder."); return;
            }
            Bundle = AssetBundle.LoadFromFile(bundlePath);
            if (Bundle == null) {
                Log.LogError("Lilac Skins: couldn't load " + bundlePath + " (it may be from another Unity version or corrupted)."); return;
            }

            foreach (string suit in Split(leotardSuits.Value)) Register(suit, typeof(LilacLeotard));
            foreach (string suit in Split(fp2Suits.Value))     Register(suit, typeof(LilacFP2Suit));
            // Any other value, including "None", registers no default replacement.
            if (everyoneElse.Value == "Leotard")       ModelReplacementAPI.RegisterModelReplacementDefault(typeof(LilacLeotard));
            else if (everyoneElse.Value == "FP2 Suit") ModelReplacementAPI.RegisterModelReplacementDefault(typeof(LilacFP2Suit));

            Log.LogInfo(NAME + " " + VERSION + " loaded: Leotard on [" + leotardSuits.Value + "], FP2 Outfit on ["
                + fp2Suits.Value + "], every other suit: " + everyoneElse.Value);
        }

        // The suit pictures on the More Suits rack (moresuits/<name>.png, by suit name) that
        // this mod's two new suits need. The ones that also sit in the mod folder get copied there.
        private static readonly string[] RackSuits = new string[] { LeotardSuit + ".png", FP2Suit + ".png" };

        /// <summary>
        /// A picture is only copied when it is missing from moresuits and present in the mod
        /// folder, so existing files are never overwritten. Any exception is caught, so a failure
        /// here doesn't stop the bundle from loading afterwards.
        /// </summary>
        private static void EnsureRackSuits(string dir) {
            try {
                string moreSuits = Path.Combine(dir, "moresuits");
                foreach (string png in RackSuits) {
                    string src  = Path.Combine(dir, png);
                    string dest = Path.Combine(moreSuits, png);
                    if (File.Exists(dest) || !File.Exists(src)) continue;
                    Directory.CreateDirectory(moreSuits);
                    File.Copy(src, dest);
                    Log.LogInfo("Lilac Skins: put " + png + " into " + moreSuits + " so More Suits adds it to the rack.");
                }
                // This check covers both pictures, including ones skipped above because the mod
                // folder lacked them.
                if (!RackSuits.All(n => File.Exists(Path.Combine(moreSuits, n))))
                    Log.LogWarning("Lilac Skins: the rack suit pictures (moresuits/" + RackSuits[0] + ", moresuits/" + RackSuits[1]
                        + ") are missing - the Lilac suits won't be on the rack. Reinstall the mod.");
            } catch (Exception e) {
                Log.LogWarning("Lilac Skins: couldn't set up the rack suit pictures: " + e.Message);
            }
        }

        // If the config still mentions a suit's old (pre-rename) name, swap it for the new one.
        private static void Rename(ConfigEntry<string> entry, string oldName, string newName) {
            // Example: "Lilac Leotard, Orange suit, Sash Lilac (Leotard)" becomes "Sash Lilac
            // (Leotard), Orange suit, Sash Lilac (Leotard)" after the swap. The outer Split then
            // drops the repeat, and the value is saved back as "Sash Lilac (Leotard), Orange
            // suit".
            string[] parts = Split(entry.Value);
            if (!parts.Any(n => string.Equals(n, oldName, StringComparison.OrdinalIgnoreCase))) return;
            entry.Value = string.Join(", ", Split(string.Join(",", parts.Select(n => string.Equals(n, oldName, StringComparison.OrdinalIgnoreCase) ? newName : n).ToArray())));
            Log.LogInfo("Lilac Skins: renamed the suit \"" + oldName + "\" to \"" + newName + "\" in the config.");
        }

        /// <summary>
        /// A null list is treated as empty. Entries are trimmed, blanks are dropped, and duplicates
        /// that differ only in case are removed, keeping the first spelling. Example: " a, ,A ,b"
        /// gives ["a", "b"].
        /// </summary>
        private static string[] Split(string list) =>
            (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        /// <summary>
        /// Each suit is registered on its own, so one failing name only logs a warning and the rest
        /// still get registered.
        /// </summary>
        private static void Register(string suit, Type t) {
            try { ModelReplacementAPI.RegisterSuitModelReplacement(suit, t); }
            catch (Exception e) { Log.LogWarning("Lilac Skins: couldn't register \"" + suit + "\": " + e.Message); }
        }

        /// <summary>
        /// Returns null, after logging an error, when the bundle never loaded or doesn't contain
        /// the prefab.
        /// </summary>
        internal static GameObject Load(string prefab) {
            var go = Bundle != null ? Bundle.LoadAsset<GameObject>(prefab) : null;
            if (go == null) Log.LogError("Lilac Skins: \"" + prefab + "\" isn't in the bundle - rebuild it with Tools > Lilac Lethal Company > Build Mod.");
            return go;
        }
    }

    // The two Lilac body replacements.
    public class LilacLeotard : BodyReplacementBase {
        /// <summary>
        /// Each body replacement supplies its model by loading its own prefab name from the shared
        /// bundle.
        /// </summary>
        protected override GameObject LoadAssetsAndReturnModel() => Plugin.Load(Plugin.LeotardPrefab);
    }

    public class LilacFP2Suit : BodyReplacementBase {
        protected override GameObject LoadAssetsAndReturnModel() => Plugin.Load(Plugin.FP2Prefab);
    }
}
