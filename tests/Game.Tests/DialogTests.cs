/*
 * Plays the shopMan1 dialog through the dialog player and reads the answer slots under
 * answerAnchor. It checks an answer shown only under a mission, its price, its story action and a
 * button greyed out once money runs short. A second test parses a tab-separated table into a
 * Dialog and reads the answers without playing anything.
 */
using UnityEngine.UI;
using Xunit;

public class DialogTests : World
{
    [Fact]
    public void AnAnswerThatCostsMoneyIsOfferedByItsConditionPaidAndItsStoryActionRun()
    {
        Boot();
        UIManager.Get().CloseAllMenus();
        HeroSaveData hero = SavedGame.Get().hero;
        // 25 covers the map's price of 20 once and leaves 5, which is too little for a second
        // purchase.
        hero.money = 25;

        MasterManager.dialogPlayer.Play("shopMan1");
        Assert.True(MasterManager.dialogPlayer.IsProposingAnswers());
        Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
        Assert.Equal("Hello! What can I do for you?", UIManager.Get().dialogLine.text);
        // Before theEgg is enabled only two answers show. Enabling it adds the map as a third, at
        // slot 1.
        Assert.Equal(2, MasterManager.dialogPlayer.IsProposingAnswers() ? CountShown() : 0);
        MasterManager.dialogPlayer.SelectAnswer(1);   // goodbye
        Assert.Equal("See you next time!", UIManager.Get().dialogLine.text);
        // The button is held for one 0.05 s run so the closing line sees the press before release.
        // Afterwards the dialog has ended and the game is back in Play.
        Rewired.ReInput.Press("Fire1"); Run(0.05f); Rewired.ReInput.Release("Fire1");
        Assert.False(MasterManager.dialogPlayer.IsPlaying());
        Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());

        hero.EnableMission("theEgg");
        MasterManager.dialogPlayer.Play("shopMan1");
        Assert.Equal(3, CountShown());
        Assert.Equal("The map of Eagle Island", Answer(1).text);
        Assert.True(Answer(1).GetComponentInParent<Button>().interactable);
        MasterManager.dialogPlayer.SelectAnswer(1);
        Assert.Equal(5, hero.money);
        Assert.Equal("Done", SavedGame.Get().story["eagleIslandMap"]);
        Assert.Equal("Thank you, see you soon!", UIManager.Get().dialogLine.text);
        // The shop dialog's key is recorded among said dialogs, but the thanks line's key is not,
        // although that line was shown.
        Assert.True(SavedGame.Get().dialogs.ContainsKey("shopMan1"));
        Assert.False(SavedGame.Get().dialogs.ContainsKey("shopManThanks"));

        // twenty is more than is left: the map is shown, but cannot be taken
        Rewired.ReInput.Press("Fire1"); Run(0.05f); Rewired.ReInput.Release("Fire1");
        MasterManager.dialogPlayer.Play("shopMan1");
        Assert.False(Answer(1).GetComponentInParent<Button>().interactable);
        // Choosing the greyed answer leaves the money at 5 and the answers still on offer.
        MasterManager.dialogPlayer.SelectAnswer(1);
        Assert.Equal(5, hero.money);
        Assert.True(MasterManager.dialogPlayer.IsProposingAnswers());
    }

    [Fact]
    public void ALineWhoseOnlyNextHasNoAnswerKeyOffersNoAnswer()
    {
        var dialog = new Dialog();
        // The header names eight tab-separated columns. The intro row's nexts is "post" with empty
        // quits, and the post row has X in quits. With a single next and no answer key the count
        // is 0, yet next 0 still reads "post".
        dialog.LoadFromString("key\tcharacter\tline\tnexts\tquits\tactions\tconditions\tcamera\nintro\tterry\tintro\tpost\t\t\t\t\npost\tterry\tpost\t\tX\t\t\t\n");
        dialog.SetCurrentKey("intro");
        Assert.Equal(0, dialog.GetAnswersCount());
        Assert.Equal("post", dialog.GetAnswerNext(0));
    }

    static int CountShown()
    {
        // The 0.05 s run lets the answer slots be shown before the loop counts only the active
        // ones.
        Run(0.05f);
        int n = 0;
        foreach (UnityEngine.Transform a in UIManager.Get().answerAnchor.transform) if (a.gameObject.activeSelf) n++;
        return n;
    }

    /// <summary>
    /// The label belongs to slot i, so GetComponentInParent&lt;Button&gt; called from it reaches
    /// that slot's button.
    /// </summary>
    static Text Answer(int i) => UIManager.Get().answerAnchor.transform.GetChild(i).Find("label").GetComponent<Text>();
}
