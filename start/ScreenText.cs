// The screen as text: the focused screen and its popups, then every active object under the
// game's canvas that shows something — a text, an input field, a button, a toggle or switch — indented by
// depth, with the objects on the way to them; the debug menu's lines come last.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenText
{
    public static string Dump()
    {
        var sb = new StringBuilder();
        var focus = PSScreenManager.GetTopMostTweenedScreen();
        sb.Append("== screen: ").Append(focus == null ? "none" : focus.GetType().Name);
        if (focus != null && focus.Popups.Count > 0)
            sb.Append("  popups: ").Append(string.Join(", ", focus.Popups.Where(p => p != null).Select(p => p.GetType().Name)));
        sb.AppendLine();
        var canvas = GameObject.Find("Canvas");
        if (canvas != null)
            foreach (Transform child in canvas.transform) Write(child.gameObject, 0, sb);
        foreach (var line in GUILayout.Lines) sb.Append("gui: ").AppendLine(line);
        sb.AppendLine("== end");
        return sb.ToString();
    }

    static bool Write(GameObject go, int depth, StringBuilder sb)
    {
        if (!go.activeInHierarchy) return false;
        var inner = new StringBuilder();
        bool any = false;
        foreach (Transform child in go.transform) any |= Write(child.gameObject, depth + 1, inner);
        var content = Content(go);
        if (!any && content.Length == 0) return false;
        sb.Append(new string(' ', depth * 2)).Append(go.name);
        if (content.Length > 0) sb.Append(' ').Append(content);
        sb.AppendLine();
        sb.Append(inner);
        return true;
    }

    static string Content(GameObject go)
    {
        var parts = new List<string>();
        var text = go.GetComponent<TMP_Text>();
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
        var input = go.GetComponent<InputField>();
        if (input != null) parts.Add("[input \"" + input.text + "\"]");
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) parts.Add(toggle.isOn ? "[on]" : "[off]");
        var toggleSwitch = go.GetComponent<WELRERENToggleSwitch>();
        if (toggleSwitch != null) parts.Add(toggleSwitch.state ? "[on]" : "[off]");
        var button = go.GetComponent<Button>();
        if (button != null) parts.Add(button.IsInteractable() && button.enabled ? "[button]" : "[button disabled]");
        return string.Join(" ", parts);
    }
}
