/*
 * Stand-in for BepInEx's config files: a [Section] line, then for each entry "## " and its
 * description, then "Key = Value". Read when opened, written on each Bind and Value set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        // The values found in the file when it was opened, by "section/key".
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<(string Section, Func<string> Text)> entries = new List<(string, Func<string>)>();

        public ConfigFile(string path) {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0]) {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']', ' ');
                else if (!line.StartsWith("#") && eq > 0) read[section + "/" + line.Remove(eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
            var entry = new ConfigEntry<T>(this, description.AcceptableValues);
            // A second Bind of the same section and key adds a second entry that is written to the
            // file again, while BepInEx hands back the entry already bound.
            entries.Add((section, () => "## " + description.Description + "\n" + key + " = " + entry.Value + "\n"));
            // Convert.ChangeType cannot turn text into an enum, so an enum setting read from the
            // file throws here, while BepInEx converts enums.
            entry.Value = read.TryGetValue(section + "/" + key, out string text) ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
            return entry;
        }

        internal void Save() {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only the description line precedes each entry, while BepInEx also writes a file
            // header and comment lines for the setting's type and default value.
            File.WriteAllLines(path, entries.GroupBy(e => e.Section).Select(s => "[" + s.Key + "]\n\n" + string.Concat(s.Select(e => e.Text() + "\n"))));
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly AcceptableValueBase acceptable;
        private T value;

        internal ConfigEntry(ConfigFile file, AcceptableValueBase acceptable) {
            this.file = file; this.acceptable = acceptable;
        }

        public T Value {
            get => value;
            set { this.value = acceptable == null ? value : (T)acceptable.Clamp(value); file.Save(); }
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) {
            Description = description; AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        private readonly T[] values;

        public AcceptableValueList(params T[] acceptableValues) { values = acceptableValues; }

        // A value not in the list becomes the list's first value.
        public override object Clamp(object value) => values.Contains((T)value) ? value : values[0];
    }
}
