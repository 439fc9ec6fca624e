// What the player's fingers do: tap an object on screen (through its pointer-click handler, as
// the event system would, so disabled buttons and blocked input stay so), call a method a prefab
// wires to a button, type into an input field.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Commands
{
    public static void Click(string name)
    {
        // A quoted name taps what shows that text; `"text" object` taps the object in the card or
        // panel that shows the text.
        int close = name.StartsWith("\"") ? name.IndexOf('"', 1) : -1;
        var go = close > 0 && close < name.Length - 1
            ? FindIn(FindText(name.Substring(1, close - 1)), name.Substring(close + 1).Trim())
            : name.Length > 1 && name.StartsWith("\"") && name.EndsWith("\"")
            ? FindText(name.Substring(1, name.Length - 2))
            : Find(name, g => g.GetComponent<IPointerClickHandler>() != null);
        if (go == null && GUILayout.Lines.Any(l => l.Contains("[" + name + "]")))
        {
            GUILayout.Click(name);
            return;
        }
        if (go == null) throw new ArgumentException("nothing named " + name + " on screen");
        if (EventSystem.current == null)
        {
            Console.WriteLine("! input is blocked");
            return;
        }
        // As the event system does, the tap goes to the nearest object that handles it.
        var target = go.transform;
        while (target != null && target.GetComponent<IPointerClickHandler>() == null) target = target.parent;
        if (target == null) throw new ArgumentException(name + " does not take taps");
        var data = new PointerEventData(EventSystem.current) { position = target.position };
        foreach (var handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
    }

    public static void Call(string text)
    {
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2) throw new ArgumentException("call <object> <method> [args]");
        var go = Find(words[0], null) ?? throw new ArgumentException("nothing named " + words[0] + " on screen");
        var method = words[1];
        var args = words.Skip(2).ToArray();
        string component = null;
        if (method.Contains('.'))
        {
            component = method.Substring(0, method.LastIndexOf('.'));
            method = method.Substring(method.LastIndexOf('.') + 1);
        }
        foreach (var c in go.GetComponents<Component>())
        {
            if (component != null && c.GetType().Name != component) continue;
            var m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) continue;
            var values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            var result = m.Invoke(c, values);
            if (m.ReturnType != typeof(void)) Console.WriteLine("= " + result);
            return;
        }
        throw new ArgumentException(words[0] + " has no public method " + words[1] + " taking " + args.Length + " arguments");
    }

    // A finger dragged over an object: its drag handlers get the drag's start, steps and end.
    public static void Drag(string text)
    {
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var go = Find(words[0], g => g.GetComponent<IBeginDragHandler>() != null || g.GetComponent<IEndDragHandler>() != null)
            ?? throw new ArgumentException("nothing named " + words[0] + " on screen");
        if (EventSystem.current == null)
        {
            Console.WriteLine("! input is blocked");
            return;
        }
        var from = (Vector2)go.transform.position;
        var by = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
        var data = new PointerEventData(EventSystem.current) { position = from, dragging = true };
        foreach (var h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        data.position = from + by;
        foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
        foreach (var h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
    }

    public static void Type(string text)
    {
        var words = text.Split(' ', 2);
        var go = Find(words[0], g => g.GetComponent<InputField>() != null) ?? throw new ArgumentException("no input field named " + words[0]);
        go.GetComponent<InputField>().text = words.Length > 1 ? words[1] : "";
    }

    static object Convert(string value, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, value, true);
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    // Finds an active object by name or by the end of its path, topmost first: the last drawn
    // (popups over screens, later siblings over earlier ones).
    static GameObject Find(string name, Func<GameObject, bool> preferred)
    {
        var matches = Visible().Where(g => g.name == name || Path(g).EndsWith("/" + name)).ToList();
        return matches.FirstOrDefault(g => preferred == null || preferred(g)) ?? matches.FirstOrDefault();
    }

    static GameObject FindText(string text)
    {
        var shown = Visible().Where(g => g.GetComponent<TMPro.TMP_Text>() is TMPro.TMP_Text t && t.enabled && t.text == text).ToList();
        return shown.FirstOrDefault(g => g.GetComponentInParent<IPointerClickHandler>() != null) ?? shown.FirstOrDefault();
    }

    // The object named so in the nearest card or panel around a text.
    static GameObject FindIn(GameObject text, string name)
    {
        for (var t = text == null ? null : text.transform; t != null; t = t.parent)
        {
            var all = new List<GameObject>();
            Collect(t.gameObject, all);
            var go = all.FirstOrDefault(g => g.name == name || Path(g).EndsWith("/" + name));
            if (go != null) return go;
        }
        return null;
    }

    static List<GameObject> Visible()
    {
        var all = new List<GameObject>();
        foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            Collect(root.gameObject, all);
        all.Reverse();
        return all;
    }

    static void Collect(GameObject go, List<GameObject> all)
    {
        if (!go.activeInHierarchy || go.hideFlags != HideFlags.None) return;
        all.Add(go);
        foreach (Transform child in go.transform) Collect(child.gameObject, all);
    }

    static string Path(GameObject go) => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
}
