// Stand-in for RedLoader, the mod loader: the mod base class and its logger, config files (TOML under UserData/,
// through Tomlyn), and the loader's part of a run: the mod's lifecycle, then frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SonsSdk;
using Tomlyn;
using Tomlyn.Model;
using UnityEngine;

namespace RedLoader
{
    public delegate void LemonAction();

    public class ModLogger
    {
        public void Msg(string text) => Console.WriteLine(text);
        public void Error(string text) => Console.WriteLine($"[ERROR] {text}");
    }

    public abstract class ModBase
    {
        public ModLogger LoggerInstance { get; } = new ModLogger();

        protected internal LemonAction? OnUpdateCallback;
        protected internal LemonAction? OnFixedUpdateCallback;
        protected internal LemonAction? OnGUICallback;

        protected internal virtual void OnInitializeMod()
        {
        }
    }

    // Host side: what RedLoader does with a mod.
    public static class Loader
    {
        public static void Start(SonsMod mod)
        {
            mod.OnInitializeMod();
            mod.OnSdkInitialized();
            mod.OnGameStart();
        }

        // Each frame runs the update, one fixed update and the GUI pass, with the key held and the click in each pass; then the key is let go.
        public static void RunFrames(ModBase mod, int count, KeyCode? key = null, (float x, float y)? click = null)
        {
            for (int i = 0; i < count; i++)
            {
                Input.NextFrame(key);
                // Unity runs fixed updates before Update and as many per frame as time needs; here
                // exactly one follows each update, so n frames are n fixed steps of
                // Time.fixedDeltaTime.
                mod.OnUpdateCallback?.Invoke();
                mod.OnFixedUpdateCallback?.Invoke();
                GUI.drawn.Clear();
                GUI.click = click;
                mod.OnGUICallback?.Invoke();
            }
            Input.NextFrame(null);
        }
    }

    public static class ConfigSystem
    {
        /// <summary>
        /// displayName is ignored in this stub, so the category has none to show.
        /// </summary>
        public static ConfigCategory CreateFileCategory(string identifier, string displayName, string fileName)
            => new ConfigCategory(identifier, Path.Combine("UserData", fileName));
    }

    public class ConfigCategory
    {
        private readonly string identifier;
        private readonly string path;
        private readonly TomlTable saved;
        private readonly List<ConfigEntry> entries = new List<ConfigEntry>();

        internal ConfigCategory(string identifier, string path)
        {
            this.identifier = identifier;
            this.path = path;
            var file = File.Exists(path) ? TomlSerializer.Deserialize<TomlTable>(File.ReadAllText(path))! : new TomlTable();
            saved = file.TryGetValue(identifier, out var table) ? (TomlTable)table : new TomlTable();
        }

        public ConfigEntry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName, string description, bool isHidden = false)
        {
            var entry = new ConfigEntry<T>(identifier, defaultValue, displayName, description, isHidden);
            if (saved.TryGetValue(identifier, out var value)) entry.BoxedValue = value;
            entries.Add(entry);
            return entry;
        }

        public void SaveToFile(bool printMessage = true)
        {
            var table = new TomlTable();
            foreach (var entry in entries) table[entry.Identifier] = entry.BoxedValue;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, TomlSerializer.Serialize(new TomlTable { [identifier] = table }));
            if (printMessage) Console.WriteLine($"[RedLoader] Saved {path}");
        }
    }

    public abstract class ConfigEntry
    {
        protected ConfigEntry(string identifier, string displayName, string description, bool isHidden)
        {
            Identifier = identifier;
            DisplayName = displayName;
            Description = description;
            IsHidden = isHidden;
        }

        public string Identifier { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public bool IsHidden { get; }

        // The value as the file or a settings panel gives it, converted to the entry's type.
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntry
    {
        public ConfigEntry(string identifier, T defaultValue, string displayName, string description, bool isHidden)
            : base(identifier, displayName, description, isHidden)
        {
            Value = defaultValue;
        }

        public T Value { get; set; }

        public override object BoxedValue
        {
            get => Value!;
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
