// Stand-in for the game, Sons of the Forest: the local player and Kevin ("Robby"), whom it puts into the world.
using Sons.Ai.Vail;
using SonsSdk;
using UnityEngine;

namespace TheForest.Utils
{
    public static class LocalPlayer
    {
        public static Transform? Transform;
    }

    // Host side: a new game's world in a fresh scene.
    public static class World
    {
        public static GameObject Kevin { get; private set; } = null!;

        // The player stands near the carrier's default spot, out of menu mode; Kevin, a root with a CharacterController and his actor, away from him.
        public static void Load()
        {
            GameObject.scene.Clear();
            SonsTools.InMenuMode = false;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            LocalPlayer.Transform = new GameObject("LocalPlayer").transform;
            LocalPlayer.Transform.position = new Vector3(-1700f, 12f, 690f);
            Kevin = new GameObject("Robby");
            Kevin.AddComponent<CharacterController>();
            Kevin.AddComponent<VailActor>();
            Kevin.transform.position = new Vector3(-1650f, 5f, 600f);
        }
    }
}

namespace Sons.Ai.Vail
{
    // Kevin's actor: the mod writes its Position by reflection.
    public class VailActor : Component
    {
        public Vector3 Position { get; set; }
    }
}
