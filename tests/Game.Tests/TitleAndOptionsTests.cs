/*
 * Checks the title screen that a boot leaves. It then checks that each option set through the
 * options menu's controls reaches PlayerPrefs, the audio mixer, the UI language and the camera's
 * turn speed, and that the menu then steps back to the title.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleAndOptionsTests : World
{
    [Fact]
    public void BootingShowsTheMainMenuOverZephyrIslandWithTheHeroAtTheTitleFrame()
    {
        Boot();
        Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
        Assert.Equal(UIManager.MenuState.MainMenu, UIManager.Get().GetMenuState());
        Assert.Equal("zephyrIsland", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The hero stands within 0.05 of the title frame, and the camera sits exactly on
        // camera_title.
        Assert.True(Vector3.Distance(GameObject.Find("frame_playerTitle").transform.position, MasterManager.player.transform.position) < 0.05f);
        Assert.Equal(GameObject.Find("camera_title").transform.position, MasterManager.mainCamera.transform.position);
        Assert.Equal("New game", UI("mainMenu/buttons/play/text").GetComponent<Text>().text);
        Assert.Equal(0f, UIManager.Get().GetFadeAlpha());
    }

    [Fact]
    public void OptionsReachPlayerPrefsAndTheCodeThatAppliesThem()
    {
        Boot();
        Click("mainMenu/buttons/options");
        Assert.Equal(UIManager.MenuState.Options, UIManager.Get().GetMenuState());
        Assert.Equal(1f, UI("optionsMenu/buttons/cameraSlider").GetComponent<Slider>().value);

        UI("optionsMenu/buttons/musicSlider").GetComponent<Slider>().value = 0.25f;
        UI("optionsMenu/buttons/cameraSlider").GetComponent<Slider>().value = 2f;
        UI("optionsMenu/buttons/languageDropdown").GetComponent<Dropdown>().value = 1;
        Run(0.1f);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("MasterMusicVolume"));
        // Dropdown entry 1 is stored as Language 0, and the test expects the back button to read
        // Retour with it.
        Assert.Equal(0, PlayerPrefs.GetInt("Language"));
        Assert.Equal("Retour", UI("optionsMenu/buttons/back/text").GetComponent<Text>().text);
        Assert.True(MasterManager.Get().masterMixer.GetFloat("Music", out float music));
        Assert.Equal(0.25f, music);

        // in play, the camera turns twice as fast for the same axis
        GameManager.SetGameGameState();
        // A first UpdateCamera runs in game state with no axis input before the rotation is
        // captured, so the measured turn covers one update with the axis held.
        MasterManager.mainCameraControl.UpdateCamera();
        Rewired.ReInput.SetAxis("Mouse X", 1);
        Quaternion before = MasterManager.mainCamera.transform.rotation;
        MasterManager.mainCameraControl.UpdateCamera();
        float turn = Quaternion.Angle(before, MasterManager.mainCamera.transform.rotation);
        Rewired.ReInput.SetAxis("Mouse X", 0);
        GameManager.SetMenuGameState();
        // The expected turn is 180 degrees per second at full axis, doubled by the slider at 2,
        // over one frame: at a deltaTime of 0.02 that is 7.2 degrees, compared to one decimal.
        Assert.Equal(2 * 180 * Time.deltaTime, turn, 1);

        Click("optionsMenu/buttons/controls");
        Assert.Equal(UIManager.MenuState.Controls, UIManager.Get().GetMenuState());
        UIManager.Get().controlMapper.Close(true);
        Assert.Equal(UIManager.MenuState.Options, UIManager.Get().GetMenuState());
        Click("optionsMenu/buttons/back");
        Assert.Equal(UIManager.MenuState.MainMenu, UIManager.Get().GetMenuState());
    }
}
