// Stand-in for the game engine (not the engine itself): the keyboard of the input system, fed by
// the host, and scene management with its sceneLoaded event.
using System.Collections.Generic;
using EngineStandIn;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Loads at the end of the frame. Only single loads are made by the game.
        /// </summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineLoop.RequestSceneLoad(sceneName);

        internal static void RaiseSceneLoaded(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);

        internal static void ResetState() => sceneLoaded = null;
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class KeyControl
    {
        internal bool isDown;
        internal bool wasDownLastFrame;

        public bool isPressed => isDown;
        public bool wasPressedThisFrame => isDown && !wasDownLastFrame;
    }

    /// <summary>
    /// The keys the game reads. The host sets them down or up between frames.
    /// </summary>
    public sealed class Keyboard
    {
        private static readonly Keyboard keyboard = new Keyboard();
        private readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();
        private readonly Dictionary<string, bool> requested = new Dictionary<string, bool>();

        private Keyboard()
        {
            foreach (string key in new[] { "enter", "numpadEnter", "space", "up", "down", "left", "right", "escape", "backspace", "delete" })
            {
                keys[key] = new KeyControl();
            }
        }

        public static Keyboard current => keyboard;

        public KeyControl enterKey => keys["enter"];
        public KeyControl numpadEnterKey => keys["numpadEnter"];
        public KeyControl spaceKey => keys["space"];
        public KeyControl upArrowKey => keys["up"];
        public KeyControl downArrowKey => keys["down"];
        public KeyControl leftArrowKey => keys["left"];
        public KeyControl rightArrowKey => keys["right"];
        public KeyControl escapeKey => keys["escape"];
        public KeyControl backspaceKey => keys["backspace"];
        public KeyControl deleteKey => keys["delete"];

        public static bool IsKnownKey(string key) => keyboard.keys.ContainsKey(key);

        /// <summary>
        /// Sets a key down or up from the next frame on.
        /// </summary>
        public static void SetKey(string key, bool down) => keyboard.requested[key] = down;

        internal static void BeginFrame()
        {
            foreach (KeyValuePair<string, KeyControl> entry in keyboard.keys)
            {
                entry.Value.wasDownLastFrame = entry.Value.isDown;
                if (keyboard.requested.TryGetValue(entry.Key, out bool down))
                {
                    entry.Value.isDown = down;
                }
            }

            keyboard.requested.Clear();
        }

        internal static void ResetState()
        {
            keyboard.requested.Clear();
            foreach (KeyControl key in keyboard.keys.Values)
            {
                key.isDown = false;
                key.wasDownLastFrame = false;
            }
        }
    }
}
