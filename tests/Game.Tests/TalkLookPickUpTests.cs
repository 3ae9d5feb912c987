/*
 * Plays one level after a new game and checks the hero's interactions by placing the hero with
 * ActAt or Hero.SetPosition and answering dialogs. Each test asserts on the dialog line shown, on
 * money, and on the SavedGame dictionaries: story for flags, dialogs for lines already said, items
 * for pickups and chests, and flowers and soldFlowers for the flower trade. Two tests reload the
 * level to check that a taken item and an opened chest keep their state.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Talking, paying, looking, picking up and opening chests in the thiefGuild stand-in after a new
/// game: the NPCs in a row at z 24, the pickups on x 4 from z 30, the sign and the barrel on x -4,
/// the chests on x 12 (README, scene stand-ins).
/// </summary>
public class TalkLookPickUpTests : World
{
    static SavedGame Save => SavedGame.Get();

    static string Line => UIManager.Get().dialogLine.text;

    [Fact]
    public void MasterJoshSpeaksByTheStoryAndSellsALesson()
    {
        NewGame();
        // Removing tutorialFinished selects the master's first line through the story.
        Save.story.Remove("tutorialFinished");
        ActAt(-4, 23.2f);
        Assert.True(MasterManager.dialogPlayer.IsPlaying());
        Assert.Equal("masterJoshFollowBoris", Line);
        Assert.Equal("masterJosh", UIManager.Get().characterName.text);
        Tap("Fire1");
        Assert.False(MasterManager.dialogPlayer.IsPlaying());

        Save.story["tutorialFinished"] = "Done";
        Save.hero.money = 40;
        // With the flag set and money at 40, another Fire1 opens his lesson offer.
        Tap("Fire1");
        Assert.Equal("masterJoshTutorialSelect", Line);
        UIManager.Get().Answer(0);
        // The first answer buys the lesson: 40 minus 30 leaves 10, and tutorialBoToDo is set.
        Assert.Equal(10, Save.hero.money);
        Assert.True(Save.story.ContainsKey("tutorialBoToDo"));
        Assert.Equal("tutorialBoGo", Line);
        Assert.True(Save.dialogs.ContainsKey("masterJoshTutorialSelect"));
    }

    [Fact]
    public void TheShipPostSailsToZephyrIslandForTwo()
    {
        NewGame();
        Save.hero.money = 3;
        ActAt(12, 23.2f);
        Assert.Equal("earthIslandPostIntro", Line);
        Tap("Fire1");
        Assert.Equal("earthIslandPost", Line);
        UIManager.Get().Answer(0);
        // The first answer pays the fare: 3 minus 2 leaves 1, and eight seconds later zephyrIsland
        // is the active scene.
        Assert.Equal(1, Save.hero.money);
        Run(8);
        Assert.Equal("zephyrIsland", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheBarrelGivesItsHiddenItemOnceAndTheSignIsRead()
    {
        NewGame();
        ActAt(-4, 30.4f);
        Assert.Equal("constructionPanel", Line);
        Tap("Fire1");

        ActAt(-4, 35.4f);
        Run(0.5f);
        // Looking into the barrel gives 1 money and sets its looked flag under the level's path.
        Assert.Equal(1, Save.hero.money);
        Assert.True(Save.story.ContainsKey("thiefGuild/oldBarrelLooked"));
        Tap("Fire1");
        Run(1);
        Tap("Fire1");
        // Acting on the barrel again leaves money at 1, so its item is given once.
        Assert.Equal(1, Save.hero.money);
    }

    [Fact]
    public void PickedUpThingsCountAndStayGoneAfterAReload()
    {
        NewGame();
        ReInput.SetAxis("Vertical", -1);
        // Walks with Vertical at -1 for at most 30 steps of 0.4 seconds, 12 seconds in all,
        // closing any dialog a pickup opens, until linkFound is set.
        for (int i = 0; i < 30 && !Save.story.ContainsKey("linkFound"); i++)
        {
            Run(0.4f);
            if (MasterManager.dialogPlayer.IsPlaying()) Tap("Fire1");
        }
        ReInput.SetAxis("Vertical", 0);
        Assert.True(Save.hero.items[(int)ItemName.Bo].enabled);
        Assert.Equal(ItemName.Bo, Save.controls.primary);
        Assert.Equal(1, Save.hero.money);
        Assert.True(Save.inventory.ContainsKey("captainKey"));
        Assert.True(Save.story.ContainsKey("linkFound"));
        // The taken bo is recorded as destroy under its level path; the reload then finds no bo
        // but still finds arrowPack.
        Assert.Equal("destroy", Save.items["thiefGuild/bo"]);

        StoryManager.Get().LoadLevel("thiefGuild");
        Run(8);
        Assert.Null(GameObject.Find("thiefGuild/bo"));
        Assert.NotNull(GameObject.Find("thiefGuild/arrowPack"));
    }

    [Fact]
    public void ThePickedUpBoIsShownCloseWhileItsLineShowsAndJumpsAwayOnceItIsLeft()
    {
        NewGame();
        // Set right next to the bo, the hero picks it up, and its line and a close-up cut scene
        // start together.
        Hero.SetPosition(new Vector3(4, 0.5f, 29.3f), Quaternion.identity);
        Run(0.5f);
        Assert.Equal("bo", Line);
        Assert.True(MasterManager.cutSceneManager.IsPlaying());
        Tap("Fire1");
        Assert.True(Save.dialogs.ContainsKey("bo"));
        Run(2.5f);
        // Two and a half seconds after the line is closed, the close-up is over.
        Assert.False(MasterManager.cutSceneManager.IsPlaying());
    }

    [Fact]
    public void ThePickedUpItemGrowsCloseEvenWhenTheGameTimeStandsStill()
    {
        NewGame();
        Hero.SetPosition(new Vector3(4, 0.5f, 29.3f), Quaternion.identity);
        while (!MasterManager.dialogPlayer.IsPlaying()) Engine.Frame();
        // With the time scale at 0, the item's scalable child still grows past 0.5 within half a
        // second, so its growth does not follow scaled time.
        MasterManager.SetTimeScale(0);
        Run(0.5f);
        Assert.True(Object.FindObjectOfType<TakenItem>().transform.Find("scalable").localScale.x > 0.5f);
    }

    [Fact]
    public void AFlowerIsCountedAndSoldToTheShopAtItsPrice()
    {
        NewGame();
        Hero.SetPosition(new Vector3(4, 0.5f, 44.3f), Quaternion.identity);
        // Walking onto the tulip counts it and leaves money at 5.
        Run(0.3f);
        Assert.Equal(1, Save.flowers["tulip"]);
        Assert.Equal(5, Save.hero.money);
        Tap("Fire1");
        Run(3);

        ActAt(4, 23.2f);
        // The shop offers three answers while a tulip is held.
        Assert.Equal(3, Shown());
        UIManager.Get().Answer(1);
        // The second answer sells the tulip: 5 plus 8 gives 13.
        Assert.Equal(13, Save.hero.money);
        Assert.Equal(1, Save.soldFlowers["tulip"]);
        Tap("Fire1");
        Tap("Fire1");
        // After the sale the shop offers two answers, one fewer than while the tulip was held.
        Assert.Equal(2, Shown());
    }

    /// <summary>
    /// Counts the active children under answerAnchor, which are the answers on screen.
    /// </summary>
    static int Shown()
    {
        int n = 0;
        foreach (Transform a in UIManager.Get().answerAnchor.transform) if (a.gameObject.activeSelf) n++;
        return n;
    }

    [Fact]
    public void AChestOpensOnceAndStaysOpenWhileALockedOneStaysShut()
    {
        NewGame();
        ActAt(12, 30.4f);
        // Opening takes time, so 1.5 seconds run before the chest's saved state and its 1 money
        // are checked.
        Run(1.5f);
        Assert.Equal("opened", Save.items["thiefGuild/chest"]);
        Assert.Equal(1, Save.hero.money);
        Tap("Fire1");
        // Once opened, the chest is no longer openable.
        Assert.False(GameObject.Find("thiefGuild/chest").GetComponent<Chest>().IsOpenable());

        ActAt(12, 36.4f);
        Run(1.5f);
        Assert.False(Save.items.ContainsKey("thiefGuild/lockedChest"));
        Assert.True(GameObject.Find("thiefGuild/lockedChest").GetComponent<Chest>().IsOpenable());

        StoryManager.Get().LoadLevel("thiefGuild");
        Run(8);
        // After the reload the chest comes back opened.
        Assert.True(GameObject.Find("thiefGuild/chest").GetComponent<Chest>().IsOpened());

        // an empty chest, never opened, still opens
        Chest empty = GameObject.Find("thiefGuild/lockedChest").GetComponent<Chest>();
        empty.loot = string.Empty;
        empty.Open();
        Assert.True(empty.GetComponentInChildren<Animation>().IsPlaying("open"));
    }
}
