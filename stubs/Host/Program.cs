// Stand-in for the engine's player (not the engine itself): it builds each scene's placed objects,
// runs the game's start-up hooks, loads SplashScene and then plays frames as commands on standard
// input ask: press KEY, hold KEY, release KEY, wait SECONDS, screen, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace EngineStandIn
{
    /// <summary>
    /// What each scene holds when it loads. SplashScene and EndingScene hold nothing; their scripts
    /// build what they need.
    /// </summary>
    public static class Scenes
    {
        public static void Build(string sceneName)
        {
            if (sceneName != "GameScene")
            {
                return;
            }

            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 5f;
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);

            BuildPlayerShip();
            BuildAudioManager();
        }

        /// <summary>
        /// The ship and its two pods, with blank placeholder sprites in place of the missing art.
        /// </summary>
        private static void BuildPlayerShip()
        {
            GameObject ship = new GameObject("Player");
            ship.SetActive(false);
            ship.AddComponent<PlayerController>();
            ship.GetComponent<SpriteRenderer>().sprite = BlankSprite("PlayerPlaceholder", 64);

            foreach ((string podName, float x) in new[] { ("LeftOption", -0.3f), ("RightOption", 0.3f) })
            {
                GameObject pod = new GameObject(podName);
                pod.transform.SetParent(ship.transform, false);
                pod.transform.localPosition = new Vector3(x, -0.2f, 0f);
                pod.AddComponent<SpriteRenderer>().sprite = BlankSprite(podName + "Placeholder", 32);
            }

            ship.SetActive(true);
        }

        /// <summary>
        /// Every AudioClip field gets a silent placeholder clip named after the field, set before
        /// Awake as the engine sets serialized fields.
        /// </summary>
        private static void BuildAudioManager()
        {
            GameObject audioObject = new GameObject("AudioManager");
            audioObject.SetActive(false);
            AudioManager audioManager = audioObject.AddComponent<AudioManager>();
            foreach (FieldInfo field in typeof(AudioManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(AudioClip))
                {
                    field.SetValue(audioManager, AudioClip.Create(field.Name, 44100, 1, 44100, false));
                }
            }

            audioObject.SetActive(true);
        }

        private static Sprite BlankSprite(string name, int pixels)
        {
            Texture2D texture = new Texture2D(pixels, pixels);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, pixels, pixels), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }
    }

    /// <summary>
    /// One run of the game, driven by the host's commands.
    /// </summary>
    public sealed class HostSession
    {
        private readonly TextWriter output;

        public HostSession(TextWriter output)
        {
            this.output = output;
            EngineLoop.Reset();
            EngineLoop.SceneBuilder = Scenes.Build;
            EngineLoop.Boot(typeof(GameManager).Assembly, "SplashScene");
        }

        public bool HasEnded => EngineLoop.QuitRequested;

        /// <summary>
        /// Runs one command line; false when the session should end.
        /// </summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }

            string command = words[0].ToLowerInvariant();
            string argument = words.Length > 1 ? words[1].ToLowerInvariant() : null;
            switch (command)
            {
                case "press" when IsKey(argument):
                    // Down for one frame, then up for one, so the next press is a new one.
                    Keyboard.SetKey(argument, true);
                    EngineLoop.Step();
                    Keyboard.SetKey(argument, false);
                    EngineLoop.Step();
                    break;
                case "hold" when IsKey(argument):
                    Keyboard.SetKey(argument, true);
                    break;
                case "release" when IsKey(argument):
                    Keyboard.SetKey(argument, false);
                    break;
                case "wait" when float.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds):
                    EngineLoop.RunSeconds(seconds);
                    break;
                case "screen":
                    output.Write(DescribeScreen());
                    break;
                case "quit":
                    return false;
                default:
                    Console.Error.WriteLine("host: unknown command: " + line.Trim());
                    break;
            }

            if (EngineLoop.QuitRequested)
            {
                output.WriteLine("== the game has quit ==");
                return false;
            }

            return true;
        }

        private static bool IsKey(string key) => key != null && Keyboard.IsKnownKey(key);

        /// <summary>
        /// What a player would see: every visible UI text, canvas by canvas in drawing order, then
        /// each active root object that draws a sprite, with its position.
        /// </summary>
        public static string DescribeScreen()
        {
            StringBuilder text = new StringBuilder("== screen ==\n");
            IEnumerable<Canvas> canvases = Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None)
                .Where(canvas => canvas.enabled)
                .OrderBy(canvas => canvas.sortingOrder);
            foreach (Canvas canvas in canvases)
            {
                foreach (TextMeshProUGUI label in VisibleTexts(canvas.transform))
                {
                    foreach (string visibleLine in Regex.Replace(label.text, "<[^>]*>", "").Split('\n'))
                    {
                        if (visibleLine.Trim().Length > 0)
                        {
                            text.Append(visibleLine.TrimEnd()).Append('\n');
                        }
                    }
                }
            }

            foreach (Transform root in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null))
            {
                bool drawsSprite = root.GetComponentsInChildren<SpriteRenderer>(false).Any(r => r.enabled && r.sprite != null);
                if (drawsSprite)
                {
                    Vector3 position = root.position;
                    text.Append($"[{root.name}] ({position.x:F2}, {position.y:F2})\n");
                }
            }

            return text.ToString();
        }

        private static IEnumerable<TextMeshProUGUI> VisibleTexts(Transform node)
        {
            if (!node.gameObject.activeInHierarchy)
            {
                yield break;
            }

            TextMeshProUGUI label = node.GetComponent<TextMeshProUGUI>();
            if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
            {
                yield return label;
            }

            for (int i = 0; i < node.childCount; i++)
            {
                foreach (TextMeshProUGUI child in VisibleTexts(node.GetChild(i)))
                {
                    yield return child;
                }
            }
        }
    }

    public static class Program
    {
        public static int Main()
        {
            HostSession session = new HostSession(Console.Out);
            string line;
            while (!session.HasEnded && (line = Console.ReadLine()) != null)
            {
                if (!session.Execute(line))
                {
                    break;
                }
            }

            return 0;
        }
    }
}
