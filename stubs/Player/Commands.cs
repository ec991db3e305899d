// Stand-in for the Unity player's input: the typed commands show, click, type, wait and quit.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.ProgressBars.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Commands {
    // Runs one command; returns the seconds that frames run before the next command.
    public static double Run(string line, TextWriter output) {
        string[] words = line.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1] : "";
        switch (words[0]) {
            case "show":
                foreach (Transform root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) {
                    show(root, "", output);
                }
                break;
            case "click":
                click(argument, output);
                break;
            case "type":
                string[] field = argument.Split(' ', 2);
                InputField input = Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.name == field[0]);
                if (input == null) {
                    output.WriteLine("no active input field " + field[0]);
                } else {
                    input.text = field.Length > 1 ? field[1] : "";
                }
                break;
            case "wait":
                return double.Parse(argument, CultureInfo.InvariantCulture);
            case "quit":
                Application.Quit();
                break;
            case "":
                break;
            default:
                output.WriteLine("commands: show, click <name or label>, type <name> <text>, wait <seconds>, quit");
                break;
        }
        return 0;
    }

    // A line an active object; a button's or input field's own children are shown on its line.
    static void show(Transform t, string indent, TextWriter output) {
        string line = indent + t.name;
        if (t.GetComponent<Button>() is Button button) {
            line += " button \"" + label(button) + "\"" + (button.interactable ? "" : " disabled");
        } else if (t.GetComponent<InputField>() is InputField input) {
            line += " input \"" + input.text + "\"";
        } else if (t.GetComponent<Text>() is Text text) {
            line += " \"" + text.text.Replace("\n", "\\n") + "\"";
        }
        if (t.GetComponent<GuiProgressBarUI>() is GuiProgressBarUI bar) {
            line += " progress " + bar.Value.ToString("0.00", CultureInfo.InvariantCulture);
        } else if (t.GetComponent<Image>()?.sprite is Sprite sprite) {
            line += " sprite " + sprite.name;
        }
        output.WriteLine(line);
        if (t.GetComponent<Button>() == null && t.GetComponent<InputField>() == null) {
            foreach (Transform child in t) {
                if (child.gameObject.activeSelf) {
                    show(child, indent + "  ", output);
                }
            }
        }
    }

    static string label(Button button) => button.GetComponentInChildren<Text>()?.text ?? button.GetComponentInChildren<Image>()?.sprite?.name;

    static void click(string target, TextWriter output) {
        Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == target || label(b) == target);
        if (button == null) {
            output.WriteLine("no active button " + target);
        } else if (!button.interactable) {
            output.WriteLine(target + " is disabled");
        } else {
            try {
                button.onClick.Invoke();
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }
}
