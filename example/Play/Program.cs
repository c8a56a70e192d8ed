// The console host: starts the first scene, runs frames and reads one command a line from
// standard input, printing what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using SYSALIN;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    public static class Program
    {
        /// <summary>
        /// Scans Engine.SceneObjects from the end, so among active objects with exactly this name,
        /// the last one in that list that carries a T wins; null when none does.
        /// </summary>
        static T Newest<T>(string name) where T : Component =>
            Engine.SceneObjects.Reverse().Where(g => g.name == name && g.activeInHierarchy)
                .Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// Rejoins the words from index from onward with single spaces; an index at or past the end
        /// gives an empty string.
        /// </summary>
        static string Rest(string[] words, int from) => string.Join(" ", words.Skip(from));

        /// <summary>Runs one command; returns what it prints, or null for "quit".</summary>
        public static string Run(string line)
        {
            // Splitting with RemoveEmptyEntries drops runs of spaces, so "click  btn  ok" yields
            // arg "btn ok", and a blank line returns "" before any lookup.
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            string arg = Rest(w, 1);
            switch (w[0])
            {
                case "click":
                    var button = Newest<Button>(arg);
                    if (button == null) return "no button " + arg;
                    button.OnPointerClick(new PointerEventData(EventSystem.current));
                    // One frame is run after the click so its effects are stepped before the next
                    // command is read.
                    Engine.Frame();
                    return "";
                case "type":
                    var field = Newest<InputField>(w[1]);
                    if (field == null) return "no input field " + w[1];
                    // Typing sets the text directly and runs no frame; the words after the field
                    // name are rejoined with single spaces.
                    field.text = Rest(w, 2);
                    return "";
                case "pick":
                    var dropdown = Newest<Dropdown>(w[1]);
                    if (dropdown == null) return "no dropdown " + w[1];
                    if (w.Length < 3 || !int.TryParse(w[2], out int index)) return "not a number: " + Rest(w, 2);
                    // The index is stored as given, with no frame and no range check here.
                    dropdown.value = index;
                    return "";
                case "hold":
                    // With three or more words and a last word that parses as a float, that word
                    // is the value and the name is the argument minus it and its space: "hold left
                    // arrow 0.5" gives Rest "left arrow 0.5", cut by 3+1 characters to "left
                    // arrow", held at 0.5. "hold 5" has only two words, so it holds a key named
                    // "5".
                    if (w.Length > 2 && float.TryParse(w[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                        Input.Hold(Rest(w, 1)[..^(w[^1].Length + 1)], value);
                    else
                        Input.Hold(arg);
                    return "";
                case "release":
                    Input.Release(arg);
                    return "";
                case "key":
                    Input.Press(arg);
                    Engine.Frame();
                    Engine.Frame();
                    return "";
                case "wait":
                    // The invariant culture makes "0.5" parse the same under every machine locale.
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                        return "not a number: " + arg;
                    Engine.Run(seconds);
                    return "";
                case "show":
                    return Show();
                case "quit":
                    // Null is the only quit signal Main acts on; every other path gives a string,
                    // "" when there is nothing to print.
                    return null;
                default:
                    return "unknown command: " + w[0];
            }
        }

        /// <summary>The scene, active texts and labels, the buttons and input fields that can be clicked or typed in
        /// now (the selected one marked), the camera, each active tank's position and health.</summary>
        public static string Show()
        {
            var s = new StringBuilder();
            s.AppendLine($"scene: {Engine.ActiveScene}  time: {Time.time:F2}");
            // Every Text component on an active object is printed, and empty texts are skipped.
            foreach (var t in Engine.SceneObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Text>()))
                if (t.text.Length > 0) s.AppendLine($"text {t.name}: {t.text}");
            foreach (string label in GUI.labels) s.AppendLine("label: " + label);
            var selected = EventSystem.current?.currentSelectedGameObject;
            // Only Buttons and InputFields that are interactable are listed, with the selected one
            // in brackets, e.g. "buttons: btn_play [btn_quit]".
            var reachable = Selectable.allSelectables.Where(c => (c is Button || c is InputField) && c.IsInteractable())
                .Select(c => c.gameObject == selected ? $"[{c.name}]" : c.name).ToList();
            if (reachable.Count > 0) s.AppendLine("buttons: " + string.Join(" ", reachable));
            var cam = Camera.main;
            if (cam != null) s.AppendLine($"camera: {cam.transform.position} {cam.transform.eulerAngles}");
            foreach (var g in Engine.SceneObjects.Where(g => g.activeInHierarchy && g.tag == "tank"))
            {
                var tank = g.GetComponent<Tank>();
                // "(you)" marks the tank whose player flag is set.
                s.AppendLine($"tank{(tank.player ? " (you)" : "")}: {g.transform.position} health {tank.health}");
            }
            return s.ToString();
        }

        public static void Main()
        {
            // Scenes must be registered before "start" is loaded, and one frame runs before the
            // first command is read.
            Scenes.Register();
            Engine.LoadScene("start");
            Engine.Frame();
            string line;
            // The loop stops at end of input, on "quit", or once Engine.QuitRequested is set,
            // which is checked before each read.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                string output = Run(line);
                if (output == null) break;
                // A newline is added only to non-empty output that lacks one, so empty output
                // prints nothing.
                Console.Write(output.Length > 0 && !output.EndsWith("\n") ? output + "\n" : output);
            }
        }
    }
}
