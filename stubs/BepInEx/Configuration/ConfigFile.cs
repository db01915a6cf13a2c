// Stand-in for BepInEx's ConfigFile and ConfigEntry: a plugin's settings in an editable .cfg text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// The .cfg file: "[Section]" headers, "## description" comments and "Key = Value" lines.
    /// Bind reads the value the file holds; an entry the file lacks gets its default, and the file
    /// is written again with every entry and its description.
    /// </summary>
    public class ConfigFile
    {
        private readonly BepInPlugin owner;
        private readonly Dictionary<(string section, string key), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        /// <summary>Values read from the file, including keys that nothing has bound.</summary>
        private readonly Dictionary<(string section, string key), string> fileValues = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            owner = ownerMetadata;
            if (File.Exists(configPath)) Read();
            else if (saveOnInit) Save();
        }

        internal string ConfigFilePath { get; }

        /// <summary>
        /// Unlike BepInEx, this stub does not check the section and key for characters such as '='
        /// or square brackets, which BepInEx's ConfigDefinition rejects with an exception.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase existing))
                return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            // In this stub, a file value that fails to parse leaves the default in place with no
            // message, whereas BepInEx logs a warning and ignores the value.
            if (fileValues.TryGetValue((section, key), out string text) && TryParse(text, typeof(T), out object value))
                entry.SetSilently((T)value);
            entries[(section, key)] = entry;
            bool absent = !fileValues.ContainsKey((section, key));
            fileValues[(section, key)] = Format(entry.BoxedValue);
            if (absent) Save();
            return entry;
        }

        internal void OnValueChanged(ConfigEntryBase entry)
        {
            fileValues[(entry.Section, entry.Key)] = Format(entry.BoxedValue);
            Save();
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                fileValues[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>Writes every entry under its section, bound ones with description, type and default.</summary>
        private void Save()
        {
            var sb = new StringBuilder();
            if (owner != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
                sb.AppendLine($"## Plugin GUID: {owner.GUID}");
                sb.AppendLine();
            }
            foreach (var group in fileValues.Keys.GroupBy(k => k.section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine($"[{group.Key}]");
                sb.AppendLine();
                foreach (var id in group.OrderBy(k => k.key, StringComparer.Ordinal))
                {
                    if (entries.TryGetValue(id, out ConfigEntryBase entry))
                    {
                        if (!string.IsNullOrEmpty(entry.Description))
                            foreach (string line in entry.Description.Replace("\r", "").Split('\n'))
                                sb.AppendLine("## " + line);
                        sb.AppendLine("# Setting type: " + entry.SettingType.Name);
                        sb.AppendLine("# Default value: " + Format(entry.DefaultValue));
                        if (entry.SettingType.IsEnum)
                            sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                    }
                    sb.AppendLine($"{id.key} = {fileValues[id]}");
                    sb.AppendLine();
                }
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case string s: return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
                case Enum e: return e.ToString();
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string)) value = text.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\\\", "\\");
                else if (type.IsEnum) value = Enum.Parse(type, text, true);
                else if (type == typeof(bool)) value = bool.Parse(text);
                else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        internal string Section { get; }
        internal string Key { get; }
        internal string Description { get; }
        internal abstract Type SettingType { get; }
        internal abstract object BoxedValue { get; }
        internal abstract object DefaultValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private readonly T defaultValue;
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(section, key, description)
        {
            this.file = file;
            this.defaultValue = defaultValue;
            value = defaultValue;
        }

        /// <summary>The setting's value; setting it writes the file.</summary>
        public T Value
        {
            get => value;
            set
            {
                // Unlike BepInEx, this setter applies no acceptable-value clamping, raises no
                // SettingChanged event and always saves, whereas BepInEx saves only while
                // SaveOnConfigSet is true.
                if (Equals(this.value, value)) return;
                this.value = value;
                file.OnValueChanged(this);
            }
        }

        internal void SetSilently(T v) => value = v;
        internal override Type SettingType => typeof(T);
        internal override object BoxedValue => value;
        internal override object DefaultValue => defaultValue;
    }
}
