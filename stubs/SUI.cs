// Stand-in for SUI, the SonsSdk settings UI: a mod's settings panel, kept as its visible config entries and the
// callback that closing the panel calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RedLoader;

namespace SUI
{
    public class SettingsPanel
    {
        private readonly Action? onClosed;

        internal SettingsPanel(List<ConfigEntry> entries, Action? onClosed)
        {
            Entries = entries;
            this.onClosed = onClosed;
        }

        public List<ConfigEntry> Entries { get; }

        // Host side: the player sets an entry, or closes the panel.
        public void Set(string identifier, string value) => Entries.First(entry => entry.Identifier == identifier).BoxedValue = value;
        public void Close() => onClosed?.Invoke();
    }

    public static class SettingsRegistry
    {
        // Host side: each mod's panel.
        public static readonly Dictionary<ModBase, SettingsPanel> panels = new Dictionary<ModBase, SettingsPanel>();

        // The settings type's static ConfigEntry members, hidden ones left out; settingsObject is null for a static type.
        public static void CreateSettings(ModBase mod, object? settingsObject, Type settingsType, bool changesNeedRestart = false, Action? callback = null)
        {
            var entries = settingsType.GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(property => property.GetValue(null)).OfType<ConfigEntry>().Where(entry => !entry.IsHidden).ToList();
            panels[mod] = new SettingsPanel(entries, callback);
        }
    }
}
