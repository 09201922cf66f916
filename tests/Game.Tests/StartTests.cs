/*
 * Two xUnit tests. One boots the game in a fresh folder, plays, quits, then boots again from the
 * same folder to check that the player ID, stage and coin count carry over. The other checks that
 * the serializer reads back a string but throws on a serialized list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IdleEngine.Modules;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootLoadsEveryManagerAndASecondRunResumesTheSave()
    {
        string folder = TestGame.NewFolder();
        GameManager game = TestGame.Boot(folder);
        Assert.Equal(GameManager.ManagersTotal, game.ManagersAwoken);
        string player = BackendManager.instance.playfabID;
        Assert.False(string.IsNullOrEmpty(player));

        // Three frames follow each tap; after 600 rounds the stage must exceed 1 and coins be
        // positive.
        for (int i = 0; i < 600; i++)
        {
            Program.Tap();
            TestGame.Frames(3);
        }
        int stage = OpponentManager.instance.Stage;
        double cash = InventoryManager.instance.InventoryOfItem("coin");
        Assert.True(stage > 1 && cash > 0);
        EngineLoop.Quit();

        // Same folder, so matching values show the state was saved and reloaded.
        TestGame.Boot(folder);
        Assert.Equal(player, BackendManager.instance.playfabID);
        Assert.Equal(stage, OpponentManager.instance.Stage);
        Assert.Equal(cash, InventoryManager.instance.InventoryOfItem("coin"));
    }

    [Fact]
    public void TheSerializerReadsBackTextButRefusesTypesFromOutsideTheGame()
    {
        Assert.Equal("save", Serializer.DeserializeObject(Serializer.SerializeObject("save")));
        string foreign = Serializer.SerializeObject(new List<string> { "save" });
        // A List<string> must fail to deserialize with SerializationException.
        Assert.Throws<SerializationException>(() => Serializer.DeserializeObject(foreign));
    }
}
