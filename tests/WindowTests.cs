/*
 * Checks the mod's windows and stored settings through the test host. It unloads and reloads the
 * mod, restarts with the same data folder, and confirms that settings, moved elements and opened
 * windows come back. It also covers minimising the main window, dragging elements between windows
 * and the run-in-background toggle.
 */
using System.IO;
using System.Linq;
using PrecisionBuildingProject2;
using StandIn;
using UnityEngine;
using Xunit;

public class WindowTests : ModTest
{
    [Fact]
    public void LoadingAgainAfterAnUnloadChangesEachPlacedBlockOnce()
    {
        Start();
        Assert.NotNull(Window("PBP2"));
        Host.UnloadMod();
        Host.Frames();
        Assert.Null(Window("PBP2"));
        // Unloading removes the main window and leaves a config file in the data folder.
        Assert.True(File.Exists(Path.Combine(dataFolder, "Config.txt")));

        Host.LoadMod(new Loader());
        Host.LoadScene("build");
        Host.Frames(2);
        Tick("安装偏移量", true);
        Type("安装偏移量", "1", "0", "0");
        Host.Place(new Vector3(0, 0, 3));
        // After the reload the offset is applied once: x moves from 0 to 1, not to 2.
        Assert.Equal(new Vector3(1, 0, 3), Host.Blocks().Last().Position);
        Tick("安装偏移量", false);
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.Contains(Controls, c => c.Label == "关闭");
    }

    [Fact]
    public void SettingsComeBackInANewProcess()
    {
        Start();
        Type("安装区域偏移量", "2.5");
        Host.Click("应用");
        Tick("x", true);
        Type("旋转度数", "15");
        // The second "应用" button commits the 15 degree step. The later entry of 90 is never
        // applied and does not survive the restart.
        Host.Click("应用", 2);
        Type("旋转度数", "90");
        Editor(true);
        // This drag moves the block ID element out of the main window. The check after the restart
        // confirms the element stays moved.
        Drag(650, 260, 900, 300);
        Editor(false);
        RunMenuElement("选项", "显示/隐藏存档插入器主界面");
        RunMenuElement("选项", "显示/隐藏高级选项开关器");
        Host.Click("修改旋转量");
        Host.UnloadMod();

        // Resetting with the same data folder starts a fresh process whose only carry-over is what
        // was saved there.
        Host.Reset(dataFolder);
        Host.LoadMod(new Loader());
        Host.LoadScene("build");
        Host.Frames(2);
        Assert.Equal("2.5", Controls.First(c => c.Field == Field("安装区域偏移量")).Text);
        Assert.Equal("15", Controls.First(c => c.Field == Field("旋转度数")).Text);
        Assert.True(Controls.First(c => c.Label == "x").On);
        Assert.DoesNotContain(Window("PBP2").Controls, c => c.Label == "模块ID");
        Assert.NotNull(Window("BSG paster"));
        Assert.NotNull(Window("高级选项"));
        Host.Press(KeyCode.R);
        // Pressing R turns the placement by the stored step of 15 degrees.
        Assert.Equal(15, Host.World().PlacementRotation);
        Host.Press(KeyCode.Return);
        Host.Click("Precision");
        Assert.Contains(Controls, c => c.Label == "修改旋转量");
    }

    [Fact]
    public void MainWindowMinimisesAndElementsMoveBetweenWindows()
    {
        Start();
        Host.Click("最小化");
        Host.Frames();
        DrawnWindow main = Window("PBP2");
        // Minimised, the main window shrinks to a 35 by 35 square at (390,100) holding only the
        // restore button.
        Assert.Equal(new Rect(390, 100, 35, 35), main.Rect);
        Assert.Equal("最大化", main.Controls.Single().Label);
        Host.Click("最大化");
        Host.Frames();
        Assert.Equal(290, Window("PBP2").Rect.height);
        Assert.Contains(Window("PBP2").Controls, c => c.Label == "模块ID");

        Editor(true);
        Rect before = Window("PBP2").Rect, options = Window("PBP2-Ex").Rect;
        Drag(500, 300, 900, 560);
        Assert.Contains(Window("PBP2-Ex").Controls, c => c.Label == "安装偏移量");
        Assert.DoesNotContain(Window("PBP2").Controls, c => c.Label == "安装偏移量");
        // Dragging the offset element into the options window moves its row, so the main window
        // gets shorter and the options window taller.
        Assert.True(Window("PBP2").Rect.height < before.height);
        Assert.True(Window("PBP2-Ex").Rect.height > options.height);
        Editor(false);
    }

    [Fact]
    public void RunInBackgroundFollowsItsToggle()
    {
        Start();
        Editor(true);
        Tick("后台运行", true);
        Assert.True(Host.World().RunInBackground);
        Tick("后台运行", false);
        Assert.False(Host.World().RunInBackground);
    }
}
