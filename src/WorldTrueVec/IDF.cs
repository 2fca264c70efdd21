/*
 * Finds lines near a query line by the adjacent word pairs they share, and picks a reply from the
 * line that follows a match. Model holds per-word scores and the result types; BaseModel holds
 * comparers and the score-table layout. IDF keeps an idf table, its lines and, for each line, the
 * set of its adjacent word pairs, built once in SetModel. Every search compares the query's pairs
 * against those sets and adds up word weights, with an optional antonym match loaded from an
 * embedded resource. Save and Load keep the lines, and optionally the idf table, in one binary
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static WorldTrueVec.CabParagram;

namespace WorldTrueVec
{
    /// <summary>
    /// 単語のスコア。距離(Value)は小さいほど近い
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Score returns 0 for any word missing from this table.
        /// </summary>
        internal Dictionary<string, double> Scores = new Dictionary<string, double>();

        internal double Score(string word)
        {
            double score;
            return Scores.TryGetValue(word, out score) ? score : 0;
        }

        public class WordDistance
        {
            public string Key;
            public double Value;
        }

        public class WordDistance2
        {
            public WakatiLine Key;
            public double Value;
        }

        public class WordDistance3
        {
            public WakatiLine[] Key;
            public double Value;
        }
    }

    public class BaseModel
    {
        /// <summary>
        /// Valueの小さい順
        /// </summary>
        public class PairComparer<T> : IComparer<KeyValuePair<T, double>>
        {
            public int Compare(KeyValuePair<T, double> x, KeyValuePair<T, double> y)
            {
                return x.Value.CompareTo(y.Value);
            }
        }

        public class PairComparer2 : PairComparer<string>
        { }

        public class PairComparer4 : PairComparer<WakatiLine>
        { }

        /// <summary>
        /// Layout: the count, then each key with its double. ReadScores reads the same layout, and
        /// a repeated key keeps the last value.
        /// </summary>
        internal static void WriteScores(BinaryWriter writer, Dictionary<string, double> scores)
        {
            writer.Write(scores.Count);
            foreach (var pair in scores)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }

        internal static Dictionary<string, double> ReadScores(BinaryReader reader)
        {
            var scores = new Dictionary<string, double>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                scores[reader.ReadString()] = reader.ReadDouble();
            return scores;
        }
    }

    /// <summary>
    /// 行の集まりと単語のidf。行どうしの近さは隣り合う二語(2-gram)の重みの和で測る
    /// </summary>
    public class IDF
    {
        /// <summary>
        /// 対義語に置き換えた2-gramも一致とみなす
        /// </summary>
        public static bool IsTaigigoScore;

        /// <summary>
        /// Antonym table, loaded on first use and shared by all IDF instances.
        /// </summary>
        private static Dictionary<string, List<string>> taigigo;

        public Model scoreModel;

        private Dictionary<string, double> idf;
        private WakatiLine[] lines;
        private HashSet<string>[] lineGrams;
        /// <summary>
        /// Largest idf in the table, or 1 when the table is empty; it is used as the weight of
        /// unknown words.
        /// </summary>
        private double maxIdf;

        public IDF(Dictionary<string, double> idf, WakatiLine[] lines, Model scoreModel)
        {
            this.scoreModel = scoreModel;
            SetModel(idf, lines);
        }

        private void SetModel(Dictionary<string, double> idf, WakatiLine[] lines)
        {
            this.idf = idf;
            this.lines = lines;
            maxIdf = idf.Count > 0 ? idf.Values.Max() : 1;
            // The word pairs of each line are built once here, so searches only do set lookups;
            // lineGrams[i] belongs to lines[i].
            lineGrams = lines.Select(l => new HashSet<string>(Grams(l).Select(g => GramKey(g[0], g[1])))).ToArray();
        }

        public static bool ExistKakko(string text)
        {
            return text.Contains("「");
        }

        public static bool ExistUshiroKakko(string text)
        {
            return text.Contains("」");
        }

        public WakatiLine[] GetWakati()
        {
            return lines;
        }

        /// <summary>
        /// 辞書に無い単語は辞書の最大のidfとする
        /// </summary>
        private double Weight(string word)
        {
            double weight;
            if (!idf.TryGetValue(word, out weight))
                weight = maxIdf;
            // With a score model, the idf is multiplied by the model's score, which is 0 for words
            // the model lacks.
            return scoreModel != null ? weight * scoreModel.Score(word) : weight;
        }

        private static string[][] Grams(WakatiLine line)
        {
            // n records give n − 1 pairs: A B C gives (A, B) and (B, C), and a line of 0 or 1
            // records gives none.
            return Enumerable.Range(0, Math.Max(0, line.Records.Length - 1))
                .Select(i => new[] { line.Records[i].Surface, line.Records[i + 1].Surface }).ToArray();
        }

        private static string GramKey(string first, string second)
        {
            // The tab keeps the pairs (ab, c) and (a, bc) apart.
            return first + "\t" + second;
        }

        private static List<string> Taigigo(string word)
        {
            if (taigigo == null)
            {
                var pairs = new Dictionary<string, List<string>>();
                // Reads the embedded resource WorldTrueVec.Taigigo.txt, which holds one
                // comma-separated pair per line.
                using (var reader = new StreamReader(typeof(IDF).Assembly.GetManifestResourceStream("WorldTrueVec.Taigigo.txt"), Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] words = line.Split(',');
                        // Lines that do not split into exactly two fields are skipped.
                        if (words.Length != 2)
                            continue;
                        for (int i = 0; i < 2; i++)
                        {
                            if (!pairs.ContainsKey(words[i]))
                                pairs[words[i]] = new List<string>();
                            // Each pair is stored both ways, so either word finds the other.
                            pairs[words[i]].Add(words[1 - i]);
                        }
                    }
                }
                taigigo = pairs;
            }
            List<string> antonyms;
            // A word with no antonyms gets a new empty list.
            return taigigo.TryGetValue(word, out antonyms) ? antonyms : new List<string>();
        }

        /// <summary>
        /// grams(問いの2-gram)のうちindex行目にもあるものの、二語の重みの和
        /// </summary>
        private double Score(string[][] grams, int index)
        {
            HashSet<string> target = lineGrams[index];
            double score = 0;
            // A query pair adds its weight once for each time it appears in grams.
            foreach (string[] gram in grams)
            {
                bool found = target.Contains(GramKey(gram[0], gram[1]));
                if (!found && IsTaigigoScore)
                {
                    // An antonym match swaps one word at a time, never both. Example: if 大きい and
                    // 小さい are a pair, the query pair 大きい 犬 matches a line that holds 小さい 犬.
                    found = Taigigo(gram[0]).Any(a => target.Contains(GramKey(a, gram[1])))
                        || Taigigo(gram[1]).Any(a => target.Contains(GramKey(gram[0], a)));
                }
                if (found)
                    score += Weight(gram[0]) + Weight(gram[1]);
            }
            return score;
        }

        private static bool IsKakkoLine(string text)
        {
            return ExistKakko(text) || ExistUshiroKakko(text);
        }

        public IEnumerable<Model.WordDistance> Nearest2GramSum(WakatiLine word, int count, bool isKakko, bool isSelfSkip)
        {
            string[][] grams = Grams(word);
            var nears = new List<Model.WordDistance>();
            for (int i = 0; i < lines.Length; i++)
            {
                string text = lines[i].Text;
                // isKakko keeps only lines with 「 or 」; isSelfSkip drops every line whose text
                // equals the query's text.
                if ((isKakko && !IsKakkoLine(text)) || (isSelfSkip && text == word.Text))
                    continue;
                double score = Score(grams, i);
                if (score > 0)
                    nears.Add(new Model.WordDistance { Key = text, Value = 1 / (1 + score) });
            }
            return nears.OrderBy(d => d.Value).Take(count).ToList();
        }

        /// <summary>
        /// wordに近い行の次の行を返事とする。同じ返事は一番近いものだけ
        /// </summary>
        public IEnumerable<Model.WordDistance2> Reply2GramLines(WakatiLine word, int count, bool isKakkoReply)
        {
            string[][] grams = Grams(word);
            var replies = new Dictionary<string, Model.WordDistance2>();
            // The last line is never scored, because it has no next line.
            for (int i = 0; i + 1 < lines.Length; i++)
            {
                WakatiLine reply = lines[i + 1];
                // The filter is applied to the reply line, not to the matched line.
                if (isKakkoReply && !IsKakkoLine(reply.Text))
                    continue;
                double score = Score(grams, i);
                Model.WordDistance2 nearest;
                // The strict < keeps the earlier entry when two matches give the same distance.
                if (score > 0 && (!replies.TryGetValue(reply.Text, out nearest) || 1 / (1 + score) < nearest.Value))
                    replies[reply.Text] = new Model.WordDistance2 { Key = reply, Value = 1 / (1 + score) };
            }
            return replies.Values.OrderBy(d => d.Value).Take(count).ToList();
        }

        /// <summary>
        /// 重みの一番大きい単語(同じなら先の方)。単語が無ければKeyはnull
        /// </summary>
        public Model.WordDistance GetMaxIdf(WakatiLine[] words)
        {
            var max = new Model.WordDistance();
            foreach (CabRecord record in words.SelectMany(l => l.Records))
            {
                double weight = Weight(record.Surface);
                // The strict > keeps the first word on ties; with no records, Key stays null and
                // Value stays 0.
                if (max.Key == null || weight > max.Value)
                {
                    max.Key = record.Surface;
                    max.Value = weight;
                }
            }
            return max;
        }

        public IDF CreateIDF(WakatiLine[] lines)
        {
            // The new instance shares this one's idf dictionary and score model; only the lines
            // differ.
            return new IDF(idf, lines, scoreModel);
        }

        public void Save(string fileName, bool isSaveDic)
        {
            using (var writer = new BinaryWriter(File.Create(fileName)))
            {
                // Layout: the flag, then the idf table if the flag is set, then the lines.
                // File.Create overwrites any existing file.
                writer.Write(isSaveDic);
                if (isSaveDic)
                    BaseModel.WriteScores(writer, idf);
                CabParagram.WriteLines(writer, lines);
            }
        }

        /// <summary>
        /// dicがあればそれを、無ければ保存された辞書を使う
        /// </summary>
        public void Load(string fileName, Dictionary<string, double> dic)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                // When the stored flag is false, an empty table takes the place of the stored one.
                var stored = reader.ReadBoolean() ? BaseModel.ReadScores(reader) : new Dictionary<string, double>();
                // dic, if given, takes precedence over the stored table; scoreModel is left as it
                // was.
                SetModel(dic ?? stored, CabParagram.ReadLines(reader));
            }
        }
    }
}
