using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The tutorial in thiefGuildTutorial000 (masterJosh tagged Instructor in thiefGuild), the Bo
/// lesson in boDungeon, the credits (README, scene stand-ins).
/// </summary>
public class TutorialAndCreditsTests : World
{
    /// <summary>The dialog line shown now (a line is said, in SavedGame.dialogs, once it is left).</summary>
    static bool Shows(string key) => MasterManager.dialogPlayer.IsPlaying() && UIManager.Get().dialogLine.text == key;

    static bool Loaded(string scene) => Enumerable.Range(0, SceneManager.sceneCount).Any(i => SceneManager.GetSceneAt(i).name == scene);

    /// <summary>A new game from the title, its intro skipped, at the tutorial's first step (See).</summary>
    static void NewGameIntoTheTutorial()
    {
        Boot();
        Click("mainMenu/buttons/play");
        Run(5.5f);
        Tap("Fire1");
        Tap("Fire1");
        Run(3);
    }

    [Fact]
    public void ANewGameWalksTheTutorialFromLookingAtTheMasterToItsEnd()
    {
        NewGameIntoTheTutorial();
        Assert.True(Loaded("thiefGuildTutorial000"));

        // See: moving instead of looking is a fault; looking at him two seconds passes
        ReInput.SetAxis("Horizontal", 1);
        Run(0.2f);
        ReInput.SetAxis("Horizontal", 0);
        Assert.True(Shows("tuto01Fail1"));
        Assert.Equal(new Vector3(4, 0.5f, 10), Hero.transform.position);
        Tap("Fire1");
        ReInput.SetAxis("Mouse X", -1);
        Run(1);
        ReInput.SetAxis("Mouse X", 0);
        Run(3);
        Assert.True(Shows("tuto01WellDone"));
        Tap("Fire1");
        Run(4);
        Assert.True(SavedGame.Get().story.ContainsKey("tutorial1"));

        // Run, then RunAndSee and Climb, each from the story keys after its reload
        Hero.SetPosition(new Vector3(-3, 0.5f, 23), Quaternion.Euler(0, 315, 0));
        Run(0.5f);
        foreach (string key in new[] { "tuto02WellDone", "tuto03WellDone", "tuto04WellDone" })
        {
            Assert.True(Shows(key), key);
            Tap("Fire1");
            Run(4.5f);
        }
        Assert.True(SavedGame.Get().story.ContainsKey("tutorialFinished"));
        Assert.False(Loaded("thiefGuildTutorial000"));
        Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
    }

    [Fact]
    public void TheHeroWalksAgainOnceTheTutorialIsLeftAtItsFirstStep()
    {
        NewGameIntoTheTutorial();
        Assert.False(Hero.enableMove);

        Tap(KeyCode.End);
        Run(10);
        Vector3 start = Hero.transform.position;
        ReInput.SetAxis("Vertical", 1);
        Run(0.5f);
        ReInput.SetAxis("Vertical", 0);
        Assert.True(Vector3.Distance(start, Hero.transform.position) > 1);
    }

    [Fact]
    public void AfterTheTutorialTheBoughtBoLessonIsTheStepAndEndsWhenBobSleeps()
    {
        NewGame();
        foreach (string key in new[] { "tutorial1", "tutorial2", "tutorial3", "tutorial4", "tutorialBoToDo" })
            SavedGame.Get().story[key] = "Done";
        StoryManager.Get().LoadLevel("boDungeon");
        Run(4);
        Ia bob = GameObject.Find("boDungeon/bob").GetComponent<Ia>();
        Assert.True(bob.keepCalm);

        ActAt(0, 23);
        Assert.True(Shows("tutoBoTakeBo"));
        Tap("Fire1");
        Tap("Fire1");
        Assert.False(bob.keepCalm);
        Assert.True(SavedGame.Get().hero.items[(int)ItemName.Bo].enabled);
        // the bo's first pickup spoke; its close-up jumps away before the hero acts again
        Run(2);

        Hero.SetPosition(new Vector3(-4, 0.5f, 33), Quaternion.identity);
        Run(0.2f);
        Tap("Fire1");
        Run(0.5f);
        // bob's drop may fall to the hero, whose first pickup of it speaks and holds the lesson
        if (MasterManager.dialogPlayer.IsPlaying()) Tap("Fire1");
        Run(2.5f);
        Assert.Equal(Ia.State.Sleep, bob.GetState());
        Assert.True(Shows("tutoBoWellDone"));
        Tap("Fire1");
        Assert.True(SavedGame.Get().story.ContainsKey("tutorialBoDone"));
    }

    [Fact]
    public void WithTheTutorialDoneAndNoLessonBoughtTheDungeonHoldsTheHeroBackInNothing()
    {
        NewGame();
        foreach (string key in new[] { "tutorial1", "tutorial2", "tutorial3", "tutorial4" })
            SavedGame.Get().story[key] = "Done";
        StoryManager.Get().LoadLevel("boDungeon");
        Run(4);
        ReInput.SetAxis("Horizontal", 1);
        Run(0.5f);
        ReInput.SetAxis("Horizontal", 0);
        Assert.True(Hero.enableMove);
        Assert.False(MasterManager.dialogPlayer.IsPlaying());
    }

    [Fact]
    public void TheCreditsScrollAndFire1ReturnsToTheTitle()
    {
        NewGame();
        StoryManager.Get().LoadLevel("credits");
        Run(4);
        Assert.Contains(GUI.DrawnLabels, l => l.text == "Program");

        // a line with no tab is plain text, in both credits' readers
        GUISkin skin = Object.FindObjectOfType<CreditsManager>().skin;
        CreditsManager plain = new GameObject("plainCredits").AddComponent<CreditsManager>();
        plain.skin = skin;
        plain.text = new TextAsset("a plain line");
        var demo = new GameObject("demoCredits");
        new GameObject("text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(demo.transform);
        demo.AddComponent<DemoCreditManager>().text = new[] { new TextAsset("title\taGameBy\na plain line") };
        Run(0.1f);
        Assert.Contains(GUI.DrawnLabels, l => l.text == "a plain line");
        Assert.EndsWith("a plain line\n", demo.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Tap("Fire1");
        Run(4);
        Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
        Assert.True(UI("mainMenu").activeInHierarchy);
    }
}
