// The host's frame loop and command runner, shared by the player and the tests: frames run in real
// time; commands act on the scene's widgets as a user would (press, type, submit, drag, choose) and
// `show` prints the visible UI.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

public sealed class Host
{
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly int frameMillis;
    double lastFrame;
    TMP_InputField focused;
    GameObject pointed;

    public Host(VBookScene scene, int frameMillis = 16)
    {
        Scene = scene;
        this.frameMillis = frameMillis;
    }

    public VBookScene Scene { get; }
    public bool HasQuit { get; private set; }
    double Now => clock.Elapsed.TotalSeconds;

    /// <summary>Runs the first frame (Start) and gives the application the focus.</summary>
    public void Start()
    {
        Frame();
        Engine.Broadcast("OnApplicationFocus", true);
    }

    public void Frame()
    {
        var now = Now;
        Engine.Frame((float)Math.Max(0.001, now - lastFrame));
        lastFrame = now;
        if (Engine.QuitRequested && !HasQuit) Quit();
        Thread.Sleep(frameMillis);
    }

    public void Run(double seconds)
    {
        var end = Now + seconds;
        do Frame(); while (Now < end && !HasQuit);
    }

    public bool RunUntil(Func<bool> condition, double timeoutSeconds = 10)
    {
        var end = Now + timeoutSeconds;
        while (!condition())
        {
            if (Now > end || HasQuit) return false;
            Frame();
        }
        return true;
    }

    /// <summary>Sends OnApplicationQuit, then lets the quit handlers' work finish.</summary>
    public void Quit()
    {
        if (HasQuit) return;
        HasQuit = true;
        Engine.Broadcast("OnApplicationQuit");
        var end = Now + 2;
        for (int idle = 0; idle < 10 && Now < end;)
        {
            Engine.Frame((float)(Now - lastFrame));
            lastFrame = Now;
            idle = Engine.Context.IsIdle ? idle + 1 : 0;
            Thread.Sleep(frameMillis);
        }
    }

    public string Execute(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        var rest = parts.Length > 1 ? parts[1].Trim() : "";
        var args = rest.Split(' ', 2);
        var arg2 = args.Length > 1 ? args[1] : "";
        switch (parts[0].ToLowerInvariant())
        {
            case "": return "";
            case "click": return Click(rest);
            case "type": return Type(args[0], arg2);
            case "submit": return Submit(rest);
            case "toggle": return Widget<Toggle>(rest, t => { t.isOn = !t.isOn; return $"{rest} is {(t.isOn ? "on" : "off")}"; });
            case "slide": return Widget<Slider>(args[0], s => Slide(s, float.Parse(arg2, CultureInfo.InvariantCulture)));
            case "select": return Widget<TMP_Dropdown>(args[0], d => Choose(d, arg2));
            case "wait":
                Run(double.Parse(rest, CultureInfo.InvariantCulture));
                return "";
            case "show": return Show(rest);
            case "point": return Point(rest);
            case "stick": return Stick(args[0], arg2);
            case "offline":
                Application.offline = rest == "on";
                return "offline " + (Application.offline ? "on" : "off");
            case "quit":
                Quit();
                return "";
            default: return "unknown command: " + parts[0] + " (click, type, submit, toggle, slide, select, wait, show, point, stick, offline, quit)";
        }
    }

    string Widget<T>(string name, Func<T, string> act) where T : Selectable
    {
        var go = Scene.Find(name, true);
        var widget = go == null ? null : go.GetComponent<T>();
        if (widget == null) return $"no visible {typeof(T).Name} named {name}";
        if (!widget.IsInteractable() || Blocked(go)) return $"{name} is not interactable";
        Focus(null);
        return act(widget);
    }

    static bool Blocked(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && !group.blocksRaycasts) return true;
        }
        return false;
    }

    string Click(string name) => Scene.Find(name, true)?.GetComponent<Toggle>() != null
        ? Execute("toggle " + name)
        : Widget<Button>(name, b =>
        {
            b.onClick.Invoke();
            return "clicked " + name;
        });

    void Focus(TMP_InputField field)
    {
        if (focused == field) return;
        if (focused != null) focused.DeactivateInputField();
        focused = field;
        if (field != null) field.ActivateInputField();
    }

    string Type(string name, string text)
    {
        var go = Scene.Find(name, true);
        var field = go == null ? null : go.GetComponent<TMP_InputField>();
        if (field == null) return $"no visible input field named {name}";
        if (!field.IsInteractable() || Blocked(go)) return $"{name} is not interactable";
        Focus(field);
        field.text = text;
        return "";
    }

    string Submit(string name)
    {
        var field = Scene.Find(name, true)?.GetComponent<TMP_InputField>();
        if (field == null) return $"no visible input field named {name}";
        Focus(field);
        field.onSubmit.Invoke(field.text);
        Focus(null);
        return "submitted " + name;
    }

    static string Slide(Slider slider, float value)
    {
        var trigger = slider.GetComponent<EventTrigger>();
        var data = new BaseEventData();
        trigger?.OnPointerDown(data);
        trigger?.OnBeginDrag(data);
        slider.value = value;
        trigger?.OnEndDrag(data);
        trigger?.OnPointerUp(data);
        return $"{slider.name} set to {slider.value.ToString(CultureInfo.InvariantCulture)}";
    }

    /// <summary>Moves the pointer onto an object (none when no name is given): the one left gets pointer exit, the new one pointer enter.</summary>
    string Point(string name)
    {
        var go = name == "" ? null : Scene.Find(name, true);
        if (name != "" && go == null) return "no visible object named " + name;
        if (go != null && Blocked(go)) return name + " is not interactable";
        var data = new BaseEventData();
        if (pointed != null) pointed.GetComponent<EventTrigger>()?.OnPointerExit(data);
        pointed = go;
        if (go != null) go.GetComponent<EventTrigger>()?.OnPointerEnter(data);
        return go == null ? "pointing at nothing" : "pointing at " + name;
    }

    /// <summary>Holds a controller's thumbstick at a value until the next stick command for that hand; answers with the rig's yaw and the camera's pitch.</summary>
    string Stick(string hand, string values)
    {
        var xy = values.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (hand != "left" && hand != "right" || xy.Length != 2) return "usage: stick left|right X Y";
        var rig = Scene.Find("XR Origin", true);
        if (rig == null) return "no controllers: the XR rig runs on --platform vr";
        var value = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
        var prefix = hand == "left" ? "Left Hand" : "Right Hand";
        foreach (var provider in rig.GetComponentsInChildren<LocomotionProvider>(true))
            foreach (var field in provider.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.GetValue(provider) is XRInputValueReader<Vector2> reader && reader.name.StartsWith(prefix)) reader.manualValue = value;
        float signed(float angle) => (angle + 180) % 360 - 180;
        return string.Format(CultureInfo.InvariantCulture, "{0} stick at ({1}, {2}); rig yaw {3:0.#}, camera pitch {4:0.#}", hand, value.x, value.y,
            signed(rig.transform.rotation.eulerAngles.y), signed(rig.GetComponentInChildren<Camera>().transform.rotation.eulerAngles.x));
    }

    static string Choose(TMP_Dropdown dropdown, string option)
    {
        int index = dropdown.options.FindIndex(o => string.Equals(o.text, option, StringComparison.OrdinalIgnoreCase));
        if (index < 0) return $"no option {option} (options: {string.Join(", ", dropdown.options.Select(o => o.text))})";
        dropdown.value = index;
        return $"{dropdown.name} set to {option}";
    }

    // show

    public string Show(string name = "")
    {
        var sb = new StringBuilder();
        if (name == "")
        {
            foreach (var root in Engine.RootObjects)
                if (root != Scene.Prefabs) Print(root, 0, sb);
        }
        else
        {
            var go = Scene.Find(name, true) ?? Scene.Find(name);
            if (go == null) return "no object named " + name;
            if (!go.activeInHierarchy) return name + " is hidden";
            Print(go, 0, sb);
            if (sb.Length == 0) return name + " is shown (nothing to print)";
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>The name a command reaches the widget by: a prefab copy answers to the prefab's name, "#n" tells apart the same names.</summary>
    string NameOf(GameObject go)
    {
        var name = go.name.EndsWith("(Clone)") ? go.name.Substring(0, go.name.Length - 7) : go.name;
        if (!IsWidget(go) || Scene.Find(name + "#2", true) == null) return name;
        for (int n = 1; ; n++)
            if (Scene.Find(name + "#" + n, true) == go) return name + "#" + n;
    }

    static bool IsWidget(GameObject go) =>
        go.GetComponent<Button>() != null || go.GetComponent<Toggle>() != null || go.GetComponent<Slider>() != null
        || go.GetComponent<TMP_InputField>() != null || go.GetComponent<TMP_Dropdown>() != null;

    /// <summary>A text as it reads on screen: rich-text tags dropped, lines joined.</summary>
    static string Plain(string text) =>
        string.Join(" / ", Regex.Replace(text, "<[^>]+>", "").Split('\n').Select(l => l.Trim()).Where(l => l != ""));

    static string Texts(GameObject go) => string.Join(" | ", go.GetComponentsInChildren<TMP_Text>()
        .Select(t => Plain(t.text)).Where(t => t != ""));

    /// <summary>What a widget or a text shows, after its name; null when there is nothing to show.</summary>
    static string Content(GameObject go)
    {
        string state(Selectable s) => s.IsInteractable() && !Blocked(go) ? "" : " [x]";
        if (go.GetComponent<TMP_InputField>() is TMP_InputField f)
            return $": [{(f.contentType == TMP_InputField.ContentType.Password ? new string('*', f.text.Length) : f.text)}]{state(f)}";
        if (go.GetComponent<Toggle>() is Toggle t) return $": [{(t.isOn ? "v" : " ")}] {Texts(go)}{state(t)}";
        if (go.GetComponent<Slider>() is Slider s)
            return string.Format(CultureInfo.InvariantCulture, ": {0:0.##} ({1:0.##}..{2:0.##}){3}", s.value, s.minValue, s.maxValue, state(s));
        if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d)
            return $": <{(d.options.Count > 0 ? d.options[d.value].text : "")}> (options: {string.Join(", ", d.options.Select(o => o.text))}){state(d)}";
        if (go.GetComponent<Button>() is Button b)
        {
            var texts = Texts(go);
            if (texts == "" && go.GetComponent<Image>() is Image image && image.color != Color.white) texts = "#" + ColorUtility.ToHtmlStringRGB(image.color);
            return $" (button){(texts == "" ? "" : ": " + texts)}{state(b)}{Outlined(go)}";
        }
        if (go.GetComponent<TMP_Text>() is TMP_Text text && Plain(text.text) != "")
            return ": " + Plain(text.text);
        return null;
    }

    static string Outlined(GameObject go) =>
        go.GetComponent<Outline>() is Outline o && o.enabled ? " (outline #" + ColorUtility.ToHtmlStringRGB(o.effectColor) + ")" : "";

    static bool HasContent(GameObject go) =>
        go.activeInHierarchy && (Content(go) != null || !IsWidget(go) && go.transform.children().Any(HasContent));

    void Print(GameObject go, int depth, StringBuilder sb)
    {
        if (!HasContent(go)) return;
        var content = Content(go);
        var children = go.transform.children().Where(HasContent).ToList();
        bool header = content != null || children.Count > 1 || depth == 0;
        if (header) sb.Append(' ', depth * 2).Append(NameOf(go)).AppendLine(content ?? Outlined(go));
        if (IsWidget(go)) return;
        foreach (var child in children) Print(child, header ? depth + 1 : depth, sb);
    }
}

static class TransformChildren
{
    public static System.Collections.Generic.IEnumerable<GameObject> children(this Transform t) => t.Cast<Transform>().Select(c => c.gameObject);
}
