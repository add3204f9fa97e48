/*
 * Runs the mod without the game: the world and the mod's lifecycle are set up, then each line of
 * standard input is one command, after which the state is printed. A command is "click x y",
 * "settings id value", or a key name with an optional frame count. An unknown command, or one that
 * throws, prints a message and skips the print.
 */
using System;
using System.Globalization;
using System.Linq;
using RedLoader;
using SonsSdk;
using SUI;
using TheForest.Utils;
using UnityEngine;

namespace example
{
    // The host's part: sets up the world, loads the mod as RedLoader does, then runs frames from commands on standard input.
    public static class Program
    {
        public static void Main()
        {
            World.Load();
            var mod = new ford.ford();
            Loader.Start(mod);
            Print();

            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                // Repeated spaces give no empty words, so a blank line is skipped.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    if (words[0] == "click" && words.Length == 3)
                    {
                        // Coordinates parse with a dot in any locale; the click lasts one frame
                        // with no key held.
                        Loader.RunFrames(mod, 1, null, (float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
                    }
                    else if (words[0] == "settings" && words.Length == 3)
                    {
                        // Closing right after the set runs the panel's close callback, as the
                        // player closing it would; an unknown mod or entry identifier throws and
                        // is reported below.
                        SettingsRegistry.panels[mod].Set(words[1], words[2]);
                        SettingsRegistry.panels[mod].Close();
                    }
                    else if (words.Length <= 2 && Enum.TryParse(words[0], out KeyCode key))
                    {
                        // "W 10" holds W for ten frames; a count of zero or less runs no frame and
                        // only lets the key go.
                        Loader.RunFrames(mod, words.Length == 2 ? int.Parse(words[1]) : 1, key);
                    }
                    else
                    {
                        Console.WriteLine($"unknown command: {line}");
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"cannot do '{line}': {e.Message}");
                    continue;
                }
                Print();
            }
        }

        private static void Print()
        {
            var carrier = GameObject.scene.FirstOrDefault(gameObject => gameObject.name == "cvn80");
            Console.WriteLine(carrier == null ? "carrier: none" : $"carrier: {carrier.transform.position} yaw {carrier.transform.rotation.eulerAngles.y.ToString("F2", CultureInfo.InvariantCulture)}");
            Console.WriteLine($"player: {LocalPlayer.Transform!.position}  Kevin: {World.Kevin.transform.position}");
            Console.WriteLine($"menu: {(SonsTools.InMenuMode ? "open" : "closed")}, cursor {(Cursor.visible ? "shown" : "hidden")} {Cursor.lockState}");
            if (!SonsTools.InMenuMode) return;
            foreach (var control in GUI.drawn)
            {
                Console.WriteLine($"  {control.rect} {control.text}");
            }
        }
    }
}
