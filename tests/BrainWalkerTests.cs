/*
 * Checks BrainWalker on short Japanese text: splitting it into sentence lines and spaced words,
 * walking the word chain, picking themes with their case particles, and appending proper nouns to
 * a user-dictionary CSV. It also checks how BeizianNode joins its lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NobelNoTou_Limit_Wpf;
using Xunit;

public class BrainWalkerTests : TestFolder
{
    [Fact]
    public void WakatigakiLinesEndEachLineAtItsMarkAndToWakaTextSpacesTheWords()
    {
        var walker = new BrainWalker();

        // Each line ends at its 。, so the closing 」 opens the second line. Text with no final mark
        // yields no line at all. ToWakaText puts each line's words, separated by spaces, on a line
        // of their own, and the second line starts with a space.
        var lines = walker.WakatigakiLines("「雨が降っている。」と彼は言った。");

        Assert.Equal(new[] { "「雨が降っている。", "」と彼は言った。" }, lines.Select(l => l.Text));
        // CabText[0] is the 「 record, so index 1 holds 雨.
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

        // Each word of this one sentence occurs once and so has a single follower, so the chain
        // can only retrace the sentence.
        Assert.Equal("猫が庭で寝た。", walker.MarkonifRensa(walker.Wakatigaki("猫が庭で寝た。")));
    }

    [Fact]
    public void ThemeWakeTakesProperAndAbstractNounsAndGetFilterRecordsTheGivenType()
    {
        var walker = new BrainWalker();
        var lines = walker.WakatigakiLines("太郎が公園で犬を見た。");
        var themes = new List<BrainWalker.ThemeAttributor>();

        // ThemeWake appends to the list passed by ref and pairs each theme with the particle after
        // it. The 名詞 filter of GetFilterRecords keeps only 太郎, so the two pick nouns by different
        // rules.
        walker.ThemeWake(lines, ref themes);

        Assert.Equal(new[] { "太郎", "公園", "犬" }, themes.Select(t => t.Theme));
        Assert.Equal(new[] { "が", "で", "を" }, themes.Select(t => t.KakuJo));
        Assert.Equal(new[] { "太郎" }, walker.GetFilterRecords(lines, BrainWalker.RecTypes.名詞).Select(r => r.Surface));
        Assert.Equal(new[] { "が", "で", "を" }, walker.GetFilterRecords(lines, BrainWalker.RecTypes.助詞).Select(r => r.Surface));

        var compound = new List<BrainWalker.ThemeAttributor>();
        // The theme is the single word 犬小屋; 石畳, joined to it by の, is not taken.
        walker.ThemeWake(walker.WakatigakiLines("石畳の犬小屋が壊れた。"), ref compound);
        Assert.Equal(new[] { "犬小屋" }, compound.Select(t => t.Theme));
    }

    [Fact]
    public void UpdateZishoWritesOneRowForEachNewProperNounWithoutTheInputMethod()
    {
        string dic = Path.Combine(Root, "user.csv");
        // UpdateZisho is not public, so it is reached by reflection. Two separate walkers show
        // that a duplicate is skipped both within one list (太郎 twice) and against rows the file
        // already holds (花子).
        var update = typeof(BrainWalker).GetMethod("UpdateZisho", BindingFlags.NonPublic | BindingFlags.Instance);

        update.Invoke(new BrainWalker(), new object[] { dic, new List<string> { "太郎", "花子", "太郎" } });
        update.Invoke(new BrainWalker(), new object[] { dic, new List<string> { "花子", "次郎" } });

        Assert.Equal(new[] { "太郎", "花子", "次郎" }, File.ReadAllLines(dic).Select(l => l.Split(',')[0]));
        // Each row is the surface, two empty fields and a cost of 1, then 名詞,固有名詞, in MeCab's
        // user-dictionary CSV column order.
        Assert.All(File.ReadAllLines(dic), l => Assert.StartsWith(l.Split(',')[0] + ",,,1,名詞,固有名詞,", l));
    }

    [Fact]
    public void InfosToHeavyTextJoinsEveryLineOnce()
    {
        var node = new BeizianNode();
        // With no Infos the result is null, not an empty string.
        Assert.Null(node.InfosToHeavyText(false));
        node.Infos.AddRange(Lines("雨だ。風だ。雪だ。"));

        Assert.Equal("雨だ。風だ。雪だ。", node.InfosToHeavyText(false));
        var shuffled = node.InfosToHeavyText(true);
        // The shuffled text is cut at 。 and sorted, so this checks only that each line appears
        // exactly once, not their order.
        Assert.Equal(new[] { "雨だ。", "雪だ。", "風だ。" }, shuffled.Split('。').Where(s => s != "").Select(s => s + "。").OrderBy(s => s));
    }
}
