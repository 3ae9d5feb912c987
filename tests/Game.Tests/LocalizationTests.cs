/*
 * Loads a tab-separated table with the columns key, french and english, then checks that Language
 * 1 reads the English cell, falling back to French when that cell is empty, that Language 0 reads
 * French, and that a missing key comes back as itself.
 */
using UnityEngine;
using Xunit;

public class LocalizationTests : World
{
    [Fact]
    public void TheLanguageSettingSelectsTheColumnAndAnUnknownKeyGivesTheKey()
    {
        var localization = new Localization();
        localization.LoadFromString("key\tfrench\tenglish\nplay\tJouer\tPlay\nonlyFrench\tSeul\t\n");
        PlayerPrefs.SetInt("Language", 1);
        Assert.Equal("Play", localization.GetLine("play"));
        Assert.Equal("Seul", localization.GetLine("onlyFrench"));
        PlayerPrefs.SetInt("Language", 0);
        Assert.Equal("Jouer", localization.GetLine("play"));
        Assert.Equal("missing", localization.GetLine("missing"));
    }
}
