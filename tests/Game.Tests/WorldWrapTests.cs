/*
 * Checks that when the hero passes the world's edge, TeleportUtils.CheckTeleport shifts the hero
 * and every registered object by the same wrap offset.
 */
using UnityEngine;
using Xunit;

public class WorldWrapTests : World
{
    [Fact]
    public void PastTheEdgeTheHeroAndTheRegisteredObjectsWrapToTheOtherSide()
    {
        var hero = new GameObject("hero");
        MasterManager.player = hero;
        var splash = new GameObject("splash");
        var child = new GameObject("child");
        child.transform.SetParent(splash.transform);
        TeleportUtils.AddToTeleportList(splash);
        TeleportUtils.AddToTeleportList(child);

        // At x 999 the hero is still inside, so nothing moves.
        hero.transform.position = new Vector3(999, 0, -10);
        splash.transform.position = new Vector3(990, 0, 0);
        TeleportUtils.CheckTeleport();
        Assert.Equal(new Vector3(999, 0, -10), hero.transform.position);

        hero.transform.position = new Vector3(1200, 5, -1001);
        TeleportUtils.CheckTeleport();
        // x 1200 minus 2000 gives -800 and z -1001 plus 2000 gives 999; splash at (990, 0, 0) gets
        // the same shift.
        Assert.Equal(new Vector3(-800, 5, 999), hero.transform.position);
        Assert.Equal(new Vector3(-1010, 0, 2000), splash.transform.position);
        // The child is registered too, yet it ends at its parent's position and is not shifted
        // twice.
        Assert.Equal(splash.transform.position, child.transform.position);
    }
}
