// Does Unity's part for the room designer: builds the scene, then reads commands from standard
// input, one a line, sets the mouse, keyboard and VR controllers and runs the frames.
using System;
using System.Globalization;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

Scene.Build();
string line;
// Reading stops at end of input or when a command returns false; all the work is in the condition,
// so the body is empty.
while ((line = Console.ReadLine()) != null && Commands.Run(line))
{
}
Host.Quit();

public static class Commands
{
    // Runs one command; false at quit
    public static bool Run(string line)
    {
        // Leading and trailing whitespace is dropped and runs of spaces count as one separator, so
        // "mouse  10 20" parses like "mouse 10 20"; a blank line gives no words and is passed
        // over.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return true;
        try
        {
            // Each input command ends by stepping at least one frame so the components see the
            // change; "click" is "down" then "up", which makes two frames.
            switch (words[0])
            {
                case "mouse": Host.SetMouse(Number(words[1]), Number(words[2])); Frames(1); break;
                case "down": Host.SetMouseButton(0, true); Frames(1); break;
                case "up": Host.SetMouseButton(0, false); Frames(1); break;
                case "click": Run("down"); Run("up"); break;
                // The key is held for one frame and released for the next, so it is seen as a
                // single press; a name that isn't a KeyCode throws ArgumentException, which is
                // caught below.
                case "key":
                    var key = Enum.Parse<KeyCode>(words[1]);
                    Host.SetKey(key, true);
                    Frames(1);
                    Host.SetKey(key, false);
                    Frames(1);
                    break;
                case "scroll": Host.SetScroll(Number(words[1])); Frames(1); break;
                case "frames": Frames(int.Parse(words[1])); break;
                case "hand": Hand(words[1]).transform.position = new Vector3(Number(words[2]), Number(words[3]), Number(words[4])); Frames(1); break;
                // Only the trigger's x is set, and the value stays until the next trigger command.
                case "trigger": Device(words[1]).SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(Number(words[2]), 0)); Frames(1); break;
                case "menu":
                    Device(words[1]).SetPress(EVRButtonId.k_EButton_ApplicationMenu, true);
                    Frames(1);
                    Device(words[1]).SetPress(EVRButtonId.k_EButton_ApplicationMenu, false);
                    Frames(1);
                    break;
                // Touch and position stay set until "untouch", so later frames keep seeing the pad
                // touched.
                case "pad":
                    Device(words[1]).SetTouch(EVRButtonId.k_EButton_Axis0, true);
                    Device(words[1]).SetAxis(EVRButtonId.k_EButton_Axis0, new Vector2(Number(words[2]), Number(words[3])));
                    Frames(1);
                    break;
                case "untouch": Device(words[1]).SetTouch(EVRButtonId.k_EButton_Axis0, false); Frames(1); break;
                case "dump":
                    foreach (var root in Host.rootObjects)
                        Dump(root, 0);
                    break;
                case "quit": return false;
                default: Console.WriteLine("Unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            // A missing word (IndexOutOfRangeException), an unparsable number (FormatException) or
            // an unknown key or hand (ArgumentException) prints this, and reading goes on.
            Console.WriteLine("Bad command: " + line);
        }
        return true;
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same whatever the machine's locale.
    /// </summary>
    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Host.Step();
    }

    /// <summary>
    /// Only "L" or "R" in upper case; anything else throws ArgumentException, which Run reports as
    /// a bad command.
    /// </summary>
    static Hand Hand(string side) => side switch
    {
        "L" => Player.instance.leftHand,
        "R" => Player.instance.rightHand,
        _ => throw new ArgumentException(side),
    };

    static SteamVR_Controller.Device Device(string side) => Hand(side).controller;

    // Each active object as an indented tree: name, world position, scale and its text
    static void Dump(GameObject go, int depth)
    {
        // An inactive object is skipped with its whole subtree, so the Prefabs root and everything
        // under it never appear.
        if (!go.activeSelf)
            return;
        string text = go.GetComponent<TextMesh>()?.text ?? go.GetComponent<UnityEngine.UI.Text>()?.text;
        // Two spaces per level of depth: a grandchild of a root is indented by four.
        Console.WriteLine(new string(' ', depth * 2) + go.name + " " + go.transform.position + " x" + go.transform.localScale + (text != null ? " \"" + text + "\"" : ""));
        for (int i = 0; i < go.transform.childCount; i++)
            Dump(go.transform.GetChild(i).gameObject, depth + 1);
    }
}
