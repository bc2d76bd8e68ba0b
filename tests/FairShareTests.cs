// Runs the plugin through the example's host: the local player's rolls unlock once each, other rolls are not shared.
using FishNet.Connection;
using Xunit;

public class FairShareTests
{
    static FairShareTests() => Program.Main(new[] { "3:7", "5:1" });

    [Fact]
    public void LocalRollsAreUnlockedOnceEach()
    {
        Assert.Equal(new[] { "3:7", "5:1" }, SaveManager.Unlocked);
    }

    [Fact]
    public void RollsNotOfTheLocalPlayerAreNotShared()
    {
        int before = SaveManager.Unlocked.Count;
        new SlotMachine().Roll(new Player { Owner = new NetworkConnection() }, 1, 1);
        new SlotMachine().Roll(new Player(), 1, 2);
        new SlotMachine().Roll(null, 1, 3);
        Assert.Equal(before, SaveManager.Unlocked.Count);
    }
}
