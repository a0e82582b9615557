// Stand-in for Unity's application, settings, input, resources, scenes, web requests and devices
// (UnityEngine); Unity is not on these machines. Paths and devices are set by the Player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's platform classes with fixed values and plain state: paths, devices and
    /// resources are set from outside, prefs live in a JSON file, and downloads go through
    /// HttpClient.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public enum KeyCode { RightShift = 303, LeftShift = 304 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public static class Application
    {
        static readonly HashSet<UserAuthorization> granted = new HashSet<UserAuthorization>();

        public static string persistentDataPath { get; set; } = ".";
        public static string temporaryCachePath { get; set; } = ".";
        public static string streamingAssetsPath { get; set; } = ".";
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Always LinuxPlayer and never the editor, whatever the host.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;

        /// <summary>Raised by Quit; the Player ends on it.</summary>
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();

        /// <summary>Granted once requested: there is nothing to ask on this machine.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            // Grants without asking, where Unity may prompt the user and get a refusal.
            granted.Add(mode);
            return new AsyncOperation();
        }

        public static bool HasUserAuthorization(UserAuthorization mode) => granted.Contains(mode);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
    }

    public static class Input
    {
        /// <summary>No key is held: the Player's drag names the mouse button instead.</summary>
        public static bool GetKey(KeyCode key) => false;
        /// <summary>
        /// Fixed, where Unity reads the device.
        /// </summary>
        public static DeviceOrientation deviceOrientation { get; } = DeviceOrientation.LandscapeLeft;
    }

    /// <summary>Kept in PlayerPrefs.json in persistentDataPath, so values survive a restart once saved.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        /// <summary>
        /// Only Save writes this file; Unity also saves prefs by itself on quit.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = (long)value;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    /// <summary>Serves what the Player registered under each path.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        /// <summary>
        /// Load finds only what Register stored, where Unity reads assets under Resources folders.
        /// </summary>
        public static void Register(string path, Object asset) => registry[path] = asset;
        public static Object Load(string path) => registry.TryGetValue(path, out var o) ? o : null;
        public static Object Load(string path, Type type) => Load(path) is Object o && type.IsInstanceOfType(o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    /// <summary>Downloads over file:// and http(s):// through HttpClient, so the http_proxy setting applies.</summary>
    public class WWW : YieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> task;
        Texture2D _texture;

        public string url { get; }

        public WWW(string url)
        {
            this.url = url;
            task = Fetch(url);
        }

        internal static Task<byte[]> Fetch(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                try { return Task.FromResult(File.ReadAllBytes(new Uri(url).LocalPath)); }
                catch (Exception e) { return Task.FromException<byte[]>(e); }
            }
            return Task.Run(async () =>
            {
                using (var response = await client.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            });
        }

        public bool isDone => task.IsCompleted;

        /// <summary>Null unless the download failed (no file, no connection, an HTTP error status).</summary>
        public string error => task.IsFaulted ? task.Exception.GetBaseException().Message : null;

        /// <summary>Nothing native is held here.</summary>
        public void Dispose() { }

        public byte[] bytes
        {
            get
            {
                try { return task.GetAwaiter().GetResult(); }
                catch (Exception) { return new byte[0]; }
            }
        }

        /// <summary>"" when the download failed.</summary>
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        /// <summary>Unity gives an 8x8 texture when the bytes are no image.</summary>
        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                {
                    _texture = new Texture2D(8, 8);
                    _texture.LoadImage(bytes);
                }
                return _texture;
            }
        }

        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s);
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    /// <summary>The device list comes from the Player's setting; nothing is captured.</summary>
    public class WebCamTexture : Texture
    {
        public static string[] deviceNames = new string[0];
        readonly int requestedWidth, requestedHeight;

        public static WebCamDevice[] devices =>
            deviceNames.Select(n => new WebCamDevice { name = n }).ToArray();

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            // 16x16 until Play, as in Unity before frames arrive; Play then takes the requested
            // size exactly, where a real camera may give another.
            width = height = 16;
        }

        public bool isPlaying { get; private set; }
        /// <summary>
        /// Fixed, where Unity reports what the device delivers.
        /// </summary>
        public bool videoVerticallyMirrored => false;
        public int videoRotationAngle => 0;

        public void Play()
        {
            isPlaying = true;
            width = requestedWidth;
            height = requestedHeight;
        }

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        /// <summary>The top objects of the scene, in the order they were made.</summary>
        public GameObject[] GetRootGameObjects() => Engine.sceneObjects.Where(g => g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        /// <summary>The Player builds the named scene after the current frame.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        public override bool isDone => request.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        internal System.Threading.Tasks.Task<byte[]> task;
        public string url { get; }
        public UnityWebRequest(string url) { this.url = url; }
        public bool isDone => task != null && task.IsCompleted;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            task = WWW.Fetch(url);
            return new UnityWebRequestAsyncOperation(this);
        }

        /// <summary>Nothing native is held here.</summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerTexture
    {
        /// <summary>The decoded texture, or null when the request failed or gave no image.</summary>
        public static Texture2D GetContent(UnityWebRequest request)
        {
            try
            {
                var tex = new Texture2D(2, 2);
                return tex.LoadImage(request.task.GetAwaiter().GetResult()) ? tex : null;
            }
            catch (Exception) { return null; }
        }
    }
}
