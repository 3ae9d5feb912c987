/*
 * Puts guards through their states in thiefGuild. These are bob's rounds, sighting and fighting, a
 * knockout from behind, a broken guard, a guard that takes a nearby route, a noise, and the
 * arena's wave of pirates. On greenIsland it also checks the water robots during the ship chase
 * and the chase's end in desertFactory. States are read through GetState, and outcomes through the
 * save's story and hero data.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Guards (Ia) in the thiefGuild stand-in: bob on his rounds from (40, 0.5, 6) to (40, 0.5, 18),
/// the arena at (-30, 0.5, 46) and its switch (README, scene stand-ins).
/// </summary>
public class EnemiesTests : World
{
    /// <summary>
    /// Bob is found again on each use; GetComponent on the null that Find returns for a missing bob
    /// would throw.
    /// </summary>
    static Ia Bob => GameObject.Find("thiefGuild/bob").GetComponent<Ia>();

    [Fact]
    public void BobOnHisRoundsSpotsTheHeroTracksAndFightsHim()
    {
        NewGame();
        Vector3 start = Bob.transform.position;
        Run(2);
        Assert.Equal(Ia.State.Normal, Bob.GetState());
        // After two seconds bob is still in Normal and has moved more than a metre along his
        // route.
        Assert.True(Vector3.Distance(start, Bob.transform.position) > 1);

        // Eight metres ahead along his facing is in his sight, and he switches to Track within 0.8
        // s. Fifteen seconds of fighting must then cost the hero some life.
        Hero.SetPosition(Bob.transform.position + 8 * Bob.transform.forward, Quaternion.identity);
        Run(0.8f);
        Assert.Equal(Ia.State.Track, Bob.GetState());
        Run(15);
        Assert.True(SavedGame.Get().hero.life < SavedGame.Get().hero.lifeMax);
    }

    [Fact]
    public void AHitFromBehindKnocksAnUnwaryGuardOutAndHeDropsAnItem()
    {
        NewGame();
        foreach (ItemName i in new[] { ItemName.Bo, ItemName.Arrow, ItemName.Bomb }) SavedGame.Get().hero.EnableItem(i);
        Run(2);
        // Standing 0.9 m behind bob and facing the same way, Fire1 lands the hit from behind while
        // he is still in Normal.
        Hero.SetPosition(Bob.transform.position - 0.9f * Bob.transform.forward, Bob.transform.rotation);
        Tap("Fire1");
        Run(0.5f);
        Assert.Equal(Ia.State.Sleep, Bob.GetState());
        // The knockout is stored in the story under "level/name", and one of the listed pickups
        // has left its Found key.
        Assert.True(SavedGame.Get().story.ContainsKey("thiefGuild/bob"));
        // the drop falls at the hero's feet and he picks it up: a first pickup speaks
        Assert.Contains(new[] { "apple", "magnetite", "arrows", "bomb" }, k => SavedGame.Get().story.ContainsKey(k + "Found"));
    }

    [Fact]
    public void TheMegaAttacksHitBreaksABlockingGuardsGuard()
    {
        NewGame();
        Run(1);
        // The block flag is set straight on bob's Animator, so the hit meets a guard that is
        // already blocking.
        Bob.animator.SetBool("IsBlocking", true);
        // the hero's mega attack, as MainCharacterControl deals it
        Bob.SetDamage(15.0f, Vector3.forward * 10, 1, "super", Projectile.ProjectileType.Unknown);
        // The state is checked right after the call, before any frame has run.
        Assert.Equal(Ia.State.Sleep, Bob.GetState());
        Run(0.5f);   // the hit's time freeze ends
    }

    [Fact]
    public void AGuardPlacedAFewMetresFromARouteTakesIt()
    {
        NewGame();
        // This spawn point is 3.5 m east of the start of bob's route at x 40.
        GameObject pirate = Utils.Instantiate("Prefabs/Characters/Pirate/pirate", new Vector3(43.5f, 0.5f, 6), Quaternion.identity);
        // as the level editor sets up the guards it builds
        pirate.GetComponent<Ia>().LevelEditorInit();
        Run(0.5f);
        // After LevelEditorInit and half a second, the pirate's path is path_guard.
        Assert.Equal("path_guard", pirate.GetComponent<Ia>().path.name);
    }

    [Fact]
    public void ANoiseMakesAGuardOnHisRoundsWonder()
    {
        NewGame();
        Run(1);
        // A sound echo four metres to bob's right turns him to Wonder within half a second.
        Utils.Instantiate("Prefabs/Utils/SoundEcho", Bob.transform.position + 4 * Vector3.right, Quaternion.identity);
        Run(0.5f);
        Assert.Equal(Ia.State.Wonder, Bob.GetState());
    }

    [Fact]
    public void TheArenaSwitchedOnSendsAWaveOfSixPirates()
    {
        NewGame();
        // Acting at (-30, 35) throws the arena's switch. The name filter leaves bob out of the
        // count.
        ActAt(-30, 35);
        Run(10);
        Ia[] pirates = Object.FindObjectsOfType<Ia>().Where(i => i.name.StartsWith("pirate")).ToArray();
        Assert.Equal(6, pirates.Length);
        // FindObjectsOfType returns only active objects. Exactly six pirates must be found, and
        // none of them may still be in Normal.
        Assert.All(pirates, p => Assert.NotEqual(Ia.State.Normal, p.GetState()));
    }

    [Fact]
    public void TheFleeingShipSendsRobotsAtTheSwimmingHeroAndTheyBlowUpOnHim()
    {
        NewGame();
        SavedGame.Get().hero.EnableItem(ItemName.Fins);
        StoryManager.Get().LoadLevel("greenIsland");
        Run(4);
        // With fins, 1.3 m below the surface puts the hero in Swim within three seconds.
        Hero.SetPosition(new Vector3(45, -1.3f, 18), Quaternion.identity);
        Run(3);
        Assert.Equal(MainCharacterControl.State.Swim, Hero.GetState());
        // First throws if no robot has been sent by then.
        WaterBombRobot robot = Object.FindObjectsOfType<WaterBombRobot>().First();
        // a sling stone's hit, as Projectile reports it, blows the robot up
        robot.SetDamage(1, Vector3.forward, -1, "stone", Projectile.ProjectileType.Stone, robot.GetComponent<Collider>());
        Run(0.1f);
        // Unity's bool conversion of a destroyed object is false, so this passes once the robot
        // has blown up.
        Assert.False(robot);
        Run(8);
        // Within eight seconds the remaining robots have reached the hero and cost him life.
        Assert.True(SavedGame.Get().hero.life < SavedGame.Get().hero.lifeMax);
    }

    [Fact]
    public void TheChaseEndsInDesertFactoryOnceSeventeenRobotsHaveBlownUp()
    {
        NewGame();
        SavedGame.Get().hero.EnableItem(ItemName.Fins);
        SavedGame.Get().hero.EnableItem(ItemName.ConchShell);
        StoryManager.Get().LoadLevel("greenIsland");
        Run(4);
        // west of the island, which the robots from the east run into
        Hero.SetPosition(new Vector3(-5, -1.3f, 18), Quaternion.identity);
        Run(1);
        // With the conch shell enabled, two Fire1 taps leave the hero in Turtle.
        Tap("Fire1");
        Tap("Fire1");
        Assert.Equal(MainCharacterControl.State.Turtle, Hero.GetState());
        // The chase is still open after 40 s and done by 70 s, when desertFactory has become the
        // active scene.
        Run(40);
        Assert.False(SavedGame.Get().story.ContainsKey("pirateRobberyChase1"));
        Run(30);
        Assert.Equal("Done", SavedGame.Get().story["pirateRobberyChase1"]);
        Assert.Equal("desertFactory", SceneManager.GetActiveScene().name);
    }
}
