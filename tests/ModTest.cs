// What every test shares: a new world with its own data folder, the mod loaded through Loader in
// the building scene, and ways to find what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrecisionBuildingProject2;
using StandIn;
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
        if (Controls.First(c => c.Kind == "toggle" && c.Label == label).On != on) Host.Click(label);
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
