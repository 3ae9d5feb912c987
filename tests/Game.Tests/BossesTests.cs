using System.Linq;
using UnityEngine;
using Xunit;
using GuardianState = LavaGuardian.State;

/// <summary>
/// The bosses in their stand-ins: the lava guardian at (-30, 0.5, -60) in thiefGuild, woken when
/// the hero comes within 25 m (README, scene stand-ins).
/// </summary>
public class BossesTests : World
{
    [Fact]
    public void TheLavaGuardianRisesAsTheHeroComesAndFallsAfterThreeHitsOnItsWeakSpot()
    {
        NewGame();
        LavaGuardian guardian = GameObject.Find("thiefGuild/lavaGuardian").GetComponent<LavaGuardian>();
        Collider weakSpot = GameObject.Find("thiefGuild/lavaGuardian/lavaGuardian/damage").GetComponent<Collider>();
        // One second in, with the hero still far off, the guardian waits for its cutscene and its
        // weak spot cannot be hit.
        Run(1);
        Assert.Equal(GuardianState.CutsceneWait, guardian.GetState());
        Assert.False(weakSpot.enabled);

        // The hero stands 22 m from the guardian (z -38 against -60, same x and y), inside the 25
        // m waking range, and yaw 180 faces him down -z toward it.
        Hero.SetPosition(new Vector3(-30, 0.5f, -38), Quaternion.Euler(0, 180, 0));
        Run(2);
        Assert.Equal(GuardianState.Fight, guardian.GetState());
        // Each pass first checks that the weak spot is open again. After each of the first two
        // hits the guardian dives and closes the spot within half a second, and the 10 s wait lets
        // it surface before the next pass. The third hit skips the wait and is checked as the win.
        for (int hit = 1; hit <= 3; hit++)
        {
            Assert.True(weakSpot.enabled);
            guardian.Damage(weakSpot, weakSpot.transform.position, Projectile.ProjectileType.Stone);
            if (hit < 3)
            {
                Assert.Equal(GuardianState.Dive, guardian.GetState());
                Run(0.5f);
                Assert.False(weakSpot.enabled);
                Run(10);
            }
        }
        Assert.Equal(GuardianState.Happy, guardian.GetState());
        Run(0.2f);
        Assert.True(MasterManager.cutSceneManager.IsPlaying());
    }

    [Fact]
    public void TheCoralBossWakesRegrowsItsPartsAndFallsAfterThreeFruitsOnItsTorso()
    {
        NewGame();
        StoryManager.Get().LoadLevel("desertFactory");
        Run(4);
        // The boss is looked up only after 4 s have run since desertFactory was loaded.
        CoralBoss boss = GameObject.Find("desertFactory/coralBoss").GetComponent<CoralBoss>();
        // The hero is placed at z 15, and 13 s run before the test looks for spare parts.
        Hero.SetPosition(new Vector3(0, 0.5f, 15), Quaternion.identity);
        Run(13);
        Assert.NotEmpty(Object.FindObjectsOfType<BossSparePart>());
        // The weak spot is the damage child of the first BossPart that has one, and that same
        // collider takes every hit that follows.
        Collider weakSpot = Object.FindObjectsOfType<BossPart>().Select(p => p.transform.Find("damage")).First(t => t != null).GetComponent<Collider>();
        int parts = Object.FindObjectsOfType<BossPart>().Length;
        // A stone comes first, then a fruit, and the BossPart count taken just before must then be
        // larger, showing the regrowth. The story entry appears only with the third fruit, so the
        // three in the test's name are the fruits.
        boss.Damage(weakSpot, weakSpot.transform.position, Projectile.ProjectileType.Stone);
        boss.Damage(weakSpot, weakSpot.transform.position, Projectile.ProjectileType.Fruit);
        Assert.True(Object.FindObjectsOfType<BossPart>().Length > parts);
        boss.Damage(weakSpot, weakSpot.transform.position, Projectile.ProjectileType.Fruit);
        Assert.False(SavedGame.Get().story.ContainsKey("coralBoss"));
        boss.Damage(weakSpot, weakSpot.transform.position, Projectile.ProjectileType.Fruit);
        Assert.Equal("dead", SavedGame.Get().story["coralBoss"]);
        Assert.Equal(1, GameObject.Find("desertFactoryGenerated/switch").GetComponent<Switch>().state);
    }

    /// <summary>A new game on eagleIsland, the hero on the island, the griffin arrived at its first post.</summary>
    static Griffin GriffinArrived(out Collider weakSpot)
    {
        NewGame();
        StoryManager.Get().LoadLevel("eagleIsland");
        Run(4);
        // The hero is put on the island before the 30 s run, during which the griffin reaches
        // griffinPos1, as the first griffin test checks.
        Hero.SetPosition(new Vector3(-60, 1, 72), Quaternion.identity);
        Griffin griffin = GameObject.Find("eagleIsland/griffin").GetComponent<Griffin>();
        weakSpot = GameObject.Find("eagleIsland/griffin/damage").GetComponent<Collider>();
        Run(30);
        return griffin;
    }

    [Fact]
    public void TheGriffinArrivesBlastsTheIslandUnderItsMegaAttackAndFallsAfterThreeBombs()
    {
        Griffin griffin = GriffinArrived(out Collider weakSpot);
        Assert.Equal(GameObject.Find("griffinPos1").transform.position, griffin.transform.position);

        // An arrow hit and then a bomb hit go straight to the weak spot. Eight seconds later the
        // island's main collider is gone and loose snowStone rigidbodies exist, the blast of the
        // mega attack.
        griffin.SetDamage(1, Vector3.zero, -1, "arrow", Projectile.ProjectileType.Arrow, weakSpot);
        griffin.SetDamage(1, Vector3.zero, -1, "bomb", Projectile.ProjectileType.Bomb, weakSpot);
        Run(8);
        Assert.Null(GameObject.Find("collider_griffinMain"));
        Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), r => r.name.StartsWith("snowStone"));

        // Two more bombs make three in all, after which the griffin stands at griffinPos4.
        griffin.SetDamage(1, Vector3.zero, -1, "bomb", Projectile.ProjectileType.Bomb, weakSpot);
        griffin.SetDamage(1, Vector3.zero, -1, "bomb", Projectile.ProjectileType.Bomb, weakSpot);
        Run(6);
        Assert.Equal(GameObject.Find("griffinPos4").transform.position, griffin.transform.position);

        // fallen, with the hero far off, it dodges no arrow
        Hero.SetPosition(new Vector3(-30, 0.5f, 80), Quaternion.identity);
        // The arrow starts 4 m to the +x of the weak spot at 20 m/s toward -x, so it reaches the
        // spot in 0.2 s, within the 0.5 s run; the griffin must not have moved.
        var arrow = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Items/arrowRoot"), weakSpot.transform.position + 4 * Vector3.right, Quaternion.identity);
        arrow.GetComponent<Projectile>().v0 = Vector3.left * 20;
        arrow.GetComponent<Projectile>().origin = Hero.gameObject;
        Run(0.5f);
        Assert.Equal(GameObject.Find("griffinPos4").transform.position, griffin.transform.position);
    }

    [Fact]
    public void AHitDuringTheGriffinsMegaAttackEndsItsCharge()
    {
        Griffin griffin = GriffinArrived(out Collider weakSpot);
        // One bomb starts the mega attack, whose charge object exists a second later; a second
        // bomb removes it within 0.1 s.
        griffin.SetDamage(1, Vector3.zero, -1, "bomb", Projectile.ProjectileType.Bomb, weakSpot);
        Run(1);
        Assert.NotNull(GameObject.Find("griffinMegaShootCharge(Clone)"));
        griffin.SetDamage(1, Vector3.zero, -1, "bomb", Projectile.ProjectileType.Bomb, weakSpot);
        Run(0.1f);
        Assert.Null(GameObject.Find("griffinMegaShootCharge(Clone)"));
    }

    [Fact]
    public void TheFinalBossShootsIsStunnedByBombsAndFallsToBeCarriedOffByTheGriffin()
    {
        NewGame();
        StoryManager.Get().LoadLevel("eagleIsland");
        Run(4);
        FinalBoss boss = GameObject.Find("eagleIsland/finalBoss").GetComponent<FinalBoss>();
        Transform shield = boss.transform.Find("finalBossShield");
        Hero.SetPosition(new Vector3(-80, 0.5f, 80), Quaternion.identity);
        // its arrows fly at the hero within 20 m
        Assert.Contains(Enumerable.Range(0, 50), _ => { Run(0.1f); return Object.FindObjectsOfType<Projectile>().Any(p => p.origin == boss.gameObject); });
        Assert.Equal(Vector3.zero, shield.localScale);

        // a bomb's 5 hurts stun it; the stun ends in its zone attack, behind its shield
        Projectile.Boom(boss.transform.position, boss.transform.position, Projectile.ProjectileType.Bomb);
        Run(4.5f);
        Assert.Equal(Vector3.one, shield.localScale);

        // bombs hit it until it falls and calls the griffin; the hero stands its arrows meanwhile
        SavedGame.Get().hero.lifeMax = SavedGame.Get().hero.life = 99;
        for (int i = 0; i < 30 && !boss.legacyAnimation.IsPlaying("finalBoss_004_fall"); i++)
        {
            Projectile.Boom(boss.transform.position, boss.transform.position, Projectile.ProjectileType.Bomb);
            Run(1.1f);
        }
        // hits while it falls do not keep it down
        for (int i = 0; i < 9; i++)
        {
            Projectile.Boom(boss.transform.position, boss.transform.position, Projectile.ProjectileType.Bomb);
            Run(1.1f);
        }
        Run(0.5f);
        Assert.Null(GameObject.Find("magneticDome_collider_noclimb"));
        Transform griffinHead = GameObject.Find("griffin(Clone)").transform.Find("griffin/Armature/root/masterHead/head/finalBossPos");
        Run(10);
        // it rides the griffin's head, a physics step behind it at most
        Vector3 apart = griffinHead.position - boss.transform.position;
        Assert.InRange(new Vector3(apart.x, 0, apart.z).magnitude, 0, 0.5f);
    }
}
