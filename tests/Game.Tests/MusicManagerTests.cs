/*
 * Builds a MusicManager over two child AudioSources named oceanTheme and villageTheme, then checks
 * by their volumes over time that the top-priority track fades in while the others fade out.
 */
using UnityEngine;
using Xunit;

public class MusicManagerTests : World
{
    static (MusicManager manager, AudioSource ocean, AudioSource village) Build()
    {
        var go = new GameObject("musicManager");
        AudioSource Source(string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(go.transform);
            return child.AddComponent<AudioSource>();
        }
        AudioSource ocean = Source("oceanTheme"), village = Source("villageTheme");
        return (go.AddComponent<MusicManager>(), ocean, village);
    }

    [Fact]
    public void TheHighestPriorityMusicFadesInOverTheFadePeriodAndTheOthersFadeOut()
    {
        var (manager, ocean, village) = Build();
        Run(2);
        Assert.True(ocean.isPlaying);
        Assert.InRange(ocean.volume, 0.45f, 0.55f);

        manager.AddMusic("villageTheme", 5);
        Run(1);
        // The volumes imply a rate of 0.25 per second: ocean drops from 0.5 to about 0.25 and
        // village rises from 0 to about 0.25 in one second.
        Assert.InRange(ocean.volume, 0.2f, 0.3f);
        Assert.InRange(village.volume, 0.2f, 0.3f);

        manager.RemoveMusic("villageTheme");
        // At that rate ocean needs 3 seconds to climb from 0.25 back to 1, so 4 seconds leave both
        // tracks at their ends, compared to three decimals.
        Run(4);
        Assert.Equal(1f, ocean.volume, 3);
        Assert.Equal(0f, village.volume, 3);
    }
}
