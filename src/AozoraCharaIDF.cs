/*
 * Wraps one WorldTrueVec IDF model and passes queries straight through to it. A model is obtained
 * by training Gensim on lines tokenized from a Shift_JIS text file or passed in, by loading a
 * saved file, or by deriving one from another IDF through CreateIDF. The parameterless constructor
 * leaves the model null until Load or CreateIDF on another wrapper fills it.
 */
using System.Collections.Generic;
using System.Linq;
using WorldTrueVec;
using System.Text;

namespace NobelNoTou_Limit_Wpf
{
    class AozoraCharaIDF
    {
        /// <summary>
        /// Every member except the constructors and Load dereferences this field.
        /// </summary>
        private IDF charaModel;

        public WorldTrueVec.CabParagram.WakatiLine[] GetWakati()
        {
            return charaModel.GetWakati();
        }

        public WorldTrueVec.Model.WordDistance GetMaxIdf(WorldTrueVec.CabParagram.WakatiLine[] word)
        {
            return charaModel.GetMaxIdf(word);
        }

        public void Save(string fileName,bool isSaveDic=false)
        {
            charaModel.Save(fileName, isSaveDic);
        }

        public void Load(string fileName, Dictionary<string,double> dic=null)
        {
            // A new empty IDF is built on each call, so any earlier model is discarded before the
            // file is loaded.
            charaModel = new IDF(new Dictionary<string, double>(), new List<WorldTrueVec.CabParagram.WakatiLine>().ToArray(), null);
            charaModel.Load(fileName,dic);
        }

        public IEnumerable<WorldTrueVec.Model.WordDistance> Nearest2GramSum(WorldTrueVec.CabParagram.WakatiLine word, int count, bool isKakko = false)
        {
            // Always passes false as the fourth argument.
            return charaModel.Nearest2GramSum(word, count, isKakko,false);
        }

        public IEnumerable<WorldTrueVec.Model.WordDistance2> Reply2GramLines(WorldTrueVec.CabParagram.WakatiLine word, int count, bool isKakkoReply = false)
        {
            return charaModel.Reply2GramLines(word, count, isKakkoReply);
        }

        internal AozoraCharaIDF()
        {
        }

        public AozoraCharaIDF(string fileName,bool isCreatIdf=true)
        {
            // When isCreatIdf is true, the file is read as text and trained on; when false, it is
            // treated as a saved model and loaded.
            if(isCreatIdf)
            {
                var Lines = wakati(fileName);
                Gensim word2Vector = new Gensim();
                charaModel = word2Vector.Train(Lines);
            }
            else
            {
                charaModel = new IDF(new Dictionary<string, double>(), new List<WorldTrueVec.CabParagram.WakatiLine>().ToArray(), null);
                charaModel.Load(fileName, null);
            }
        }

        public AozoraCharaIDF(WorldTrueVec.CabParagram.WakatiLine[] lines)
        {
            Gensim word2Vector = new Gensim();
            charaModel = word2Vector.Train(lines);
        }

        public AozoraCharaIDF(string fileName, IDF model)
        {
            var Lines = wakati(fileName);
            // The new model is derived from the given IDF rather than trained on its own.
            charaModel = model.CreateIDF(Lines);
        }

        public AozoraCharaIDF CreateIDF(WorldTrueVec.CabParagram.WakatiLine[] lines)
        {
            var returnModel = new AozoraCharaIDF();
            returnModel.charaModel = this.charaModel.CreateIDF(lines);
            return returnModel;
        }

        private WorldTrueVec.CabParagram.WakatiLine[] wakati(string fileName)
        {
            // Reads the whole file at once as Shift_JIS and splits it into tokenized lines.
            string lines = System.IO.File.ReadAllText(fileName, Encoding.GetEncoding("Shift_JIS"));
            return DistanceWorld.wakatiParagram.WakatigakiLines(lines);
        }

        public void SetScoreModel(WorldTrueVec.Model model)
        {
            charaModel.scoreModel = model;
        }
    }
}
