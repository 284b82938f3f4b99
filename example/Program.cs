// The start: plays the host's part around the mod. It loads the mod through Loader into the
// building scene of the stand-in host, then reads the player's commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using PrecisionBuildingProject2;
using StandIn;
using UnityEngine;

/// <summary>
/// Sets up the host from the data directory, adds the building tools when the flag is given, loads
/// the mod and the build scene, then hands each input line to Run until input ends or a line reads
/// quit. A command that acts is followed by two frames. A command that throws prints its message
/// and the loop goes on.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // With no arguments it prints the usage and returns 2 before the host is touched.
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- DATA_DIR [--building-tools]");
            return 2;
        }
        Host.Reset(args[0]);
        if (args.Contains("--building-tools")) Host.LoadBuildingTools();
        Host.LoadMod(new Loader());
        Host.LoadScene("build");
        Host.Frames();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // A missing argument or a number that does not parse throws here and is printed as an
            // error line, and no frames follow it.
            try
            {
                if (Run(words[0], words.Skip(1).ToArray(), line)) Host.Frames(2);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        Host.UnloadMod();
        return 0;
    }

    /// <summary>
    /// Runs one command; true when it acted, so that two frames follow.
    /// </summary>
    static bool Run(string command, string[] a, string line)
    {
        switch (command)
        {
            // Runs the asked frames itself and returns false, so Main adds none after them.
            case "frames": Host.Frames(int.Parse(a[0])); return false;
            case "press": Host.Press(a.Select(Key).ToArray()); break;
            case "hold": Host.Hold(Key(a[0])); break;
            case "release": Host.Release(Key(a[0])); break;
            case "mouse":
                Host.MoveMouse(Number(a[0]), Number(a[1]));
                if (a.Length > 2) Host.MouseButton(a[2] == "down");
                break;
            case "click":
                // The last word is an occurrence number only when there are at least two words and
                // the last one parses as an int: "click Save 2" passes "Save" and 2, while "click
                // 2" passes "2" and 1.
                bool numbered = a.Length > 1 && int.TryParse(a[a.Length - 1], out int n);
                Host.Click(Unescape(string.Join(" ", numbered ? a.Take(a.Length - 1) : a)), numbered ? int.Parse(a[a.Length - 1]) : 1);
                break;
            // The text keeps its spacing: "type 1 a  b" passes field 1 and "a  b".
            case "type": Host.Type(int.Parse(a[0]), Rest(line, 2)); break;
            case "block": Host.ChooseBlock(int.Parse(a[0])); break;
            case "place":
                Host.Place(new Vector3(Number(a[0]), Number(a[1]), Number(a[2])),
                    a.Length > 5 ? new Vector3(Number(a[3]), Number(a[4]), Number(a[5])) : Vector3.zero);
                break;
            case "simulate": Host.Simulate(); break;
            case "save": Host.Save(a[0]); break;
            case "load": Host.Load(Rest(line, 1)); break;
            case "select": Host.Select(a.Select(int.Parse).ToArray()); break;
            case "mapper": Host.ToggleMapper(); break;
            case "skin": Host.ChooseSkin(int.Parse(a[0]), a[1]); break;
            // The last two words are the keys, and the words before them, joined by single spaces,
            // are the name.
            case "bind": Host.Rebind(string.Join(" ", a.Take(a.Length - 2)), Key(a[a.Length - 2]), Key(a[a.Length - 1])); break;
            case "scene": Host.LoadScene(a[0]); break;
            case "show": Host.Drawn.ForEach(Console.WriteLine); return false;
            case "blocks":
                int i = 0;
                Host.Blocks().ForEach(b => Console.WriteLine(i++ + ": " + b));
                return false;
            case "state": Console.WriteLine(Host.World()); return false;
            default: throw new ArgumentException("unknown command " + command);
        }
        return true;
    }

    /// <summary>
    /// Case is ignored, so "space" gives KeyCode.Space; an unknown name throws.
    /// </summary>
    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    // A label with a line break is typed with \n.
    static string Unescape(string label) { return label.Replace("\\n", "\n"); }

    // The text after the first words of the line, spaces kept.
    static string Rest(string line, int words)
    {
        string rest = line.TrimStart();
        for (int i = 0; i < words; i++)
        {
            // Each step cuts after the next single space, so the leading words need one space
            // between them; with too few words the result is empty.
            int space = rest.IndexOf(' ');
            rest = space < 0 ? "" : rest.Substring(space + 1);
        }
        return rest;
    }
}
