// What every test shares: a new world with its own data folder, the mod loaded through Loader in
// the building scene, and ways to find what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrecisionBuildingProject2;
using StandIn;
using UnityEngine;
using Xunit;

// The host driver is global state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class ModTest : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "pbp2-tests", Guid.NewGuid().ToString("N"));

    protected void Start(bool buildingTools = false)
    {
        Host.Reset(dataFolder);
        if (buildingTools) Host.LoadBuildingTools();
        Host.LoadMod(new Loader());
        Host.LoadScene("build");
        Host.Frames(2);
    }

    public void Dispose()
    {
        // The keyboard menu keeps its pop-up in a static: close any that a test left open.
        Host.Press(KeyCode.Escape);
        Host.UnloadMod();
        Directory.Delete(dataFolder, true);
    }

    protected static IEnumerable<DrawnControl> Controls
    {
        get { return Host.Drawn.SelectMany(w => w.Controls); }
    }

    protected static DrawnWindow Window(string title)
    {
        return Host.Drawn.SingleOrDefault(w => w.Title == title);
    }

    /// <summary>
    /// The number of the k-th text field drawn after the first control with this label.
    /// </summary>
    protected static int Field(string label, int k = 0)
    {
        return Controls.SkipWhile(c => c.Label != label).Where(c => c.Kind == "field").ElementAt(k).Field;
    }

    protected static void Type(string label, params string[] texts)
    {
        for (int k = 0; k < texts.Length; k++) Host.Type(Field(label, k), texts[k]);
    }

    /// <summary>
    /// Ticks or unticks the toggle, clicking it only when it is not so already.
    /// </summary>
    protected static void Tick(string label, bool on)
    {
        DrawnControl toggle = Controls.First(c => c.Kind == "toggle" && c.Label == label);
        if (toggle.On == on) return;
        Host.Click(label, 1 + Controls.TakeWhile(c => c != toggle).Count(c => c.Label == label && c.Kind != "label"));
        Host.Frames();
    }

    /// <summary>
    /// Clicks the 应用 (apply) that comes first after the control with this label.
    /// </summary>
    protected static void Apply(string label)
    {
        Host.Click("应用", 1 + Controls.TakeWhile(c => c.Label != label).Count(c => c.Label == "应用"));
    }

    protected static void Near(Vector3 expected, Vector3 actual)
    {
        for (int i = 0; i < 3; i++) Assert.Equal(expected[i], actual[i], 3);
    }

    /// <summary>
    /// Writes a machine file into the paster's folder, SavedMachines/BSGPasta.
    /// </summary>
    protected void WritePaste(string name, params BlockInfo[] blocks)
    {
        string folder = Path.Combine(dataFolder, "SavedMachines", "BSGPasta");
        Directory.CreateDirectory(folder);
        XmlSaver.Save(new MachineInfo(Vector3.zero, Quaternion.identity, name, blocks.ToList()));
        File.Move(Path.Combine(dataFolder, "SavedMachines", name + ".bsg"), Path.Combine(folder, name + ".bsg"), true);
    }

    /// <summary>
    /// Drags with the mouse from one point to another, in pixels from the top-left as windows are.
    /// </summary>
    protected static void Drag(float fromX, float fromY, float toX, float toY)
    {
        Host.MoveMouse(fromX, 1080 - fromY);
        Host.MouseButton(true);
        Host.Frames();
        Host.MoveMouse(toX, 1080 - toY);
        Host.Frames();
        Host.MouseButton(false);
        Host.Frames(2);
    }

    /// <summary>
    /// Opens the keyboard menu and runs an element of one of its menus with clicks.
    /// </summary>
    protected static void RunMenuElement(string menu, string element)
    {
        Host.Press(UnityEngine.KeyCode.Return);
        Host.Click(menu);
        Host.Click(element);
        Host.Press(UnityEngine.KeyCode.Escape);
    }

    /// <summary>
    /// Presses Ctrl+Modifier, then Ctrl+Trigger of an advanced option's shortcut.
    /// </summary>
    protected static void Shortcut(KeyCode modifier, KeyCode trigger)
    {
        Host.Hold(KeyCode.LeftControl);
        Host.Press(modifier);
        Host.Press(trigger);
        Host.Release(KeyCode.LeftControl);
        Host.Frames();
    }

    /// <summary>
    /// Opens or closes the layout editor, which shows the second window; options apply only while
    /// it is closed.
    /// </summary>
    protected static void Editor(bool open)
    {
        Tick("更改布局，添加及删除功能", open);
        Host.Frames(2);
    }
}
