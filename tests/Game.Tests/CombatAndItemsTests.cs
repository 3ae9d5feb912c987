/*
 * Exercises the hero's weapons and items through simulated input. ReInput presses and axes and a
 * set mouse position stand for the player, and Run advances time. The results are read back from
 * the hero's state, the saved game, live projectiles and the HUD. The NewGame, Hold, Wheel and
 * TurnCamera helpers wrap the common input patterns, and each test begins with NewGame granting
 * the items it needs before choosing the secondary item or song.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;
using State = MainCharacterControl.State;

/// <summary>
/// The staff, the secondary items, the item wheel and the flute, played in the thiefGuild stand-in
/// after a new game: the crate to the hero's +x, the growing tree behind him, the tower beyond the
/// pool (README, scene stand-ins).
/// </summary>
public class CombatAndItemsTests : World
{
    static HeroSaveData Saved => SavedGame.Get().hero;

    /// <summary>
    /// Hides World.NewGame and calls it by its full name, since a bare NewGame() here would call
    /// itself. The listed items are enabled once the fresh save exists.
    /// </summary>
    static void NewGame(params ItemName[] items)
    {
        World.NewGame();
        foreach (ItemName i in items) Saved.EnableItem(i);
    }

    /// <summary>
    /// The extra 0.1 s after the release gives the game a frame span to act on it before the caller
    /// checks anything.
    /// </summary>
    static void Hold(string action, float seconds)
    {
        ReInput.Press(action);
        Run(seconds);
        ReInput.Release(action);
        Run(0.1f);
    }

    /// <summary>Opens the wheel and clicks with the mouse at that angle from the screen's centre.</summary>
    static void Wheel(float degrees)
    {
        Tap("Item Menu");
        float a = degrees * Mathf.Deg2Rad;
        // The click lands 100 px from the centre, with screen y growing upward. For example, 45
        // degrees gives about (+71, +71) from the centre, up and right; 0 is straight right and
        // -90 straight down.
        Input.mousePosition = new Vector3(Screen.width / 2f + 100 * Mathf.Cos(a), Screen.height / 2f + 100 * Mathf.Sin(a), 0);
        Tap("Fire1");
        Run(0.2f);
    }

    static void TurnCamera(float mouseX, float seconds)
    {
        ReInput.SetAxis("Mouse X", mouseX);
        Run(seconds);
        ReInput.SetAxis("Mouse X", 0);
    }

    /// <summary>
    /// Counts live projectiles by name, and instantiated copies carry the (Clone) suffix, hence
    /// names such as arrowRoot(Clone).
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<Projectile>().Count(p => p.name == name);

    [Fact]
    public void AHeldSwingIsTheMegaAttack()
    {
        NewGame(ItemName.Bo);
        // Facing -x (yaw 270), holding Fire1 for 1.5 s makes the swing a mega attack, shown by the
        // staff's damage of 5, and a second later the hero is running again.
        Hero.SetPosition(new Vector3(2.5f, 0.5f, 10), Quaternion.Euler(0, 270, 0));
        Hold("Fire1", 1.5f);
        Assert.Equal(State.Slash, Hero.GetState());
        Assert.Equal(5, Hero.GetHeldItem(ItemName.Bo).GetComponent<Weapon>().damage);
        Run(1);
        Assert.Equal(State.Run, Hero.GetState());
    }

    [Fact]
    public void AQuickSwingBreaksTheCrate()
    {
        NewGame(ItemName.Bo);
        // At x 6.5 facing +x (yaw 90) the crate is within reach of a tap, and the save then
        // records it as destroyed.
        Hero.SetPosition(new Vector3(6.5f, 0.5f, 10), Quaternion.Euler(0, 90, 0));
        Tap("Fire1");
        Assert.Equal(State.Slash, Hero.GetState());
        Run(0.5f);
        Assert.Null(GameObject.Find("thiefGuild/crate"));
        Assert.Equal("destroy", SavedGame.Get().items["thiefGuild/crate"]);
    }

    [Fact]
    public void ASlingStoneFliesAndBreaksTheCrate()
    {
        NewGame(ItemName.Stones);
        SavedGame.Get().controls.secondary = ItemName.Stones;
        // The camera is turned for 0.5 s at Mouse X -1 from where NewGame leaves the hero, before
        // the stone is thrown.
        TurnCamera(-1, 0.5f);
        Hold("Fire2", 0.5f);
        Assert.Equal(1, Count("slingStoneRoot(Clone)"));
        Run(0.5f);
        Assert.Null(GameObject.Find("thiefGuild/crate"));
    }

    [Fact]
    public void EachArrowSpendsOneAndNoneFliesWhenTheQuiverIsEmpty()
    {
        NewGame(ItemName.Arrow);
        // With a single arrow, the first shot spends it and the HUD reads 0. The second hold fires
        // nothing, so the count stays at 1.
        Saved.items[(int)ItemName.Arrow].ammo = 1;
        SavedGame.Get().controls.secondary = ItemName.Arrow;
        Hold("Fire2", 0.3f);
        Assert.Equal(0, Saved.items[(int)ItemName.Arrow].ammo);
        Assert.Equal(1, Count("arrowRoot(Clone)"));
        Assert.Equal("0", UI("hud/item/ammo").GetComponent<UnityEngine.UI.Text>().text);
        Hold("Fire2", 0.3f);
        Assert.Equal(0, Saved.items[(int)ItemName.Arrow].ammo);
        Assert.Equal(1, Count("arrowRoot(Clone)"));
    }

    [Fact]
    public void TheGrapplePullsTheHeroOntoTheClimbableTower()
    {
        NewGame(ItemName.Grapple, ItemName.MagneticGauntlet);
        SavedGame.Get().controls.secondary = ItemName.Grapple;
        Hero.SetPosition(new Vector3(4, 0.5f, 4), Quaternion.Euler(0, 180, 0));
        // Mouse Y is held at 0.5 for 0.15 s before firing. One second of hold has the hero
        // grappling, and one second more has him climbing the tower at z -11.5, compared to one
        // decimal place.
        ReInput.SetAxis("Mouse Y", 0.5f);
        Run(0.15f);
        ReInput.SetAxis("Mouse Y", 0);
        Hold("Fire2", 1);
        Assert.Equal(State.Graple, Hero.GetState());
        Run(1);
        Assert.Equal(State.Climb, Hero.GetState());
        Assert.Equal(-11.5f, Hero.transform.position.z, 1);
    }

    [Fact]
    public void TheWheelPicksTheSectorUnderTheMouseAndTheAppleHealsOnlyAWoundedHero()
    {
        NewGame(ItemName.Arrow, ItemName.Bomb, ItemName.Apple);
        Saved.items[(int)ItemName.Apple].ammo = 2;
        // The wheel is tried at 45 and then -135 degrees, and the menu closes after each. At 135,
        // the apple leaves the menu open, and with full life that click eats none, so both apples
        // remain. Only after life is set to 3 does Fire1 eat one, for 4. Cancelling keeps bombs as
        // the secondary item.
        Wheel(45);
        Assert.Equal(ItemName.Arrow, SavedGame.Get().controls.secondary);
        Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
        Wheel(-135);
        Assert.Equal(ItemName.Bomb, SavedGame.Get().controls.secondary);

        Wheel(135);
        Assert.Equal(GameManager.InGameState.WeaponMenu, GameManager.GetInGameState());
        Assert.Equal(2, Saved.items[(int)ItemName.Apple].ammo);
        Saved.life = 3;
        Tap("Fire1");
        Assert.Equal(4, Saved.life);
        Assert.Equal(1, Saved.items[(int)ItemName.Apple].ammo);
        Tap("UICancel");
        Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
        Assert.Equal(ItemName.Bomb, SavedGame.Get().controls.secondary);
    }

    [Fact]
    public void TheFluteSongsTurnTheDayAndGrowTheTree()
    {
        NewGame(ItemName.Flute);
        SavedGame.Get().inventory["musicDayNight"] = 1;
        SavedGame.Get().inventory["musicGrow"] = 1;
        SavedGame.Get().controls.secondary = ItemName.Flute;
        // The flute is triggered with Fire2 before each wheel choice. At 180 the song is day and
        // night, which moves normalizedTime by 0.1 to 0.14 in one second and adds a priority 10
        // MusicZone; 0 is the grow song.
        Tap("Fire2");
        Run(0.2f);
        Wheel(180);
        Assert.Equal(MusicName.DayNight, SavedGame.Get().controls.music);
        float time = DayManager.Get().normalizedTime;
        Run(1);
        Assert.InRange(DayManager.Get().normalizedTime - time, 0.1f, 0.14f);
        Assert.NotNull(Object.FindObjectsOfType<MusicZone>().SingleOrDefault(z => z.priority == 10));

        Wheel(0);
        Assert.Equal(MusicName.Grow, SavedGame.Get().controls.music);
        // After 1.1 s of the grow song, the tree's mechanics entry reads 1 and its tag is
        // Climbable.
        Run(1.1f);
        Assert.Equal(1, SavedGame.Get().mechanics["thiefGuild/growingTree"]);
        Assert.Equal("Climbable", GameObject.Find("thiefGuild/growingTree").tag);
    }

    [Fact]
    public void TheSleepSongPutsAGuardOnItsRoundsToSleep()
    {
        NewGame(ItemName.Flute);
        SavedGame.Get().inventory["musicHidden"] = 1;
        SavedGame.Get().controls.secondary = ItemName.Flute;
        Ia guard = GameObject.Find("thiefGuild/bob").GetComponent<Ia>();
        // The hero stands 5 m behind the guard, facing the way it faces. At -90, straight down,
        // the wheel picks the sleep song, and the guard is asleep 1.1 s later.
        Hero.SetPosition(guard.transform.position - 5 * guard.transform.forward, guard.transform.rotation);
        Tap("Fire2");
        Run(0.2f);
        Wheel(-90);
        Assert.Equal(MusicName.Sleep, SavedGame.Get().controls.music);
        Run(1.1f);
        Assert.Equal(Ia.State.Sleep, guard.GetState());
    }
}
