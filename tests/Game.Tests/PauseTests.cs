/*
 * Checks that PausableDelayedKill's clock, myTime, stops while the cut-scene manager has an
 * animation registered, and that the object is destroyed once the clock passes its delay.
 */
using UnityEngine;
using Xunit;

public class PauseTests : World
{
    [Fact]
    public void APausableClockStopsWhileADialogPlaysAndTheObjectDiesWhenItRunsOut()
    {
        var master = new GameObject("masterManager");
        MasterManager.dialogPlayer = master.AddComponent<DialogPlayer>();
        MasterManager.cutSceneManager = master.AddComponent<CutSceneManager>();
        Manager<GameManager>("GameManager");
        var go = new GameObject("smoke");
        var kill = go.AddComponent<PausableDelayedKill>();
        kill.delay = 1f;

        Run(0.5f);
        Assert.InRange(kill.myTime, 0.45f, 0.55f);

        // With an animation registered a cut scene plays, so the next two seconds add nothing to
        // myTime.
        MasterManager.cutSceneManager.RegisterAnim("scene");
        Run(2f);
        Assert.InRange(kill.myTime, 0.45f, 0.55f);
        Assert.True(go);

        MasterManager.cutSceneManager.currentAnims.Clear();
        // 0.5 seconds before plus 0.7 now gives 1.2, past the 1-second delay.
        Run(0.7f);
        Assert.False(go);
    }
}
