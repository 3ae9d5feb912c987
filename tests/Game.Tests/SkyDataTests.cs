/*
 * Checks SkyData.Lerp: numbers and colours are blended linearly, while priority and
 * enableLocalSkybox are taken from whichever input t lies nearer.
 */
using UnityEngine;
using Xunit;

public class SkyDataTests
{
    [Fact]
    public void LerpBlendsTheValuesAndTakesThePresetOfTheNearerSide()
    {
        var a = new SkyData { fogNear = 0, fogFar = 100, fogDay = Color.black, priority = 1, enableLocalSkybox = false };
        var b = new SkyData { fogNear = 10, fogFar = 300, fogDay = Color.white, priority = 2, enableLocalSkybox = true };
        SkyData quarter = SkyData.Lerp(a, b, 0.25f);
        // At t 0.25, fogNear is 0 + 0.25 × 10 = 2.5 and fogFar is 100 + 0.25 × 200 = 150.
        Assert.Equal(2.5f, quarter.fogNear);
        Assert.Equal(150f, quarter.fogFar);
        Assert.Equal(new Color(0.25f, 0.25f, 0.25f, 1), quarter.fogDay);
        Assert.Equal(1, quarter.priority);
        Assert.False(quarter.enableLocalSkybox);
        Assert.True(SkyData.Lerp(a, b, 0.75f).enableLocalSkybox);
        // At t 2 the result is 300, which is b's value, so t is clamped to 1.
        Assert.Equal(300f, SkyData.Lerp(a, b, 2f).fogFar);
    }
}
