/*
 * Opens the journal and the map through simulated input and clicks, and reads their texts and
 * visibility. Shown treats an object as hidden if it, or any parent, has an Animator sitting in
 * FadeOut. It also checks mission zones, the ill sheep cured with a fruit, and the map legend and
 * floor. Story and inventory keys are written straight into the save to switch features on in the
 * middle of a test.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The journal, the map, the missions and the ill animals, in the thiefGuild stand-in after a new
/// game: the mission zones on x 12 at z 44 and 48, the ill sheep at (-4, 44) (README).
/// </summary>
public class JournalAndMissionsTests : World
{
    static SavedGame Save => SavedGame.Get();

    /// <summary>
    /// Text throws if the object has no Text component.
    /// </summary>
    static string Text(string path) => UI(path).GetComponent<Text>().text;

    /// <summary>An object under the UI, found even while it is hidden.</summary>
    static GameObject Hidden(string parent, string name) => UI(parent).transform.Find(name).gameObject;

    /// <summary>Shown as a player sees it: active, and under no panel that its Animator holds faded out.</summary>
    static bool Shown(string path)
    {
        GameObject go = UI(path);
        // The walk starts at null for a missing object, so it goes straight to returning false.
        for (Transform t = go ? go.transform : null; t != null; t = t.parent)
            if (t.GetComponent<Animator>() is Animator a && a.GetCurrentAnimatorStateInfo(0).IsName("FadeOut")) return false;
        return go != null;
    }

    [Fact]
    public void TheJournalOpensOnceTheLinkIsFoundAndShowsItsPages()
    {
        NewGame();
        // Inventory does nothing until linkFound is in the story. After that it opens the
        // LinkMenu.
        Tap("Inventory");
        Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());

        Save.story["linkFound"] = "0";
        Save.hero.walkedDistance = 12.5f;
        Tap("Inventory");
        Assert.Equal(GameManager.InGameState.LinkMenu, GameManager.GetInGameState());
        // A walked distance of 12.5 is shown as "Distance walked\n12.5 m".
        Assert.Equal("Distance walked\n12.5 m", Text("linkMenu/main/walk/text"));
        // The flowers button stays hidden until a flower is counted. After tulip is set to 2, it
        // shows within 0.2 s.
        Assert.False(Hidden("linkMenu/main/buttons", "flowers").activeSelf);

        Save.hero.EnableMission("theStolenMagnetite");
        Click("linkMenu/main/buttons/missions");
        Run(0.2f);
        Assert.Equal(UIManager.LinkState.Messages, UIManager.Get().linkState);
        // An unread mission shows its message mark. Clicking the mission marks slot 3 read and
        // shows where it takes place.
        Assert.True(UI("linkMenu/missions/scroll/Viewport/grid/missionItem(Clone)/message").activeSelf);
        Assert.True(Shown("linkMenu/missions/scroll"));
        Click("linkMenu/missions/scroll/Viewport/grid/missionItem(Clone)");
        Run(0.2f);
        Assert.True(Save.hero.missions[3].read);
        Assert.Equal("pirateWarehouse", Text("linkMenu/missions/where/text"));
        // Each UICancel goes back one level: from a page to Main, and from Main to Play.
        Tap("UICancel");
        Assert.Equal(UIManager.LinkState.Main, UIManager.Get().linkState);
        Click("linkMenu/main/buttons/inventory");
        Run(0.2f);
        Assert.True(Shown("linkMenu/inventory/scroll"));
        Tap("UICancel");

        Save.flowers["tulip"] = 2;
        Run(0.2f);
        Assert.True(Hidden("linkMenu/main/buttons", "flowers").activeSelf);
        Click("linkMenu/main/buttons/flowers");
        Run(0.2f);
        Assert.Equal("2", Text("linkMenu/flowers/scroll/Viewport/grid/linkItem(Clone)/label"));
        Tap("UICancel");
        Tap("UICancel");
        Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
    }

    [Fact]
    public void AMissionZoneEnablesItsMissionAndTheNextCompletesItForItsReward()
    {
        NewGame();
        // The zone at z 44 enables the mission and names it in the quest message.
        Hero.SetPosition(new Vector3(12, 0.5f, 44), Quaternion.identity);
        Run(0.5f);
        Assert.True(Save.hero.IsMissionEnabled("theStolenMagnetite"));
        Assert.Contains("theStolenMagnetite", Text("hud/mainQuestMessage/text"));

        Hero.SetPosition(new Vector3(12, 0.5f, 48), Quaternion.identity);
        Run(0.5f);
        // Without Bo, the zone at z 48 does not complete the mission. With Bo enabled, the hero
        // passes the first zone again and then the second, which completes it. Money ends at 80.
        Assert.False(Save.hero.IsMissionComplete("theStolenMagnetite"));
        Save.hero.EnableItem(ItemName.Bo);
        Hero.SetPosition(new Vector3(12, 0.5f, 44), Quaternion.identity);
        Run(0.3f);
        Hero.SetPosition(new Vector3(12, 0.5f, 48), Quaternion.identity);
        Run(0.5f);
        Assert.True(Save.hero.IsMissionComplete("theStolenMagnetite"));
        Assert.Equal(80, Save.hero.money);
    }

    [Fact]
    public void ARegenFruitCuresTheIllSheepOnceAndPaysItsReward()
    {
        NewGame();
        Save.hero.EnableItem(ItemName.RegenFruit);
        Save.hero.items[(int)ItemName.RegenFruit].ammo = 2;
        Save.controls.secondary = ItemName.RegenFruit;
        // Facing -z at z 46.7 puts the sheep at z 44, 2.7 m ahead. Fire2 is held for half a second
        // to throw the fruit, the secondary item, which has 2 ammo.
        Hero.SetPosition(new Vector3(-4, 0.5f, 46.7f), Quaternion.Euler(0, 180, 0));
        Run(0.3f);
        ReInput.Press("Fire2");
        Run(0.5f);
        ReInput.Release("Fire2");
        Run(1);
        // Curing the sheep counts one sheep, stores "cured" for it, pays 10, shows its line,
        // leaves eight DarkTrail objects and clears isIll.
        Assert.Equal(1, Save.animals["sheep"]);
        Assert.Equal("cured", Save.items["thiefGuild/illSheep"]);
        Assert.Equal(10, Save.hero.money);
        Assert.Equal("sheep", UIManager.Get().dialogLine.text);
        Assert.Equal(8, Object.FindObjectsOfType<DarkTrail>().Length);
        Assert.False(GameObject.Find("thiefGuild/illSheep").GetComponent<IllAnimal>().isIll);
    }

    [Fact]
    public void TheMapLegendShowsTheGuardsOnceTheirDetectorIsOwnedAndTheFloorIsResetByANewLevel()
    {
        NewGame();
        Save.inventory["guardDetector"] = 1;
        // With guardDetector in the inventory, the map help draws the guard icon's localized
        // label.
        Object.FindObjectOfType<NotificationManager>().DisplayMapHelp();
        Assert.Contains(GUI.DrawnLabels, l => l.text == MasterManager.Get().globalLocalization.GetLine("mapGuardIcon"));

        MapCamera map = UIManager.Get().GetComponent<MapCamera>();
        // The map has two floors. After ChangeMapFloor, loading zephyrIsland puts the floor back
        // at 0.
        Assert.Equal(2, map.GetFloorsTotal());
        map.ChangeMapFloor();
        StoryManager.Get().LoadLevel("zephyrIsland");
        Run(4);
        Assert.Equal(0, map.GetFloor());
    }

    [Fact]
    public void TheMapShowsMissingWithoutTheLevelsMapWhereTheZoneNeedsOne()
    {
        NewGame();
        Save.story["linkFound"] = "0";
        Tap("Inventory");
        Click("linkMenu/main/buttons/map");
        Run(0.2f);
        // In thiefGuild the map needs no level map, so "nothing" stays hidden and the guildGate
        // label is drawn.
        Assert.False(Hidden("linkMenu/map", "nothing").activeSelf);
        Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "guildGate");

        Tap("UICancel");
        Tap("UICancel");
        // At z 74 the hero is inside eagleIsland. Without its map, the "nothing" panel shows its
        // message, and writing eagleIslandMap into the story hides it within 0.2 s.
        Hero.SetPosition(new Vector3(-60, 0.5f, 74), Quaternion.identity);
        Run(2);
        Tap("Inventory");
        Click("linkMenu/main/buttons/map");
        Run(0.2f);
        Assert.Equal("You don't have the map of this place yet", Hidden("linkMenu/map", "nothing").GetComponentInChildren<Text>(true).text);
        Assert.True(Shown("linkMenu/map/nothing"));
        Save.story["eagleIslandMap"] = "found";
        Run(0.2f);
        Assert.False(Hidden("linkMenu/map", "nothing").activeSelf);
    }
}
