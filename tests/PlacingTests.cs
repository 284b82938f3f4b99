/*
 * Drives the mod's placing options end to end through the test host: each test opens the editor,
 * sets toggles and fields by their labels, places blocks and checks the resulting position,
 * rotation, scale, colour, skin and undo count. Most tests switch the options they used back off
 * at the end, because settings survive between loads.
 */
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class PlacingTests : ModTest
{
    [Fact]
    public void ScaleSetsAPlacedBlocksScale()
    {
        Start();
        Assert.NotNull(Window("PBP2"));
        Editor(true);
        Tick("比例", true);
        Type("比例", "2", "2", "2");
        Host.Place(new Vector3(0, 0, 3));
        // Scale fields of 2, 2, 2 give a scale of (2,2,2), and the placement still counts as a
        // single undo step.
        Assert.Equal(new Vector3(2, 2, 2), Host.Blocks().Last().Scale);
        Assert.Equal(1, Host.World().UndoSteps);
        Tick("比例", false);
    }

    [Fact]
    public void OffsetMovesAndTurnsAPlacedBlockInItsOwnOrTheWorldsAxes()
    {
        Start();
        Editor(true);
        Tick("位置", true);
        Tick("安装偏移量", true);
        // The seven values are a position offset of (1,0,0), a rotation axis of (1,0,0) and a 45
        // degree turn.
        Type("安装偏移量", "1", "0", "0", "1", "0", "0", "45");
        Host.Place(new Vector3(0, 0, 3), new Vector3(0, 90, 0));
        BlockView block = Host.Blocks().Last();
        // With the block's own axes, the local x of a block turned 90 degrees about y points along
        // world -z, so z 3 becomes 2.
        Near(new Vector3(0, 0, 2), block.Position);
        Near(new Vector3(45, 90, 0), block.Euler);
        Tick("位置", false);
        Tick("旋转量", false);
        Host.Place(new Vector3(0, 0, 6), new Vector3(0, 90, 0));
        // With world axes, the same offset adds 1 to world x instead, and the turn lands on z.
        Near(new Vector3(1, 0, 6), Host.Blocks().Last().Position);
        Near(new Vector3(0, 90, 45), Host.Blocks().Last().Euler);
        // One undo step is recorded per placed block.
        Assert.Equal(2, Host.World().UndoSteps);
        Tick("位置", true);
        Tick("旋转量", true);
        Tick("安装偏移量", false);
        // Clearing every offset field keeps these values from reaching later tests.
        Type("安装偏移量", "0", "0", "0", "0", "0", "0", "0");
    }

    [Fact]
    public void ColourPaintsABlockAndComesBackFromTheFileAndInSimulation()
    {
        Start();
        Editor(true);
        Tick("颜色", true);
        Type("颜色", "255", "0", "0.5", "1");
        Host.Place(new Vector3(0, 0, 3));
        Tick("颜色", false);
        // Index 1 is the block just placed. The field entry 255 shows up as red 1.
        Assert.Equal(new Color(1, 0, 0.5f, 1), Host.Blocks()[1].Color);

        Host.Save("painted");
        Host.Load(Path.Combine(dataFolder, "SavedMachines", "painted.bsg"));
        // Right after loading, the block shows white. The stored colour, with alpha 0, only
        // appears after a few frames.
        Assert.Equal(Color.white, Host.Blocks()[1].Color);
        Host.Frames(3);
        Assert.Equal(new Color(1, 0, 0.5f, 0), Host.Blocks()[1].Color);
        Host.Simulate();
        Host.Frames(3);
        Assert.Equal(new Color(1, 0, 0.5f, 0), Host.Blocks()[1].Color);
        // The block that was already there, at index 0, stays white, so only the painted block
        // keeps its colour.
        Assert.Equal(Color.white, Host.Blocks()[0].Color);
        Host.Simulate();
    }

    [Fact]
    public void RotateAfterPlacingTurnsThePlacementRotation()
    {
        Start();
        Editor(true);
        Tick("在安装模块后旋转", true);
        Host.Type(Field("在安装模块后旋转"), "30");
        Host.Place(new Vector3(0, 0, 3));
        Host.Place(new Vector3(0, 0, 5));
        Tick("在安装模块后旋转", false);
        // Each placement adds 30 degrees after the block is down: the first block goes in at 0 and
        // the second at 30, which leaves the rotation at 60.
        Assert.Equal(60, Host.World().PlacementRotation);
        Near(new Vector3(0, 0, 30), Host.Blocks().Last().Euler);
    }

    [Fact]
    public void ForceSkinShowsTheSkinChosenForTheType()
    {
        Start();
        Host.ChooseSkin(1, "Gold");
        Host.ChooseBlock(1);
        Editor(true);
        Tick("强制使用自定义模块模型", true);
        Host.Place(new Vector3(0, 0, 3));
        Tick("强制使用自定义模块模型", false);
        Assert.Equal("Gold", Host.Blocks().Last().Skin);
    }

    [Fact]
    public void PlaceAtPositionAddsABlockThatIsThenChangedLikeAPlacedOne()
    {
        Start();
        Host.ChooseBlock(2);
        Type("安装偏移量", "1", "2", "3", "0", "90", "0");
        Editor(true);
        Tick("比例", true);
        Type("比例", "2", "2", "2");
        // Clicking this places a block from the offset fields, and the scale option is then
        // applied to it as well.
        Host.Click("以指定的\n位置/角度\n放置模块");
        Editor(false);
        Editor(true);
        Tick("比例", false);
        Type("安装偏移量", "0", "0", "0", "0", "0", "0");
        BlockView block = Host.Blocks().Last();
        Assert.Equal(2, block.ID);
        Near(new Vector3(1, 2, 3), block.Position);
        Near(new Vector3(0, 90, 0), block.Euler);
        Assert.Equal(new Vector3(2, 2, 2), block.Scale);
        // Adding the block and scaling it leave two undo steps.
        Assert.Equal(2, Host.World().UndoSteps);
    }

    [Fact]
    public void PlacementOffsetAtTheAttachPointIsSetAndReset()
    {
        Start();
        Editor(true);
        Type("相对于连接点位置，将模块在安装时偏移", "0", "1", "0");
        Type("上面那个偏移的旋转量（相当于改变了安装面的朝向）", "0", "90", "0");
        Apply("相对于连接点位置，将模块在安装时偏移");
        Editor(false);
        Host.Place(new Vector3(0, 0, 3));
        Near(new Vector3(0, 1, 3), Host.Blocks().Last().Position);
        Near(new Vector3(0, 90, 0), Host.Blocks().Last().Euler);
        Editor(true);
        Host.Click("恢复默认（并不会重写数值）");
        // Resetting clears the stored offset while the typed field values stay.
        Assert.Equal(Vector3.zero, Host.World().PlacementOffsetPosition);
    }

    [Fact]
    public void HoldingLeftAltPlacesABlockUnchanged()
    {
        Start();
        Tick("安装偏移量", true);
        Type("安装偏移量", "1", "0", "0");
        Host.Hold(KeyCode.LeftAlt);
        Host.Place(new Vector3(0, 0, 3));
        Host.Release(KeyCode.LeftAlt);
        Tick("安装偏移量", false);
        Assert.Equal(new Vector3(0, 0, 3), Host.Blocks().Last().Position);
        // Holding Left Alt skips the offset, so the block keeps its spot and no undo step is
        // recorded.
        Assert.Equal(0, Host.World().UndoSteps);
    }

    [Fact]
    public void FieldsThatDoNotParseCountAsNoOffsetFullColourAndUnitScale()
    {
        Start();
        Editor(true);
        Tick("安装偏移量", true);
        Type("安装偏移量", "x", "1", "0");
        Tick("颜色", true);
        Type("颜色", "x", "0", "0", "1");
        Tick("比例", true);
        Type("比例", "x", "2", "2");
        Host.Place(new Vector3(0, 0, 3));
        Tick("安装偏移量", false);
        Tick("颜色", false);
        Tick("比例", false);
        Type("安装偏移量", "0", "0", "0");
        BlockView block = Host.Blocks().Last();
        // Entries that fail to parse fall back: "x" counts as 0 for an offset, so (x,1,0) moves
        // (0,0,3) to (0,1,3). It counts as 1 for colour, giving red 1, and as 1 for scale, giving
        // (1,2,2).
        Assert.Equal(new Vector3(0, 1, 3), block.Position);
        Assert.Equal(new Color(1, 0, 0, 1), block.Color);
        Assert.Equal(new Vector3(1, 2, 2), block.Scale);
    }
}
