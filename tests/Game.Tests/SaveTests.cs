/*
 * Checks SaveLoadManager and SavedGame round trips. A save written by one manager is read back
 * from disk by a new manager, and two slots queued back to back each land in their own file. The
 * deserialization binder maps the save's own type and rejects another, and Clone gives a copy that
 * shares no collections with the original.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : World
{
    [Fact]
    public void ASaveWrittenBySaveLoadManagersThreadIsReadBackThroughItsBinder()
    {
        SaveLoadManager manager = Manager<SaveLoadManager>("SaveLoadManager");
        SavedGame save = SavedGame.Get();
        save.level = "zephyrIsland";
        save.playedTime = 123.5f;
        save.playerPosition = new Vector3(1, 2, 3);
        save.story["tutorialFinished"] = "Done";
        save.inventory["bo"] = 1;
        save.hero.money = 42;
        save.hero.items[(int)ItemName.Bomb].ammo = 7;
        save.hero.MissionComplete("theEgg");

        manager.CreateAndSaveNewSlot(false);
        WaitForSave(manager, save.saveName);

        // Destroying the writer and creating a fresh manager means GetSaves can find the save only
        // on disk.
        Object.DestroyImmediate(manager.gameObject);
        SaveLoadManager reader = Manager<SaveLoadManager>("SaveLoadManager");
        SavedGame loaded = reader.GetSaves().Single();
        Assert.Equal("zephyrIsland", loaded.level);
        Assert.Equal(123.5f, loaded.playedTime);
        Assert.Equal(new Vector3(1, 2, 3), (Vector3)loaded.playerPosition);
        Assert.Equal("Done", loaded.story["tutorialFinished"]);
        Assert.Equal(1, loaded.inventory["bo"]);
        Assert.Equal(92, loaded.hero.money);
        Assert.Equal(7, loaded.hero.items[(int)ItemName.Bomb].ammo);
        Assert.True(loaded.hero.IsMissionComplete("theEgg"));
        Assert.Equal(save.saveName, loaded.saveName);
    }

    [Fact]
    public void TwoSlotsSavedAtOnceEachWriteTheirOwnFileAndBothAreListed()
    {
        SaveLoadManager manager = Manager<SaveLoadManager>("SaveLoadManager");
        SavedGame save = SavedGame.Get();
        string first = save.saveName;
        save.level = "thiefGuild";
        manager.CreateAndSaveNewSlot(false);
        // The second slot is queued right after the first, with no wait in between, under a
        // different file name.
        save.saveName = "second.sav";
        save.level = "eagleIsland";
        manager.CreateAndSaveNewSlot(false);
        WaitForSave(manager, first);
        WaitForSave(manager, "second.sav");

        Object.DestroyImmediate(manager.gameObject);
        SaveLoadManager reader = Manager<SaveLoadManager>("SaveLoadManager");
        // OrderBy makes the check independent of the order in which the files are listed.
        Assert.Equal(new[] { "eagleIsland", "thiefGuild" }, reader.GetSaves().Select(s => s.level).OrderBy(l => l));
        // With two saves listed, index 1 must also resolve to a save.
        Assert.NotNull(reader.GetSave(1));
    }

    [Fact]
    public void TheBinderRefusesATypeThatNoSaveIsMadeOf()
    {
        var binder = new VersionDeserializationBinder();
        // The assembly name Game and type name SavedGame bind to SavedGame, while a framework type
        // such as Hashtable is refused with a SerializationException.
        Assert.Equal(typeof(SavedGame), binder.BindToType("Game", "SavedGame"));
        Assert.Throws<System.Runtime.Serialization.SerializationException>(() =>
            binder.BindToType(typeof(System.Collections.Hashtable).Assembly.FullName, typeof(System.Collections.Hashtable).FullName));
    }

    [Fact]
    public void EachNewSaveGetsItsOwnFileAndCloneSharesNothing()
    {
        var save = new SavedGame();
        save.story["a"] = "1";
        SavedGame copy = save.Clone();
        copy.story["b"] = "2";
        // Changes made through the copy's story and its hero items must not show on the original,
        // so Clone copies both deeply; two new saves also get different file names ending in .sav.
        copy.hero.items[1].enabled = true;
        Assert.False(save.story.ContainsKey("b"));
        Assert.False(save.hero.items[1].enabled);
        Assert.NotEqual(new SavedGame().saveName, save.saveName);
        Assert.EndsWith(".sav", save.saveName);
    }
}
