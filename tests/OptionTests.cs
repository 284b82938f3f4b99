/*
 * Checks the main window's options against the world the host reports: the guide plane and its
 * precision, the rotation step and set rotation, block ID, gravity and time scale, what happens
 * when a field does not parse, and number parsing under another culture. Values are typed into the
 * fields after a label and applied with the 应用 button that follows it, and several options are
 * reached only with the layout editor open.
 */
using System.Globalization;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class OptionTests : ModTest
{
    [Fact]
    public void GuidePlaneFollowsTheMouseSnappedToThePrecision()
    {
        Start();
        // The guide plane's offset is 0, 2, 0 and the y toggle shows it, so the cube at this mouse
        // point sits at y 2.
        Type("安装区域偏移量", "0", "2", "0");
        Host.Click("应用");
        Tick("y", true);
        Host.MoveMouse(960, 270);
        Host.Frames();
        Assert.Equal(new[] { "Cube at (0, 2, 0)" }, Host.World().ShownObjects);
        Editor(true);
        // A precision of 2 allows half steps, so the same mouse point that gave z 0 at precision 1
        // now lands on z 0.5.
        Type("安装区域精度", "2");
        Apply("安装区域精度");
        Editor(false);
        Assert.Equal(new[] { "Cube at (0, 2, 0.5)" }, Host.World().ShownObjects);

        // At the middle of the screen no cube is shown, and none is shown during a simulation. The
        // second Simulate ends the simulation and the cube comes back.
        Host.MoveMouse(960, 540);
        Host.Frames();
        Assert.Empty(Host.World().ShownObjects);
        Host.MoveMouse(960, 270);
        Host.Simulate();
        Host.Frames();
        Assert.Empty(Host.World().ShownObjects);
        Host.Simulate();
        Host.Frames();
        Assert.Single(Host.World().ShownObjects);
    }

    [Fact]
    public void GuidePlanePrecisionOfZeroIsSetBackToOneWithAWarning()
    {
        Start();
        Tick("y", true);
        Host.MoveMouse(960, 810);
        Editor(true);
        // A precision of 0 logs a warning and is put back to 1, so the cube lands on whole units
        // at (0, 6, -7).
        Type("安装区域精度", "0");
        Apply("安装区域精度");
        Editor(false);
        Assert.Contains(Host.Messages, m => m.StartsWith("Warning: 请点开我!"));
        Assert.Equal(new[] { "Cube at (0, 6, -7)" }, Host.World().ShownObjects);
    }

    [Fact]
    public void RotationStepTurnsThePlacementRotationOnEachR()
    {
        Start();
        // With a step of 15, two R presses give 30, and the set-rotation field in the editor
        // follows the placement rotation.
        Type("旋转度数", "15");
        Apply("旋转度数");
        Host.Press(KeyCode.R);
        Host.Press(KeyCode.R);
        Assert.Equal(30, Host.World().PlacementRotation);
        Editor(true);
        Assert.Equal("30", Controls.First(c => c.Field == Field("旋转量")).Text);
    }

    [Fact]
    public void RotationStepGoesToTheBuildingTools()
    {
        // With the building tools loaded, the applied step reaches both their rotation step and
        // the step they show.
        Start(buildingTools: true);
        Type("旋转度数", "15");
        Apply("旋转度数");
        Host.Frames();
        Assert.Equal(15, Host.World().ToolsRotationStep);
        Assert.Equal(15, Host.World().ToolsShownStep);
        Host.Press(KeyCode.R);
        Assert.Equal(15, Host.World().PlacementRotation);

        // The second Start reuses this test's data folder, and the step of 15 is expected to
        // survive the unload. A step set from the shortcut's pop-up reaches the tools as well.
        Host.UnloadMod();
        Start(buildingTools: true);
        Assert.Equal(15, Host.World().ToolsRotationStep);
        Host.Rebind("Change Rotation Amount", KeyCode.O, KeyCode.P);
        Shortcut(KeyCode.O, KeyCode.P);
        Type("Rotational amount", "30");
        Host.Press(KeyCode.Return);
        Assert.Equal(30, Host.World().ToolsRotationStep);
    }

    [Fact]
    public void SetRotationSetsThePlacementRotation()
    {
        Start();
        Editor(true);
        Type("旋转量", "45");
        Apply("旋转量");
        Editor(false);
        Assert.Equal(45, Host.World().PlacementRotation);
    }

    [Fact]
    public void BlockIdSelectsAKnownTypeAndFollowsTheGame()
    {
        Start();
        // An unknown ID such as 99 leaves the block type at 3, and two frames later the field is
        // put back to 3. A block chosen in the game writes its ID into the field.
        Type("模块ID", "3");
        Host.Frames();
        Assert.Equal(3, Host.World().BlockType);
        Type("模块ID", "99");
        Host.Frames(2);
        Assert.Equal(3, Host.World().BlockType);
        Assert.Equal("3", Controls.First(c => c.Field == Field("模块ID")).Text);
        Host.ChooseBlock(1);
        Host.Frames(2);
        Assert.Equal("1", Controls.First(c => c.Field == Field("模块ID")).Text);
    }

    [Fact]
    public void GravityIsSetFromItsFields()
    {
        Start();
        Editor(true);
        Type("修改重力", "0", "-9.81", "1");
        Apply("修改重力");
        Editor(false);
        Near(new Vector3(0, -9.81f, 1), Host.World().Gravity);
    }

    [Fact]
    public void TimeScaleFollowsItsFieldWhileTicked()
    {
        Start();
        Editor(true);
        // While the 应用 toggle is ticked, the time scale follows the field each frame: "0,5" reads
        // as 0.5, " 2" with its leading space reads as 2, and an empty field reads as 0.
        Type("时间流速", "0,5");
        Tick("应用", true);
        Assert.Equal(0.5f, Host.World().TimeScale);
        Type("时间流速", " 2");
        Host.Frames();
        Assert.Equal(2, Host.World().TimeScale);
        Type("时间流速", "");
        Host.Frames();
        Assert.Equal(0, Host.World().TimeScale);
        Tick("应用", false);
        Type("时间流速", "1");
    }

    [Fact]
    public void OptionFieldsThatDoNotParseAreReportedAndKeepTheirValues()
    {
        Start();
        // With the step field unparsable, the step keeps its default, so one R press gives 90.
        Type("旋转度数", "x");
        Apply("旋转度数");
        Host.Press(KeyCode.R);
        Assert.Equal(90, Host.World().PlacementRotation);
        Editor(true);
        // Each failure gets its own message. The unparsable gravity component is taken as 0 while
        // -5 and 0 still apply, set rotation stays 90, and the time scale stays at the last good
        // 0.5.
        Type("修改重力", "x", "-5", "0");
        Apply("修改重力");
        Type("旋转量", "x");
        Apply("旋转量");
        Type("时间流速", "0.5");
        Tick("应用", true);
        Type("时间流速", "x");
        Editor(false);
        Near(new Vector3(0, -5, 0), Host.World().Gravity);
        Assert.Equal(90, Host.World().PlacementRotation);
        Assert.Equal(0.5f, Host.World().TimeScale);
        Assert.Contains(Host.Messages, m => m.StartsWith("Warning: 旋转度数的数值转换失败"));
        Assert.Contains(Host.Messages, m => m.StartsWith("Warning: 无法转换 x , 请使用0"));
        Assert.Contains(Host.Messages, m => m.StartsWith("Warning: 无法转换旋转总量为有效数值"));
        Assert.Contains(Host.Messages, m => m == "Error: 无法转换 x");
        // The options are put back to their defaults at the end.
        Editor(true);
        Tick("应用", false);
        Type("时间流速", "1");
        Type("旋转度数", "90");
    }

    [Fact]
    public void NumbersTakeAPointOnAnyLocaleCommasAndSigns()
    {
        // Under de-DE a point is a group separator, so parsing with the current culture would read
        // "1.5" as 15. The expected 1.5, the -2.5 read from the comma and the 3 read from the plus
        // sign show that the fields do not follow the culture.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Start();
            Editor(true);
            Type("修改重力", "-2,5", "+3", "1.5");
            Apply("修改重力");
            Editor(false);
            Near(new Vector3(-2.5f, 3, 1.5f), Host.World().Gravity);
        }
        finally
        {
            // The culture is restored even when an assert fails, so later tests on this thread
            // parse as before.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
