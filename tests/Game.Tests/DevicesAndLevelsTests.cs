/*
 * Puts the thiefGuild devices on the row at z 28 through their conditions, then checks level
 * doors, the eagleIsland streaming zone and a music zone. A few objects are also built in code: a
 * switch that is its own target, a Once platform, a desert idol switch and a floating object. Most
 * device tests follow one order. The hero acts on a device that is not ready, and Line reads back
 * its refusal key. Fire1 closes that line, the test meets the condition and then acts again. State
 * that must outlive a reload is read back from the save's mechanics and inventory.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Devices on the row at z 28 of the thiefGuild stand-in, the doors to other levels, the streaming
/// zone of eagleIsland, the zone names and a music zone (README, scene stand-ins).
/// </summary>
public class DevicesAndLevelsTests : World
{
    static SavedGame Save => SavedGame.Get();

    /// <summary>
    /// Device looks only under the thiefGuild root. GameObject.Find returns null for a missing
    /// name, so the GetComponent call then throws and fails the test.
    /// </summary>
    static T Device<T>(string name) where T : Component => GameObject.Find("thiefGuild/" + name).GetComponent<T>();

    /// <summary>
    /// Line reads the dialog line currently on screen, which holds the key of a device's refusal or
    /// description.
    /// </summary>
    static string Line => UIManager.Get().dialogLine.text;

    [Fact]
    public void TheSwitchOpensItsDoorWhichStaysOpenAfterAReload()
    {
        NewGame();
        // The door at x -12.7 is still closed and says so. Fire1 closes that line before the hero
        // uses the switch at x -10.
        ActAt(-12.7f, 28);
        Assert.Equal("closedDoor", Line);
        Tap("Fire1");
        ActAt(-10, 28);
        Run(0.5f);
        Assert.True(Device<Door>("switchedDoor").IsOpened());
        // The switch stores its state in mechanics under "level/name". Reloading thiefGuild
        // rebuilds the door from that entry, so it comes back already open.
        Assert.Equal(1, Save.mechanics["thiefGuild/switchedDoor"]);

        StoryManager.Get().LoadLevel("thiefGuild");
        Run(8);
        Assert.True(Device<Door>("switchedDoor").IsOpened());
    }

    [Fact]
    public void ADoorOpensFromItsOwnSideOnly()
    {
        NewGame();
        // From x -20.9 the door refuses with closedDoorOpenOtherSide. Acting from x -16.7, on its
        // other side, opens it.
        ActAt(-20.9f, 28);
        Assert.Equal("closedDoorOpenOtherSide", Line);
        Tap("Fire1");
        ActAt(-16.7f, 28);
        Assert.True(Device<Door>("door").IsOpened());
    }

    [Fact]
    public void TheKeySwitchWantsPowerThenTheKey()
    {
        NewGame();
        // The key switch checks its conditions in order: first power (offSwitch), then the key
        // (keySwitch). The hero stays in front of it, so each Fire1 either closes the last line or
        // acts again. Once doorSwitch is thrown and captainKey is in the inventory, the last Fire1
        // moves it to state 1.
        ActAt(-24, 28);
        Assert.Equal("offSwitch", Line);
        Tap("Fire1");
        Device<Switch>("doorSwitch").Switch();
        Run(0.5f);
        Tap("Fire1");
        Assert.Equal("keySwitch", Line);
        Tap("Fire1");
        Save.inventory["captainKey"] = 1;
        Tap("Fire1");
        Assert.Equal(1, Device<Switch>("keySwitch").state);
    }

    [Fact]
    public void AnArrowThrowsTheArrowSwitchAndABlastTheBombSwitch()
    {
        NewGame();
        ActAt(-29, 27);
        Assert.Equal("arrowSwitch", Line);
        Tap("Fire1");
        // The arrow starts one metre up at the switch's row and flies along +z at 20 m/s. Its
        // origin is set to the hero, so the hit counts as the hero's shot.
        var arrow = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Items/arrowRoot"), new Vector3(-29, 1, 27), Quaternion.identity);
        arrow.GetComponent<Projectile>().v0 = Vector3.forward * 20;
        arrow.GetComponent<Projectile>().origin = Hero.gameObject;
        Run(0.5f);
        Assert.Equal(1, Device<Switch>("arrowSwitch").state);

        // a switch that is itself the target, a root object
        var own = new GameObject("ownTargetSwitch");
        // The switch stands at z 18 and the arrow starts at z 22 heading along -z at 20 m/s. It
        // covers the 4 m in 0.2 s, well inside the 0.5 s run.
        own.transform.position = new Vector3(-29, 1, 18);
        own.AddComponent<BoxCollider>();
        Switch plain = own.AddComponent<Switch>();
        // This short run gives the new Switch and its collider a frame to start before the arrow
        // exists.
        Run(0.1f);
        arrow = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Items/arrowRoot"), new Vector3(-29, 1, 22), Quaternion.identity);
        arrow.GetComponent<Projectile>().v0 = Vector3.back * 20;
        arrow.GetComponent<Projectile>().origin = Hero.gameObject;
        Run(0.5f);
        Assert.Equal(1, plain.state);

        // A blast whose two points both sit at the bomb switch throws it straight away, without
        // any frame run.
        Projectile.Boom(new Vector3(-36, 1, 30), new Vector3(-36, 1, 30));
        Assert.Equal(1, Device<BombSwitch>("bombSwitch").state);
    }

    [Fact]
    public void TheCapsulePowersTheLaserDownAndThePlatformCarriesTheHero()
    {
        NewGame();
        // Standing in the laser's line at x -45 costs one life, taking a new game's count from 5
        // to 4, as the damage test's first hit does.
        Hero.SetPosition(new Vector3(-45, 0.5f, 28), Quaternion.identity);
        Run(0.5f);
        Assert.Equal(4, Save.hero.life);

        ActAt(-41, 28);
        Assert.Equal("energySource", Line);
        Tap("Fire1");
        // The capsule is handed over while the energySource line is showing. The next Fire1 uses
        // it: the laser goes to state 1 and the capsule's inventory key is removed, not left at 0.
        // Two more seconds in the beam then cost no life.
        Save.inventory["magnetiteCapsule"] = 1;
        Run(1.5f);
        Tap("Fire1");
        Assert.Equal(1, Device<Laser>("laser").state);
        Assert.False(Save.inventory.ContainsKey("magnetiteCapsule"));
        Hero.SetPosition(new Vector3(-45, 0.5f, 28), Quaternion.identity);
        Run(2);
        Assert.Equal(4, Save.hero.life);

        // Acting at x -50 sets off the platform, and after five seconds it has carried the hero up
        // to y 4.5 and along to z 38.
        ActAt(-50, 28);
        Run(5);
        Assert.Equal(4.5f, Hero.transform.position.y, 1);
        Assert.Equal(38, Hero.transform.position.z, 0);
    }

    [Fact]
    public void TheWeightPlateHoldsWhileTheHeroStandsOnItAndRisesTwoSecondsAfter()
    {
        NewGame();
        // The plate at x -33 reads 1 within 0.3 s of the hero standing on it. Once he steps off to
        // z 22 it still reads 1 at 1.5 s and reads 0 by 2.5 s, so it lets go somewhere in that
        // second.
        Hero.SetPosition(new Vector3(-33, 0.5f, 28), Quaternion.identity);
        Run(0.3f);
        Assert.Equal(1, Device<WeightSwitch>("weightPlate").state);
        Hero.SetPosition(new Vector3(-33, 0.5f, 22), Quaternion.identity);
        Run(1.5f);
        Assert.Equal(1, Device<WeightSwitch>("weightPlate").state);
        Run(1);
        Assert.Equal(0, Device<WeightSwitch>("weightPlate").state);
    }

    [Fact]
    public void ADoorToAnotherLevelLoadsOnFire1AndTheHubsOnContact()
    {
        NewGame();
        // A new game starts in thiefGuild, marks it Visited and shows its name in the zone
        // message.
        Assert.Equal("Visited", Save.story["thiefGuildVisited"]);
        Assert.Contains("Thieves' Guild", UI("hud/zoneMessage/text").GetComponent<UnityEngine.UI.Text>().text);
        // The door at (20, 4) needs Fire1 and loads zephyrIsland within eight seconds. In the hub,
        // merely standing at (4, 20) loads thiefGuild.
        ActAt(20, 4);
        Run(8);
        Assert.Equal("zephyrIsland", SceneManager.GetActiveScene().name);

        StoryManager.Get().LoadLevel("hub");
        Run(8);
        Assert.Equal("hub", SceneManager.GetActiveScene().name);
        Hero.SetPosition(new Vector3(4, 0.5f, 20), Quaternion.identity);
        Run(8);
        Assert.Equal("thiefGuild", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EagleIslandStreamsInWithinHalfItsRadiusAndOutBeyondMoreThanHalf()
    {
        NewGame();
        // eagleIsland loads beside the active scene, so Loaded checks every loaded scene instead
        // of the active one.
        bool Loaded() => Enumerable.Range(0, SceneManager.sceneCount).Any(i => SceneManager.GetSceneAt(i).name == "eagleIsland");
        // The island loads somewhere between z 49 and z 52. Walking back, it stays loaded at z 50
        // and unloads by z 46, so the unload edge lies further out than the load edge.
        Hero.SetPosition(new Vector3(-60, 0.5f, 49), Quaternion.identity);
        Run(1);
        Assert.False(Loaded());
        Hero.SetPosition(new Vector3(-60, 0.5f, 52), Quaternion.identity);
        Run(1);
        Assert.True(Loaded());
        // Once loaded, its generated content stays inactive until the hero is well inside at z 74,
        // which also marks the island Visited.
        Assert.False(GameObject.Find("eagleIslandGenerated").transform.GetChild(0).gameObject.activeSelf);
        Hero.SetPosition(new Vector3(-60, 0.5f, 74), Quaternion.identity);
        Run(2);
        Assert.True(GameObject.Find("eagleIslandGenerated").transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Visited", Save.story["eagleIslandVisited"]);
        Hero.SetPosition(new Vector3(-60, 0.5f, 50), Quaternion.identity);
        Run(1);
        Assert.True(Loaded());
        Hero.SetPosition(new Vector3(-60, 0.5f, 46), Quaternion.identity);
        Run(1);
        Assert.False(Loaded());

        // the zone switched off while its level loads takes the load up again once back on
        GameObject zone = GameObject.Find("eagleIslandZone");
        Hero.SetPosition(new Vector3(-60, 0.5f, 52), Quaternion.identity);
        // One frame starts the load. The zone is then switched off for a second while the load
        // runs and switched back on, and it must still finish with the content active at z 74.
        Engine.Frame();
        zone.SetActive(false);
        Run(1);
        zone.SetActive(true);
        Run(1);
        Hero.SetPosition(new Vector3(-60, 0.5f, 74), Quaternion.identity);
        Run(2);
        Assert.True(GameObject.Find("eagleIslandGenerated").transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void APoweredOncePlatformStartedMidPathRunsRoundToThePointBeforeItsStart()
    {
        NewGame();
        // a path of three points 5 m apart going +x from (60, 0.25, -40), the platform at the middle one
        var path = new GameObject("oncePath") { tag = "Path" };
        path.transform.position = new Vector3(60, 0.25f, -50);
        for (int i = 0; i < 3; i++)
        {
            var point = new GameObject("p" + i) { tag = "Path" };
            point.transform.SetParent(path.transform);
            point.transform.position = new Vector3(60 + 5 * i, 0.25f, -40);
        }
        var platform = new GameObject("oncePlatform");
        // The platform sits on p1 at x 65. Over fifteen seconds it must reach p2, wrap round and
        // stop within 0.1 m of p0 at x 60, the point before its start.
        platform.transform.position = new Vector3(65, 0.25f, -40);
        platform.AddComponent<BoxCollider>();
        MovingPlatform once = platform.AddComponent<MovingPlatform>();
        once.type = MovingPlatform.PlatformType.Once;
        // as the level editor sets up the platforms it builds; with no inputs it is powered
        once.InitTransforms();
        Run(15);
        Assert.True(Vector3.Distance(new Vector3(60, 0.25f, -40), once.transform.position) < 0.1f);
    }

    [Fact]
    public void ADesertIdolSwitchShowsItsOwnSwitchClipThroughItsCutscene()
    {
        NewGame();
        var idol = new GameObject("idol");
        idol.transform.position = new Vector3(60, 1, -30);
        // The idol gets an Animation component, and throwing a DesertIdol switch must start the
        // clip by that name on it within a second.
        idol.AddComponent<Animation>();
        Switch s = idol.AddComponent<Switch>();
        s.triggerType = Switch.TriggerType.DesertIdol;
        Run(0.1f);
        s.Switch();
        Run(1);
        Assert.True(idol.GetComponent<Animation>().IsPlaying("desertIdolSwitch_004_switch"));
    }

    [Fact]
    public void AFloatingObjectAtZeroAltitudeKeepsItsPlace()
    {
        // No new game is started here. With randomOffset off, the object keeps x 5 and z 7 while
        // its height settles within half a metre of 0 in 0.5 s.
        var crate = new GameObject("floating");
        crate.transform.position = new Vector3(5, 3, 7);
        crate.AddComponent<FloatingObject>().randomOffset = false;
        Run(0.5f);
        Assert.Equal(5, crate.transform.position.x, 3);
        Assert.Equal(7, crate.transform.position.z, 3);
        Assert.InRange(crate.transform.position.y, -0.5f, 0.5f);
    }

    [Fact]
    public void AMusicZonePlaysItsMusicOverTheOceanWhileTheHeroIsInIt()
    {
        NewGame();
        // Source finds a named child AudioSource under the object tagged MusicManager.
        AudioSource Source(string name) => GameObject.FindGameObjectWithTag("MusicManager").transform.Find(name).GetComponent<AudioSource>();
        // Outside the zone at z 18, after five seconds the intro theme is at full volume and the
        // ocean theme is silent. Five seconds inside the zone at z 30 bring the ocean theme to
        // full.
        Hero.SetPosition(new Vector3(20, 0.5f, 18), Quaternion.identity);
        Run(5);
        Assert.Equal(1, Source("introTheme").volume, 2);
        Assert.Equal(0, Source("oceanTheme").volume, 2);
        Hero.SetPosition(new Vector3(20, 0.5f, 30), Quaternion.identity);
        Run(5);
        Assert.Equal(1, Source("oceanTheme").volume, 2);
    }
}
