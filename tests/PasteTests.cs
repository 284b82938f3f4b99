/*
 * Checks the BSG paster. Machine files that WritePaste puts in SavedMachines/BSGPasta are pasted
 * when a block is placed with 在放置模块时插入存档 ticked, a bad file or block is reported, and a selection
 * made with the building tools is saved as a paste and pasted back. Positions are checked against
 * values worked out from the placed point, its rotation, the offset and 比例.
 */
using System.IO;
using System.Linq;
using StandIn;
using TheGuysYouDespise;
using UnityEngine;
using Xunit;

public class PasteTests : ModTest
{
    [Fact]
    public void PasterPastesTheSelectedFileOntoAPlacedBlockAndRefreshReloadsIt()
    {
        // Reset runs before WritePaste, whose move expects XmlSaver's output under this test's
        // data folder, and Start later resets again on the same folder.
        Host.Reset(dataFolder);
        WritePaste("two", new BlockInfo { ID = 1, Position = new Vector3(0, 0, 1) }, new BlockInfo { ID = 2, Position = new Vector3(1, 0, 0), Rotation = Quaternion.Euler(0, 90, 0), Scale = new Vector3(1, 2, 1) });
        Start();
        RunMenuElement("选项", "显示/隐藏存档插入器主界面");
        Host.Click("two.bsg");
        Tick("在放置模块时插入存档", true);
        Tick("安装偏移量", true);
        Type("安装偏移量", "0", "1", "0", "0", "0", "0", "0");
        Editor(true);
        Tick("比例", true);
        Type("比例", "1", "2", "3");
        // Worked trace for block 1: (0, 0, 1) scaled by 比例 (1, 2, 3) is (0, 0, 3), turned 90°
        // about y it is (3, 0, 0), and adding the placed point (0, 0, 5) and the offset (0, 1, 0)
        // gives (3, 1, 5). Block 2's (1, 0, 0) becomes (0, 0, -1), hence (0, 1, 4), and its own
        // 90° adds to the placed 90°.
        Host.Place(new Vector3(0, 0, 5), new Vector3(0, 90, 0));
        Host.Frames();
        Tick("比例", false);
        Editor(false);
        Tick("安装偏移量", false);
        // The placed block itself is not kept: only the pasted blocks follow the ID 0 block that
        // was there before. The expected scale (3, 4, 1) is the block's own (1, 2, 1) times (3, 2,
        // 1), which is 比例 with x and z swapped.
        Assert.Equal(new[] { 0, 1, 2 }, Host.Blocks().Select(b => b.ID));
        Near(new Vector3(3, 1, 5), Host.Blocks()[1].Position);
        Near(new Vector3(0, 1, 4), Host.Blocks()[2].Position);
        Near(new Vector3(0, 180, 0), Host.Blocks()[2].Euler);
        Near(new Vector3(3, 4, 1), Host.Blocks()[2].Scale);

        // After the file is rewritten, 刷新 reloads it, so the next placing pastes only the new ID 3
        // block.
        WritePaste("two", new BlockInfo { ID = 3 });
        Host.Click("刷新");
        Host.Place(new Vector3(0, 0, 9));
        Host.Frames();
        Tick("在放置模块时插入存档", false);
        Assert.Equal(new[] { 0, 1, 2, 3 }, Host.Blocks().Select(b => b.ID));
    }

    [Fact]
    public void AnUnreadableFileIsReportedAndABlockThatFailsIsSkipped()
    {
        Host.Reset(dataFolder);
        WritePaste("bad", new BlockInfo { ID = 99 }, new BlockInfo { ID = 1, Position = new Vector3(0, 0, 1) });
        // A file that is not XML gives an error message and adds no block, leaving only the ID 0
        // block.
        File.WriteAllText(Path.Combine(dataFolder, "SavedMachines", "BSGPasta", "broken.bsg"), "not a machine");
        Start();
        RunMenuElement("选项", "显示/隐藏存档插入器主界面");
        Host.Click("broken.bsg");
        Tick("在放置模块时插入存档", true);
        Host.Place(new Vector3(0, 0, 5));
        Host.Frames();
        Assert.Contains(Host.Messages, m => m == "Error: 尝试粘贴时发生错误!");
        Assert.Single(Host.Blocks());

        // The ID 99 block fails with a reported exception, while the ID 1 block is still pasted at
        // (0, 0, 5) plus (0, 0, 1).
        Host.Click("bad.bsg");
        Host.Place(new Vector3(0, 0, 5));
        Host.Frames();
        Tick("在放置模块时插入存档", false);
        Assert.Contains(Host.Messages, m => m.StartsWith("Exception: 安装模块时发生了错误"));
        Assert.Equal(new[] { 0, 1 }, Host.Blocks().Select(b => b.ID));
        Near(new Vector3(0, 0, 6), Host.Blocks()[1].Position);
    }

    [Fact]
    public void SelectionIsPastedRelativeToTheLastSelectedBlockAndJoinsTheSelection()
    {
        Start(buildingTools: true);
        Host.Place(new Vector3(0, 0, 3));
        Editor(true);
        Tick("比例", true);
        Type("比例", "2", "2", "2");
        Host.Place(new Vector3(2, 0, 3));
        Tick("比例", false);
        Editor(false);
        Host.Select(1, 2);
        RunMenuElement("选项", "显示/隐藏存档插入器主界面");
        // 确定 saves the selection as PreviousBSGPastaMadeFromSelection.bsg both in SavedMachines
        // and in the paster's folder.
        Host.Click("确定");
        Host.Frames();
        Assert.True(File.Exists(Path.Combine(dataFolder, "SavedMachines", "PreviousBSGPastaMadeFromSelection.bsg")));
        Assert.True(File.Exists(Path.Combine(dataFolder, "SavedMachines", "BSGPasta", "PreviousBSGPastaMadeFromSelection.bsg")));

        Host.Press(KeyCode.Return);
        // This 其他 menu entry flips between Enable and Disable, so the new label shows the option
        // is on. It is switched off again after the paste.
        Host.Click("其他");
        Host.Click("Enable Select Blocks After Paste");
        Host.Frames();
        Assert.Contains(Controls, c => c.Label == "Disable Select Blocks After Paste");
        Host.Press(KeyCode.Escape);
        Tick("在放置模块时插入存档", true);
        Host.Place(new Vector3(0, 0, 10), new Vector3(0, 90, 0));
        Host.Frames();
        Tick("在放置模块时插入存档", false);
        RunMenuElement("其他", "Disable Select Blocks After Paste");

        // Blocks are pasted relative to the last selected block, at (2, 0, 3) with scale 2. The
        // first block lies (-2, 0, 0) from it, which divided by 2 is (-1, 0, 0) and turned 90°
        // about y is (0, 0, 1), so it lands at (0, 0, 11) with scale 0.5. The last block lands on
        // the placed point with scale 1.
        BlockView[] pasted = Host.Blocks().Skip(3).ToArray();
        Assert.Equal(2, pasted.Length);
        Near(new Vector3(0, 0, 11), pasted[0].Position);
        Near(new Vector3(0.5f, 0.5f, 0.5f), pasted[0].Scale);
        Near(new Vector3(0, 0, 10), pasted[1].Position);
        Near(new Vector3(1, 1, 1), pasted[1].Scale);
        // The two pasted blocks join the two selected ones, so the selection holds four and the
        // tools are selecting.
        Assert.Equal(4, BuildingTools.Selection.Blocks.Count);
        Assert.True(Host.World().ToolsSelecting);
    }
}
