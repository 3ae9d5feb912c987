/*
 * Puts the hero at sea or on the title's boat and checks each ride through the hero's state,
 * parent and position. AtSea sets up a swimming hero with fins and, if asked, the conch; Ride
 * holds one axis for a time and then releases it. The turtle comes only with the conch, and the
 * tests check that it sails, wraps at the world's edge and is turned aside by black water. The
 * boat's speed is measured with and without Jump, creatures given a shared target must leave it
 * alive, and the eagle catches a fall in the tutorial.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using State = MainCharacterControl.State;

/// <summary>
/// The sea beyond thiefGuild's land (x past ±100), its black water and floating crate, the eagle
/// over the tutorial's drop, and the boat of the zephyrIsland stand-in (README).
/// </summary>
public class TurtleBoatEagleTests : World
{
    static SavedGame Save => SavedGame.Get();

    /// <summary>The hero swimming in the sea east of the land, with fins and, if asked, the conch.</summary>
    static void AtSea(bool conch)
    {
        NewGame();
        Save.hero.EnableItem(ItemName.Fins);
        if (conch) Save.hero.EnableItem(ItemName.ConchShell);
        // Placed at x 110, y -1.3 with a yaw of 180, the hero is in the Swim state after one
        // second in the water.
        Hero.SetPosition(new Vector3(110, -1.3f, 18), Quaternion.Euler(0, 180, 0));
        Run(1);
        Assert.Equal(State.Swim, Hero.GetState());
    }

    /// <summary>
    /// Holds the axis at the value for the given seconds, then sets it back to 0 so the following
    /// steps start with no input.
    /// </summary>
    static void Ride(string axis, float value, float seconds)
    {
        ReInput.SetAxis(axis, value);
        Run(seconds);
        ReInput.SetAxis(axis, 0);
    }

    [Fact]
    public void WithoutTheConchTheHeroOnlySwims()
    {
        AtSea(false);
        Tap("Fire1");
        Assert.Equal(State.Swim, Hero.GetState());
    }

    [Fact]
    public void TheConchCallsTheTurtleWhichSailsAndSinksWhenLeft()
    {
        AtSea(true);
        Tap("Fire1");
        Assert.Equal(State.Turtle, Hero.GetState());
        // The turtle is found through the hero's parents, so the hero rides it as its child.
        TurtleControl turtle = Hero.GetComponentInParent<TurtleControl>();
        Assert.NotNull(turtle);
        Assert.Equal("talTurtle1", UIManager.Get().dialogLine.text);
        Tap("Fire1");
        Ride("Horizontal", -1, 3);
        Assert.True(Hero.transform.position.x > 140);
        // Three seconds of Horizontal at -1 carry the hero from x 110 past 140 and add more than
        // 30 to sailedDistance.
        Assert.True(Save.hero.sailedDistance > 30);

        ReInput.Press("Jump");
        Run(0.1f);
        ReInput.Release("Jump");
        Run(5);
        Assert.NotEqual(State.Turtle, Hero.GetState());
        // After a tenth of a second of Jump and five seconds of waiting, the hero is out of the
        // Turtle state, and the destroyed turtle tests false under Unity's object-to-bool check.
        Assert.False(turtle);
    }

    [Fact]
    public void PastTheWorldsEdgeTheRideWrapsAndBlackWaterStopsIt()
    {
        AtSea(true);
        Tap("Fire1");
        Tap("Fire1");
        Hero.GetComponentInParent<TurtleControl>().transform.position = new Vector3(990, 0, 18);
        Ride("Horizontal", -1, 2);
        Assert.InRange(Hero.transform.position.x, -1000, -900);
        // From x 990, two seconds of riding end between -1000 and -900, so the position wraps
        // across the world; the hero, as the turtle's child, ends in the same range.
        Assert.InRange(Hero.GetComponentInParent<TurtleControl>().transform.position.x, -1000, -900);

        Hero.GetComponentInParent<TurtleControl>().transform.position = new Vector3(140, 0, 30);
        // black water turns the turtle aside: it comes no nearer its middle (140, 60) than where it met it
        ReInput.SetAxis("Vertical", -1);
        for (int i = 0; i < 8; i++)
        {
            Run(0.5f);
            Vector3 p = Hero.GetComponentInParent<TurtleControl>().transform.position;
            // Every half second for four seconds, the turtle must stay more than 15 from (140, 60)
            // in the x-z plane; it starts at z 30, which is 30 away.
            Assert.True(new Vector2(p.x - 140, p.z - 60).magnitude > 15, "at " + p);
        }
        ReInput.SetAxis("Vertical", 0);
    }

    [Fact]
    public void TheBoatSailsWhereTheCameraLooksFasterWithJump()
    {
        Boot();
        BoatControl boat = Object.FindObjectOfType<BoatControl>();
        float z = boat.transform.position.z;
        Ride("Vertical", 1, 2);
        // The boat moves toward -z, so the distance is taken as start minus end; two seconds must
        // cover between 15 and 30, and with Jump held more than 45.
        float slow = z - boat.transform.position.z;
        Assert.InRange(slow, 15, 30);
        ReInput.Press("Jump");
        z = boat.transform.position.z;
        Ride("Vertical", 1, 2);
        ReInput.Release("Jump");
        Assert.True(z - boat.transform.position.z > 45);
    }

    [Fact]
    public void ACreatureDestroyedLeavesTheTargetItWasGiven()
    {
        Transform shared = new GameObject("sharedTarget").transform;
        foreach (System.Type type in new[] { typeof(Orca), typeof(ButterflyControl), typeof(Manta), typeof(EagleControl), typeof(KoiControl), typeof(BorisControl) })
        {
            var creature = new GameObject(type.Name);
            Component c = creature.AddComponent(type);
            // Each type's targetTransform field is set by reflection to the one shared transform,
            // and the creature is then destroyed at once.
            type.GetField("targetTransform").SetValue(c, shared);
            Object.DestroyImmediate(creature);
            // A tenth of a second runs before the check so that any Destroy started during the
            // creature's teardown has taken effect; the shared target must survive every type.
            Run(0.1f);
            Assert.True(shared, type.Name);
        }
    }

    [Fact]
    public void TheEagleCatchesAFallInTheTutorialAndSetsTheHeroDown()
    {
        NewGame();
        SavedGame.Get().story.Remove("tutorialFinished");
        Hero.SetPosition(new Vector3(-80, 0.5f, -33), Quaternion.Euler(0, 180, 0));
        Run(0.3f);
        ReInput.SetAxis("Vertical", 1);
        // With the tutorial flag removed, walking forward 0.8 seconds from (-80, 0.5, -33) at a
        // yaw of 180 makes the hero fall.
        Run(0.8f);
        ReInput.SetAxis("Vertical", 0);
        Run(1);
        Assert.Equal(State.CutsceneFullControl, Hero.GetState());
        // The catch shows as CutsceneFullControl, with the hero parented under an object named
        // grab.
        Assert.Equal("grab", Hero.transform.parent.name);
        Run(3);
        Assert.Equal(State.Run, Hero.GetState());
        // Three seconds later the hero is running again at height 0.5 to one decimal, with z past
        // -35.5.
        Assert.Equal(0.5f, Hero.transform.position.y, 1);
        Assert.True(Hero.transform.position.z > -35.5f);
    }
}
