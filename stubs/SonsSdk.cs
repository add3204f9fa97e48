// Stand-in for SonsSdk, RedLoader's layer for Sons of the Forest: the mod class, and the game's menu mode and
// on-screen messages, printed as the game would show them.
using System;
using RedLoader;

namespace SonsSdk
{
    public abstract class SonsMod : ModBase
    {
        protected internal virtual void OnSdkInitialized()
        {
        }

        protected internal virtual void OnGameStart()
        {
        }
    }

    public static class SonsTools
    {
        // Host side: whether the game is in menu mode.
        public static bool InMenuMode { get; internal set; }

        public static void MenuMode(bool enable)
        {
            InMenuMode = enable;
            Console.WriteLine($"[game] menu mode {(enable ? "on" : "off")}");
        }

        public static void ShowMessage(string message, float duration) => Console.WriteLine($"[game] message ({duration}s): {message}");
    }
}
