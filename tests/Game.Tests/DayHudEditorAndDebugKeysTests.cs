/*
 * Runs a new game and checks several systems by stepping frames and reading DayManager,
 * RenderSettings, the save and the HUD objects. These are the day clock's speed and its pause
 * before a tutorial line, the fog of the night and of the nearest sky zone, the money counter's
 * fade, the yard the level editor builds, and the debug keys. Every test reaches the day through
 * the shared Day accessor, which calls DayManager.Get on each use.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The day's cycle and thiefGuild's sky zones (the guild's, and the lava's at (-30, 0, -60)), the
/// HUD, the level editor's yardModel and the debug keys (README, scene stand-ins).
/// </summary>
public class DayHudEditorAndDebugKeysTests : World
{
    static DayManager Day => DayManager.Get();

    [Fact]
    public void TheDayTurnsInAMinuteAndTheFogFollowsTheNightAndTheNearestSkyZone()
    {
        NewGame();
        float start = Day.normalizedTime;
        Run(15);
        // Fifteen seconds should move the clock a quarter turn, so a full day takes sixty.
        // Mathf.Repeat wraps the difference into [0, 1), so a start of 0.9 that ends at 0.15 still
        // reads 0.25.
        Assert.InRange(Mathf.Repeat(Day.normalizedTime - start, 1), 0.24f, 0.26f);

        // At 0.95 the clock is deep in the night, so one short run is enough for the night factor
        // to reach 1 and for the guild's night fog to apply.
        Day.normalizedTime = 0.95f;
        Run(0.1f);
        Assert.Equal(1, Day.GetNightFactor());
        // the guild's night fog
        Assert.Equal(0.05f, RenderSettings.fogColor.r, 3);
        Assert.Equal(0.2f, RenderSettings.fogColor.b, 3);

        Day.normalizedTime = 0.5f;
        // At noon this spot is ten metres from the lava zone's centre at (-30, 0, -60). The three
        // seconds give the fog time to blend toward that zone's red.
        Hero.SetPosition(new Vector3(-30, 0.5f, -50), Quaternion.identity);
        Run(3);
        // within the lava's zone, its red day fog
        Assert.True(RenderSettings.fogColor.r > 0.9f && RenderSettings.fogColor.b < 0.5f);
        // the registered cloud zone (0.6) leaves the world's clouds the rest
        Assert.Equal(0.4f, Day.defautCloudManagers[0].localRateFactor, 3);
    }

    [Fact]
    public void TimeStandsStillFromGameStartToTuto054AndIndoorsItIsMidMorning()
    {
        NewGame();
        // While gameStart is in the story and tuto054 has not been said, two seconds pass without
        // the clock moving. Marking tuto054 as Said lets the clock run again.
        SavedGame.Get().story["gameStart"] = string.Empty;
        float start = Day.normalizedTime;
        Run(2);
        Assert.Equal(start, Day.normalizedTime);
        SavedGame.Get().dialogs["tuto054"] = "Said";
        Run(2);
        Assert.NotEqual(start, Day.normalizedTime);

        // Loading boDungeon pins the clock at exactly 0.15 and switches the sun object off.
        StoryManager.Get().LoadLevel("boDungeon");
        Run(4);
        Assert.Equal(0.15f, Day.normalizedTime);
        Assert.False(Day.transform.Find("sun").gameObject.activeSelf);
    }

    [Fact]
    public void MoneyShowsWhileItRollsAndFadesAfterward()
    {
        NewGame();
        Animator money = UI("hud/money").GetComponent<Animator>();
        // After five seconds with no change in money, the panel's Animator has settled in FadeOut.
        Run(5);
        Assert.True(money.GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
        Tap(KeyCode.F4);
        // F4 fades the panel in at once. The counter then rolls, so just after the tap it shows
        // something between 1 and 999 rather than the final sum.
        Assert.True(money.GetCurrentAnimatorStateInfo(0).IsName("FadeIn"));
        Assert.InRange(int.Parse(UI("hud/money/text").GetComponent<UnityEngine.UI.Text>().text), 1, 999);
        // After 25 more seconds the roll has reached 1000, the amount the debug key test checks.
        // Five seconds after that with no change, the panel fades out again.
        Run(25);
        Assert.Equal("1000", UI("hud/money/text").GetComponent<UnityEngine.UI.Text>().text);
        Run(5);
        Assert.True(money.GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
    }

    [Fact]
    public void TheLevelEditorBuildsTheYardFromItsPlacementModel()
    {
        NewGame();
        // The generated root holds what the editor placed from the model. It should have two
        // children, and the second is a Breakable at (63, 1, 60).
        Transform built = GameObject.Find("yardModelGenerated").transform;
        Assert.Equal(2, built.childCount);
        Assert.NotNull(built.GetChild(1).GetComponent<Breakable>());
        Assert.Equal(new Vector3(63, 1, 60), built.GetChild(1).position);
        // The wall's collider copy must be tagged Climbable and carry a MeshCollider. The norender
        // floor keeps its object with its Renderer turned off, and the crate entry no longer
        // exists under yardModel.
        Transform wall = GameObject.Find("yardModelColliders/wall_collider").transform;
        Assert.True(wall.CompareTag("Climbable") && wall.GetComponent<MeshCollider>() != null);
        Assert.False(GameObject.Find("yardModel/floor_norender").GetComponent<Renderer>().enabled);
        Assert.Null(GameObject.Find("yardModel/ppCrate_001"));
    }

    [Fact]
    public void TheDebugKeysGiveMoneyTimeScaleItemsAndANewGameInTheHub()
    {
        NewGame();
        // F4 sets the money to exactly 1000, and O raises the time scale from 1 to 1.1.
        Tap(KeyCode.F4);
        Assert.Equal(1000, SavedGame.Get().hero.money);
        Tap(KeyCode.O);
        Assert.Equal(1.1f, Time.timeScale, 3);
        // After L and F9, the stored master music volume reads -80.
        Tap(KeyCode.L);
        Tap(KeyCode.F9);
        Assert.Equal(-80, PlayerPrefs.GetFloat("MasterMusicVolume"));
        // Keypad8 enables the bomb, and U turns the OilPaint effect off on the main camera.
        Tap(KeyCode.Keypad8);
        Assert.True(SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled);
        Tap(KeyCode.U);
        Assert.False(Camera.main.GetComponent<OilPaint.OilPaint>().enabled);
        // End starts a new game. Ten seconds later the hub is active and the money is back to 0.
        Tap(KeyCode.End);
        Run(10);
        Assert.Equal("hub", SceneManager.GetActiveScene().name);
        Assert.Equal(0, SavedGame.Get().hero.money);
    }
}
