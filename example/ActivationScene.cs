/*
 * Stands in for the scene file and the engine's main loop of the activation scene. Build lays out
 * the objects the activation scripts use and wires each public Transform field of the three
 * managers to a panel object. State sums the scene up as one line. Main reads commands from the
 * console, runs each one, plays frames and prints State after each. Build must come before any
 * frame, since loading the scene drops every object made before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Plays the engine's part for the activation scene: builds it as its scene file would, then runs
// a frame for each line typed and prints the state of the scene.
public static class ActivationScene
{
    // The names of the panels: the public Transform fields of the managers.
    public static readonly List<string> Panels = new List<string>();

    // Loads the scene "Activation" and returns its KEGeoSAuthManager, GameLevelManager and ScenManager.
    public static MonoBehaviour[] Build(string regUrl = null) {
        // Loading first empties the stub's object list, so objects from an earlier Build don't
        // linger into this one.
        SceneManager.LoadScene("Activation");
        GameObject managers = new GameObject("Managers");
        KEGeoSAuthManager auth = managers.AddComponent<KEGeoSAuthManager>();
        MonoBehaviour[] behaviours = { auth, managers.AddComponent<GameLevelManager>(), managers.AddComponent<ScenManager>() };
        Dictionary<string, Transform> panels = new Dictionary<string, Transform>();
        foreach (MonoBehaviour behaviour in behaviours) {
            // Fields of the same name on different managers share one panel object, so showing it
            // through one manager shows it for all. Only loaderPanel starts active, and since Find
            // skips inactive objects, the rest stay out of State until a script shows them.
            foreach (FieldInfo field in behaviour.GetType().GetFields().Where(f => f.FieldType == typeof(Transform))) {
                if (!panels.ContainsKey(field.Name)) {
                    panels[field.Name] = new GameObject(field.Name).transform;
                    panels[field.Name].gameObject.SetActive(field.Name == "loaderPanel");
                }
                field.SetValue(behaviour, panels[field.Name]);
            }
        }
        // Cleared first because Panels is static and Build can run many times in one process, as
        // the tests do.
        Panels.Clear();
        Panels.AddRange(panels.Keys);
        foreach (string name in new[] { "InputFieldCnfmCode", "InputFieldEmail", "InputFieldPlayerName", "InputFieldAffCode" }) {
            new GameObject(name).AddComponent<InputField>();
        }
        new GameObject("serveResponseMsg").AddComponent<Text>();
        GameObject loadingBar = new GameObject("LoadingBar");
        loadingBar.AddComponent<Image>();
        Loading loading = loadingBar.AddComponent<Loading>();
        loading.LoadingBar = loadingBar.transform;
        // speed is not public, so it is set by reflection; this throws if Loading has no such
        // instance field.
        typeof(Loading).GetField("speed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loading, 100f);
        // With no url, the manager keeps whatever CustomeRegUrl it already holds.
        if (regUrl != null) {
            auth.CustomeRegUrl = regUrl;
        }
        return behaviours;
    }

    // The scene, its active panels, the server's message and the loader's fill.
    public static string State() {
        GameObject message = GameObject.Find("serveResponseMsg");
        GameObject loadingBar = GameObject.Find("LoadingBar");
        // Find only returns active objects, so a hidden message or bar gives null here, which
        // prints as an empty message or fill. Panels are listed in Panels order, not in the order
        // they were shown, and fill uses the invariant culture so it reads 0.5, not 0,5.
        return "scene=" + SceneManager.GetActiveScene().name
            + " panels=" + string.Join(",", Panels.Where(name => GameObject.Find(name) != null))
            + " message=\"" + message?.GetComponent<Text>().text + "\""
            + " fill=" + loadingBar?.GetComponent<Image>().fillAmount.ToString(CultureInfo.InvariantCulture);
    }

    static void Main(string[] args) {
        // The optional first argument is the registration url for the auth manager.
        MonoBehaviour[] managers = Build(args.Length > 0 ? args[0] : null);
        bool quit = false;
        // In the stub, Quit only raises this event, so this flag is what ends the loop.
        Application.quitting += () => quit = true;
        // The first frame runs every Start before any command is read.
        Engine.Frame();
        Console.WriteLine(State());
        string line;
        while (!quit && (line = Console.ReadLine()) != null) {
            // A line splits into at most three words, and the third keeps the rest of the line,
            // spaces and all, so "type InputFieldEmail a b" sets the text "a b".
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            if (words.Length == 0) {
                // A blank line only runs a frame.
            }
            else if (words[0] == "type") {
                // "type" with no third word empties the field; a missing or hidden field name
                // throws.
                GameObject.Find(words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
            }
            else if (words[0] == "key") {
                // The key only counts as down in the frame after this, which the loop below plays.
                Input.Press(Enum.Parse<KeyCode>(words[1]));
            }
            else if (words[0] == "frames") {
                // "frames N" plays N frames instead of one; "frames 0" only prints the state.
                frames = int.Parse(words[1]);
            }
            else {
                // Any other line names a manager type and one of its public methods, as in
                // "KEGeoSAuthManager OpenAuthMenu true". A third word is passed as a bool when it
                // parses as one and as a string otherwise; with no third word the method is called
                // with no arguments.
                MonoBehaviour component = managers.First(m => m.GetType().Name == words[0]);
                MethodInfo method = component.GetType().GetMethod(words[1]);
                object[] arguments = words.Length < 3 ? null : new object[] { bool.TryParse(words[2], out bool clicked) ? clicked : words[2] };
                method.Invoke(component, arguments);
            }
            // Frames stop early once the game quits.
            for (int i = 0; i < frames && !quit; i++) {
                Engine.Frame();
            }
            Console.WriteLine(State());
        }
        if (quit) {
            Console.WriteLine("The game quit.");
        }
    }
}
