// The host's part: builds and starts the scene, then plays it from commands read one a line from standard input,
// and shows the screen as text.
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

const string usage = "usage: wait S | key Escape|P|Pause | axis Horizontal|Vertical|Mouse X|Mouse Y|Fire1 V | "
    + "click play|settings|back|quit|panel1|panel2|panel3 | slider sensitivity V | toggle invertx|inverty on|off | show | quit";
string[] axes = { "Horizontal", "Vertical", "Mouse X", "Mouse Y", "Fire1" };
var scene = GameScene.Build();
string line;
while (!Application.quitRequested && (line = System.Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    string last = words.LastOrDefault();
    bool known = words.Length switch
    {
        2 when words[0] == "wait" && float.TryParse(last, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0 => Run(() => Engine.Run(seconds)),
        2 when words[0] == "key" && System.Enum.TryParse(last, out KeyCode key) && System.Enum.IsDefined(key) => Run(() => { Input.PressKey(key); Engine.Frame(); }),
        2 when words[0] == "click" && scene.controls.ContainsKey(last) && !new[] { "sensitivity", "invertx", "inverty" }.Contains(last) => Use(last, 0),
        3 when words[0] == "slider" && words[1] == "sensitivity" && float.TryParse(last, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) => Use(words[1], value),
        3 when words[0] == "toggle" && (words[1] == "invertx" || words[1] == "inverty") && (last == "on" || last == "off") => Use(words[1], last == "on" ? 1 : 0),
        > 2 when words[0] == "axis" && axes.Contains(string.Join(' ', words[1..^1])) && float.TryParse(last, NumberStyles.Float, CultureInfo.InvariantCulture, out float held)
            => Run(() => Input.SetAxis(string.Join(' ', words[1..^1]), held)),
        1 when words[0] == "show" => Run(Show),
        0 => true,
        _ => false,
    };
    if (!known)
    {
        System.Console.WriteLine(usage);
    }
}

static bool Run(System.Action action)
{
    action();
    return true;
}

bool Use(string control, float value)
{
    if (!scene.Use(control, value))
    {
        System.Console.WriteLine($"{control} is not on screen");
    }
    return true;
}

void Show()
{
    System.Console.WriteLine("---- screen ----");
    foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>())
    {
        System.Console.WriteLine($"{text.name}: {text.text}");
    }
    var shown = new[] { ("main menu", scene.mainMenu), ("settings", scene.settingsMenu), ("overlay", scene.overlay), ("upgrade panels", scene.panels[0].gameObject) };
    System.Console.WriteLine("showing: " + string.Join(", ", shown.Where(s => s.Item2.activeInHierarchy).Select(s => s.Item1)));
    System.Console.WriteLine($"cursor: {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}; time scale: {Time.timeScale}");
    System.Console.WriteLine($"combo bar: {Fill(scene.game.comboBar)}; combo time bar: {Fill(scene.game.comboBarTime)}");
    var spheres = Object.FindObjectsOfType<SphereScript>().GroupBy(s => s.type).Select(g => $"{g.Key} {g.Count()}");
    System.Console.WriteLine($"spheres: {string.Join(", ", spheres)}; bullets: {Object.FindObjectsOfType<BulletScript>().Length}; "
        + $"carriers: {Object.FindObjectsOfType<CollectionSphere>().Length}");
    System.Console.WriteLine($"player at {scene.player.transform.position}, facing {scene.player.transform.forward}");
}

static string Fill(ValueBar bar) =>
    bar.gameObject.activeInHierarchy ? $"{100 * (1 + bar.Filler.offsetMax.x / (bar.MaxRect - bar.MinRect)):F0}%" : "hidden";
