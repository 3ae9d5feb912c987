/*
 * Checks that an escapable cutscene needs two Fire1 presses to end. The first press only shows the
 * "Skip" hint while the cutscene keeps playing. The second press ends it and stores "Seen" under
 * the intro's key in the saved story.
 */
using UnityEngine;
using Xunit;

public class CutsceneSkipTests : World
{
    [Fact]
    public void AnEscapableCutsceneShowsTheSkipHintOnTheFirstPressAndEndsOnTheSecond()
    {
        Boot();
        Click("mainMenu/buttons/play");
        Run(5.5f);
        Assert.True(MasterManager.cutSceneManager.IsPlaying());
        Tap("Fire1");
        Assert.True(MasterManager.cutSceneManager.IsPlaying());
        Assert.Equal("Skip", UI("infoRoot/info/text").GetComponent<UnityEngine.UI.Text>().text);
        Tap("Fire1");
        Assert.False(MasterManager.cutSceneManager.IsPlaying());
        Assert.Equal("Seen", SavedGame.Get().story["scene000_IntroSeen"]);
    }
}
