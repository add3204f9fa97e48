/*
 * Defines the mod's settings file "ford.cfg" and exposes each entry as a static property that the
 * rest of the mod reads and writes. Init must run first, because every property stays null until
 * it does. RegisterSettingsUI then builds a settings screen from this class, and closing that
 * screen raises OnSettingsClosedEvent so that subscribers can react to edited values.
 */
using RedLoader;
using ford;
using System;

namespace ford
{
    public static class Config
    {
        public static ConfigCategory Category { get; private set; }
        public static ConfigEntry<bool> EnableDrivingMode { get; private set; } = null!;
        public static ConfigEntry<bool> EnableKevinTeleport { get; private set; } = null!;

        public static ConfigEntry<int> CarrierLocation { get; private set; } = null!;
        public static ConfigEntry<string> User1_Data { get; private set; } = null!;
        public static ConfigEntry<string> User2_Data { get; private set; } = null!;
        public static ConfigEntry<string> User3_Data { get; private set; } = null!;
        public static ConfigEntry<string> User4_Data { get; private set; } = null!;
        public static ConfigEntry<string> User5_Data { get; private set; } = null!;

        public static void Init()
        {
            // Every entry below is created inside this category, so saving the category
            // (SaveToFile) writes all of them to the same file.
            Category = ConfigSystem.CreateFileCategory("ford", "ford", "ford.cfg");

            EnableDrivingMode = Category.CreateEntry("enable_driving_mode", true,
                "Enable Driving Mode (+)", "Allows toggling the aircraft carrier driving mode using the Numpad + key.");

            EnableKevinTeleport = Category.CreateEntry("enable_kevin_teleport", true,
                "Enable Kevin Teleport (K)", "Allows teleporting Kevin directly to the aircraft carrier deck using the K key.");

            // Valid IDs are 0 to 9. The mod's placement switch sends any other value to the same
            // spot as ID 0.
            CarrierLocation = Category.CreateEntry("carrier_location", 0,
                "Carrier Location (ID)", "0=NW Delta, 1=N Delta, 2=E Port, 3=S Beach, 4=W Beach. 5-9=User1-5. Or use Numpad '-' in-game to open the teleport menu.");
                
            // Each slot holds "x,y,z,yaw" written in invariant culture, or an empty string when
            // the slot has never been saved.
            User1_Data = Category.CreateEntry("user1_data", "", "User 1 Data", "Hidden data", true);
            User2_Data = Category.CreateEntry("user2_data", "", "User 2 Data", "Hidden data", true);
            User3_Data = Category.CreateEntry("user3_data", "", "User 3 Data", "Hidden data", true);
            User4_Data = Category.CreateEntry("user4_data", "", "User 4 Data", "Hidden data", true);
            User5_Data = Category.CreateEntry("user5_data", "", "User 5 Data", "Hidden data", true);
        }

        public static void RegisterSettingsUI(ModBase mod)
        {
            // Builds the settings UI by reflecting over this static class and hooks
            // OnSettingsUiClosed as the close callback.
            SUI.SettingsRegistry.CreateSettings(mod, null, typeof(Config), callback: OnSettingsUiClosed);
        }

        /// <summary>
        /// Stays null until something subscribes, so the null-conditional invoke below does nothing
        /// when there are no listeners.
        /// </summary>
        public static event Action? OnSettingsClosedEvent;

        public static void OnSettingsUiClosed()
        {
            OnSettingsClosedEvent?.Invoke();
        }
    }
}
