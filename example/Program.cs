/*
 * Runs the game as a scripted session. Main opens the saved preferences beside the executable,
 * seeds Random with 1 and loads the Opening scene with one frame. It then hands each input line to
 * Execute until input ends or a quit command, and saves the preferences last. Execute splits a
 * line into words and turns each command into pressed and released controls, frames run through
 * EngineHost, or direct calls on objects found by name in the live hierarchy. Show prints a tree
 * of objects with a summary of each component: Describe picks the summary, PublicValues lists
 * project scripts through reflection, and Format writes the values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The engine's part: loads the Opening scene, runs frames and turns typed commands into the player's keys and
/// mouse and into the calls that Fungus and UI events make. The Debug log and `show` go to standard output.
/// </summary>
public static class Program
{
    public static void Main()
    {
        PlayerPrefs.Open(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json"));
        // A fixed seed makes each run of the same script draw the same random numbers.
        UnityEngine.Random.InitState(1);
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Only piped input is echoed, so a transcript shows each command above its output;
            // typed input is already on screen.
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            if (!Execute(line)) break;
        }
        // Reached when input ends or on quit; Execute catches every exception, so a failing
        // command does not skip this save.
        PlayerPrefs.Save();
    }

    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("Opening");
        // A frame ends by loading any pending scene through its registered builder, so this frame
        // is what puts the requested scene in place before the first command.
        EngineHost.Frame();
    }

    /// <summary>
    /// Each entry is a factory rather than a control because EngineHost.Reset replaces
    /// Keyboard.current; the control is read from the current keyboard at each press.
    /// </summary>
    static readonly Dictionary<string, Func<ButtonControl>> keys = new Dictionary<string, Func<ButtonControl>>
    {
        ["w"] = () => Keyboard.current.wKey, ["a"] = () => Keyboard.current.aKey,
        ["s"] = () => Keyboard.current.sKey, ["d"] = () => Keyboard.current.dKey,
        ["up"] = () => Keyboard.current.upArrowKey, ["down"] = () => Keyboard.current.downArrowKey,
        ["left"] = () => Keyboard.current.leftArrowKey, ["right"] = () => Keyboard.current.rightArrowKey,
        ["shift"] = () => Keyboard.current.leftShiftKey, ["escape"] = () => Keyboard.current.escapeKey,
        ["e"] = () => Keyboard.current.eKey
    };

    // Runs one command; false once it is `quit`.
    public static bool Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines whose first word starts with # are skipped as comments.
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                // "wait 0.5" runs 30 frames of 1/60 second, since EngineHost.Run rounds seconds
                // times 60.
                case "wait": EngineHost.Run(Number(words[1])); break;
                case "press": Hold(Keys(words[1]), 1f / 60f); break;
                case "hold": Hold(Keys(words[1]), Number(words[2])); break;
                case "look":
                    // The delta holds for one frame and is then cleared, so "look 10 0" is a
                    // single mouse movement rather than a drift every frame.
                    Mouse.current.delta.value = new Vector2(Number(words[1]), Number(words[2]));
                    EngineHost.Frame();
                    Mouse.current.delta.value = Vector2.zero;
                    break;
                case "click":
                    // With no coordinates the click lands at the screen centre, which is 960, 540
                    // on a 1920 by 1080 screen.
                    Mouse.current.position.value = words.Length > 2
                        ? new Vector2(Number(words[1]), Number(words[2])) : new Vector2(Screen.width / 2f, Screen.height / 2f);
                    Hold(new[] { Mouse.current.leftButton }, 1f / 60f);
                    break;
                case "send":
                    // The words after the method are rejoined with single spaces and typed by
                    // Argument; with none, null is passed.
                    Find(words[1]).SendMessage(words[2], words.Length > 3 ? Argument(string.Join(" ", words.Skip(3))) : null);
                    break;
                // Active throws for an inactive object, so a hidden button or slider cannot be
                // used.
                case "button": Active(words[1]).GetComponent<Button>().onClick.Invoke(); break;
                case "slider": Active(words[1]).GetComponent<Slider>().value = Number(words[2]); break;
                case "say":
                    // The name is one word and the rest is split on | into separate lines, so "say
                    // Ann Hi|Bye" gives two lines.
                    DialogueManager.Instance.StartDialogue(words[1], string.Join(" ", words.Skip(2)).Split('|'));
                    break;
                case "show": Show(words.Length > 1 ? string.Join(" ", words.Skip(1)) : null); break;
                default:
                    Console.WriteLine("commands: wait S | press KEY[+KEY] | hold KEY[+KEY] S | look DX DY | click [X Y] | send OBJECT METHOD [ARG]"
                        + " | button OBJECT | slider OBJECT V | say NAME LINE|LINE | show [OBJECT] | quit");
                    break;
            }
        }
        catch (Exception e)
        {
            // A missing word, a number that will not parse or an unknown key name throws inside
            // the try, and the session goes on with the next line.
            Console.WriteLine($"cannot run '{line}': {e.Message}");
        }
        return true;
    }

    /// <summary>
    /// The invariant culture keeps "0.5" valid under any system locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// The text is tried as an int, then as a float, then kept as text: "3" gives int 3, "3.5"
    /// gives float 3.5 and "on" stays a string.
    /// </summary>
    static object Argument(string text) =>
        int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i
        : float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : (object)text;

    // Several keys at once are joined with '+', as in shift+w.
    static ButtonControl[] Keys(string names) => names.Split('+').Select(k => keys[k]()).ToArray();

    /// <summary>
    /// All controls go down together and come up together, and at least one frame runs, so "hold w
    /// 0" still gives the press one frame. An unknown key name throws in Keys before anything is
    /// pressed.
    /// </summary>
    static void Hold(ButtonControl[] controls, float seconds)
    {
        foreach (var control in controls) control.Press();
        EngineHost.Run(Math.Max(seconds, 1f / 60f));
        foreach (var control in controls) control.Release();
    }

    /// <summary>
    /// Walks depth first, listing each object before its children and the children in their order.
    /// </summary>
    static IEnumerable<GameObject> All(IEnumerable<GameObject> roots) =>
        roots.SelectMany(g => new[] { g }.Concat(All(Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject))));

    /// <summary>
    /// OrderBy is stable, so active objects come before inactive ones and otherwise keep hierarchy
    /// order; of two objects with one name, an active one wins.
    /// </summary>
    public static GameObject Find(string name) =>
        All(EngineHost.RootObjects).OrderBy(g => !g.activeInHierarchy).FirstOrDefault(g => g.name == name)
        ?? throw new ArgumentException($"no object named {name}");

    static GameObject Active(string name)
    {
        GameObject go = Find(name);
        return go.activeInHierarchy ? go : throw new ArgumentException($"{name} is not active");
    }

    // ---------- show ----------

    static void Show(string name)
    {
        Console.WriteLine($"scene {SceneManager.GetActiveScene().name}  time {Time.time:0.00}  timeScale {Time.timeScale}  "
            + $"cursor {Cursor.lockState}{(Cursor.visible ? "" : " hidden")}");
        // With a name, only that object's subtree is printed; an unknown name throws from Find.
        foreach (var go in name == null ? EngineHost.RootObjects.ToArray() : new[] { Find(name) }) Print(go, "");
    }

    static void Print(GameObject go, string indent)
    {
        // UI objects show no position, except TextMeshPro 3D text, which sits in the world despite
        // having a RectTransform.
        string place = go.transform is RectTransform && go.GetComponent<TextMeshPro>() == null ? "" : $"  pos {go.transform.position}  rot {go.transform.eulerAngles}";
        Console.WriteLine($"{indent}{go.name}{(go.activeSelf ? "" : " (inactive)")}{place}");
        // The Transform is left out because its position and rotation are already on the object's
        // own line.
        foreach (var c in go.GetComponents<Component>().Where(c => !(c is Transform)))
            Console.WriteLine($"{indent}  - {c.GetType().Name}{(c is Behaviour b && !b.enabled ? " (disabled)" : "")} {Describe(c)}".TrimEnd());
        for (int i = 0; i < go.transform.childCount; i++) Print(go.transform.GetChild(i).gameObject, indent + "    ");
    }

    static string Describe(Component c)
    {
        // The first matching case wins, so text and RawImage come before Graphic, and
        // SkinnedMeshRenderer before Renderer; moving a base type up would hide its subtypes'
        // detail.
        switch (c)
        {
            case TMP_Text t: return $"\"{t.text}\" color {t.color}";
            case RawImage r: return $"texture {r.texture?.name ?? "none"} color {r.color}";
            case Graphic g: return $"color {g.color}";
            case CanvasGroup g: return $"alpha {g.alpha:0.00}";
            case Canvas cv: return $"order {cv.sortingOrder}";
            case SkinnedMeshRenderer s:
                // One weight per blend shape, printed like "0 100 37.5".
                return "weights " + string.Join(" ", Enumerable.Range(0, s.sharedMesh.blendShapeCount).Select(i => s.GetBlendShapeWeight(i).ToString("0.#", CultureInfo.InvariantCulture)));
            case Renderer r: return $"material {Format(r.material)}";
            case AudioSource a: return $"clip {a.clip?.name ?? "none"} {(a.isPlaying ? "playing" : "stopped")} time {a.time:0.00} volume {a.volume:0.00}";
            case VideoPlayer v: return $"clip {v.clip?.name ?? "none"} prepared {v.isPrepared} playing {v.isPlaying} time {v.time:0.00}";
            case Slider s: return $"value {s.value:0.00}";
            case Animator an: return $"trigger {an.lastTrigger} state {an.stateName}";
            case Collider col: return col.isTrigger ? "trigger" : "";
            case Flowchart f: return f.HasExecutingBlocks() ? "executing" : "idle";
            // Only scripts from the game's own assembly, the one holding GameProgress, get their
            // public values listed.
            case MonoBehaviour m when m.GetType().Assembly == typeof(GameProgress).Assembly: return PublicValues(m);
            default: return "";
        }
    }

    // A project script's own public fields and properties, as its inspector would list them.
    static string PublicValues(object script)
    {
        // DeclaredOnly keeps out members inherited from MonoBehaviour and other base classes.
        const BindingFlags own = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
        var t = script.GetType();
        // Collections are dropped, except strings, which are IEnumerable too; a List field such as
        // hints is left out.
        return string.Join(" ", t.GetFields(own).Select(f => (f.Name, f.GetValue(script)))
            .Concat(t.GetProperties(own).Select(p => (p.Name, p.GetValue(script))))
            .Where(v => !(v.Item2 is IEnumerable) || v.Item2 is string)
            .Select(v => $"{v.Name}={Format(v.Item2)}"));
    }

    /// <summary>
    /// Cases are tried in order, so the mixer and material cases must stay above the general
    /// UnityEngine.Object case. Floats print with up to two decimals: 1.234 as 1.23 and 2 as 2.
    /// </summary>
    static string Format(object value) => value switch
    {
        null => "null",
        float f => f.ToString("0.##", CultureInfo.InvariantCulture),
        AudioMixer m => $"{m.name}{{{string.Join(", ", m.parameters.Select(p => $"{p.Key}={Format(p.Value)}"))}}}",
        Material m => $"{m.name}{{{string.Join(", ", m.colors.Select(p => $"{p.Key}={p.Value}"))}}}",
        UnityEngine.Object o => o == null ? "null" : o.name,
        _ => value.ToString()
    };
}
