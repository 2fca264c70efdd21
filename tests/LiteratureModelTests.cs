/*
 * Builds an author's IDF model from a six-sentence corpus and checks which corpus lines lie
 * nearest a query and which lines come back as replies. It also checks the antonym switch.
 */
using System.IO;
using System.Linq;
using NobelNoTou_Limit_Wpf;
using WorldTrueVec;
using Xunit;

public class LiteratureModelTests : TestFolder
{
    const string Corpus = "猫が庭で寝ていた。犬が来た。猫が庭で遊んでいた。鳥が鳴いた。「猫が庭にいる。」と母が言った。小さい山が見えた。";

    /// <summary>
    /// 文庫学習 as the window runs it, then the model the window builds for the given input.
    /// </summary>
    AozoraChangeModel Learn(string input)
    {
        // The corpus goes under corpus/夏目 and its IDF cache under CachIdf/夏目/坊っちゃん. That folder is
        // made first, since Save is given a path inside it, and LoadAozoraModel then takes only
        // the author name.
        string corpusFile = WriteCorpus("夏目", "坊っちゃん.txt", Corpus);
        Directory.CreateDirectory(Path.Combine(Root, "CachIdf", "夏目"));
        new AozoraCharaIDF(corpusFile, true).Save(Path.Combine(Root, "CachIdf", "夏目", "坊っちゃん"), true);

        var model = new AozoraChangeModel(Root);
        model.LoadAozoraModel("夏目");
        model.SetWakati(Lines(input));
        return model;
    }

    [Fact]
    public void LearnedCorpusRepliesWithTheLinesAfterTheNearestOnes()
    {
        var model = Learn("雨が降った。");
        var query = Lines("猫が庭で遊んだ。")[0];

        // Each reply is the corpus line after a near one: 猫が庭で遊んでいた。 gives 鳥が鳴いた。, 猫が庭で寝ていた。 gives
        // 犬が来た。, and 「猫が庭にいる。 gives 」と母が言った。. Values rise, so lower means nearer, and passing true
        // keeps only the bracketed line.
        var replies = model.Reply2GramLines(2, query, 5).ToList();

        Assert.Equal(new[] { "鳥が鳴いた。", "犬が来た。", "」と母が言った。" }, replies.Select(r => r.Key.Text));
        Assert.True(replies[0].Value < replies[1].Value && replies[1].Value < replies[2].Value);
        Assert.Equal(new[] { "」と母が言った。" }, model.Reply2GramLines(2, query, 5, true).Select(r => r.Key.Text));
        Assert.Equal(new[] { "猫が庭で遊んでいた。", "猫が庭で寝ていた。", "「猫が庭にいる。" }, model.Nearest2GramSum(2, query, 5).Select(r => r.Key));
        Assert.Equal(new[] { "「猫が庭にいる。" }, model.Nearest2GramSum(2, query, 5, true).Select(r => r.Key));
    }

    [Fact]
    public void RepluyAnswersFromTheInputAndWithKutenJokyoPutsTheRarestWordOnce()
    {
        var model = Learn("「猫が庭で遊んでいる。」と姉が言った。雨が降った。");
        var tweet = Lines("猫が庭で遊んだ。");

        // The reply has its brackets stripped, and here it is the same whether the last argument
        // is true or false.
        Assert.Equal("猫が庭で遊んでいる。猫が庭にいる。", model.Repluy(tweet, 20, false));
        Assert.Equal("猫", model.GetMaxIdf(0, tweet).Key);
        Assert.Equal("猫が庭で遊んでいる。猫が庭にいる。", model.Repluy(tweet, 20, true));
        Assert.Equal("", model.Repluy(Lines(""), 20, false));
        Assert.Equal("猫が来た。", AozoraChangeModel.EndJosiPlus("猫が来た。"));
        Assert.Equal("猫が来た。", AozoraChangeModel.EndJosiPlus("猫が来た"));
    }

    [Fact]
    public void TaigigoScoreLetsALineWithTheAntonymMatch()
    {
        var model = Learn("雨が降った。");
        var query = Lines("大きい山")[0];

        Assert.Empty(model.Nearest2GramSum(2, query, 5));
        // IsTaigigoScore is static and shared by the whole program, so finally resets it. Without
        // it 大きい山 matches nothing; with it the antonym lets 小さい山が見えた。 match.
        IDF.IsTaigigoScore = true;
        try
        {
            Assert.Equal(new[] { "小さい山が見えた。" }, model.Nearest2GramSum(2, query, 5).Select(r => r.Key));
        }
        finally
        {
            IDF.IsTaigigoScore = false;
        }
    }
}
