using CsvHelper;
using CsvHelper.Configuration;
using MarkovDemo;
using NMeCab;
using System;
using System.Collections.Generic;
using System.Linq;
using WorldTrueVec;
using System.Windows;
using System.IO;

namespace NobelNoTou_Limit_Wpf
{
    /// <summary>
    /// 小説の脳Bの処理(形態素解析器・マルコフ連鎖・日本語変換)
    /// </summary>
    public class BrainWalker
    {
        private MeCabParam param;
        private MeCabTagger tagger;

        public BrainWalker()
        {
            param = new MeCabParam();
            param.DicDir = @"dic\ipadic";
            param.AllMorphs = false;

            // Every .dic file under the user folder is fixed into the parameters here, so a
            // dictionary appended later is only picked up by a new BrainWalker. This path is built
            // from the startup folder, while DicDir stays relative to the working directory.
            string[] userDics = Directory.GetFiles(System.Windows.Forms.Application.StartupPath + @"\" + @"dic\user\", "*.dic");
            param.UserDic = userDics;
            tagger = MeCabTagger.Create(param);
        }

        /// <summary>
        /// 単語分割を行います(品詞まで分ける)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public MeCabNode[] Wakatigaki(string text)
        {
            List<MeCabNode> words = new List<MeCabNode>();
            // The one tagger made at construction parses every call, so each parse sees the user
            // dictionaries as they were then.
            MeCabNode node = tagger.ParseToNode(text);
            while (node != null)
            {
                // Nodes whose CharType is zero or below are dropped, so callers only ever get
                // nodes with a positive char type.
                if (node.CharType <= 0)
                {
                    node = node.Next;
                    continue;
                }

                words.Add(node);

                node = node.Next;
            }

            return words.ToArray();
        }

        public WakatiLine[] WakatigakiLines(string text)
        {
            MeCabNode[] nodes = Wakatigaki(text);
            return WakatigakiLines(nodes);
        }
        public WakatiLine[] WakatigakiLines(MeCabNode[] nodes)
        {
            List<WakatiLine> wakatigakis = new List<WakatiLine>();
            List<MeCabNode> clause = new List<MeCabNode>();

            foreach (MeCabNode node in nodes)
            {
                UserRecord record = NodeToUserRecord(node);
                // A line ends at a 句点 or 読点, and that mark stays at the end of the line. Tokens
                // after the last mark never form a line, so text without any mark yields an empty
                // array.
                if (record.HinsiSub1 == "句点" || record.HinsiSub1 == "読点")
                {
                    clause.Add(node);

                    string text = null;
                    foreach (MeCabNode cc in clause)
                        text += cc.Surface;
                    wakatigakis.Add(new WakatiLine
                    {
                        CabText = clause.ToArray(),
                        Text = text
                    });
                    clause.Clear();
                }
                else if (record.HinsiSub1 != "空白")
                    clause.Add(node);
            }

            return wakatigakis.ToArray();
        }

        /// <summary>
        /// 単語分割を行います(純粋に単語のみ)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string ToWakaText(string text)
        {
            WakatiLine[] result = WakatigakiLines(text);

            string wakaText = null;
            // isAfterFirst is never reset, so every node after the very first one in the whole output
            // gets a leading space, even at the start of a new line. Empty input returns null, not
            // an empty string.
            bool isAfterFirst = false; //"マルコフ連鎖"みたいな感じで名詞が連続する場合を考慮してスペース分けすると検索しやすくなる

            foreach (WakatiLine wakatiLine in result)
            {
                foreach (MeCabNode node in wakatiLine.CabText)
                {
                    if (isAfterFirst)
                        wakaText += " " + node.Surface;
                    else
                        wakaText += node.Surface;
                    isAfterFirst = true;
                }
                wakaText += Environment.NewLine;
            }

            return wakaText;
        }

        /// <summary>
        /// 分かち書きされた配列を入力するとマルコフ連鎖が返ってくる
        /// </summary>
        /// <param name="wakatigaki"></param>
        /// <returns></returns>
        public string MarkonifRensa(MeCabNode[] wakatigaki)
        {
            MarkovDictionary dictionary = new MarkovDictionary();

            List<string> words = new List<string>();
            foreach (MeCabNode node in wakatigaki)
                words.Add(node.Surface);
            // The whole array goes in as one sentence, so the chain only learns transitions inside
            // this single input.
            dictionary.AddSentence(words.ToArray());

            IList<string> sentence = dictionary.BuildSentence();

            return string.Join("", sentence.ToArray());
        }

        /// <summary>
        /// 単語解析情報をUserRecord型に変換します
        /// </summary>
        /// <param name="node">単語解析情報</param>
        /// <returns></returns>
        public UserRecord NodeToUserRecord(MeCabNode node)
        {
            return new UserRecord(node);
        }

        /// <summary>
        /// 固有名詞と一般名詞を振り分ける
        /// </summary>
        /// <param name="wakatigaki"></param>
        /// <param name="koyouMeisies"></param>
        /// <param name="ipannMeisies"></param>
        /// <param name="ChushoKouhos"></param>
        /// <returns></returns>
        private List<ThemeAttributor> MeisiWake(MeCabNode[] wakatigaki, ref List<ThemeAttributor> koyouMeisies, ref List<ThemeAttributor> ipannMeisies, ref List<ThemeAttributor> ChushoKouhos)
        {
            List<ThemeAttributor> returns = new List<ThemeAttributor>();

            string renzokuMeisi = null;

            foreach (MeCabNode node in wakatigaki)
            {
                UserRecord record = NodeToUserRecord(node);
                // node.Next is read before the null check, so the last node is also
                // converted through UserRecord.
                UserRecord nextRecord = NodeToUserRecord(node.Next);

                //抽出条件 : 固有名詞であれば抽出(だが格助詞が続いてなければ違う)
                if (record.Hinsi.Contains("名詞") && record.HinsiSub1.Contains("固有名詞") && nextRecord.HinsiSub1 == "格助詞")
                {
                    ThemeAttributor theme = new ThemeAttributor(record, nextRecord.Surface);
                    koyouMeisies.Add(theme);
                    returns.Add(theme);
                }
                else if (record.Hinsi.Contains("名詞") && record.HinsiSub1.Contains("一般"))
                {
                    if (node.Next != null)
                    {
                        // A general noun directly before a case particle, with no pending run,
                        // becomes an abstract candidate. Otherwise its surface is added to
                        // renzokuMeisi. For example 「時間」「が」 makes 時間 an abstract candidate and
                        // also a general noun.
                        if (nextRecord.HinsiSub1 == "格助詞" && renzokuMeisi == null)
                        {
                            ThemeAttributor theme = new ThemeAttributor(record, nextRecord.Surface);
                            ChushoKouhos.Add(theme);
                            returns.Add(theme);
                        }
                        else
                            renzokuMeisi += node.Surface;
                    }

                    if (renzokuMeisi == null)
                    {
                        ThemeAttributor theme = new ThemeAttributor(record);
                        ipannMeisies.Add(theme);
                        returns.Add(theme);
                    }
                }

                // While a run is pending, the next noun that is followed by a case particle closes
                // it, and the run ending in that noun becomes the candidate, with no KakuJo. A word
                // that is not a noun ends the run. For 「犬」「小屋」「が」 the candidate is 犬小屋.
                if (renzokuMeisi != null)
                {
                    if (record.Hinsi.Contains("名詞") && nextRecord.HinsiSub1 == "格助詞")
                    {
                        ThemeAttributor theme = new ThemeAttributor(record);
                        // A general noun was added to the run above; any other noun is added here.
                        theme.Theme = record.HinsiSub1.Contains("一般") ? renzokuMeisi : renzokuMeisi + node.Surface;
                        ChushoKouhos.Add(theme);
                        returns.Add(theme);
                        renzokuMeisi = null;
                    }
                    else if (!record.Hinsi.Contains("名詞"))
                        renzokuMeisi = null;
                }
            }

            return returns;
        }

        /// <summary>
        /// 辞書データを更新する
        /// </summary>
        /// <param name="userZishoSavePath">辞書データのパス</param>
        /// <param name="koyouMeisies">固有名詞リスト</param>
        private void UpdateZisho(string userZishoSavePath, ref List<string> koyouMeisies)
        {
            // An empty list returns before the folder is created or any file is touched.
            if (koyouMeisies.Count <= 0)
                return;

            // The folder is created under the startup path, but the file written is whatever
            // userZishoSavePath names.
            Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + @"/dic/user/");

            List<string> savedMeisies = new List<string>();
            // Surfaces already in the file go into savedMeisies so they are not appended a second time.
            if (File.Exists(userZishoSavePath))
            {
                //古い物を今回の処理に回す必要は無いので判別に回す
                using (var reader = new CsvReader(new StreamReader(userZishoSavePath)))
                {
                    reader.Configuration.HasHeaderRecord = false;
                    reader.Configuration.RegisterClassMap<UserRecordMap>();
                    foreach (var record in reader.GetRecords<UserRecord>())
                    {
                        if(koyouMeisies.Contains(record.Surface))
                            savedMeisies.Add(record.Surface);
                    }
                }
            }

            List<string> writeLists = new List<string>();
            // The file is opened in append mode, so existing entries are kept.
            using (var writer = new CsvWriter(new StreamWriter(userZishoSavePath, true)))
            {
                foreach (string koyou in koyouMeisies)
                {
                    // writeLists skips duplicates within this batch, and savedMeisies skips words
                    // already in the file.
                    if (writeLists.Contains(koyou) || savedMeisies.Contains(koyou))
                        continue;

                    writeLists.Add(koyou);

                    string yomi = IME.Katakana(IME.Yomigana(koyou));
                    // There are 14 columns in the layout shown on SetUserRecord: surface, two
                    // empty IDs, cost 1, then 名詞,固有名詞 and the reading twice in katakana.
                    string[] fields = new string[] { koyou, "", "", "1", "名詞", "固有名詞", "*", "*", "*", "*", koyou, yomi, yomi, "" };
                    foreach (string field in fields)
                        writer.WriteField(field);
                    writer.NextRecord();
                }
            }
        }

        public enum RecTypes
        {
            名詞,
            形容詞,
            助詞,
            助動詞,
            固有名詞,
        }

        public List<UserRecord> GetFilterRecords(WakatiLine[] sentence, RecTypes recordeType)
        {
            List<UserRecord> categories = new List<UserRecord>();

            foreach (WakatiLine wakatiLine in sentence)
                foreach (MeCabNode node in wakatiLine.CabText)
                {
                    UserRecord record = new UserRecord(node);

                    // Matching uses Contains on HinsiSub1, so 助詞 also matches subtypes such as
                    // 格助詞. A record is kept when the name of recordeType appears in it.
                    if (record.HinsiSub1.Contains(recordeType.ToString()))
                        categories.Add(record);
                }

            return categories;
        }

        public enum RecommendedThemes
        {
            固有名詞をテーマにして執筆,
            抽象概念をテーマにして執筆,
        }

        public ThemeAttributor[] ThemeWake(WakatiLine[] wakatigaki, ref List<ThemeAttributor> brainTheme)
        {
            List<MeCabNode> nodes = new List<MeCabNode>();
            foreach (WakatiLine w in wakatigaki)
            {
                nodes.AddRange(w.CabText);
            }

            return ThemeWake(nodes.ToArray(), ref brainTheme);
        }

        /// <summary>
        /// The returned array holds every candidate that MeisiWake found, but brainTheme gets only
        /// proper and abstract candidates. General nouns are added to brainTheme only when neither
        /// of those was found.
        /// </summary>
        public ThemeAttributor[] ThemeWake(MeCabNode[] wakatigaki, ref List<ThemeAttributor> brainTheme)
        {
            List<ThemeAttributor> koyouMeisie = new List<ThemeAttributor>();
            List<ThemeAttributor> ipannMeisie = new List<ThemeAttributor>();
            List<ThemeAttributor> ChushoKouhos = new List<ThemeAttributor>();

            //固有名詞と一般名詞を振り分ける
            List<ThemeAttributor> returns = MeisiWake(wakatigaki, ref koyouMeisie, ref ipannMeisie, ref ChushoKouhos);

            List<ThemeAttributor> combines = new List<ThemeAttributor>();
            combines.AddRange(koyouMeisie);
            combines.AddRange(ChushoKouhos);

            if (koyouMeisie.Count == 0 && ChushoKouhos.Count == 0)
            {
                combines.AddRange(ipannMeisie);
            }

            brainTheme.AddRange(combines.ToArray());

            return returns.ToArray();
        }

        /// <summary>
        /// ユーザー辞書用のレコード
        /// </summary>
        public class UserRecord
        {
            /// <summary>
            /// 末尾部分の要素
            /// </summary>
            public string[] Entries;

            public UserRecord()
            { }

            public UserRecord(MeCabNode node)
            {
                SetUserRecord(node);
            }

            /// <summary>
            /// node Format "名詞,接尾,特殊,*,*,*,*,じゅう,ジュー,ジュー"
            /// record Format "10";"";"";"407";"名詞";"接尾";"特殊";"*";"*";"*";"*";"じゅう";"ジュー";"ジュー"
            /// </summary>
            /// <param name="node"></param>
            public void SetUserRecord(MeCabNode node)
            {
                string[] features = null;
                if (node.Feature != null)
                    features = node.Feature.Split(",".ToArray());

                Surface = node.Surface;
                LeftSurfaceID = "";
                RightSurfaceID = "";
                Cost = node.Cost.ToString();

                // When Feature is null, Hinsi, the HinsiSub fields and Entries stay null.
                if (node.Feature != null)
                {
                    Hinsi = features[0];
                    HinsiSub1 = features[1];
                    HinsiSub2 = features[2];
                    HinsiSub3 = features[3];

                    List<string> ent = new List<string>();
                    for (int i = 4; i < features.Length; i++)
                        ent.Add(features[i]);

                    Entries = ent.ToArray();
                }
            }

            /// <summary>
            /// フォームから取れるそのままの文字列
            /// </summary>
            public string Surface { get; set; }

            /// <summary>
            /// ごめん多分使わない
            /// </summary>
            public string LeftSurfaceID { get; set; }

            /// <summary>
            /// ごめん多分使わない
            /// </summary>
            public string RightSurfaceID { get; set; }

            /// <summary>
            /// コスト(低いほどその語が形態素解析に現れる可能性が高い)
            /// </summary>
            public string Cost { get; set; }

            /// <summary>
            /// 品詞
            /// </summary>
            public string Hinsi { get; set; }

            /// <summary>
            /// 品詞細分類1
            /// </summary>
            public string HinsiSub1 { get; set; }

            /// <summary>
            /// 品詞細分類2
            /// </summary>
            public string HinsiSub2 { get; set; }

            /// <summary>
            /// 品詞細分類3
            /// </summary>
            public string HinsiSub3 { get; set; }
        }

        /// <summary>
        /// ユーザー辞書用のマッピングレコード
        /// </summary>
        public sealed class UserRecordMap : ClassMap<UserRecord>
        {
            public UserRecordMap()
            {
                // Entries is not read from the file.
                Map(m => m.Surface).Index(0);
                Map(m => m.LeftSurfaceID).Index(1);
                Map(m => m.RightSurfaceID).Index(2);
                Map(m => m.Cost).Index(3);
                Map(m => m.Hinsi).Index(4);
                Map(m => m.HinsiSub1).Index(5);
                Map(m => m.HinsiSub2).Index(6);
                Map(m => m.HinsiSub3).Index(7);
            }
        }

        /// <summary>
        /// テーマ候補の単語と属性
        /// </summary>
        public class ThemeAttributor
        {
            public string Theme;
            public string KakuJo; //格助詞
            public string Hinsi;
            public string HinsiSub1;
            public string HinsiSub2;

            public ThemeAttributor(UserRecord userRecord)
            {
                SetThemeAttributor(userRecord, null);
            }

            public ThemeAttributor(UserRecord userRecord, string kakuJo)
            {
                SetThemeAttributor(userRecord, kakuJo);
            }

            private void SetThemeAttributor(UserRecord userRecord, string kakuJo)
            {
                Theme = userRecord.Surface;
                Hinsi = userRecord.Hinsi;
                HinsiSub1 = userRecord.HinsiSub1;
                HinsiSub2 = userRecord.HinsiSub2;
                KakuJo = kakuJo;
            }
        }

        /// <summary>
        /// 分かち書きされた単語
        /// </summary>
        public class WakatiLine
        {
            public MeCabNode[] CabText;
            public string Text;
        }
    }

    /// <summary>
    /// 小説の生成AIベイジアンネットの出力
    /// </summary>
    public class BeizianNode
    {
        public List<CabParagram.WakatiLine> Infos = new List<CabParagram.WakatiLine>();
        public string Theme;

        /// <summary>
        /// Returns null when Infos is empty.
        /// </summary>
        public string InfosToHeavyText(bool isRandam)
        {
            string text = null;

            if (isRandam)
            {
                // Lines are drawn at random without replacement, so each line appears exactly
                // once, in a shuffled order. The Random is created anew on every call.
                Random r = new Random();
                // Shuffling works on a copy, so Infos itself keeps its order.
                List<CabParagram.WakatiLine> infos = Infos.ToList();
                while(infos.Count > 0)
                {
                    int id = r.Next(0, infos.Count);
                    CabParagram.WakatiLine line = infos[id];
                    text += line.Text;
                    infos.RemoveAt(id);
                }
            }
            else
            {
                foreach (CabParagram.WakatiLine line in Infos)
                    text += line.Text;
            }

            return text;
        }
    }
}
