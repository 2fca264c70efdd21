/*
 * Trains word statistics from morpheme lines: idf tables, skip-gram word vectors and a
 * per-document tf-idf model. Train and TrainFastTfIdf compute idf with the shared Idf helper.
 * TrainFastText and TrainFastTfIdf train vectors with SkipGram, then either write them out as text
 * or keep them in a DocModel. DocModel ranks documents against theme words by idf-weighted counts
 * and vector cosine. BeizianWorker ranks bracket clusters with naive Bayes over their nouns. Both
 * save and load their data through CabParagram's line layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static WorldTrueVec.CabParagram;

namespace WorldTrueVec
{
    /// <summary>
    /// idfと単語ベクトル(skip-gram)の学習
    /// </summary>
    public class Gensim
    {
        /// <summary>
        /// Settings of SkipGram: vectors of length 50, up to 2 context words on each side, and up
        /// to 5 negative samples per word pair.
        /// </summary>
        private const int Dimension = 50;
        private const int Window = 2;
        private const int Negative = 5;

        /// <summary>
        /// 一行を一文書とするidf
        /// </summary>
        public IDF Train(WakatiLine[] lines)
        {
            // No score model is passed, so the IDF weighs words by idf alone.
            return new IDF(Idf(lines.Select(Surfaces).ToList()), lines, null);
        }

        /// <summary>
        /// idf = ln((N+1)/(df+1)) + 1
        /// </summary>
        private static Dictionary<string, double> Idf(List<string[]> docs)
        {
            // Distinct makes df count each word once per document.
            var df = new Dictionary<string, int>();
            foreach (string[] doc in docs)
                foreach (string word in doc.Distinct())
                    df[word] = (df.ContainsKey(word) ? df[word] : 0) + 1;
            // df never exceeds N, so every idf is at least 1. Example with 3 documents: a word in
            // one document gives ln(4/2)+1 ≈ 1.69, and a word in all three gives ln(4/4)+1 = 1.
            return df.ToDictionary(p => p.Key, p => Math.Log((docs.Count + 1.0) / (p.Value + 1)) + 1);
        }

        private static string[] Surfaces(WakatiLine line)
        {
            return line.Records.Select(r => r.Surface).ToArray();
        }

        /// <summary>
        /// 単語ベクトルをpath/fasttext.vecにword2vecのテキスト形式で書く
        /// </summary>
        public void TrainFastText(WakatiLine[] lines, string path, int iterate = 5)
        {
            Dictionary<string, double[]> vectors = SkipGram(lines.Select(Surfaces).ToList(), iterate);
            // Overwrites any existing file, written as UTF-8 without a byte order mark.
            using (var writer = new StreamWriter(Path.Combine(path, "fasttext.vec"), false, new UTF8Encoding(false)))
            {
                // Header line with the word count and the dimension, as the word2vec text format
                // expects.
                writer.WriteLine(vectors.Count + " " + Dimension);
                foreach (var pair in vectors)
                    writer.WriteLine(pair.Key + " " + string.Join(" ", pair.Value.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            }
        }

        /// <summary>
        /// 文書ごとのtf-idfと語のベクトル。isMeisiなら語は名詞だけ
        /// </summary>
        public DocModel TrainFastTfIdf(List<WakatiLine[]> docs, bool isMeisi, int iterate = 5)
        {
            // Decides what counts as a term for idf and for the tags: nouns only, or every
            // surface.
            Func<WakatiLine, string[]> terms = l => isMeisi ? l.GetThemes(CabRecord.RecTypes.Meisi) : Surfaces(l);
            var model = new DocModel();
            model.Docs = docs;
            // Each document is all of its lines together, so df counts documents and not lines.
            model.Idf = Idf(docs.Select(d => d.SelectMany(terms).ToArray()).ToList());
            // The tags are every term seen, so they hold nouns only or every word, depending on
            // isMeisi.
            model.MeisiTags = model.Idf.Keys.ToArray();
            // Vectors are trained on every surface of every line, with each line as one sentence
            // so windows never cross lines. They are filtered to the tags only afterwards.
            Dictionary<string, double[]> vectors = SkipGram(docs.SelectMany(d => d).Select(Surfaces).ToList(), iterate);
            model.Vectors = model.MeisiTags.Where(vectors.ContainsKey).ToDictionary(t => t, t => vectors[t]);
            return model;
        }

        /// <summary>
        /// 負例サンプリングのskip-gram(乱数の種は固定)
        /// </summary>
        private static Dictionary<string, double[]> SkipGram(List<string[]> sentences, int iterate)
        {
            // Fixed seed: the same sentences and iterate give the same vectors on every run.
            var random = new Random(1);
            string[] vocabulary = sentences.SelectMany(s => s).Distinct().ToArray();
            var index = new Dictionary<string, int>();
            for (int i = 0; i < vocabulary.Length; i++)
                index[vocabulary[i]] = i;
            // Input vectors start uniform in (-0.01, 0.01) with Dimension 50; output vectors start
            // at zero.
            double[][] input = vocabulary.Select(w => Enumerable.Range(0, Dimension).Select(d => (random.NextDouble() - 0.5) / Dimension).ToArray()).ToArray();
            double[][] output = vocabulary.Select(w => new double[Dimension]).ToArray();

            for (int epoch = 0; epoch < iterate; epoch++)
            {
                // The rate falls linearly per epoch: with iterate 5 it is 0.025, 0.02, 0.015, 0.01
                // and 0.005. With iterate 0 no training runs, and the random starting vectors are
                // returned.
                double rate = 0.025 * (1 - (double)epoch / iterate);
                foreach (string[] sentence in sentences)
                {
                    for (int i = 0; i < sentence.Length; i++)
                    {
                        double[] center = input[index[sentence[i]]];
                        // The context is up to Window words on each side, clipped at the sentence
                        // ends; position i itself is skipped.
                        for (int j = Math.Max(0, i - Window); j <= Math.Min(sentence.Length - 1, i + Window); j++)
                        {
                            if (j == i)
                                continue;
                            // Changes to center are gathered here and applied only after all
                            // samples, so every sample for this pair sees the same center values.
                            var gradient = new double[Dimension];
                            for (int k = 0; k <= Negative; k++)
                            {
                                // k = 0 is the real context word, with label 1; k = 1..Negative
                                // draw uniform random words, with label 0.
                                int target = k == 0 ? index[sentence[j]] : random.Next(vocabulary.Length);
                                // A negative that hits the real context word is skipped, so a pair
                                // can get fewer than Negative negatives.
                                if (k > 0 && target == index[sentence[j]])
                                    continue;
                                double[] context = output[target];
                                double dot = 0;
                                for (int d = 0; d < Dimension; d++)
                                    dot += center[d] * context[d];
                                // Logistic step: (label − sigmoid(dot)) × rate. Example: dot 0
                                // gives sigmoid 0.5, so g is +0.5·rate for the real word and
                                // −0.5·rate for a negative.
                                double g = ((k == 0 ? 1 : 0) - 1 / (1 + Math.Exp(-dot))) * rate;
                                for (int d = 0; d < Dimension; d++)
                                {
                                    gradient[d] += g * context[d];
                                    // The output vector changes at once and uses center as it was
                                    // before this pair's update.
                                    context[d] += g * center[d];
                                }
                            }
                            for (int d = 0; d < Dimension; d++)
                                center[d] += gradient[d];
                        }
                    }
                }
            }

            // Only the input vectors are returned; the dictionary holds the same arrays that
            // training changed.
            return vocabulary.ToDictionary(w => w, w => input[index[w]]);
        }
    }

    /// <summary>
    /// 文書(行の並び)のtf-idfと語のベクトル
    /// </summary>
    public class DocModel
    {
        /// <summary>
        /// Words that count toward tf; training fills this from the idf keys.
        /// </summary>
        public string[] MeisiTags = new string[0];
        internal List<WakatiLine[]> Docs = new List<WakatiLine[]>();
        internal Dictionary<string, double> Idf = new Dictionary<string, double>();
        /// <summary>
        /// Holds only the tags that got a trained vector.
        /// </summary>
        internal Dictionary<string, double[]> Vectors = new Dictionary<string, double[]>();

        /// <summary>
        /// 距離 = 1/(1+E) + (1-C)/4。Eは文書の中のテーマのtf・idfの和、Cはテーマの平均ベクトルと
        /// 文書のtf-idfで重み付けしたベクトルのコサイン。tfは回数でidfは1以上なので、テーマを含む
        /// 文書は含まない文書より遠くならない
        /// </summary>
        public IEnumerable<Model.WordDistance3> NearestWords_Line(IEnumerable<string> themes, int count)
        {
            string[] words = themes.ToArray();
            // Plain sum of the themes' vectors, or null when no theme has a vector.
            double[] themeVector = Sum(words.Where(Vectors.ContainsKey).Select(w => Tuple.Create(Vectors[w], 1.0)));
            var tags = new HashSet<string>(MeisiTags);
            var distances = new List<Model.WordDistance3>();
            foreach (WakatiLine[] doc in Docs)
            {
                // tf counts surfaces across all lines of the document, but only for words in
                // MeisiTags.
                Dictionary<string, int> tf = doc.SelectMany(l => l.Records).Select(r => r.Surface).Where(tags.Contains)
                    .GroupBy(w => w).ToDictionary(g => g.Key, g => g.Count());
                // A theme that appears more than once in themes is counted once for each
                // appearance.
                double e = words.Where(tf.ContainsKey).Sum(w => tf[w] * IdfOf(w));
                double[] docVector = Sum(tf.Keys.Where(Vectors.ContainsKey).Select(w => Tuple.Create(Vectors[w], tf[w] * IdfOf(w))));
                // Cosine lies in [-1, 1], so the second term is between 0 and 0.5. Example: a
                // theme seen twice with idf 1.5 gives E = 3 and a first term of 0.25, while no
                // theme gives 1. With no vectors, C is 0 and the second term is 0.25.
                distances.Add(new Model.WordDistance3 { Key = doc, Value = 1 / (1 + e) + (1 - Cosine(themeVector, docVector)) / 4 });
            }
            // OrderBy is stable, so equal distances keep the Docs order; at most count results are
            // returned.
            return distances.OrderBy(d => d.Value).Take(count).ToList();
        }

        private double IdfOf(string word)
        {
            double idf;
            // Unknown words weigh 0.
            return Idf.TryGetValue(word, out idf) ? idf : 0;
        }

        private static double[] Sum(IEnumerable<Tuple<double[], double>> weighted)
        {
            // Stays null when nothing is summed; the length is taken from the first vector.
            double[] sum = null;
            foreach (var vector in weighted)
            {
                sum = sum ?? new double[vector.Item1.Length];
                for (int d = 0; d < sum.Length; d++)
                    sum[d] += vector.Item1[d] * vector.Item2;
            }
            return sum;
        }

        /// <summary>
        /// どちらかのベクトルが無いか0なら0
        /// </summary>
        private static double Cosine(double[] a, double[] b)
        {
            if (a == null || b == null)
                return 0;
            double dot = 0, normA = 0, normB = 0;
            // Expects b to be at least as long as a.
            for (int d = 0; d < a.Length; d++)
            {
                dot += a[d] * b[d];
                normA += a[d] * a[d];
                normB += b[d] * b[d];
            }
            return normA > 0 && normB > 0 ? dot / Math.Sqrt(normA * normB) : 0;
        }

        public void SaveBinary(BinaryWriter writer, bool isSaveDic)
        {
            // Layout: the documents, the tags, then, if isSaveDic is set, the idf table and the
            // vectors. No flag is written, so LoadBinary must be given the same isSaveDic.
            writer.Write(Docs.Count);
            foreach (WakatiLine[] doc in Docs)
                CabParagram.WriteLines(writer, doc);
            writer.Write(MeisiTags.Length);
            foreach (string tag in MeisiTags)
                writer.Write(tag);
            if (isSaveDic)
            {
                BaseModel.WriteScores(writer, Idf);
                writer.Write(Vectors.Count);
                foreach (var pair in Vectors)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.Length);
                    foreach (double value in pair.Value)
                        writer.Write(value);
                }
            }
        }

        public void LoadBinary(BinaryReader reader, bool isSaveDic)
        {
            Docs = new List<WakatiLine[]>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                Docs.Add(CabParagram.ReadLines(reader));
            MeisiTags = new string[reader.ReadInt32()];
            for (int i = 0; i < MeisiTags.Length; i++)
                MeisiTags[i] = reader.ReadString();
            // When isSaveDic is false, the current Idf and Vectors are kept as they are.
            if (isSaveDic)
            {
                Idf = BaseModel.ReadScores(reader);
                Vectors = new Dictionary<string, double[]>();
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    string word = reader.ReadString();
                    Vectors[word] = new double[reader.ReadInt32()];
                    for (int d = 0; d < Vectors[word].Length; d++)
                        Vectors[word][d] = reader.ReadDouble();
                }
            }
        }
    }

    /// <summary>
    /// 括弧のまとまりを単純ベイズで選ぶ
    /// </summary>
    public class BeizianWorker
    {
        public List<KakkoClasta> Nodes = new List<KakkoClasta>();

        public List<WakatiLine[]> ToKaiwaList()
        {
            // One entry per node, in Nodes order.
            return Nodes.Select(n => n.ParentKakko.ToArray()).ToList();
        }

        public List<WakatiLine[]> ToChildrenList()
        {
            // Nodes without children are left out, so indexes in this list do not match Nodes.
            return Nodes.Where(n => n.Children.Count > 0).Select(n => n.Children.ToArray()).ToList();
        }

        /// <summary>
        /// まとまりの名詞からテーマが出る確率(ラプラス平滑化、事前確率は一様)で並べる。
        /// 距離は事後確率の-log。KeyはisChildrenならChildren、でなければParentKakko
        /// </summary>
        public IEnumerable<Model.WordDistance3> NearestWords_Line(IEnumerable<string> themes, int count, bool isChildren)
        {
            string[] words = themes.ToArray();
            // Nouns of each cluster, taken from its bracket lines and from its children.
            List<string[]> nouns = Nodes.Select(n => n.ParentKakko.Concat(n.Children).SelectMany(l => l.GetThemes(CabRecord.RecTypes.Meisi)).ToArray()).ToList();
            // V is the number of distinct nouns across all clusters plus the themes, used for
            // Laplace smoothing.
            int vocabulary = nouns.SelectMany(n => n).Concat(words).Distinct().Count();
            // log P(themes | cluster) = Σ log((count + 1) / (noun count + V)); a repeated theme
            // adds its term again.
            double[] logLikelihood = nouns.Select(n => words.Sum(w => Math.Log((n.Count(x => x == w) + 1.0) / (n.Length + vocabulary)))).ToArray();
            double max = logLikelihood.DefaultIfEmpty(0).Max();
            // Log-sum-exp, shifted by the maximum so the exponentials do not all underflow.
            // Example: log likelihoods -2 and -3 give -2 + ln(1 + e^-1) ≈ -1.687, and distances of
            // about 0.313 and 1.313.
            double logEvidence = max + Math.Log(logLikelihood.Sum(l => Math.Exp(l - max)));

            // The uniform prior cancels, so Value is −log of the posterior. Empty keys are dropped
            // only after the evidence has been taken over all clusters, so the posteriors stay
            // normalized over every node.
            return Nodes.Select((n, i) => new Model.WordDistance3 { Key = (isChildren ? n.Children : n.ParentKakko).ToArray(), Value = logEvidence - logLikelihood[i] })
                .Where(d => d.Key.Length > 0).OrderBy(d => d.Value).Take(count).ToList();
        }

        public void SaveBinary(BinaryWriter writer)
        {
            // Layout: the node count, then for each node its bracket lines and its children, each
            // in the WriteLines layout.
            writer.Write(Nodes.Count);
            foreach (KakkoClasta node in Nodes)
            {
                CabParagram.WriteLines(writer, node.ParentKakko);
                CabParagram.WriteLines(writer, node.Children);
            }
        }

        public void LoadBinary(BinaryReader reader)
        {
            Nodes = new List<KakkoClasta>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                Nodes.Add(new KakkoClasta { ParentKakko = CabParagram.ReadLines(reader).ToList(), Children = CabParagram.ReadLines(reader).ToList() });
        }
    }
}
