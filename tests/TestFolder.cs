using System;
using System.IO;
using System.Text;
using WorldTrueVec;
using Xunit;
using static WorldTrueVec.CabParagram;

// IDF.IsTaigigoScore is one switch for the whole program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Makes dic/user beside the test host, which BrainWalker's constructor lists, and a temporary
/// folder that stands for the exe's folder.
/// </summary>
public abstract class TestFolder : IDisposable
{
    protected readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    protected TestFolder()
    {
        Directory.CreateDirectory(Path.Combine(System.Windows.Forms.Application.StartupPath, "dic", "user"));
        Directory.CreateDirectory(Root);
    }

    protected static WakatiLine[] Lines(string text)
    {
        return DistanceWorld.wakatiParagram.WakatigakiLines(text, WakatiLineModes.Normal);
    }

    /// <summary>Writes a corpus file as Shift_JIS, the way the corpus is stored.</summary>
    protected string WriteCorpus(string author, string name, string text)
    {
        string path = Path.Combine(Root, "corpus", author, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text, Encoding.GetEncoding("Shift_JIS"));
        return path;
    }

    public void Dispose()
    {
        Directory.Delete(Root, true);
    }
}
