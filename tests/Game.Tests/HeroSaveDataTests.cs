/*
 * Works on the saved hero data directly, with only a SaveLoadManager set up and no game started,
 * to check that rewards, ammo and inventory keys are added once.
 */
using Xunit;

public class HeroSaveDataTests : World
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test runs after this constructor.
    /// </summary>
    public HeroSaveDataTests() { Manager<SaveLoadManager>("SaveLoadManager"); }

    [Fact]
    public void AMissionPaysItsRewardOnceAndCountsAsRead()
    {
        HeroSaveData hero = SavedGame.Get().hero;
        Assert.False(hero.IsMissionComplete("theEgg"));
        hero.MissionComplete("theEgg");
        // Completing the mission twice pays 50 only once. It also leaves the mission enabled and
        // no mission unread.
        hero.MissionComplete("theEgg");
        Assert.Equal(50, hero.money);
        Assert.True(hero.IsMissionEnabled("theEgg"));
        Assert.False(hero.HasUnreadMission());
        Assert.False(hero.IsMissionEnabled("noSuchMission"));
    }

    [Fact]
    public void EnablingAnItemAddsItsInventoryKeyOnceAndTheFruitAmmoOnce()
    {
        HeroSaveData hero = SavedGame.Get().hero;
        hero.EnableItem(ItemName.RegenFruit);
        // Enabling the fruit twice gives 4 ammo, not 8. Enabling Arrow adds the bow key and no
        // arrow key.
        hero.EnableItem(ItemName.RegenFruit);
        hero.EnableItem(ItemName.Arrow);
        Assert.True(hero.items[(int)ItemName.RegenFruit].enabled);
        Assert.Equal(4, hero.items[(int)ItemName.RegenFruit].ammo);
        Assert.Equal(1, SavedGame.Get().inventory["bow"]);
        Assert.False(SavedGame.Get().inventory.ContainsKey("arrow"));

        // Enabling by the name "fins" turns on slot 13 and the Swim item as well.
        hero.EnableItem("fins");
        Assert.True(hero.items[13].enabled);
        Assert.True(hero.items[(int)ItemName.Swim].enabled);
    }
}
