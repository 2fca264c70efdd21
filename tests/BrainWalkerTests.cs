using System;
using System.Collections.Generic;
using System.Linq;
using NobelNoTou_Limit_Wpf;
using Xunit;

public class BrainWalkerTests : TestFolder
{
    [Fact]
    public void WakatigakiLinesEndEachLineAtItsMarkAndToWakaTextSpacesTheWords()
    {
        var walker = new BrainWalker();

        var lines = walker.WakatigakiLines("「雨が降っている。」と彼は言った。");

        Assert.Equal(new[] { "「雨が降っている。", "」と彼は言った。" }, lines.Select(l => l.Text));
        var rain = new BrainWalker.UserRecord(lines[0].CabText[1]);
        Assert.Equal("雨", rain.Surface);
        Assert.Equal("名詞", rain.Hinsi);
        Assert.Empty(walker.WakatigakiLines("雨が降る"));
        Assert.Equal("雨 が 降る 。" + Environment.NewLine + " 風 。" + Environment.NewLine, walker.ToWakaText("雨が降る。風。"));
    }

    [Fact]
    public void MarkonifRensaWalksTheChainOfTheWords()
    {
        var walker = new BrainWalker();

        Assert.Equal("猫が庭で寝た。", walker.MarkonifRensa(walker.Wakatigaki("猫が庭で寝た。")));
    }

    [Fact]
    public void ThemeWakeTakesProperAndAbstractNounsAndGetFilterRecordsTheParticles()
    {
        var walker = new BrainWalker();
        var lines = walker.WakatigakiLines("太郎が公園で犬を見た。");
        var themes = new List<BrainWalker.ThemeAttributor>();

        walker.ThemeWake(lines, ref themes);

        Assert.Equal(new[] { "太郎", "公園", "犬" }, themes.Select(t => t.Theme));
        Assert.Equal(new[] { "が", "で", "を" }, themes.Select(t => t.KakuJo));
        Assert.Equal(new[] { "太郎", "が", "で", "を" },
            walker.GetFilterRecords(lines, BrainWalker.RecTypes.名詞).Select(r => r.Surface));
    }

    [Fact]
    public void InfosToHeavyTextJoinsEveryLineOnce()
    {
        var node = new BeizianNode();
        Assert.Null(node.InfosToHeavyText(false));
        node.Infos.AddRange(Lines("雨だ。風だ。雪だ。"));

        Assert.Equal("雨だ。風だ。雪だ。", node.InfosToHeavyText(false));
        var shuffled = node.InfosToHeavyText(true);
        Assert.Equal(new[] { "雨だ。", "雪だ。", "風だ。" }, shuffled.Split('。').Where(s => s != "").Select(s => s + "。").OrderBy(s => s));
    }
}
