// Stand-in for the Unity engine, which can't be had here: only the members that the game's
// scripts call, plus what a host needs to play the engine's part (Engine.Frame, Input.Press,
// settable Application.persistentDataPath and SystemInfo.deviceUniqueIdentifier).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine {
    public class Object {
    }

    public class Sprite : Object {
    }

    public class AudioClip : Object {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute {
    }

    public enum KeyCode {
        Escape = 27
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component {
    }

    public class MonoBehaviour : Component {
        internal bool started;

        // Runs the routine to its end: the only thing it waits on is a request that blocks.
        public void StartCoroutine(IEnumerator routine) {
            while (routine.MoveNext()) {
            }
        }
    }

    public class GameObject : Object {
        // The objects of the scene that is on.
        internal static readonly List<GameObject> scene = new List<GameObject>();
        readonly List<Component> components = new List<Component>();

        public string name { get; set; }
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public void SetActive(bool value) {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }

        public static GameObject Find(string name) {
            return scene.FirstOrDefault(o => o.activeSelf && o.name == name);
        }

        // One frame: Start once, then Update, on the behaviours of the active objects of the scene.
        internal void Step() {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray()) {
                if (!activeSelf || !scene.Contains(this)) {
                    return;
                }
                if (!behaviour.started) {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                Call(behaviour, "Update");
            }
        }

        static void Call(MonoBehaviour behaviour, string message) {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, null);
        }
    }

    // For the host: plays one frame of the scene that is on.
    public static class Engine {
        public static void Frame() {
            Input.NextFrame();
            foreach (GameObject gameObject in GameObject.scene.ToArray()) {
                gameObject.Step();
            }
        }
    }

    public static class Input {
        static KeyCode? down, next;

        public static bool GetKeyDown(KeyCode key) {
            return down == key;
        }

        // For the host: the key goes down in the next frame.
        public static void Press(KeyCode key) {
            next = key;
        }

        internal static void NextFrame() {
            down = next;
            next = null;
        }
    }

    public static class Time {
        // Fixed, so that runs repeat.
        public static readonly float deltaTime = 0.02f;
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    public static class Application {
        public static string persistentDataPath = AppContext.BaseDirectory;
        public static event Action quitting;

        public static void Quit() {
            // Unity ends the player after this event, but the stub only raises the event and
            // returns, so code after Quit keeps running.
            quitting?.Invoke();
        }

        public static void OpenURL(string url) {
            // Prints the url, where Unity would open it in the browser.
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class Resources {
        // A T when the file lies under Resources/ beside the program, else null.
        public static T Load<T>(string path) where T : Object, new() {
            // Unity loads the asset itself; the stub only checks for a .png file and returns a
            // new, empty T.
            return File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png")) ? new T() : null;
        }
    }

    public static class SystemInfo {
        public static string deviceUniqueIdentifier = Environment.MachineName;
        public static string deviceType { get { return "Desktop"; } }
        public static string deviceModel { get { return RuntimeInformation.OSArchitecture.ToString(); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static bool supportsAccelerometer { get { return false; } }
    }

    public class WWWForm {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i) {
            AddField(fieldName, i.ToString());
        }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode {
        Single
    }

    public struct Scene {
        public string name { get; internal set; }
    }

    public static class SceneManager {
        static Scene active;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
            // Unity loads the scene in the next frame and creates its objects. Here the switch is
            // immediate, drops every object and creates none, and it takes any name, where Unity
            // needs the scene in the build settings.
            GameObject.scene.Clear();
            active.name = sceneName;
        }

        public static Scene GetActiveScene() {
            return active;
        }
    }
}

namespace UnityEngine.Networking {
    public class DownloadHandler {
        public string text { get; internal set; }
    }

    public class UnityWebRequest {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly WWWForm form;

        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url, WWWForm form) {
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm form) {
            return new UnityWebRequest(uri, form);
        }

        // Posts the url-encoded form, and blocks until the answer is in.
        public UnityWebRequest SendWebRequest() {
            try {
                // Unity's SendWebRequest returns an async operation without blocking the caller.
                using (HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(form.fields)).GetAwaiter().GetResult()) {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (HttpRequestException e) {
                isNetworkError = true;
                error = e.Message;
            }
            return this;
        }
    }
}

namespace UnityEngine.UI {
    public class InputField : MonoBehaviour {
        public string text { get; set; } = "";
    }

    public class Text : MonoBehaviour {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour {
        public float fillAmount { get; set; }
    }
}
