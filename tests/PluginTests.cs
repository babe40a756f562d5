// One test a job of ../shared/jobs.md, each in its own temporary plug-in and config folders.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using ModelReplacement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LilacSkins.Tests
{
    public class PluginTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Replaced on each Load, so Logged sees only the output of the latest load, which is why a
        /// test that loads twice counts the second load's warnings alone.
        /// </summary>
        private StringWriter log;

        private string Cfg => Path.Combine(dir, "config", Plugin.GUID + ".cfg");
        private string Bundle => Path.Combine(dir, Plugin.BundleFile);
        private string Png(string suit) => Path.Combine(dir, suit + ".png");
        private string Rack(string suit) => Path.Combine(dir, "moresuits", suit + ".png");

        /// <summary>
        /// The bundle lists both prefab names, and both rack pictures sit beside it. A test that
        /// needs a broken setup overwrites or deletes these before Load.
        /// </summary>
        public PluginTests() {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Bundle, "UnityFS\nLilacLeotard\nLilacFP2Suit");
            File.WriteAllText(Png(Plugin.LeotardSuit), "png");
            File.WriteAllText(Png(Plugin.FP2Suit), "png");
        }

        public void Dispose() => Directory.Delete(dir, true);

        // Clears the stand-in game's registrations, writes the config lines, and loads the plug-in.
        private void Load(params string[] settings) {
            // RegisterSuitModelReplacement throws on a suit that is already registered, and the
            // default survives between loads. Both private fields are therefore reset by name
            // through reflection, or a second Load would fail.
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            ((IDictionary)typeof(ModelReplacementAPI).GetField("suits", flags).GetValue(null)).Clear();
            typeof(ModelReplacementAPI).GetField("defaultType", flags).SetValue(null, null);
            // With no settings no file is written, so the plug-in sees a first run and writes its
            // defaults, as the first test expects.
            if (settings.Length > 0) {
                Directory.CreateDirectory(Path.GetDirectoryName(Cfg));
                File.WriteAllLines(Cfg, new[] { "[Suits]" }.Concat(settings));
            }
            // The stub's ManualLogSource writes to Console, so output is captured from here on.
            Console.SetOut(log = new StringWriter());
            Chainloader.Load<Plugin>(dir, Path.GetDirectoryName(Cfg));
        }

        /// <summary>
        /// Null when the suit has no replacement and no default is set, or when the prefab wasn't
        /// in the bundle.
        /// </summary>
        private static string Model(string suit) => ModelReplacementAPI.PutOnSuit(suit)?.Model?.name;

        /// <summary>
        /// Single throws on a key that is missing or repeated, so this also checks that the saved
        /// file holds the key once; "Leotard suits = A, B" gives "A, B".
        /// </summary>
        private string Setting(string key) =>
            File.ReadLines(Cfg).Single(l => l.StartsWith(key + " = ")).Substring(key.Length + 3);

        /// <summary>
        /// The stub's log lines begin "[Warning: ..." and the like, so a prefix match picks out one
        /// level.
        /// </summary>
        private string[] Logged(string level) =>
            log.ToString().Split('\n').Where(l => l.StartsWith("[" + level)).ToArray();

        [Fact]
        public void FirstLoadWritesDefaultsAndRegistersBothRackSuits() {
            Load();
            Assert.Equal(new[] { "[Suits]", Plugin.LeotardSuit, Plugin.FP2Suit, "None" },
                new[] { File.ReadLines(Cfg).First(), Setting("Leotard suits"), Setting("FP2 Suit suits"), Setting("Every other suit") });
            Assert.Equal("LilacLeotard", Model(Plugin.LeotardSuit));
            Assert.Equal("LilacFP2Suit", Model(Plugin.FP2Suit));
            Assert.Null(Model("Orange suit"));
            Assert.Contains("Lilac Skins 1.0.2 loaded: ", log.ToString());
        }

        [Fact]
        public void OldSuitNamesAreRenamedAndSavedWithoutRepeats() {
            // "lilac leotard" is expected to become the current name, and the copy already listed
            // is dropped, leaving the first-seen order. The FP2 line has no old name and is
            // expected to stay exactly as written, repeat included.
            Load("Leotard suits = lilac leotard, Orange suit, Sash Lilac (Leotard)", "FP2 Suit suits = Green suit,green suit");
            Assert.Equal("Sash Lilac (Leotard), Orange suit", Setting("Leotard suits"));
            Assert.Equal("Green suit,green suit", Setting("FP2 Suit suits"));
            Assert.Contains("renamed the suit \"Lilac Leotard\" to \"Sash Lilac (Leotard)\"", log.ToString());
            Assert.Equal("LilacLeotard", Model("Orange suit"));
        }

        [Theory]
        [InlineData("Leotard", "LilacLeotard", "Leotard")]
        [InlineData("FP2 Suit", "LilacFP2Suit", "FP2 Suit")]
        [InlineData("leotard", null, "None")]
        public void EveryOtherSuitSetsTheDefault(string value, string model, string saved) {
            // Only the exact values are expected to be accepted: lower-case "leotard" gives no
            // default and is saved back as "None".
            Load("Every other suit = " + value);
            Assert.Equal(model, Model("Orange suit"));
            Assert.Equal(saved, Setting("Every other suit"));
        }

        [Fact]
        public void RackPicturesAreCopiedButNeverOverwritten() {
            Directory.CreateDirectory(Path.Combine(dir, "moresuits"));
            File.WriteAllText(Rack(Plugin.LeotardSuit), "mine");
            Load();
            Assert.Equal("mine", File.ReadAllText(Rack(Plugin.LeotardSuit)));
            Assert.True(File.Exists(Rack(Plugin.FP2Suit)));
            Assert.Empty(Logged("Warning"));

            // Missing from the plug-in folder and from moresuits: a warning, and loading goes on.
            File.Delete(Rack(Plugin.FP2Suit));
            File.Delete(Png(Plugin.FP2Suit));
            Load();
            Assert.Contains("the rack suit pictures", Assert.Single(Logged("Warning")));
            Assert.Equal("LilacFP2Suit", Model(Plugin.FP2Suit));
        }

        [Theory]
        [InlineData(null, "the model bundle \"lilacskins\" isn't next to LilacSkins.dll")]
        [InlineData("PK not a bundle", "couldn't load ")]
        public void ABadBundleRegistersNothingButSettingsAndPicturesAreHandled(string bundle, string error) {
            // Null deletes the bundle. Text without the "UnityFS" first line makes the stub's
            // LoadFromFile return null. Either way, one error is expected and no suit is
            // registered, yet settings are still renamed and pictures copied.
            if (bundle == null) File.Delete(Bundle); else File.WriteAllText(Bundle, bundle);
            Load("Leotard suits = Lilac Leotard");
            Assert.Contains(error, Assert.Single(Logged("Error")));
            Assert.Null(Model(Plugin.LeotardSuit));
            Assert.Equal(Plugin.LeotardSuit, Setting("Leotard suits"));
            Assert.True(File.Exists(Rack(Plugin.FP2Suit)));
        }

        [Fact]
        public void SuitListsAreSplitAndAFailingSuitOnlyWarns() {
            // Entries are expected to be trimmed and blanks skipped, and "orange SUIT" is dropped
            // as a case-insensitive repeat; if it reached the API it would throw a second warning.
            // "Green suit" is taken by the Leotard line first, so its FP2 registration is the
            // single failure.
            Load("Leotard suits = Orange suit ,  , orange SUIT,, Sash Lilac (Leotard), Green suit",
                "FP2 Suit suits = Green suit, Sash Lilac (FP2 Outfit)");
            Assert.Equal("LilacLeotard", Model("Orange suit"));
            Assert.Equal("LilacLeotard", Model("Green suit"));
            Assert.Equal("LilacFP2Suit", Model(Plugin.FP2Suit));
            Assert.Contains("couldn't register \"Green suit\"", Assert.Single(Logged("Warning")));
        }

        [Fact]
        public void APrefabMissingFromTheBundleGivesNoModel() {
            // The stub's LoadAsset returns null for the missing prefab, so the FP2 suit still gets
            // a replacement whose Model is null, and one error is logged.
            File.WriteAllText(Bundle, "UnityFS\nLilacLeotard");
            Load();
            Assert.Equal("LilacLeotard", Model(Plugin.LeotardSuit));
            Assert.Null(Model(Plugin.FP2Suit));
            Assert.Contains("\"LilacFP2Suit\" isn't in the bundle", Assert.Single(Logged("Error")));
        }
    }
}
