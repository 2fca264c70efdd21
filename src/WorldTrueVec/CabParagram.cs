/*
 * Splits text into morpheme lines and bracket clusters, stores them in a binary layout, and builds
 * simple word models from them. CabParagram asks its BrainWalker for MeCab nodes, wraps each node
 * as a CabRecord and groups the records into WakatiLine objects. WakatiKakkoClasta then groups
 * those lines into KakkoClasta units. WriteLines and ReadLines define the line layout that the
 * savers in the other files call, with CabRecord.Write and Read handling each record.
 * DistanceWorld holds one shared CabParagram and derives word frequencies, and OverRandom shuffles
 * copies of sequences.
 */
using MarkovDemo;
using NMeCab;
using NobelNoTou_Limit_Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WorldTrueVec
{
    /// <summary>
    /// 形態素一つ分のレコード
    /// </summary>
    public class CabRecord : BrainWalker.UserRecord
    {
        /// <summary>
        /// Each value is used as an index into RecTypeHinsi, so a new value needs its
        /// part-of-speech name at the same position there.
        /// </summary>
        public enum RecTypes
        {
            Meisi,
        }

        /// <summary>
        /// RecTypesの順に並んだ品詞名
        /// </summary>
        private static readonly string[] RecTypeHinsi = { "名詞" };

        public CabRecord()
        { }

        public CabRecord(MeCabNode node) : base(node)
        { }

        /// <summary>
        /// True when this record's Hinsi equals the name for type; for Meisi, that is a record
        /// whose Hinsi is 名詞.
        /// </summary>
        internal bool Is(RecTypes type)
        {
            return Hinsi == RecTypeHinsi[(int)type];
        }

        internal void Write(BinaryWriter writer)
        {
            // The field order here is the file layout, and Read must use the same order. A null
            // field is written as an empty string, so it comes back as "" and not as null.
            foreach (string value in new[] { Surface, Hinsi, HinsiSub1, HinsiSub2, HinsiSub3 })
                writer.Write(value ?? "");
        }

        internal static CabRecord Read(BinaryReader reader)
        {
            return new CabRecord
            {
                Surface = reader.ReadString(),
                Hinsi = reader.ReadString(),
                HinsiSub1 = reader.ReadString(),
                HinsiSub2 = reader.ReadString(),
                HinsiSub3 = reader.ReadString()
            };
        }
    }

    /// <summary>
    /// 形態素の並び
    /// </summary>
    public class CabDictionary : List<CabRecord>
    {
        public CabDictionary(CabRecord[] records) : base(records)
        { }
    }

    /// <summary>
    /// 文章を行と括弧のまとまりに分ける(形態素解析はBrainWalker)
    /// </summary>
    public class CabParagram
    {
        private BrainWalker walker = new BrainWalker();

        public enum WakatiLineModes
        {
            Normal,
        }

        /// <summary>
        /// 句点か読点で終わる一行
        /// </summary>
        public class WakatiLine
        {
            public string Text;
            /// <summary>
            /// Starts empty so that GetThemes and LinesToLine still work on a line that was given
            /// no records.
            /// </summary>
            public CabRecord[] Records = new CabRecord[0];

            public string[] GetThemes(CabRecord.RecTypes type)
            {
                return Records.Where(r => r.Is(type)).Select(r => r.Surface).ToArray();
            }
        }

        /// <summary>
        /// 「…」の行と、その後から次の「までの行
        /// </summary>
        public class KakkoClasta
        {
            public List<WakatiLine> ParentKakko = new List<WakatiLine>();
            public List<WakatiLine> Children = new List<WakatiLine>();
        }

        /// <summary>
        /// BrainWalker.WakatigakiLinesと同じ区切りで、最後の句読点の後の単語も一行にする
        /// </summary>
        public WakatiLine[] WakatigakiLines(string text, WakatiLineModes mode = WakatiLineModes.Normal)
        {
            MeCabNode[] nodes = walker.Wakatigaki(text);
            // The lines come from BrainWalker's own split; only their nodes are kept, and each
            // node is wrapped as a CabRecord.
            List<WakatiLine> lines = walker.WakatigakiLines(nodes).Select(l => ToLine(l.CabText)).ToList();

            string[] hinsiSub1 = nodes.Select(n => walker.NodeToUserRecord(n).HinsiSub1).ToArray();
            // Index of the last 句点 or 読点 node, or -1 when there is none; in that case every
            // non-blank node goes into the extra line.
            int lastMark = Math.Max(Array.LastIndexOf(hinsiSub1, "句点"), Array.LastIndexOf(hinsiSub1, "読点"));
            // Example: the nodes 今日 は 晴れ 。 明日 も give lastMark 3 and rest 明日 も, which is added as a
            // last line. 空白 nodes are dropped.
            MeCabNode[] rest = nodes.Where((n, i) => i > lastMark && hinsiSub1[i] != "空白").ToArray();
            if (rest.Length > 0)
                lines.Add(ToLine(rest));

            return lines.ToArray();
        }

        private static WakatiLine ToLine(MeCabNode[] nodes)
        {
            return new WakatiLine
            {
                Text = string.Concat(nodes.Select(n => n.Surface)),
                Records = nodes.Select(n => new CabRecord(n)).ToArray()
            };
        }

        public CabDictionary Wakatigaki(string text)
        {
            // One record per node, in node order, with no split into lines.
            return new CabDictionary(walker.Wakatigaki(text).Select(n => new CabRecord(n)).ToArray());
        }

        public string MarkonifRensa(CabDictionary records)
        {
            // A new chain is built on each call from this one word sequence, so the output reuses
            // only these surfaces; the words are joined with no separator.
            MarkovDictionary dictionary = new MarkovDictionary();
            dictionary.AddSentence(records.Select(r => r.Surface).ToArray());
            return string.Join("", dictionary.BuildSentence());
        }

        /// <summary>
        /// 括弧のまとまりを順に返す。最初の「より前の行はどれにも入らない
        /// </summary>
        public KakkoClasta[] WakatiKakkoClasta(string text)
        {
            List<KakkoClasta> clastas = new List<KakkoClasta>();
            // True from a line with 「 until a line with 」 closes it, and both of those lines are
            // included.
            bool inKakko = false;
            foreach (WakatiLine line in WakatigakiLines(text))
            {
                // A 「 starts a new cluster even while an earlier cluster is still open.
                if (line.Text.Contains("「"))
                {
                    clastas.Add(new KakkoClasta());
                    inKakko = true;
                }
                // Lines before the first 「 belong to no cluster.
                if (clastas.Count == 0)
                    continue;

                if (inKakko)
                {
                    clastas.Last().ParentKakko.Add(line);
                    // Example: 「A、 opens a cluster; B」。 is still added to ParentKakko and closes
                    // it; then C。 goes to Children until the next 「.
                    inKakko = !line.Text.Contains("」");
                }
                else
                    clastas.Last().Children.Add(line);
            }
            return clastas.ToArray();
        }

        public static string WakatiLinesToText(IEnumerable<WakatiLine> lines)
        {
            return string.Concat(lines.Select(l => l.Text));
        }

        public static WakatiLine LinesToLine(IEnumerable<WakatiLine> lines)
        {
            // Texts and records are joined in the order the lines are given.
            return new WakatiLine
            {
                Text = WakatiLinesToText(lines),
                Records = lines.SelectMany(l => l.Records).ToArray()
            };
        }

        internal static void WriteLines(BinaryWriter writer, ICollection<WakatiLine> lines)
        {
            // Layout: the line count, then for each line its Text, its record count and its
            // records. ReadLines reads the same layout, and Text must not be null.
            writer.Write(lines.Count);
            foreach (WakatiLine line in lines)
            {
                writer.Write(line.Text);
                writer.Write(line.Records.Length);
                foreach (CabRecord record in line.Records)
                    record.Write(writer);
            }
        }

        internal static WakatiLine[] ReadLines(BinaryReader reader)
        {
            WakatiLine[] lines = new WakatiLine[reader.ReadInt32()];
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = new WakatiLine { Text = reader.ReadString(), Records = new CabRecord[reader.ReadInt32()] };
                for (int j = 0; j < lines[i].Records.Length; j++)
                    lines[i].Records[j] = CabRecord.Read(reader);
            }
            return lines;
        }
    }

    /// <summary>
    /// 文章の分割と単語の頻度モデル
    /// </summary>
    public static class DistanceWorld
    {
        /// <summary>
        /// One instance shared by all callers.
        /// </summary>
        public static CabParagram wakatiParagram = new CabParagram();

        /// <summary>
        /// 単語のスコアは全単語の中でのその単語の割合
        /// </summary>
        public static Model ToWakatiModel(CabParagram.WakatiLine[] lines)
        {
            Model model = new Model();
            CabRecord[] records = lines.SelectMany(l => l.Records).ToArray();
            foreach (var group in records.GroupBy(r => r.Surface))
                model.Scores[group.Key] = (double)group.Count() / records.Length;
            return model;
        }
    }

    public static class OverRandom
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// 並びを混ぜた写しを返す
        /// </summary>
        public static List<T> Randomize<T>(IEnumerable<T> items)
        {
            // Works on a copy made by ToList, so items stays as it was. Going back from the end,
            // each position i swaps with a random j in 0..i (Fisher–Yates).
            List<T> list = items.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
            return list;
        }
    }
}
