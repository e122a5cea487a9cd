// Stand-in for the BepInEx loader's library, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Section and key of one setting.
    /// </summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            // Only null or empty names are refused here. The library's ConfigDefinition also
            // refuses names with whitespace at either end and names holding characters such as
            // '=', '[', ']' or a line break.
            if (string.IsNullOrEmpty(section)) throw new ArgumentException("A setting needs a section.", nameof(section));
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("A setting needs a key.", nameof(key));
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return other != null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
        }

        public override int GetHashCode()
        {
            return (Section.GetHashCode() * 397) ^ Key.GetHashCode();
        }

        public override string ToString()
        {
            return Section + "." + Key;
        }
    }

    /// <summary>
    /// Description of a setting, the values it accepts and free tags for other plug-ins.
    /// </summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        // Settable inside the stand-ins only: the ServerSync stand-in adds its entry object as a tag.
        public object[] Tags { get; internal set; }
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }

        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue == null) throw new ArgumentNullException(nameof(maxValue));
            if (minValue == null) throw new ArgumentNullException(nameof(minValue));
            if (minValue.CompareTo(maxValue) >= 0) throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public virtual T MinValue { get; }
        public virtual T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + ConfigValueText.Write(MinValue, typeof(T)) + " to " + ConfigValueText.Write(MaxValue, typeof(T));
        }
    }

    /// <summary>
    /// A setting of any type, as the file sees it.
    /// </summary>
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile ?? throw new ArgumentNullException(nameof(configFile));
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            SettingType = settingType ?? throw new ArgumentNullException(nameof(settingType));
            Description = configDescription ?? new ConfigDescription(string.Empty);
            if (Description.AcceptableValues != null && !SettingType.IsAssignableFrom(Description.AcceptableValues.ValueType))
            {
                throw new ArgumentException("The acceptable values of " + definition + " are of type " + Description.AcceptableValues.ValueType.Name + ", not " + SettingType.Name + ".");
            }
            DefaultValue = defaultValue;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        internal string GetSerializedValue()
        {
            return ConfigValueText.Write(BoxedValue, SettingType);
        }

        internal void SetSerializedValue(string text)
        {
            object value;
            // Text that cannot be read leaves the value as it was and reports nothing. The library
            // instead logs a warning that the saved value is ignored.
            if (ConfigValueText.TryRead(text, SettingType, out value))
            {
                BoxedValue = value;
            }
        }

        protected T ClampValue<T>(T value)
        {
            if (Description.AcceptableValues != null)
            {
                return (T)Description.AcceptableValues.Clamp(value);
            }
            return value;
        }

        internal void WriteDescription(StringBuilder text)
        {
            if (!string.IsNullOrEmpty(Description.Description))
            {
                foreach (string line in Description.Description.Replace("\r", string.Empty).Split('\n'))
                {
                    text.Append("## ").Append(line).Append('\n');
                }
            }
            text.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            text.Append("# Default value: ").Append(ConfigValueText.Write(DefaultValue, SettingType)).Append('\n');
            if (Description.AcceptableValues != null)
            {
                text.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
            }
            else if (SettingType.IsEnum)
            {
                // Flag enums get no extra line here. The library adds a note that several values
                // may be joined with commas.
                text.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            _typedValue = ClampValue(defaultValue);
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _typedValue; }
            set
            {
                T clamped = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(_typedValue, clamped)) return;
                _typedValue = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    /// <summary>
    /// A settings file: entries bound by the plug-in, saved as text under the config folder.
    /// </summary>
    public class ConfigFile
    {
        private readonly object _ioLock = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file whose setting is not bound (yet).
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _ownerMetadata;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            if (string.IsNullOrEmpty(configPath)) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            _ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Load();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public ICollection<ConfigDefinition> Keys
        {
            get
            {
                lock (_ioLock)
                {
                    return _entries.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// Any type T is accepted here, and structs are stored through their public fields. The
        /// library's Bind throws for types its converter does not support. Binding here also always
        /// saves the file, where the library saves only while SaveOnConfigSet is true.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            ConfigEntry<T> entry;
            lock (_ioLock)
            {
                ConfigEntryBase existing;
                if (_entries.TryGetValue(definition, out existing))
                {
                    ConfigEntry<T> typed = existing as ConfigEntry<T>;
                    if (typed == null)
                    {
                        throw new ArgumentException("The setting " + definition + " is already bound with type " + existing.SettingType.Name + ".");
                    }
                    return typed;
                }

                entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
                string savedText;
                if (_orphans.TryGetValue(definition, out savedText))
                {
                    entry.SetSerializedValue(savedText);
                    _orphans.Remove(definition);
                }
                _entries[definition] = entry;
            }
            Save();
            return entry;
        }

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            lock (_ioLock)
            {
                ConfigEntryBase found;
                if (configDefinition != null && _entries.TryGetValue(configDefinition, out found))
                {
                    entry = found as ConfigEntry<T>;
                    return entry != null;
                }
            }
            entry = null;
            return false;
        }

        public void Save()
        {
            lock (_ioLock)
            {
                StringBuilder text = new StringBuilder();
                if (_ownerMetadata != null)
                {
                    text.Append("## Settings file was created by plugin ").Append(_ownerMetadata.Name).Append(" v").Append(_ownerMetadata.Version).Append('\n');
                    text.Append("## Plugin GUID: ").Append(_ownerMetadata.GUID).Append('\n').Append('\n');
                }

                List<ConfigDefinition> definitions = _entries.Keys.Concat(_orphans.Keys)
                    .OrderBy(definition => definition.Section, StringComparer.Ordinal)
                    .ThenBy(definition => definition.Key, StringComparer.Ordinal)
                    .ToList();
                string section = null;
                foreach (ConfigDefinition definition in definitions)
                {
                    if (definition.Section != section)
                    {
                        section = definition.Section;
                        text.Append('[').Append(section).Append(']').Append('\n').Append('\n');
                    }
                    ConfigEntryBase entry;
                    string value;
                    if (_entries.TryGetValue(definition, out entry))
                    {
                        entry.WriteDescription(text);
                        value = entry.GetSerializedValue();
                    }
                    else
                    {
                        value = _orphans[definition];
                    }
                    text.Append(definition.Key).Append(" = ").Append(value).Append('\n').Append('\n');
                }

                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
            }
        }

        internal void OnSettingChanged()
        {
            // Every change is saved at once, and no file-level SettingChanged event is raised. The
            // library raises that event and saves only while SaveOnConfigSet is true.
            Save();
        }

        private void Load()
        {
            lock (_ioLock)
            {
                string section = string.Empty;
                foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        section = line.Substring(1, line.Length - 2);
                        continue;
                    }
                    int split = line.IndexOf('=');
                    if (split <= 0 || section.Length == 0) continue;
                    string key = line.Substring(0, split).Trim();
                    string value = line.Substring(split + 1).Trim();
                    if (key.Length == 0) continue;
                    ConfigDefinition definition = new ConfigDefinition(section, key);
                    ConfigEntryBase entry;
                    if (_entries.TryGetValue(definition, out entry))
                    {
                        entry.SetSerializedValue(value);
                    }
                    else
                    {
                        _orphans[definition] = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A key with optional modifier keys, as a setting value.
    /// </summary>
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        private readonly KeyCode[] _modifiers;

        /// <summary>
        /// Modifiers keep the order they were given in, so the same keys in a different order
        /// compare unequal. The library sorts them, and it throws when the main key is None but
        /// modifiers are given.
        /// </summary>
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = (modifiers ?? new KeyCode[0]).Where(key => !key.Equals(mainKey) && !key.Equals(default(KeyCode))).Distinct().ToArray();
        }

        // default(KeyCode) is the engine's "None".
        public KeyCode MainKey { get; }

        public IEnumerable<KeyCode> Modifiers
        {
            get { return _modifiers ?? new KeyCode[0]; }
        }

        public bool IsDown()
        {
            if (MainKey.Equals(default(KeyCode))) return false;
            return Input.GetKeyDown(MainKey) && ModifiersHeld();
        }

        public bool IsPressed()
        {
            if (MainKey.Equals(default(KeyCode))) return false;
            return Input.GetKey(MainKey) && ModifiersHeld();
        }

        public bool Equals(KeyboardShortcut other)
        {
            return MainKey.Equals(other.MainKey) && Modifiers.SequenceEqual(other.Modifiers);
        }

        public override bool Equals(object obj)
        {
            return obj is KeyboardShortcut && Equals((KeyboardShortcut)obj);
        }

        public override int GetHashCode()
        {
            int hash = MainKey.GetHashCode();
            foreach (KeyCode modifier in Modifiers) hash = hash * 31 + modifier.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            if (MainKey.Equals(default(KeyCode))) return "Not set";
            return string.Join(" + ", new[] { MainKey }.Concat(Modifiers).Select(key => key.ToString()));
        }

        /// <summary>
        /// Only '+' separates keys, and unknown names are dropped, so "K + Nonsense" gives K alone.
        /// The library also splits on spaces, commas, semicolons and bars, and any unknown name
        /// gives it an empty shortcut with an error logged.
        /// </summary>
        internal static KeyboardShortcut Parse(string text)
        {
            List<KeyCode> keys = new List<KeyCode>();
            foreach (string part in (text ?? string.Empty).Split('+'))
            {
                KeyCode key;
                if (Enum.TryParse(part.Trim(), true, out key)) keys.Add(key);
            }
            if (keys.Count == 0) return new KeyboardShortcut(default(KeyCode));
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        /// <summary>
        /// Extra held modifiers are not checked, so LeftControl + LeftShift + K also counts as
        /// LeftControl + K. The library's shortcut fails when a modifier outside its own keys is
        /// held.
        /// </summary>
        private bool ModifiersHeld()
        {
            foreach (KeyCode modifier in Modifiers)
            {
                if (!Input.GetKey(modifier)) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Turns setting values into the text of the file and back.
    /// </summary>
    internal static class ConfigValueText
    {
        /// <summary>
        /// Any struct falls to the public-field form below. The library handles only a fixed list
        /// of types and writes vectors, quaternions and colours with the engine's JSON utility.
        /// </summary>
        internal static string Write(object value, Type type)
        {
            if (value == null) return string.Empty;
            if (type == typeof(string)) return Escape((string)value);
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type.IsEnum || type == typeof(KeyboardShortcut)) return value.ToString();
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type.IsValueType)
            {
                // Plain structs (vectors and the like) as {"field":value,...}.
                IEnumerable<string> fields = PublicFields(type).Select(field => "\"" + field.Name + "\":" + Write(field.GetValue(value), field.FieldType));
                return "{" + string.Join(",", fields) + "}";
            }
            return value.ToString();
        }

        internal static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            text = text ?? string.Empty;
            try
            {
                if (type == typeof(string))
                {
                    value = Unescape(text);
                    return true;
                }
                if (type == typeof(KeyboardShortcut))
                {
                    value = KeyboardShortcut.Parse(text);
                    return true;
                }
                if (type.IsEnum)
                {
                    value = Enum.Parse(type, text, true);
                    return true;
                }
                if (type == typeof(bool))
                {
                    value = bool.Parse(text);
                    return true;
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    return true;
                }
                if (type.IsValueType && text.StartsWith("{", StringComparison.Ordinal) && text.EndsWith("}", StringComparison.Ordinal))
                {
                    object boxed = Activator.CreateInstance(type);
                    foreach (string pair in text.Substring(1, text.Length - 2).Split(','))
                    {
                        int split = pair.IndexOf(':');
                        if (split <= 0) continue;
                        string name = pair.Substring(0, split).Trim().Trim('"');
                        FieldInfo field = PublicFields(type).FirstOrDefault(candidate => candidate.Name == name);
                        object fieldValue;
                        if (field != null && TryRead(pair.Substring(split + 1).Trim(), field.FieldType, out fieldValue))
                        {
                            field.SetValue(boxed, fieldValue);
                        }
                    }
                    value = boxed;
                    return true;
                }
            }
            catch (FormatException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (OverflowException)
            {
            }
            return false;
        }

        private static IEnumerable<FieldInfo> PublicFields(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
