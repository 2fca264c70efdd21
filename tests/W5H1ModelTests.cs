/*
 * Trains separate TF-IDF models on the dialogue and the narration of a short text, then checks the
 * nearest lines they give for a theme. It also checks a binary save and load round trip, the
 * fastText vector file, and choosing a W5H1 cache file by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NobelNoTou_Limit_Wpf;
using WorldTrueVec;
using Xunit;

public class W5H1ModelTests : TestFolder
{
    const string Text = "朝になった。「犬が吠えている。」と兄が言った。庭に犬がいた。「雨が降ってきた。」と母が言った。空が暗くなった。「猫を見たか。」と妹が聞いた。猫は屋根で寝ていた。";

    /// <summary>The worker and the dialogue and narration models, as SaveW5H1Model trains them.</summary>
    static (BeizianWorker, DocModel, DocModel) Train()
    {
        var worker = new BeizianWorker();
        // There are three clastas, one per 「. ToKaiwaList feeds the dialogue model and
        // ToChildrenList feeds the narration model.
        worker.Nodes = DistanceWorld.wakatiParagram.WakatiKakkoClasta(Text).ToList();
        var gensim = new Gensim();
        return (worker, gensim.TrainFastTfIdf(worker.ToKaiwaList(), true, iterate: 10), gensim.TrainFastTfIdf(worker.ToChildrenList(), true, iterate: 10));
    }

    static string[] Neighbours(IEnumerable<Model.WordDistance3> nears)
    {
        // Text and score are joined, so comparing these arrays checks both order and values.
        return nears.Select(n => CabParagram.WakatiLinesToText(n.Key) + ":" + n.Value).ToArray();
    }

    [Fact]
    public void EachModelPutsWhatHoldsTheThemeFirst()
    {
        var (worker, kaiwa, hikei) = Train();
        var theme = new[] { "犬" };

        // Nouns are listed in order of first appearance across the dialogue lines.
        Assert.Equal(new[] { "犬", "兄", "雨", "母", "猫", "妹" }, kaiwa.MeisiTags);
        Assert.Equal("「犬が吠えている。」と兄が言った。", CabParagram.WakatiLinesToText(kaiwa.NearestWords_Line(theme, 10).First().Key));
        Assert.Equal("庭に犬がいた。", CabParagram.WakatiLinesToText(hikei.NearestWords_Line(theme, 10).First().Key));
        // The narration holds three lines, 庭に犬がいた。, 空が暗くなった。 and 猫は屋根で寝ていた。, so a limit of 10
        // returns all of them.
        Assert.Equal(3, hikei.NearestWords_Line(theme, 10).Count());
        // On the worker, false searches the dialogue and true searches the narration.
        Assert.Equal("「犬が吠えている。」と兄が言った。", CabParagram.WakatiLinesToText(worker.NearestWords_Line(theme, 10, false).First().Key));
        Assert.Equal("猫は屋根で寝ていた。", CabParagram.WakatiLinesToText(worker.NearestWords_Line(new[] { "猫" }, 1, true).Single().Key));
    }

    [Fact]
    public void ModelFileReadsBackInKakkoAfterTextsOrder()
    {
        var (worker, kaiwa, hikei) = Train();
        string file = Path.Combine(Root, "model");
        // The worker, the dialogue model and the narration model must be read back in the order
        // they were written. The position check shows the three loaders together consume exactly
        // what was written.
        using (var writer = new BinaryWriter(File.OpenWrite(file)))
        {
            worker.SaveBinary(writer);
            kaiwa.SaveBinary(writer, true);
            hikei.SaveBinary(writer, true);
        }

        var (loadedWorker, loadedKaiwa, loadedHikei) = (new BeizianWorker(), new DocModel(), new DocModel());
        using (var reader = new BinaryReader(File.OpenRead(file)))
        {
            loadedWorker.LoadBinary(reader);
            loadedKaiwa.LoadBinary(reader, true);
            loadedHikei.LoadBinary(reader, true);
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        }

        var theme = new[] { "犬", "庭" };
        Assert.Equal(Neighbours(worker.NearestWords_Line(theme, 10, true)), Neighbours(loadedWorker.NearestWords_Line(theme, 10, true)));
        Assert.Equal(Neighbours(kaiwa.NearestWords_Line(theme, 10)), Neighbours(loadedKaiwa.NearestWords_Line(theme, 10)));
        Assert.Equal(Neighbours(hikei.NearestWords_Line(theme, 10)), Neighbours(loadedHikei.NearestWords_Line(theme, 10)));
        Assert.Equal(kaiwa.MeisiTags, loadedKaiwa.MeisiTags);
    }

    [Fact]
    public void TrainFastTextWritesOneVectorPerWord()
    {
        new Gensim().TrainFastText(Lines("猫が庭で寝た。犬が庭で寝た。"), Root, iterate: 10);

        string[] vec = File.ReadAllLines(Path.Combine(Root, "fasttext.vec"));
        // The header gives 8 distinct words and 50 dimensions. Words follow their first appearance
        // (猫 が 庭 で 寝 た 。 then 犬), and each row holds the word plus 50 numbers.
        Assert.Equal("8 50", vec[0]);
        Assert.Equal(new[] { "猫", "が", "庭", "で", "寝", "た", "。", "犬" }, vec.Skip(1).Select(l => l.Split(' ')[0]));
        Assert.All(vec.Skip(1), l => Assert.Equal(51, l.Split(' ').Length));
    }

    [Fact]
    public void GetRndCachW5H1PicksTheFileOfTheTarget()
    {
        foreach (string file in new[] { @"夏目/坊っちゃん", @"森/舞姫", "AllTags" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, "CachW5H1", file)));
            File.WriteAllText(Path.Combine(Root, "CachW5H1", file), "");
        }

        // The target 夏目_坊っちゃん maps to CachW5H1/夏目/坊っちゃん, with the underscore parting author and
        // work, so 森/舞姫 and AllTags are not picked. The files can stay empty because only the path
        // is returned.
        string picked = new AozoraChangeModel(Root).GetRndCachW5H1(new[] { "夏目_坊っちゃん" });

        Assert.Equal(Path.Combine(Root, "CachW5H1", "夏目", "坊っちゃん"), picked);
    }
}
