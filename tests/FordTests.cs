/*
 * Drives the mod through the host stubs and checks what it leaves in the scene, the config and the
 * log. Every test begins with Start, which clears the scene and player state and, unless told not
 * to, the saved config, then runs the lifecycle. Input then comes as key frames, clicks on
 * rectangles from the last GUI pass, or settings panel calls. Scene, GUI, input, console and
 * config are static or on disk and shared between tests, so each relies on Start to reset them.
 */
using System;
using System.IO;
using System.Linq;
using ford;
using RedLoader;
using Sons.Ai.Vail;
using SonsSdk;
using SUI;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace tests
{
    // The mod as the host drives it: its lifecycle, then keys, clicks and frames.
    public class FordTests
    {
        /// <summary>
        /// The carrier's starting spot, with yaw -45, after a fresh start and as the fallback for a
        /// bad user slot.
        /// </summary>
        private static readonly Vector3 NorthwestDelta = new Vector3(-1738f, 10f, 703f);

        private static global::ford.ford Start(bool freshConfig = true)
        {
            // Deleting UserData gives default config values; freshConfig false keeps the file so a
            // restart reads saved values back.
            if (freshConfig && Directory.Exists("UserData")) Directory.Delete("UserData", true);
            World.Load();
            var mod = new global::ford.ford();
            Loader.Start(mod);
            return mod;
        }

        /// <summary>
        /// Single throws when the name is missing or repeated, so a second carrier or cage also
        /// fails a test.
        /// </summary>
        private static Transform Find(string name) => GameObject.scene.Single(gameObject => gameObject.name == name).transform;

        // One frame whose GUI pass clicks the nth control of the open menu with that label.
        private static void Click(ModBase mod, string label, int nth = 0)
        {
            // The rect comes from the previous GUI pass, so the control must be drawn in the same
            // place in the next one; nth tells apart controls sharing a label, such as the Save
            // buttons.
            var rect = GUI.drawn.Where(control => control.text == label).ElementAt(nth).rect;
            Loader.RunFrames(mod, 1, null, (rect.x + 1f, rect.y + 1f));
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            var difference = expected - actual;
            Assert.True(Math.Abs(difference.x) + Math.Abs(difference.y) + Math.Abs(difference.z) < 0.01f, $"expected {expected}, got {actual}");
        }

        private static void AssertPose(Transform transform, Vector3 position, float yaw)
        {
            AssertNear(position, transform.position);
            // Both sides go through eulerAngles, so -45 and 315 compare equal; pitch and roll must
            // stay near 0.
            AssertNear(Quaternion.Euler(0f, yaw, 0f).eulerAngles, transform.rotation.eulerAngles);
        }

        [Fact]
        public void GameStartSpawnsCarrierInsideItsCageAtTheConfiguredSpot()
        {
            Start();

            var carrier = Find("cvn80");
            var cage = Find("FordPhysicsCage");
            AssertPose(carrier, NorthwestDelta, -45f);
            AssertPose(cage, NorthwestDelta, -45f);
            var body = cage.gameObject.GetComponent<Rigidbody>()!;
            Assert.True(body.isKinematic);
            Assert.False(body.useGravity);
            // Six hidden walls on layer 22, in the order of the cage's children; the sixth sits at
            // a fixed point in the carrier's space.
            var walls = cage.gameObject.GetComponentsInChildren<MeshRenderer>(true);
            Assert.Equal(6, walls.Length);
            Assert.All(walls, wall => Assert.False(wall.enabled));
            Assert.All(walls, wall => Assert.Equal(22, wall.gameObject.layer));
            AssertNear(carrier.TransformPoint(new Vector3(-35.5f, 59.3f, 86.8f)), walls[5].transform.position);
        }

        /// <summary>
        /// null removes the bundle file; an empty file gives no asset names, since blank lines are
        /// dropped on load.
        /// </summary>
        [Theory]
        [InlineData(null, "[ford] AssetBundle not found at ")]
        [InlineData("", "[ford] No asset names found in the bundle.")]
        public void BundleErrorIsLoggedAndNothingSpawns(string? bundleText, string error)
        {
            // The bundle sits beside the test binary; the finally puts it and the console back
            // even when Start throws.
            var bundle = Path.Combine(AppContext.BaseDirectory, "cvn80_model");
            var original = File.ReadAllText(bundle);
            var log = new StringWriter();
            var console = Console.Out;
            try
            {
                if (bundleText == null) File.Delete(bundle);
                else File.WriteAllText(bundle, bundleText);
                Console.SetOut(log);
                Start();
            }
            finally
            {
                Console.SetOut(console);
                File.WriteAllText(bundle, original);
            }

            // Contains, since the not-found message goes on with the path.
            Assert.Contains("[ERROR] " + error, log.ToString());
            Assert.DoesNotContain(GameObject.scene, gameObject => gameObject.name == "cvn80" || gameObject.name == "FordPhysicsCage");
        }

        [Fact]
        public void TeleportMenuOpensMovesTheCarrierToAPresetAndCloses()
        {
            var mod = Start();

            // One KeypadMinus frame toggles the menu; it counts as a press because RunFrames let
            // the key go at the end of the last run.
            Loader.RunFrames(mod, 1, KeyCode.KeypadMinus);
            Assert.True(SonsTools.InMenuMode);
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            Click(mod, "Southern Beach (-373, -2013)");
            Assert.Equal(3, Config.CarrierLocation.Value);
            AssertPose(Find("cvn80"), new Vector3(-373f, 10f, -2013f), 90f);
            AssertPose(Find("FordPhysicsCage"), new Vector3(-373f, 10f, -2013f), 90f);

            Loader.RunFrames(mod, 1, KeyCode.KeypadMinus);
            Assert.False(SonsTools.InMenuMode);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Empty(GUI.drawn);
        }

        [Fact]
        public void UserSlotSavesTheCarrierSpotAndBringsItBack()
        {
            var mod = Start();
            Loader.RunFrames(mod, 1, KeyCode.KeypadMinus);
            Click(mod, "Eastern Port (2148, 407)");

            // The second Save button writes user slot 2 as "x,y,z,yaw" and saves the config file
            // at once.
            Click(mod, "Save", 1);
            Assert.Equal("2148,10,407,90", Config.User2_Data.Value);
            Assert.Contains("user2_data = \"2148,10,407,90\"", File.ReadAllText(Path.Combine("UserData", "ford.cfg")));

            Click(mod, "Western Beach (-1922, -779)");
            // Loading the slot sets location 6 and brings back the saved spot after moving away.
            Click(mod, "User 2");
            Assert.Equal(6, Config.CarrierLocation.Value);
            AssertPose(Find("cvn80"), new Vector3(2148f, 10f, 407f), 90f);
            AssertPose(Find("FordPhysicsCage"), new Vector3(2148f, 10f, 407f), 90f);
        }

        /// <summary>
        /// Empty, too few fields, or a non-number: each falls back to the starting spot, seen after
        /// first moving away.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("1,2,3")]
        [InlineData("x,2,3,4")]
        public void EmptyOrMalformedUserSlotGivesNorthwestDelta(string slot)
        {
            var mod = Start();
            Config.User3_Data.Value = slot;
            Loader.RunFrames(mod, 1, KeyCode.KeypadMinus);
            Click(mod, "Eastern Port (2148, 407)");

            Click(mod, "User 3");
            AssertPose(Find("cvn80"), NorthwestDelta, -45f);
        }

        [Fact]
        public void SavedSettingsComeBackOnTheNextStart()
        {
            var mod = Start();
            Loader.RunFrames(mod, 1, KeyCode.KeypadMinus);
            Click(mod, "Northern Delta (-227, 1650)");
            Config.EnableKevinTeleport.Value = false;
            // The first Save writes slot 1; the restart shows the other entries, such as the Kevin
            // switch, were saved with it.
            Click(mod, "Save");

            Start(freshConfig: false);
            Assert.Equal(1, Config.CarrierLocation.Value);
            Assert.StartsWith("-227,10,1650,15", Config.User1_Data.Value);
            Assert.False(Config.EnableKevinTeleport.Value);
            AssertPose(Find("cvn80"), new Vector3(-227f, 10f, 1650f), 15f);
        }

        [Fact]
        public void DrivingModeMovesAndTurnsCarrierAndCageTogether()
        {
            var mod = Start();
            var carrier = Find("cvn80");
            var cage = Find("FordPhysicsCage");
            var player = LocalPlayer.Transform!;
            var standing = player.position;

            Config.EnableDrivingMode.Value = false;
            // With driving off, KeypadPlus does nothing and five frames of W move neither player
            // nor carrier.
            Loader.RunFrames(mod, 1, KeyCode.KeypadPlus);
            Loader.RunFrames(mod, 5, KeyCode.W);
            AssertNear(standing, player.position);
            AssertPose(carrier, NorthwestDelta, -45f);

            Config.EnableDrivingMode.Value = true;
            Loader.RunFrames(mod, 1, KeyCode.KeypadPlus);
            // Entering driving mode puts the player at this carrier-local point, 0.5 above the
            // sixth wall's.
            AssertNear(carrier.TransformPoint(new Vector3(-35.5f, 59.8f, 86.8f)), player.position);

            Loader.RunFrames(mod, 10, KeyCode.W);
            // W moves against the carrier's forward at 15 a second: -15 × 0.02 × 10 frames = -3
            // units.
            var moved = NorthwestDelta + carrier.forward * (-15f * Time.fixedDeltaTime * 10);
            AssertPose(carrier, moved, -45f);
            AssertPose(cage, moved, -45f);

            Loader.RunFrames(mod, 10, KeyCode.E);
            // E turns 8 degrees a second: 8 × 0.02 × 10 = 1.6, so yaw goes from -45 to -43.4.
            AssertPose(carrier, moved, -45f + 8f * Time.fixedDeltaTime * 10);
            AssertPose(cage, moved, -45f + 8f * Time.fixedDeltaTime * 10);

            Loader.RunFrames(mod, 1, KeyCode.KeypadPlus);
            AssertNear(carrier.TransformPoint(new Vector3(-27f, 28.6f, 93f)), player.position);
        }

        [Fact]
        public void KevinTeleportBringsRobbyInFrontOfThePlayerWhenEnabled()
        {
            var mod = Start();
            var kevin = World.Kevin;
            var waiting = kevin.transform.position;
            // Kevin starts inactive, so the test also checks that the teleport makes him active.
            kevin.SetActive(false);

            Config.EnableKevinTeleport.Value = false;
            Loader.RunFrames(mod, 1, KeyCode.K);
            AssertNear(waiting, kevin.transform.position);

            Config.EnableKevinTeleport.Value = true;
            Loader.RunFrames(mod, 1, KeyCode.K);
            var player = LocalPlayer.Transform!;
            // 1.5 ahead of the player and 0.5 up; the actor's Position must match the transform.
            var spot = player.position + player.forward * 1.5f + new Vector3(0f, 0.5f, 0f);
            Assert.True(kevin.activeSelf);
            AssertNear(spot, kevin.transform.position);
            AssertNear(spot, kevin.GetComponent<VailActor>()!.Position);
        }

        [Fact]
        public void ClosingTheSettingsPanelAppliesTheCarrierLocation()
        {
            var mod = Start();

            // The string "3" becomes the int entry's value through Convert.ChangeType; closing
            // runs the mod's callback, which moves both objects with no menu open.
            SettingsRegistry.panels[mod].Set("carrier_location", "3");
            SettingsRegistry.panels[mod].Close();

            AssertPose(Find("cvn80"), new Vector3(-373f, 10f, -2013f), 90f);
            AssertPose(Find("FordPhysicsCage"), new Vector3(-373f, 10f, -2013f), 90f);
        }
    }
}
