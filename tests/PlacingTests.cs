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
        Assert.Equal(new Vector3(2, 2, 2), Host.Blocks().Last().Scale);
        Assert.Equal(1, Host.World().UndoSteps);
        Tick("比例", false);
    }
}
