/*
 * Drives the keyboard menu with key presses and clicks and checks what it draws: the untitled menu
 * window with 选项, Precision and 关闭, the windows its elements open, the pop-ups that advanced
 * options put into the Precision menu, and the shortcuts that run those options. Each test starts
 * the mod through ModTest.Start and reads the screen through Window and Controls.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class MenuTests : ModTest
{
    /// <summary>
    /// The menu counts as open when any drawn window has a control labelled 关闭, which is the menu's
    /// last entry, as the first test asserts.
    /// </summary>
    private static bool MenuOpen
    {
        get { return Controls.Any(c => c.Label == "关闭"); }
    }

    [Fact]
    public void KeyboardMenuIsDrivenByKeysAndClicks()
    {
        Start();
        Host.Press(KeyCode.Return);
        Host.Frames();
        // Return alone opens the menu, and its window has an empty title, which is how Window("")
        // finds it.
        Assert.Equal(new[] { "选项", "Precision", "关闭" }, Window("").Controls.Select(c => c.Label));
        // This key path ends on an element that shows the BSG paster window, and the right arrow
        // pressed after it hides that window again, as the two asserts check.
        Host.Press(KeyCode.DownArrow);
        Host.Press(KeyCode.RightArrow);
        Host.Press(KeyCode.DownArrow);
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.NotNull(Window("BSG paster"));
        Host.Press(KeyCode.RightArrow);
        Host.Frames();
        Assert.Null(Window("BSG paster"));
        // A left arrow and then digit keys reach the advanced options window, and running that
        // element also closes the menu.
        Host.Press(KeyCode.LeftArrow);
        Host.Press(KeyCode.Alpha1);
        Host.Press(KeyCode.Alpha3);
        Host.Frames();
        Assert.NotNull(Window("高级选项"));
        Assert.False(MenuOpen);

        Host.Press(KeyCode.Return);
        Host.Frames();
        Host.Press(KeyCode.Escape);
        Host.Frames();
        Assert.False(MenuOpen);
        // Clicks work on the open menu too: after the element for the main window runs and Escape
        // follows, no window titled PBP2 is drawn and no GUI error has been logged.
        Host.Press(KeyCode.Return);
        Host.Press(KeyCode.DownArrow);
        Host.Click("选项");
        Host.Click("显示/隐藏精确建造2mod主界面");
        Host.Press(KeyCode.Escape);
        Assert.Null(Window("PBP2"));
        Assert.DoesNotContain(Host.Messages, m => m.Contains("GUI Error"));
    }

    [Fact]
    public void MenuDoesNotOpenWhileTheBlockMapperIsOpen()
    {
        Start();
        // While the block mapper is toggled on, Return must not open the menu, and once it is
        // toggled off the same key opens it.
        Host.ToggleMapper();
        Host.Frames();
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.False(MenuOpen);
        Host.ToggleMapper();
        Host.Frames();
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.True(MenuOpen);
    }

    [Fact]
    public void PopUpMovesOnWithEnterAppliesReportsAndCloses()
    {
        Start();
        // The first offset field is set to 0 so that OffsetX below starts from a known value.
        Type("安装偏移量", "0");
        RunMenuElement("选项", "显示/隐藏高级选项开关器");
        // Clicking these two buttons in the advanced options window adds their entries to the
        // Precision menu. From then on the second control with each label is the menu's entry, and
        // the first is the button.
        Host.Click("修改旋转量");
        Host.Click("修改安装偏移量");
        Host.Press(KeyCode.Return);
        Host.Click("Precision");
        Host.Click("修改旋转量", 2);
        Host.Frames();
        // A value that does not parse is reported as an exception and the pop-up stays open, so 30
        // can still be typed and applied. Only then does the pop-up close, and one R press turns
        // the placement by 30.
        Type("Rotational amount", "abc");
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.Contains(Host.Messages, m => m.StartsWith("Exception: 在转换 abc"));
        Type("Rotational amount", "30");
        Host.Press(KeyCode.Return);
        Host.Frames(2);
        Assert.DoesNotContain(Controls, c => c.Label == "Rotational amount");
        Host.Press(KeyCode.R);
        Assert.Equal(30, Host.World().PlacementRotation);

        Host.Press(KeyCode.LeftArrow);
        Host.Click("修改安装偏移量", 2);
        Host.Frames();
        // Escape closes the offset pop-up without applying the 5 typed into Y. The rotation pop-up
        // opened after it closes on a single Return.
        Type("Y", "5");
        Host.Press(KeyCode.Escape);
        Host.Frames();
        Host.Click("修改旋转量", 2);
        Host.Frames();
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.DoesNotContain(Controls, c => c.Label == "Rotational amount");
        Host.Click("修改安装偏移量", 2);
        Host.Frames();
        // Enter moves on through the fields before it applies: after two presses the offset field
        // still reads 0, and only the third writes the typed 1.
        Type("X", "1");
        Host.Press(KeyCode.Return);
        Host.Frames();
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.Equal("0", OffsetX);
        Host.Press(KeyCode.Return);
        Host.Frames();
        Assert.Equal("1", OffsetX);
        Type("安装偏移量", "0");
    }

    /// <summary>
    /// This is the text of the control whose field number matches the first field after the 安装偏移量
    /// label, which is the X field the pop-up writes.
    /// </summary>
    private static string OffsetX
    {
        get { return Controls.First(c => c.Field == Field("安装偏移量")).Text; }
    }

    [Fact]
    public void AdvancedOptionsShowEntriesInTheMenuAndRunShortcuts()
    {
        Start();
        RunMenuElement("选项", "显示/隐藏高级选项开关器");
        // Rebinding Use Offset to O then P shows as "O, P" in the third label, the one under the
        // 使用偏移 button, while unbound options show "None, None".
        Host.Rebind("Use Offset", KeyCode.O, KeyCode.P);
        Host.Frames();
        Assert.Equal(new[] { "修改旋转量", "修改旋转", "使用偏移", "修改安装偏移量", "修改旋转偏移量" }, Window("高级选项").Controls.Where(c => c.Kind == "button").Select(c => c.Label));
        Assert.Equal(new[] { "None, None", "None, None", "O, P", "None, None", "None, None" }, Window("高级选项").Controls.Where(c => c.Kind == "label").Select(c => c.Label));
        // Clicking 修改旋转 in the advanced options window puts it into the Precision menu, where the
        // next assert finds it.
        Host.Click("修改旋转");
        Host.Press(KeyCode.Return);
        Host.Click("Precision");
        Host.Frames();
        Assert.Contains(Window("").Controls, c => c.Label == "修改旋转");
        Host.Press(KeyCode.Escape);

        // Each run of the shortcut flips the 安装偏移量 toggle: the first run ticks it and the second
        // unticks it.
        Shortcut(KeyCode.O, KeyCode.P);
        Assert.True(Controls.First(c => c.Label == "安装偏移量").On);
        Shortcut(KeyCode.O, KeyCode.P);
        Assert.False(Controls.First(c => c.Label == "安装偏移量").On);
    }

    [Fact]
    public void OffsetPopUpsOpenOnTheValuesTheyEdit()
    {
        Start();
        // The seven fields after 安装偏移量 hold the placement offset in the first three and the
        // rotation offset in the last four. Each pop-up opens showing the values of its own group.
        Type("安装偏移量", "1", "2", "3", "4", "5", "6", "7");
        Host.Rebind("Change Placement Offset", KeyCode.O, KeyCode.P);
        Host.Rebind("Change Rotation Offset", KeyCode.O, KeyCode.I);
        Shortcut(KeyCode.O, KeyCode.P);
        Assert.Equal(new[] { "1", "2", "3" }, Window("").Controls.Where(c => c.Kind == "field").Select(c => c.Text));
        Host.Press(KeyCode.Escape);
        Host.Frames();
        Shortcut(KeyCode.O, KeyCode.I);
        Assert.Equal(new[] { "4", "5", "6", "7" }, Window("").Controls.Where(c => c.Kind == "field").Select(c => c.Text));
        Host.Press(KeyCode.Escape);
        Type("安装偏移量", "0", "0", "0", "0", "0", "0", "0");
    }

    [Fact]
    public void NoShortcutRunsWhileSimulating()
    {
        Start();
        Host.Rebind("Use Offset", KeyCode.O, KeyCode.P);
        // Simulate is called once to start the simulation and once to stop it, and the shortcut
        // pressed in between must leave the toggle unticked.
        Host.Simulate();
        Shortcut(KeyCode.O, KeyCode.P);
        Host.Simulate();
        Host.Frames();
        Assert.False(Controls.First(c => c.Label == "安装偏移量").On);
    }
}
