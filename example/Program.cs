// The host: it does Unity's part for the scripts in src/. It builds each scene's and prefab's
// objects, runs the frame loop and takes typed commands, one a line, for what a user does on the
// screen. After each command it runs one frame, and one more when the command loaded a scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;

public static class Program
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
    /// <summary>
    /// Set once the sceneLoaded handler is attached, so calling Run again does not attach a second
    /// one and build every scene twice.
    /// </summary>
    private static bool subscribed;

    public static void Main()
    {
        Run();
    }

    /// <summary>Starts the program on the scene "preloader" and carries out the commands read
    /// from standard input until "quit", the end of input or Application.Quit.</summary>
    public static void Run()
    {
        // Clears what an earlier run may have left; the lines after this also reset the cursor,
        // the event system, the enabled input actions and the file picker permission, so each run
        // starts the same way.
        Engine.Reset();
        Cursor.current = null;
        EventSystem.current = null;
        InputAction.enabledActions.Clear();
        NativeFilePicker.permission = NativeFilePicker.Permission.ShouldAsk;
        if (!subscribed)
        {
            // Each loaded scene, the first one included, gets its objects from Scenes.Build,
            // chosen by the scene's name.
            SceneManager.sceneLoaded += (scene, mode) => Scenes.Build(scene.name);
            subscribed = true;
        }
        Engine.building = true;
        Scenes.RegisterPrefabs();
        Engine.building = false;
        // Only marks the scene pending; the first frame loads it and the second runs its Starts,
        // the same two frames a loading command gets below.
        Engine.LoadScene("preloader");
        Engine.Frame();
        Engine.Frame();
        string line;
        // Runs until a line reads quit, input ends, or a script calls Application.Quit, which sets
        // quitRequested.
        while (!Engine.quitRequested && (line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "quit")
            {
                break;
            }
            // Blank lines and lines starting with # are skipped without an echo or a frame, so
            // command scripts can hold comments.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                Execute(line);
            }
            catch (Exception ex)
            {
                // Reflection wraps what a called method throws in a TargetInvocationException, so
                // the inner message is printed instead. A failing command does not end the run,
                // and its frame still runs.
                Console.WriteLine("Error: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            }
            // Read before the frame, which is the one that takes up the pending scene.
            bool loading = Engine.pendingScene != null;
            Engine.Frame();
            if (loading)
            {
                // The scene loads at the end of that frame; the next one runs its Starts, as Unity
                // does before a user can act on it.
                Engine.Frame();
            }
        }
    }

    private static void Execute(string line)
    {
        // At most three words: the command, its target, and the rest with its spaces kept, so "set
        // LyricsEditor.lyricsInputField.text two words" gives the value "two words". With no
        // target, target is null and a command that needs one ends in an error line.
        string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        string command = words[0];
        string target = words.Length > 1 ? words[1] : null;
        string rest = words.Length > 2 ? words[2] : "";
        switch (command)
        {
            case "load":
                // Only records the scene; Run sees it pending and gives the command two frames.
                SceneManager.LoadScene(target);
                break;
            case "click":
                Click(ToGameObject(Resolve(target)));
                break;
            case "set":
                Set(target, rest);
                break;
            case "call":
                Call(target, rest);
                break;
            case "key":
                InputAction.Perform(target);
                break;
            case "drag":
                // Form: drag <element> <list> <index>; the list is the ReorderableList on the
                // resolved object or one of its parents.
                string[] listAndIndex = rest.Split(' ');
                ReorderableList list = ToGameObject(Resolve(listAndIndex[0])).GetComponentInParent<ReorderableList>();
                list.Drop(ToGameObject(Resolve(target)), int.Parse(listAndIndex[1]));
                break;
            case "point":
                GameObject pointed = ToGameObject(Resolve(target));
                // Calls the enter or exit handler of each live component of the object; any word
                // other than enter or exit does nothing.
                foreach (Component c in pointed.GetComponents())
                {
                    if (rest == "enter" && c is IPointerEnterHandler enter)
                    {
                        enter.OnPointerEnter(new PointerEventData(EventSystem.current));
                    }
                    else if (rest == "exit" && c is IPointerExitHandler exit)
                    {
                        exit.OnPointerExit(new PointerEventData(EventSystem.current));
                    }
                }
                break;
            case "wait":
                // Seconds at 30 frames a second, minus the frame Run adds after every command:
                // "wait 1" runs 29 frames here and 30 in all; "wait 0.01" gives ceil(0.3) - 1 = 0,
                // so only Run's frame. The loop stops early once a script asks to quit.
                int frames = (int)Math.Ceiling(float.Parse(target, CultureInfo.InvariantCulture) * 30) - 1;
                for (int i = 0; i < frames && !Engine.quitRequested; i++)
                {
                    Engine.Frame();
                }
                break;
            case "show":
                Show(target == null ? null : ToGameObject(Resolve(target)));
                break;
            default:
                Console.WriteLine("Error: unknown command " + command);
                break;
        }
    }

    /// <summary>
    /// Live components only, copied to a list so a handler may add or destroy components while a
    /// caller iterates.
    /// </summary>
    private static IEnumerable<Component> GetComponents(this GameObject go)
    {
        return go.components.Where(c => !c.destroyed).ToList();
    }

    private static void Click(GameObject go)
    {
        PointerEventData data = new PointerEventData(EventSystem.current);
        // Pointer-down handlers run before the click check, so they still run on an object that
        // has no click handler and then throws.
        foreach (IPointerDownHandler handler in go.GetComponents().OfType<IPointerDownHandler>())
        {
            handler.OnPointerDown(data);
        }
        IPointerClickHandler clickable = go.GetComponent<IPointerClickHandler>();
        if (clickable == null)
        {
            throw new ArgumentException(go.name + " is neither a button nor a toggle");
        }
        // An inactive object is still clicked; the warning only notes that a user could not have
        // reached it.
        if (!go.activeInHierarchy)
        {
            Console.WriteLine("Warning: " + go.name + " is not shown");
        }
        clickable.OnPointerClick(data);
    }

    private static GameObject ToGameObject(object value)
    {
        // Accepts an object or any of its components, so "click Toggle#2" clicks the object that
        // holds the second Toggle.
        return value as GameObject ?? (value as Component)?.gameObject ?? throw new ArgumentException("not an object in the scene");
    }

    /// <summary>A target: Type[#n] (the n-th component of that type in the scene, inactive ones
    /// included, or else the n-th object of that name), then fields or properties of any access.</summary>
    private static object Resolve(string target)
    {
        // "PlaylistManager.popup.alpha" splits into the head PlaylistManager, with n = 1, and the
        // members popup and alpha; the #n index counts from 1.
        string[] parts = target.Split('.');
        string[] head = parts[0].Split('#');
        int n = head.Length > 1 ? int.Parse(head[1]) : 1;
        List<Object> found = Engine.SceneComponents(true).Where(c => IsOfType(c.GetType(), head[0])).Cast<Object>().ToList();
        if (found.Count == 0)
        {
            // Objects are searched by name only when no component's type matches the head, so a
            // name that is also the type name of a scene component reaches the component, not the
            // object.
            found = Engine.roots.ToList().SelectMany(r => Engine.Walk(r, true)).Where(g => g.name == head[0]).Cast<Object>().ToList();
        }
        if (found.Count < n)
        {
            throw new ArgumentException("no " + parts[0] + " in the scene");
        }
        object current = found[n - 1];
        foreach (string member in parts.Skip(1))
        {
            current = Member(current, member).get();
        }
        return current;
    }

    /// <summary>
    /// Compares simple names only, namespace ignored, over the type, its base types and its
    /// interfaces, so a base class name matches each of its subclasses.
    /// </summary>
    private static bool IsOfType(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            if (t.Name == name)
            {
                return true;
            }
        }
        return type.GetInterfaces().Any(i => i.Name == name);
    }

    /// <summary>
    /// Searches the runtime type first and then each base type, field before property at each
    /// level, so the member declared nearest the runtime type wins. On a GameObject, a name that is
    /// no member falls back to its first live component of that type name, as in
    /// "LyricsFinder.loadingGif.GIFAnimator".
    /// </summary>
    private static (Func<object> get, Action<object> set, Type type) Member(object owner, string name)
    {
        FieldInfo field = null;
        PropertyInfo property = null;
        for (Type t = owner.GetType(); t != null && field == null && property == null; t = t.BaseType)
        {
            field = t.GetField(name, Members | BindingFlags.DeclaredOnly);
            property = field == null ? t.GetProperty(name, Members | BindingFlags.DeclaredOnly) : null;
        }
        if (field != null)
        {
            return (() => field.GetValue(owner), v => field.SetValue(owner, v), field.FieldType);
        }
        if (property != null)
        {
            return (() => property.GetValue(owner), v => property.SetValue(owner, v), property.PropertyType);
        }
        if (owner is GameObject go)
        {
            Component component = go.GetComponents().FirstOrDefault(c => IsOfType(c.GetType(), name));
            if (component != null)
            {
                // The setter does nothing: a component reached this way can be read through but
                // not replaced.
                return (() => component, v => { }, component.GetType());
            }
        }
        throw new ArgumentException(owner.GetType().Name + " has no member " + name);
    }

    /// <summary>
    /// The text is trimmed, then one pair of outer quotes is removed, so a value in quotes keeps
    /// its inner spaces, two quotes alone give an empty string, and a lone quote stays as it is.
    /// </summary>
    private static object Convert(string text, Type type)
    {
        text = text.Trim();
        if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\""))
        {
            text = text.Substring(1, text.Length - 2);
        }
        if (type == typeof(string))
        {
            // A written backslash followed by n becomes a line break, the form Quote prints it in.
            return text.Replace("\\n", "\n");
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        // Numbers and booleans parse in the invariant culture, so 0.5 means a half on any machine;
        // text that does not fit the type throws and Run reports it.
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits at the last dot: "Player.fontSizeSlider.value 42" resolves Player.fontSizeSlider and
    /// sets its value to 42, converted to the member's type.
    /// </summary>
    private static void Set(string target, string value)
    {
        int dot = target.LastIndexOf('.');
        object owner = Resolve(target.Substring(0, dot));
        var member = Member(owner, target.Substring(dot + 1));
        member.set(Convert(value, member.type));
        // Setting an input field's text also raises onEndEdit with the new text, as a user
        // finishing an edit would; other members raise nothing.
        if (owner is TMP_InputField input && target.EndsWith(".text"))
        {
            input.onEndEdit.Invoke(input.text);
        }
    }

    private static void Call(string target, string args)
    {
        int dot = target.LastIndexOf('.');
        object owner = Resolve(target.Substring(0, dot));
        string name = target.Substring(dot + 1);
        // Public instance methods of that name only. With no arguments, a method without
        // parameters is taken; with arguments, one with a single parameter or one per word,
        // whichever GetMethods lists first.
        MethodInfo[] methods = owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == name).ToArray();
        string[] words = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == Math.Min(words.Length, 1) || m.GetParameters().Length == words.Length)
            ?? throw new ArgumentException(owner.GetType().Name + " has no public method " + name + " for these arguments");
        ParameterInfo[] parameters = method.GetParameters();
        // A single parameter gets the whole argument text, spaces kept; with more, each parameter
        // gets one word in turn.
        object[] values = parameters.Length == 1
            ? new[] { Convert(args, parameters[0].ParameterType) }
            : parameters.Select((p, i) => Convert(words[i], p.ParameterType)).ToArray();
        object result = method.Invoke(owner, values);
        // Non-void results are printed after "= "; a null result prints as "= " alone.
        if (method.ReturnType != typeof(void))
        {
            Console.WriteLine("= " + result);
        }
    }

    private static void Show(GameObject root)
    {
        Console.WriteLine("Scene " + SceneManager.GetActiveScene().name);
        foreach (GameObject go in root == null ? Engine.roots.ToList() : new List<GameObject> { root })
        {
            Show(go, 1);
        }
    }

    private static void Show(GameObject go, int depth)
    {
        // One line per object: its name, (inactive) when switched off itself, then what its
        // components show. Values at their defaults are left out, such as white text at size 36
        // without a font.
        List<string> parts = new List<string> { go.name };
        if (!go.activeSelf)
        {
            parts.Add("(inactive)");
        }
        foreach (Component c in go.GetComponents())
        {
            switch (c)
            {
                case TMP_InputField input:
                    parts.Add("input=" + Quote(input.text));
                    break;
                case TMP_Text text:
                    parts.Add("text=" + Quote(text.text) + (text.color.r == 1 && text.color.g == 1 && text.color.b == 1 ? "" : " " + text.color)
                        + (text.font == null ? "" : " font=" + text.font.name) + (text.fontSize == 36 ? "" : " size=" + text.fontSize));
                    break;
                case Text text:
                    parts.Add("text=" + Quote(text.text));
                    break;
                case Toggle toggle:
                    parts.Add("isOn=" + toggle.isOn);
                    break;
                case Slider slider:
                    parts.Add("value=" + slider.value.ToString(CultureInfo.InvariantCulture));
                    break;
                case TMP_Dropdown dropdown:
                    parts.Add("value=" + dropdown.value);
                    break;
                // The sum falls below 3 when any colour channel is under 1, so a gray image, 0.5 ×
                // 3 = 1.5, is listed while a white one is left out unless partly filled; alpha is
                // not checked.
                case Image image when image.color.r + image.color.g + image.color.b < 3 || image.fillAmount != 1:
                    parts.Add("image " + image.color + (image.fillAmount != 1 ? " fill=" + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) : ""));
                    break;
                case RawImage raw when raw.texture != null:
                    parts.Add($"texture {raw.texture.width}x{raw.texture.height}");
                    break;
                case CanvasGroup group:
                    parts.Add("alpha=" + group.alpha);
                    break;
                case AudioSource audio when audio.clip != null:
                    parts.Add($"audio {audio.clip.length:0.00}s at {audio.time:0.00}s" + (audio.isPlaying ? " playing" : ""));
                    break;
                case Button button when !button.interactable:
                    parts.Add("(not interactable)");
                    break;
            }
        }
        Console.WriteLine(new string(' ', depth * 2) + string.Join(" ", parts));
        // Children follow in transform order, indented two spaces deeper than their parent; roots
        // sit at depth 1.
        foreach (Transform child in go.transform)
        {
            Show(child.gameObject, depth + 1);
        }
    }

    /// <summary>
    /// Line breaks are written as \n so each object stays on one line, and text past 160 characters
    /// is cut and ends in an ellipsis.
    /// </summary>
    private static string Quote(string text)
    {
        text = text.Replace("\n", "\\n");
        return "\"" + (text.Length > 160 ? text.Substring(0, 160) + "…" : text) + "\"";
    }
}
