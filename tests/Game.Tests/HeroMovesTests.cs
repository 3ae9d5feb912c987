/*
 * Drives the hero with simulated Rewired axes and buttons, then checks his state, height and
 * position, the save's distances, forces and records, and the HUD. Walk holds the Vertical axis
 * for a set time, Jump presses for a single frame, and PutHero places him at x 4 facing -z. Damage
 * is also called directly, to check its cooldown and repeated hits.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using State = MainCharacterControl.State;

/// <summary>
/// The hero's moves and damage, played in the thiefGuild stand-in after a new game: the pool ahead
/// of the start, the climbable tower behind it, the lava fall beyond (README, scene stand-ins).
/// </summary>
public class HeroMovesTests : World
{

    static void Walk(float vertical, float seconds)
    {
        ReInput.SetAxis("Vertical", vertical);
        Run(seconds);
        // The axis goes back to 0 so later runs do not keep moving the hero.
        ReInput.SetAxis("Vertical", 0);
    }

    static void Jump()
    {
        ReInput.Press("Jump");
        // The button is held for one frame only, so a single press is seen.
        Engine.Frame();
        ReInput.Release("Jump");
    }

    /// <summary>
    /// A yaw of 180° faces -z, so Vertical 1 walks toward the tower at z -10 and the lava at z -22.
    /// </summary>
    static void PutHero(float z) => Hero.SetPosition(new Vector3(4, 0.5f, z), Quaternion.Euler(0, 180, 0));

    [Fact]
    public void AJumpOnFlatGroundLandsWithoutARecord()
    {
        NewGame();
        Jump();
        Run(0.3f);
        Assert.Equal(State.Jump, Hero.GetState());
        // At 0.3 s the hero is in Jump above one metre. After 1.5 s more he is back in Run at y
        // 0.5, and a flat jump leaves the record at 0.
        Assert.True(Hero.transform.position.y > 1);
        Run(1.5f);
        Assert.Equal(State.Run, Hero.GetState());
        Assert.Equal(0.5f, Hero.transform.position.y, 2);
        Assert.Equal(0, SavedGame.Get().hero.jumpRecord);
    }

    [Fact]
    public void AClimbDrainsTheForceAndTheFallFromTheTopSetsTheJumpRecord()
    {
        NewGame();
        SavedGame.Get().hero.EnableItem(ItemName.MagneticGauntlet);
        // From z -10, half a second of walking and a jump take the hero onto the tower wall.
        // Climbing needs the gauntlet enabled and drains the force gauge.
        PutHero(-10);
        ReInput.SetAxis("Vertical", 1);
        Run(0.5f);
        Jump();
        Run(0.5f);
        Assert.Equal(State.Climb, Hero.GetState());
        Assert.True(SavedGame.Get().hero.climbForce < SavedGame.Get().hero.climbForceMax);
        Assert.True(UI("hud/climb/force").GetComponent<UnityEngine.UI.Image>().fillAmount < 1);
        Run(1.5f);
        // The top sits at y 8.5. Walking off it falls to the ground at 0.5, a drop of 8 m, which
        // the record stores and the HUD shows as "8.00 m".
        Assert.Equal(8.5f, Hero.transform.position.y, 1);
        Assert.True(SavedGame.Get().hero.climbedDistance > 5);
        Walk(1, 2);
        Run(0.5f);
        Assert.InRange(SavedGame.Get().hero.jumpRecord, 7.9f, 8.1f);
        Assert.EndsWith("8.00 m", UI("hud/jumpMessage/text").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void ASlopeTooSteepToWalkSlidesTheHeroBackDown()
    {
        NewGame();
        Hero.SetPosition(new Vector3(13, 0.5f, -14), Quaternion.Euler(0, 180, 0));
        ReInput.SetAxis("Horizontal", 1);
        bool slid = false;
        // The slide is brief, so each of 60 frames is checked and any frame in Slide counts.
        for (int i = 0; i < 60; i++)
        {
            Engine.Frame();
            slid |= Hero.GetState() == State.Slide;
        }
        ReInput.SetAxis("Horizontal", 0);
        Run(1);
        Assert.True(slid);
        Assert.Equal(State.Run, Hero.GetState());
        Assert.Equal(0.5f, Hero.transform.position.y, 2);
        // The hero ends back in Run on flat ground at y 0.5, with x greater than 10.5.
        Assert.True(Hero.transform.position.x > 10.5f);
    }

    [Fact]
    public void WithoutFinsTheHeroDrownsAndComesBackOnTheLastGround()
    {
        NewGame();
        // Without fins, 1.6 s of walking reaches the pool and he is drowning 0.4 s later. Two
        // seconds on he is back in Run beyond z 2, with one life lost from 5 to 4.
        Walk(1, 1.6f);
        Run(0.4f);
        Assert.Equal(State.Drown, Hero.GetState());
        Run(2);
        Assert.Equal(State.Run, Hero.GetState());
        Assert.Equal(4, SavedGame.Get().hero.life);
        Assert.Equal(0.5f, Hero.transform.position.y, 2);
        Assert.True(Hero.transform.position.z > 2);
    }

    [Fact]
    public void WithFinsTheHeroSwimsOutAndTheSwimForceDrains()
    {
        NewGame();
        SavedGame.Get().hero.EnableItem(ItemName.Fins);
        Walk(1, 2);
        // With fins the same walk ends in Swim and drains the swim force. Six more seconds cross
        // the pool past z -6, and each kind of distance is counted.
        Assert.Equal(State.Swim, Hero.GetState());
        Assert.True(SavedGame.Get().hero.swimForce < SavedGame.Get().hero.swimForceMax);
        Walk(1, 6);
        Assert.Equal(State.Run, Hero.GetState());
        Assert.True(Hero.transform.position.z < -6);
        Assert.True(SavedGame.Get().hero.swimmedDistance > 1);
        Assert.True(SavedGame.Get().hero.walkedDistance > 8);
    }

    [Fact]
    public void LavaAtTheLastLifeKillsTheHeroAndTheTitleComesBack()
    {
        NewGame();
        // At one life, 0.8 s of walking from z -22 into the lava brings the life to 0. Eight
        // seconds later the game is in Menu with zephyrIsland active.
        SavedGame.Get().hero.life = 1;
        PutHero(-22);
        Walk(1, 0.8f);
        Assert.Equal(0, SavedGame.Get().hero.life);
        Run(8);
        Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
        Assert.Equal("zephyrIsland", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void DamageWaitsForItsCooldownAndIgnoresARepeatedHit()
    {
        NewGame();
        // The third argument tells hits apart. The first hit takes life from 5 to 4 and stuns the
        // hero. A different hit right after is blocked by the cooldown. After 1.6 s that hit lands
        // and takes life to 3. Sending it again 1.6 s later changes nothing, and the HUD reads
        // 3/5.
        Hero.Damage(1, Vector3.forward, 1, "test");
        Assert.Equal(4, SavedGame.Get().hero.life);
        Assert.Equal(State.Stunned, Hero.GetState());
        Hero.Damage(1, Vector3.forward, 2, "test");
        Assert.Equal(4, SavedGame.Get().hero.life);
        Run(1.6f);
        Hero.Damage(1, Vector3.forward, 2, "test");
        Assert.Equal(3, SavedGame.Get().hero.life);
        Run(1.6f);
        Hero.Damage(1, Vector3.forward, 2, "test");
        Assert.Equal(3, SavedGame.Get().hero.life);
        Assert.Equal("3/5", UI("hud/life2/counter").GetComponent<UnityEngine.UI.Text>().text);
    }
}
