/*
 * Checks CabParagram's line splitting and WakatiKakkoClasta's grouping of each dialogue with the
 * narration that follows it.
 */
using System.Linq;
using WorldTrueVec;
using Xunit;

public class CabParagramTests : TestFolder
{
    [Fact]
    public void WakatigakiLinesKeepTheWordsAfterTheLastMark()
    {
        // Unlike BrainWalker.WakatigakiLines, the trailing 晴れ with no closing mark still becomes a
        // line, and the full-width space before it is dropped.
        var lines = Lines("「雨だ。」と彼は言った。　晴れ");

        Assert.Equal(new[] { "「雨だ。", "」と彼は言った。", "晴れ" }, lines.Select(l => l.Text));
        Assert.Equal(new[] { "晴れ" }, Lines("晴れ").Select(l => l.Text));
        Assert.Equal(new[] { "雨", "彼" }, CabParagram.LinesToLine(lines.Take(2)).GetThemes(CabRecord.RecTypes.Meisi));
    }

    [Fact]
    public void WakatiKakkoClastaGroupsEachDialogueWithTheNarrationAfterIt()
    {
        // The opening 朝になった。 comes before any dialogue and falls in no group. Each group's
        // narration runs until the next 「.
        var clastas = DistanceWorld.wakatiParagram.WakatiKakkoClasta(
            "朝になった。「雨だ。」と彼は言った。外は暗い。「行こう。」と妹が言った。風が吹いた。");

        Assert.Equal(2, clastas.Length);
        Assert.Equal("「雨だ。」と彼は言った。", CabParagram.WakatiLinesToText(clastas[0].ParentKakko));
        Assert.Equal("外は暗い。", CabParagram.WakatiLinesToText(clastas[0].Children));
        Assert.Equal("「行こう。」と妹が言った。", CabParagram.WakatiLinesToText(clastas[1].ParentKakko));
        Assert.Equal("風が吹いた。", CabParagram.WakatiLinesToText(clastas[1].Children));
    }
}
