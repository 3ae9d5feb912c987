/*
 * Drives the game through its menus with clicks and input to check saving, loading and pausing
 * from end to end. A new game writes a save file, a fresh start lists that file in the load menu,
 * and loading it restores its story, while a file that is not a save is listed as unreadable.
 * Auto-save is checked to wait until the tutorial is finished, and the pause menu is checked to
 * move between its sub-menus and back to the title.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveLoadAndPauseTests : World
{
    const string Slot0 = "saveMenu/Scroll View/Viewport/Content/slot0";

    /// <summary>
    /// Hides the inherited NewGame: it boots to the title, clicks New game and runs six seconds so
    /// the first level has loaded.
    /// </summary>
    static new void NewGame()
    {
        Boot();
        Click("mainMenu/buttons/play");
        Run(6);
    }

    [Fact]
    public void ANewGameWritesASaveThatLoadsBackAtTheNextStart()
    {
        NewGame();
        Assert.Equal("thiefGuild", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
        Assert.True(MasterManager.cutSceneManager.IsPlaying());
        Run(4);
        Assert.False(MasterManager.cutSceneManager.IsPlaying());
        Assert.Equal("Seen", SavedGame.Get().story["scene000_IntroSeen"]);
        // Single throws unless exactly one .sav file is in the working folder, so the new game
        // must have written exactly one file.
        string file = Directory.GetFiles(".", "*.sav").Single();

        Engine.Reset();
        Boot();
        Click("mainMenu/buttons/load");
        Run(0.2f);
        // The label is the slot number counted from 1, then the level's display name, then the
        // played time.
        Assert.Equal("1 - Thieves' Guild 0:00:00", UI(Slot0 + "/label").GetComponent<Text>().text);
        // The story is cleared before the slot is clicked, so the keys asserted after loading can
        // only come from the file.
        SavedGame.Get().story.Clear();
        Click(Slot0);
        Run(6);
        Assert.Equal("thiefGuild", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("Found", SavedGame.Get().story["thiefGuildMap"]);
        Assert.Equal(Path.GetFileName(file), SavedGame.Get().saveName);
        Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
    }

    [Fact]
    public void AnUnreadableSaveIsListedAsSuch()
    {
        File.WriteAllText("broken.sav", "not a save");
        Boot();
        Click("mainMenu/buttons/load");
        Run(0.2f);
        Assert.Equal("1 - Unreadable Save", UI(Slot0 + "/label").GetComponent<Text>().text);
    }

    [Fact]
    public void AutoSaveWritesTheSlotOnlyOnceTheTutorialIsFinished()
    {
        NewGame();
        Run(5);
        SaveLoadManager manager = SaveLoadManager.Get();
        // The delays are shortened to 1 and 2 so that each three-second run below lasts longer
        // than both.
        manager.autoSaveMinDelay = 1;
        manager.autoDumpMinDelay = 2;
        string file = Directory.GetFiles(".", "*.sav").Single();
        System.DateTime written = File.GetLastWriteTimeUtc(file);
        Run(3);
        // Without tutorialFinished the file's write time is unchanged, even after three seconds
        // past the shortened delays.
        Assert.Equal(written, File.GetLastWriteTimeUtc(file));

        SavedGame.Get().story["tutorialFinished"] = "Done";
        SavedGame.Get().hero.money = 77;
        Run(3);
        WaitForSave(manager, file);
        Assert.NotEqual(written, File.GetLastWriteTimeUtc(file));
        // Once the story flag is set the file is rewritten; reading it back shows slot 0 with the
        // money set before the save and the current level.
        Assert.True(manager.LoadSaveDataOnly(file));
        Assert.Equal(77, manager.GetSaves()[0].hero.money);
        Assert.Equal("thiefGuild", manager.GetSaves()[0].level);
    }

    [Fact]
    public void ThePauseMenuOpensInPlayAndStepsBackToTheGame()
    {
        NewGame();
        Run(4);
        // A single Engine.Frame follows the press, so GetMenuDown is checked on the frame of the
        // press itself.
        Rewired.ReInput.Press("UIMenu"); Engine.Frame();
        Assert.True(ControlManager.Get().GetMenuDown());
        Run(0.05f); Rewired.ReInput.Release("UIMenu");
        Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
        Assert.Equal(UIManager.MenuState.InGameMenu, UIManager.Get().GetMenuState());

        Click("inGameMenu/buttons/options");
        Assert.Equal(UIManager.MenuState.Options, UIManager.Get().GetMenuState());
        Click("optionsMenu/buttons/back");
        Assert.Equal(UIManager.MenuState.InGameMenu, UIManager.Get().GetMenuState());
        Click("inGameMenu/buttons/load");
        Run(0.2f);
        Click("saveMenu/back");
        Assert.Equal(UIManager.MenuState.InGameMenu, UIManager.Get().GetMenuState());
        Click("inGameMenu/buttons/play");
        Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());

        // A second pause reopens the in-game menu, and its mainMenu button goes back to the title
        // over zephyrIsland.
        Rewired.ReInput.Press("UIMenu"); Run(0.05f); Rewired.ReInput.Release("UIMenu");
        Click("inGameMenu/buttons/mainMenu");
        Run(3);
        Assert.Equal("zephyrIsland", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(UIManager.MenuState.MainMenu, UIManager.Get().GetMenuState());
        Click("mainMenu/buttons/quit");
        Assert.True(Engine.quitRequested);
    }
}
