// Stand-in for the Unity player: it sets the paths, registers the resources, builds the scenes in
// code, runs the frames and takes typed commands. The application's logic stays in Gaia.
using System;
using System.IO;
using System.Linq;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using TouchScript.Pointers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        static bool quit;

        public static int Main(string[] args)
        {
            var data = Environment.GetEnvironmentVariable("GAIA_DATA");
            if (string.IsNullOrEmpty(data))
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".gaia");
            // In Unity, persistentDataPath, temporaryCachePath, streamingAssetsPath and version
            // are read-only and come from the platform and the build; here they are set at start,
            // with the data folder taken from GAIA_DATA or else .gaia in the user's home.
            Application.persistentDataPath = Path.GetFullPath(data);
            Application.temporaryCachePath = Path.Combine(Application.persistentDataPath, "cache");
            Directory.CreateDirectory(Application.temporaryCachePath);
            Application.streamingAssetsPath = FindStreamingAssets();
            Application.version = "1.0";
            // Unity lists the machine's real cameras itself; here the names come from
            // GAIA_WEBCAMS, split on commas, and there are none when it is unset.
            WebCamTexture.deviceNames = (Environment.GetEnvironmentVariable("GAIA_WEBCAMS") ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Application.quitting += () => quit = true;
            // Screenshots go to the user's Pictures folder, which a new machine may not have yet.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify));

            Native.Map();
            Scenes.Register();
            Engine.LoadScene("Selection");
            Engine.Frame();
            Console.WriteLine("Gaia player started. Commands: click, toggle, tap, drag, pinch, url, frames, show, quit.");

            string line;
            while (!quit && (line = Console.In.ReadLine()) != null)
            {
                try
                {
                    // In Unity no input reaches a scene before its Start methods have run.
                    Engine.StartNew();
                    Run(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                if (!quit) Frame();
            }
            Engine.Unload();
            // Unity writes PlayerPrefs to disk by itself when the application quits; this player
            // does it here, after the scene is unloaded.
            PlayerPrefs.Save();
            return 0;
        }

        /// <summary>Gaia/StreamingAssets, looked for above the program and the current folder.</summary>
        static string FindStreamingAssets()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var path = Path.Combine(dir.FullName, "Gaia", "StreamingAssets");
                    if (Directory.Exists(path)) return path;
                }
            return Path.Combine(Directory.GetCurrentDirectory(), "Gaia", "StreamingAssets");
        }

        static void Run(string line)
        {
            var parts = line.Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            var nums = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "":
                    break;
                case "click":
                    var button = Find<Button>(arg);
                    if (button.interactable) button.onClick.Invoke();
                    break;
                case "toggle":
                    var toggle = Find<Toggle>(arg);
                    if (toggle.interactable) toggle.isOn = !toggle.isOn;
                    break;
                case "tap":
                    var point = new Vector2(float.Parse(nums[0]), float.Parse(nums[1]));
                    // Every active PressGesture and ReleaseGesture gets the point, whatever lies
                    // under it, unlike TouchScript, which hands a pointer only to gestures on the
                    // object it hits.
                    foreach (var g in Live<PressGesture>()) g.Press(point);
                    foreach (var g in Live<ReleaseGesture>()) g.Release(point);
                    break;
                case "drag":
                    var start = nums.Length >= 5 ? new Vector2(float.Parse(nums[3]), float.Parse(nums[4])) : Centre;
                    var buttons = nums.Length < 3 || nums[2] == "left" ? Pointer.PointerButtonState.FirstButtonPressed
                        : nums[2] == "middle" ? Pointer.PointerButtonState.ThirdButtonPressed : Pointer.PointerButtonState.SecondButtonPressed;
                    var delta = new Vector2(float.Parse(nums[0]), float.Parse(nums[1]));
                    foreach (var g in Live<PressGesture>()) g.Press(start);
                    Gesture("TwoFingerMoveGesture").Move(start, delta, 1f, buttons);
                    foreach (var g in Live<ReleaseGesture>()) g.Release(start + delta);
                    break;
                case "pinch":
                    Gesture("ManipulationGesture").Move(Centre, Vector2.zero, float.Parse(nums[0]), Pointer.PointerButtonState.Nothing);
                    break;
                case "url":
                    Native.SetUrl(arg);
                    break;
                case "frames":
                    for (int i = 1; i < int.Parse(nums[0]); i++) Frame();
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    quit = true;
                    break;
                default:
                    Console.WriteLine("unknown command: " + parts[0]);
                    break;
            }
        }

        /// <summary>One frame, at about 60 a second, so downloads go on while frames run.</summary>
        static void Frame()
        {
            var start = DateTime.UtcNow;
            Engine.Frame();
            var rest = 16 - (int)(DateTime.UtcNow - start).TotalMilliseconds;
            if (rest > 0) System.Threading.Thread.Sleep(rest);
        }

        static Vector2 Centre => new Vector2(Screen.width / 2f, Screen.height / 2f);

        static ScreenTransformGesture Gesture(string field)
        {
            var controller = Live<CameraController>().FirstOrDefault() ?? throw new InvalidOperationException("no camera controller in this scene");
            return (ScreenTransformGesture)typeof(CameraController).GetField(field).GetValue(controller);
        }

        static T[] Live<T>() where T : Component =>
            Scenes.Roots().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();

        /// <summary>
        /// An active component by object name, path (a/b/c) or the label of a child Text; NAME#N takes
        /// the N-th of those with that name.
        /// </summary>
        static T Find<T>(string name) where T : Component
        {
            var all = Live<T>();
            var hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out var n))
                return all.Where(c => c.gameObject.name == name.Substring(0, hash)).ElementAtOrDefault(n - 1)
                    ?? throw new InvalidOperationException("no active " + typeof(T).Name + " " + name);
            return all.FirstOrDefault(c => c.gameObject.name == name)
                ?? all.FirstOrDefault(c => Scenes.PathOf(c.transform).EndsWith("/" + name))
                ?? all.FirstOrDefault(c => c.GetComponentsInChildren<Text>().Any(t => t.text == name))
                ?? throw new InvalidOperationException("no active " + typeof(T).Name + " named " + name);
        }

        static void Show()
        {
            Console.WriteLine("scene " + Engine.ActiveScene);
            foreach (var root in Scenes.Roots())
                foreach (var t in root.GetComponentsInChildren<Transform>())
                {
                    var go = t.gameObject;
                    var line = Scenes.PathOf(t);
                    foreach (var c in go.GetComponents<Component>())
                    {
                        switch (c)
                        {
                            case Text text: line += " text=\"" + text.text.Replace("\n", "\\n") + "\""; break;
                            case Toggle toggle: line += " isOn=" + toggle.isOn + (toggle.interactable ? "" : " disabled"); break;
                            case RawImage raw: line += raw.texture == null ? " texture=none" : " texture=" + raw.texture.width + "x" + raw.texture.height; break;
                            case Image image: line += " color=" + image.color + (image.sprite == null ? "" : " sprite=" + image.sprite.name); break;
                            case MeshRenderer mr:
                                line += " materials=[" + string.Join(", ", mr.sharedMaterials.Select(MaterialName)) + "] triangles=" +
                                    (go.GetComponent<MeshFilter>()?.sharedMesh?.triangles.Length / 3) + " position=" + t.position;
                                if (go.GetComponent<Collider>() != null) line += " collider";
                                if (t.rotation.eulerAngles != Vector3.zero) line += " rotation=" + t.rotation.eulerAngles;
                                break;
                            case Light light: line += " shadows=" + light.shadows + " rotation=" + t.rotation.eulerAngles; break;
                            case Button b when b.colors.normalColor.r != 1 || b.colors.normalColor.b != 1: line += " normalColor=" + b.colors.normalColor; break;
                            case Camera cam: line += " rect=" + cam.rect + " position=" + t.position; break;
                        }
                    }
                    Console.WriteLine(line);
                }
            Console.WriteLine("skybox=" + MaterialName(RenderSettings.skybox) + " ambient=" + RenderSettings.ambientMode +
                " reflection=" + RenderSettings.defaultReflectionMode + " selected=" + (EventSystem.current?.currentSelectedGameObject?.name ?? "none"));
        }

        static int Byte(float f) => (int)Math.Round(f * 255);

        /// <summary>The material's name, else its shader and the colour of its texture.</summary>
        static string MaterialName(Material m)
        {
            if (m == null) return "none";
            if (!string.IsNullOrEmpty(m.name)) return m.name;
            var c = (m.mainTexture as Texture2D)?.GetPixel(0, 0);
            return m.shader?.name + (c == null ? "" : $"#{Byte(c.Value.r):X2}{Byte(c.Value.g):X2}{Byte(c.Value.b):X2}");
        }
    }
}
