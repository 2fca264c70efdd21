/*
 * Builds reply text from tokenized theme lines using four IDF models, each wrapped in
 * AozoraCharaIDF. The constructor only lists cache files under the start-up path. LoadAozoraModel
 * then fills aozoraModel from one CachIdf file, and SetWakati derives the other three models from
 * the theme lines and from aozoraModel's lines, so these calls must run in that order before
 * Repluy or CreateReplyText. Nearest2GramSum, Reply2GramLines and GetMaxIdf choose a model by a
 * mode number, and Repluy and CreateReplyText combine their results into strings. EndJosiPlus is a
 * separate static helper that closes a phrase with a mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NobelNoTou_Limit_Wpf
{
    class AozoraChangeModel
    {
        //強制的に作る情報（利用するまでnull可能性あり）

        private AozoraCharaIDF wakatiModel;

        /// <summary>
        /// 分かち書きです
        /// </summary>
        private AozoraCharaIDF wakatiChildModel;

        /// <summary>
        /// 分かち書き用途に必要とされることがあります
        /// </summary>
        private AozoraCharaIDF aozoraChildModel;

        /// <summary>
        /// これはキャッシュ
        /// </summary>
        private string[] cachAozoraIdfs;

        /// <summary>
        /// Files under CachW5H1 whose path does not end in AllTags; null when that folder does not
        /// exist.
        /// </summary>
        private string[] cachAozoraCachW5H1;

        /// <summary>
        /// Created empty in the constructor; it holds no IDF until a LoadAozoraModel overload runs,
        /// and SetWakati dereferences it.
        /// </summary>
        private AozoraCharaIDF aozoraModel;


        /// <summary>
        /// 一応基本データ
        /// ・青空文庫テキスト
        /// ・欸を分類したテキスト
        /// の順序で用意するほうが良いぜ～～～～～～～え！！！！！！！！
        /// </summary>
        public AozoraChangeModel(string startUpPath= "E:\\Mydocument\\Visual Studio 2015\\Projects\\NobelNoTou\\bin\\Debug")
        {
            aozoraModel = new AozoraCharaIDF();
            
            // Both folders are searched recursively, so files in subfolders count too; a missing
            // folder leaves its array null.
            string cachPath = System.IO.Path.Combine(startUpPath, "CachIdf");
            string cachCachW5H1 = System.IO.Path.Combine(startUpPath, "CachW5H1");
            if (System.IO.Directory.Exists(cachPath))
            {
                cachAozoraIdfs = System.IO.Directory.GetFiles(cachPath, "*.*", System.IO.SearchOption.AllDirectories);
            }
            if (System.IO.Directory.Exists(cachCachW5H1))
            {
                string[] files = System.IO.Directory.GetFiles(cachCachW5H1, "*.*", System.IO.SearchOption.AllDirectories);
                List<string> cachFiles = new List<string>();
                foreach (string filePath in files)
                {
                    if (!filePath.EndsWith("AllTags"))
                    {
                        cachFiles.Add(filePath);
                    }
                }
                cachAozoraCachW5H1 = cachFiles.ToArray();
            }
        }

        public void LoadAozoraModel()
        {
            // Takes the first entry that OverRandom.Randomize returns over the CachIdf files and
            // loads it, replacing any model loaded before.
            string file = GetRndIDF();
            aozoraModel.Load(file);
        }

        /// <summary>
        /// 公式に基づいて意味を同じと考えて良いものです。書籍漁る形に推奨します
        /// </summary>
        public string GetRndIDF()
        {
            return WorldTrueVec.OverRandom.Randomize(cachAozoraIdfs).First();
        }

        /// <summary>
        /// 公式に基づき文脈を変更して良いものです。全部がランダムで行う漁る形に推奨。
        /// </summary>
        public string GetRndCachW5H1()
        {
            return WorldTrueVec.OverRandom.Randomize(cachAozoraCachW5H1).First();
        }

        /// <summary>
        /// Keeps the CachW5H1 files whose path ends with a target name after its first underscore,
        /// then picks one through OverRandom.Randomize. For example, target "x_story.txt" gives
        /// "story.txt", which matches a cache file ending in "story.txt".
        /// </summary>
        public string GetRndCachW5H1(string[] targetFiles)
        {
            List<string> returnFiles = new List<string>();
            foreach (string cachFile in cachAozoraCachW5H1)
            {
                foreach (string target in targetFiles)
                {
                    // With no underscore, IndexOf gives -1, so index is 0 and the whole target is
                    // used as the suffix.
                    int index = target.IndexOf("_") + 1;
                    string targetStr = target.Remove(0, index);
                    if (cachFile.EndsWith(targetStr))
                    {
                        // Each cache file is added at most once, and the first matching target
                        // ends the inner loop.
                        if (returnFiles.Contains(cachFile))
                        {
                            break;
                        }
                        returnFiles.Add(cachFile);
                        break;
                    }
                }
            }
            return WorldTrueVec.OverRandom.Randomize(returnFiles).First();
        }

        /// <summary>
        /// A non-empty name loads the first file, in the order Randomize returns them, whose path
        /// contains name; if none matches, the current model is left as it was. An empty name falls
        /// back to a random load, and a null name throws at name.Length.
        /// </summary>
        public void LoadAozoraModel(string name)
        {
            if (name.Length > 0)
            {
                foreach (string file in WorldTrueVec.OverRandom.Randomize(cachAozoraIdfs))
                {
                    if (file.Contains(name))
                    {
                        aozoraModel.Load(file);
                        return;
                    }
                }
            }
            else
            {
                LoadAozoraModel();
            }
        }

        /// <summary>
        /// Requires aozoraModel to be loaded, because CreateIDF on an unloaded wrapper dereferences
        /// its null inner model.
        /// </summary>
        public void SetWakati(WorldTrueVec.CabParagram.WakatiLine[] wakati,bool isWakatiModel=false)
        {
            //通常の文章モデルの作成
            aozoraChildModel = aozoraModel.CreateIDF(wakati);

            wakatiModel = new AozoraCharaIDF(wakati);
            if (isWakatiModel)
            {
                //分かち書きモデル
                var model = WorldTrueVec.DistanceWorld.ToWakatiModel(wakati);
                wakatiModel.SetScoreModel(model);
            }
            // The fourth model applies the theme-trained model to the lines of the loaded corpus
            // model, so it depends on both earlier steps.
            wakatiChildModel = wakatiModel.CreateIDF(aozoraModel.GetWakati());
        }

        public IEnumerable<WorldTrueVec.Model.WordDistance> Nearest2GramSum(int mode,WorldTrueVec.CabParagram.WakatiLine word, int count, bool isKakko = false)
        {
            // Mode 1 is wakatiChildModel, 2 is aozoraModel, 3 is aozoraChildModel, and every other
            // value, 0 included, is wakatiModel.
            if (mode == 1)
            {
                return wakatiChildModel.Nearest2GramSum(word, count, isKakko);
            }
            else if (mode == 2)
            {
                return aozoraModel.Nearest2GramSum(word, count, isKakko);
            }
            else if (mode == 3)
            {
                return aozoraChildModel.Nearest2GramSum(word, count, isKakko);
            }
            return wakatiModel.Nearest2GramSum(word, count, isKakko);
        }

        public IEnumerable<WorldTrueVec.Model.WordDistance2> Reply2GramLines(int mode,WorldTrueVec.CabParagram.WakatiLine word, int count, bool isKakkoReply = false)
        {
            // Uses the same mode mapping as Nearest2GramSum.
            if (mode == 1)
            {
                return wakatiChildModel.Reply2GramLines(word, count, isKakkoReply);
            }
            else if (mode == 2)
            {
                return aozoraModel.Reply2GramLines(word, count, isKakkoReply);
            }
            else if (mode == 3)
            {
                return aozoraChildModel.Reply2GramLines(word, count, isKakkoReply);
            }
            return wakatiModel.Reply2GramLines(word, count, isKakkoReply);
        }

        public WorldTrueVec.Model.WordDistance GetMaxIdf(int mode, WorldTrueVec.CabParagram.WakatiLine[] word)
        {
            // Uses the same mode mapping as Nearest2GramSum.
            if (mode == 1)
            {
                return wakatiChildModel.GetMaxIdf(word);
            }
            else if (mode == 2)
            {
                return aozoraModel.GetMaxIdf(word);
            }
            else if (mode == 3)
            {
                return aozoraChildModel.GetMaxIdf(word);
            }
            return wakatiModel.GetMaxIdf(word);
        }

        // 返信文を生成する。
        public string Repluy(WorldTrueVec.CabParagram.WakatiLine[] ThemeWakati, int count = 20,bool isMarukonifTouri=false)
        {
            //単語距離リスト取得
            Dictionary<string, double> dic = new Dictionary<string, double>();
            // Collects the nearest words from wakatiModel for every theme line, with count results
            // asked for per line.
            foreach (WorldTrueVec.CabParagram.WakatiLine v in ThemeWakati)
            {
                //単語リストに存在しない時は、追加する
                foreach (WorldTrueVec.Model.WordDistance key in Nearest2GramSum(0, v, count, true))
                {
                    // When several lines yield the same word, the value from the first line is
                    // kept.
                    if (!dic.ContainsKey(key.Key))
                    {
                        dic.Add(key.Key, key.Value);
                    }
                }
            }
            List<KeyValuePair<string, double>> list = dic.ToList();
            // The head of the list after sorting with PairComparer2 becomes the seed word of the
            // reply.
            list.Sort(new WorldTrueVec.BaseModel.PairComparer2());
            string res = "";

            if (isMarukonifTouri)
            {
                WorldTrueVec.CabDictionary topRecords = new WorldTrueVec.CabDictionary(new WorldTrueVec.CabRecord[0]);
                // The seed word is split into records; with no candidates the record set stays
                // empty.
                if (list.Count() > 0) { topRecords = WorldTrueVec.DistanceWorld.wakatiParagram.Wakatigaki(list[0].Key); }
                WorldTrueVec.Model.WordDistance maxOne = GetMaxIdf(0, ThemeWakati);
                string maxs = maxOne.Key;
                // Ends as the index of the first record whose surface equals the highest-IDF theme
                // word, or as the record count when no record matches.
                int maxIndex = 0;
                //単語が複数存在する場合
                if (topRecords.Count > 0)
                {
                    foreach (WorldTrueVec.CabRecord cab in topRecords)
                    {
                        if(maxs==cab.Surface)
                        {
                            break;
                        }
                        maxIndex++;
                    }
                }
                // Holds the records before the max surface, or all records when it is absent.
                List<WorldTrueVec.CabRecord> cab1st = new List<WorldTrueVec.CabRecord>();
                // cab1st holds the records before the first match, and cab2nd the records after
                // it, or nothing when there is no match.
                foreach (WorldTrueVec.CabRecord cab in topRecords)
                {
                    if (maxs == cab.Surface)
                    {
                        break;
                    }
                    cab1st.Add(cab);
                }
                bool isLateAdd = false;
                List<WorldTrueVec.CabRecord> cab2nd = new List<WorldTrueVec.CabRecord>();
                foreach (WorldTrueVec.CabRecord cab in topRecords)
                {
                    if (isLateAdd)
                    {
                        cab2nd.Add(cab);
                    }
                    if (maxs == cab.Surface)
                    {
                        isLateAdd = true;
                    }
                }

                string txt1 = null;
                // Exactly one side goes through MarkonifRensa. Records [A, B, M, C] with M as the
                // max give maxIndex 2, so MarkonifRensa gets [A, B] and C is copied. Records [M,
                // C] give maxIndex 0, an empty cab1st, then M, then MarkonifRensa over [C].
                if (maxIndex > 0)
                {
                    txt1 += WorldTrueVec.DistanceWorld.wakatiParagram.MarkonifRensa(new WorldTrueVec.CabDictionary(cab1st.ToArray()));
                }
                else
                {
                    foreach (WorldTrueVec.CabRecord cab in cab1st)
                    {
                        txt1 += cab.Surface;
                    }
                }
                // The max surface goes between the two parts.
                txt1 += maxs;
                if (maxIndex == 0)
                {
                    txt1 += WorldTrueVec.DistanceWorld.wakatiParagram.MarkonifRensa(new WorldTrueVec.CabDictionary(cab2nd.ToArray()));
                }
                else
                {
                    foreach (WorldTrueVec.CabRecord cab in cab2nd)
                    {
                        txt1 += cab.Surface;
                    }
                }
                res += txt1;
            }
            else
            {
                if (list.Count() > 0)
                {
                    res += list[0].Key;
                }
            }
            // Each theme line adds its single best wakatiChildModel match, or its own text when
            // that model returns nothing.
            foreach (WorldTrueVec.CabParagram.WakatiLine themeLine in ThemeWakati)
            {
                var slidings = Nearest2GramSum(1, themeLine, 1, true);
                if (slidings.Count() > 0)
                {
                    res += slidings.First().Key;
                }
                else
                {
                    res += themeLine.Text;
                }
            }

            // Brackets are removed here so that CreateReplyText can wrap the result in exactly one
            // pair.
            res = res.Replace("「", "").Replace("」", "");
            return res;
        }

        /// <summary>
        /// Produces at most one bracketed reply per theme line of two or more characters, in line
        /// order, with repeats dropped.
        /// </summary>
        public List<string> CreateReplyText(WorldTrueVec.CabParagram.WakatiLine[] themeWakati, bool isRepluy = true, bool isOriginPlus = false)
        {
            List<string> returnList = new List<string>();
            List<string> matcherList = new List<string>();
            foreach (var line in themeWakati)
            {
                if (line.Text.Length > 1)
                {
                    var wakatiArray = new WorldTrueVec.CabParagram.WakatiLine[] { line };
                    string origin = null;
                    if (isRepluy)
                    {
                        // This path uses Repluy with 5 results per line and without the
                        // MarkonifRensa step.
                        origin = "「" + Repluy(wakatiArray, 5, false) + "」";
                    }
                    else
                    {
                        // isRepluy is false in this branch, so both calls ask for non-bracket
                        // replies from wakatiModel and wakatiChildModel.
                        var reply = Reply2GramLines(0, line, 5, isRepluy);
                        var childReply = Reply2GramLines(1, line, 5, isRepluy);
                        // Takes the first line of whichever model gives the smaller value. If
                        // either model returns nothing, origin stays null and nothing is added.
                        if (reply.Count() > 0 && childReply.Count() > 0)
                        {
                            if (reply.First().Value < childReply.First().Value)
                            {
                                var replyText = reply.First().Key.Text.Replace("「", "").Replace("」", "");
                                origin = "「" + replyText + "」";
                            }
                            else
                            {
                                var replyText = childReply.First().Key.Text.Replace("「", "").Replace("」", "");
                                origin = "「" + replyText + "」";
                            }
                        }
                    }
                    // Inner text has its brackets stripped, so one bracketed string can contain
                    // another only when the two are equal; Contains therefore drops exact repeats.
                    bool isExist = false;
                    foreach (var matcher in matcherList)
                    {
                        if (origin != null)
                        {
                            if (matcher != null)
                            {
                                if (matcher.Contains(origin))
                                {
                                    isExist = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (!isExist && origin != null)
                    {
                        returnList.Add(origin);
                        matcherList.Add(origin);
                    }
                }
            }
            return returnList;
        }

        //補完用の言葉
        public static string EndJosiPlus(string target,string endJosi= "。")
        {
            string res = target;
            // A null or empty target is returned unchanged.
            if (target != null && target.Length > 0)
            {
                // endJosi is appended only when the target does not already end with a mark or
                // one of these particles.
                if (
                            !target.EndsWith("。") &&
                           !target.EndsWith("、") &&
                           !target.EndsWith("が") &&
                           !target.EndsWith("は") &&
                           !target.EndsWith("に") &&
                           !target.EndsWith("な") &&
                           !target.EndsWith("の")
                           )
                {
                    // Both branches return target plus endJosi, so EndJosiPlus("雨") gives "雨。",
                    // while "雨が" is returned as it is.
                    if (endJosi == "。" && !target.EndsWith("』") || endJosi == "、" && !target.EndsWith("』"))
                    {
                        res = target + endJosi;
                    }
                    else
                    {
                        res = target + endJosi;
                    }
                }
            }
            else
            {
                return target;
            }
            return res;
        }
    }
}
