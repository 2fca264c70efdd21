/*
 * A WPF user control that turns the text in textBox1 into generated text in textBox2, using
 * tokenized lines and models cached under the application's startup folder. On load it builds the
 * list of source .txt files and their folders, either from the binary AozoraList cache or by
 * scanning a folder and then writing that cache, and fills AozoraCharaComboBox with the folder
 * names after a leading empty entry. Two training buttons walk every source file and write one
 * model file per file into a subfolder named after a combo entry found in that file's path; the
 * W5H1 run also writes the AllTags index that KakkoAfterText reads back. The generate button
 * chooses a path from the radio buttons: plain mode chains replies from aozoraChangeModel line by
 * line, and after-text mode expands bracketed passages with lines from a randomly chosen cached
 * model. Static flags set by the DxLib polling loop tell textBox1_KeyUp that Ctrl+V was seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using DxLibDLL;
using System.Windows;
using System.Windows.Input;
using WorldTrueVec;
using static WorldTrueVec.Model;
using static WorldTrueVec.CabParagram;

namespace NobelNoTou_Limit_Wpf
{
    /// <summary>
    /// LimitedNobelNoTou.xaml の相互作用ロジック
    /// </summary>
    public partial class LimitedNobelNoTou : UserControl
    {
        string trainfile;
        string outputFileName;
        List<string> Themes = new List<string>();
        /// <summary>
        /// Full paths of the source .txt files, filled once on load and then read by
        /// GetAozoraCharas and both training buttons, which match each path against the combo
        /// entries by substring.
        /// </summary>
        List<string> AozoraFiles = new List<string>();
        /// <summary>
        /// Set from keyThread when left Ctrl and V are down together, and cleared by textBox1_KeyUp
        /// after every key release. It is static so the static polling method can reach it.
        /// </summary>
        static bool isDown;
        static bool isDown2;
        /// <summary>
        /// Marks that textBox1 changed since the last theme refresh. ThemeComboBox_DropDown
        /// rebuilds the themes only while it is true, then clears it.
        /// </summary>
        bool isInit;
        /// <summary>
        /// Created on load with the startup folder. Each caller runs LoadAozoraModel and then
        /// SetWakati on it before asking for a reply with Repluy or Reply2GramLines.
        /// </summary>
        AozoraChangeModel aozoraChangeModel;

        public LimitedNobelNoTou()
        {
            InitializeComponent();
        }


        private void TextCreatorControl_Load(object sender, RoutedEventArgs e)
        {
            // Assigning an empty menu replaces the TextBox's built-in cut/copy/paste menu, so a
            // right-click shows no commands.
            textBox1.ContextMenu = new System.Windows.Controls.ContextMenu();

            trainfile = Path.Combine(System.Windows.Forms.Application.StartupPath, "trandata.txt");
            outputFileName = Path.Combine(System.Windows.Forms.Application.StartupPath, "result.bin");

            aozoraChangeModel = new AozoraChangeModel(System.Windows.Forms.Application.StartupPath);


            // Applies the plain mode's tab and button visibility before any radio button has been
            // checked.
            ModeNoneradioButton1_CheckedChanged(sender, e);
            string[] dirs = null;
            // Cache of the file and folder lists. The layout is an Int32 file count, that many
            // length-prefixed strings, an Int32 folder count, then the folder strings, which is
            // the order the else branch writes them.
            string allDatasDir = Path.Combine(System.Windows.Forms.Application.StartupPath, "AozoraList");
            if (File.Exists(allDatasDir))
            {
                List<string> DirsList = new List<string>();
                using (var fs = new FileStream(allDatasDir,FileMode.Open))
                {
                    using (var br = new BinaryReader(fs))
                    {
                        int AozoraFilesCount = br.ReadInt32();
                        for(int i = 0; i < AozoraFilesCount; i++)
                        {
                            AozoraFiles.Add(br.ReadString()); 
                        }
                        int DirCount = br.ReadInt32();
                        for (int dircount = 0; dircount < DirCount; dircount++)
                        {
                            DirsList.Add(br.ReadString());
                            
                        }
                        dirs = DirsList.ToArray();

                    }
                }

            }
            else
            {
                string targetDirectory = @"E:\Mydocument\Visual Studio 2015\Projects\NobelNoTou\青空文庫";
                //青空文庫内の全テキストファイルを取得する文字列配列

                string[] files = System.IO.Directory.GetFiles(targetDirectory, "*.txt", System.IO.SearchOption.AllDirectories);
                foreach (var f in files)
                {
                    AozoraFiles.Add(f);
                }

                // Every subfolder at any depth becomes a combo entry, so nested folders are listed
                // too, each named only by its last path segment.
                dirs = System.IO.Directory.GetDirectories(targetDirectory, "*.*", System.IO.SearchOption.AllDirectories);
                // Written only when the cache was missing, so later loads take the first branch
                // and skip the directory scan. Deleting AozoraList forces a rescan.
                using (var writer = new BinaryWriter(System.IO.File.OpenWrite(allDatasDir)))
                {
                    writer.Write(AozoraFiles.Count);
                    foreach(var mfile in AozoraFiles)
                    {
                        writer.Write(mfile);
                    }
                    writer.Write(dirs.Count());
                    foreach(var mdir in dirs)
                    {
                        writer.Write(mdir);
                    }
                }

            }
            // The empty first entry stands for no character, and the training loops skip
            // zero-length entries.
            AozoraCharaComboBox.Items.Add("");
            foreach (var mdir in dirs)
            {
                // DirectoryInfo.Name gives only the last segment: a folder at ...\A\B is listed as
                // B.
                DirectoryInfo dirinfo = new DirectoryInfo(mdir);
                AozoraCharaComboBox.Items.Add(dirinfo.Name);
            }
            GakusyuuZIku.Visibility = Visibility.Collapsed;
            ModeNoneradioButton1.IsChecked = true;
        }
        void InitThemes()
        {
            Themes.Clear();
            if (textBox1.Text == null)
            {
                return;
            }

        }

        private void AllThemeSearchButton_Click(object sender, RoutedEventArgs e)
        {


        }
        /// <summary>
        /// Rewrites the output box through Kousei, which drops repeated clause fragments.
        /// </summary>
        private void NizyuDeletebutton_Click(object sender, RoutedEventArgs e)
        {
            this.textBox2.Text = Kousei(this.textBox2.Text);
        }

        /// <summary>
        /// For each 。-separated sentence of textBox1, trims textBox2. String.Trim with a char array
        /// removes any of those characters from each end, so each sentence acts as a set of
        /// characters, not as a substring.
        /// </summary>
        private void Kousei2()
        {
            foreach (string s in this.textBox1.Text.Split("。".ToArray()))
            {
                this.textBox2.Text = this.textBox2.Text.Trim(s.ToCharArray());
            }
        }

        /// <summary>
        /// Rebuilds the text from its 、 and 。 fragments, keeping only the first copy of each exact
        /// fragment anywhere in the text. Example: "はい、A。はい、B。" gives "はい、A。B。", and "雨、雨、晴れ。"
        /// gives "雨、晴れ。".
        /// </summary>
        string Kousei(string target)
        {

            // Split drops the 。 delimiters, so no piece ends with 。. Every non-empty piece,
            // including any text after the last 。, gets one appended, so "AがB。CがD" becomes
            // "AがB。CがD。". The trailing empty piece stays empty.
            string[] array = target.Split("。".ToArray());
            for (int i = 0; i < array.Length; i++)
            {
                if (!array[i].EndsWith("。") && array[i] != "")
                {
                    array[i] += "。";
                }
            }
            var fragments = new List<string>();
            foreach (string text in array)
            {
                // Each sentence is split again on 、, and only the last fragment of a sentence
                // still carries its 。.
                fragments.AddRange(text.Split("、".ToArray()));
            }
            for (int j = 0; j < fragments.Count; j++)
            {
                // Non-empty fragments without 。 get their 、 back, so joining them restores the
                // punctuation.
                if (!fragments[j].EndsWith("。") && fragments[j] != "")
                {
                    fragments[j] += "、";
                }
            }
            var keptFragments = new List<string>();
            // The index steps back after a removal so the element that moves into slot i is
            // checked too. The repeat at i is dropped and the first copy kept, so the order of the
            // kept fragments is unchanged.
            for (int i = 0; i < fragments.Count; i++)
            {
                string item = fragments[i];
                if (keptFragments.Contains(item))
                {
                    fragments.RemoveAt(i);
                    i--;
                }
                else
                {
                    keptFragments.Add(item);
                }
            }
            return string.Join("", fragments);
        }
        /// <summary>
        /// Rebuilds the theme list lazily, on the first dropdown after textBox1 changes.
        /// </summary>
        private void ThemeComboBox_DropDown(object sender, EventArgs e)
        {
            if (this.isInit)
            {
                this.InitThemes();
                this.isInit = false;
            }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            this.isInit = true;
        }

        private void InputClearbutton1_Click(object sender, RoutedEventArgs e)
        {
            this.textBox1.Text = null;
        }

        private void AllClerabutton_Click(object sender, RoutedEventArgs e)
        {
            this.textBox1.Text = null;
            this.textBox2.Text = null;
        }

        private void OutputClearbutton2_Click(object sender, RoutedEventArgs e)
        {
            this.textBox2.Text = null;
        }

        private void CopyScoreTextButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Character mode shows the dialogue tab in place of the result tab and hides the generate,
        /// clear-all, clear-output and after-text controls.
        /// </summary>
        private void ModeChararadioButton2_CheckedChanged(object sender, RoutedEventArgs e)
        {
            resultTab.Visibility = Visibility.Collapsed;
            KaiwaTab.Visibility = Visibility.Visible;

            KaiwaTab.Focus();

            AutoNobelButton.Visibility = Visibility.Hidden;

            AllClerabutton.Visibility = Visibility.Hidden;
            OutputClearbutton2.Visibility = Visibility.Hidden;
            AfterTextGroup.Visibility = Visibility.Hidden;
            TaigigoCheckbox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Plain mode layout. It is also applied on load and by the after-text handler as the base
        /// layout.
        /// </summary>
        private void ModeNoneradioButton1_CheckedChanged(object sender, RoutedEventArgs e)
        {
            resultTab.Visibility = Visibility.Visible;
            KaiwaTab.Visibility = Visibility.Collapsed;

            resultTab.Focus();

            AutoNobelButton.Visibility = Visibility.Visible;


            AllClerabutton.Visibility = Visibility.Visible;
            OutputClearbutton2.Visibility = Visibility.Visible;
            AfterTextGroup.Visibility = Visibility.Hidden;
            TaigigoCheckbox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts from the plain layout, then shows the after-text options and hides the Taigigo
        /// check box. AutoNobelButton_Click checks this button to send generation to AssistWorld.
        /// </summary>
        private void ModeAfterTextButton2_Checked(object sender, RoutedEventArgs e)
        {
            ModeNoneradioButton1_CheckedChanged(sender, e);
            AfterTextGroup.Visibility = Visibility.Visible;
            TaigigoCheckbox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Uses tokenized textBox1 as the model's working text, loads the model named by the
        /// selected combo entry, and asks for a reply to the tokenized TweetTextBox text. The reply
        /// box is cleared first, so a skipped branch leaves it empty.
        /// </summary>
        private void RepluyButton_Click(object sender, RoutedEventArgs e)
        {
            RepluyTextBox.Text = null;

            // With bool operands, & evaluates both sides and gives the same result as &&.
            if(textBox1.Text != null & TweetTextBox.Text != null)
            {
                var aozoraWakati = DistanceWorld.wakatiParagram.WakatigakiLines(textBox1.Text, WakatiLineModes.Normal);


                aozoraChangeModel.LoadAozoraModel(AozoraCharaComboBox.Text);

                aozoraChangeModel.SetWakati(aozoraWakati);

                var getWakati = DistanceWorld.wakatiParagram.WakatigakiLines(TweetTextBox.Text, WakatiLineModes.Normal);
                

                RepluyTextBox.Text = aozoraChangeModel.Repluy(getWakati, 20, MarukonifToruCheckBox1.IsChecked.Value);
            }
        }

        /// <summary>
        /// A name taken from a combo entry, paired with the tokenized lines of one source file.
        /// </summary>
        class CharaData
        {
            public string name;
            public WakatiLine[] Serif;
        }

        
        /// <summary>
        /// Shuffles the file list with OverRandom.Randomize and tokenizes each examined file whose
        /// path contains a combo entry; one file yields one entry per matching name. The counter
        /// counts examined files whether or not they matched, so with the default ninzu of 1, two
        /// files are read before counter exceeds it.
        /// </summary>
        List<CharaData> GetAozoraCharas(int ninzu = 1)
        {
            var ret = new List<CharaData>();

            var randFiles = WorldTrueVec.OverRandom.Randomize(AozoraFiles);

            int counter = 0;
            foreach (var mfile in randFiles)
            {
                if (counter > ninzu) break;

                foreach(var m in AozoraCharaComboBox.Items)
                {
                    if (mfile.Contains(m.ToString()))
                    {

                        // Shift_JIS decoding is used for the source files here and in the W5H1
                        // training.
                        var text = System.IO.File.ReadAllText(mfile, Encoding.GetEncoding("Shift_JIS"));

                        var wakatis = DistanceWorld.wakatiParagram.WakatigakiLines(text, WakatiLineModes.Normal);
                        ret.Add(new CharaData() { name = m.ToString(), Serif = wakatis });
                    }
                }

                counter++;
            }

            return ret;
        }
        int KakkoCounter(List<string> cachLineText)
        {
            int heikinLength = 0;
            int Kakko = 0;

            for (int i = 0; i < cachLineText.Count; i++)
            {
                var text = cachLineText[i];
                if (heikinLength > 2)
                {
                    Kakko = 0;
                    heikinLength = 0;
                }
                if (text.Contains("「"))
                {
                    Kakko++;
                }
                if (text.Contains("」"))
                {
                    Kakko--;
                }

                heikinLength++;

            }
            return Kakko;
        }
        /// <summary>
        /// Sends after-text mode to AssistWorld. Otherwise it tokenizes a slice of the input, loads
        /// and feeds the default model, and in plain mode lets AozoraWrite produce the output.
        /// </summary>
        private void AutoNobelButton_Click(object sender, RoutedEventArgs e)
        {
            if (textBox1.Text != null)
            {
                if (ModeAfterTextButton2.IsChecked == true)
                {
                    AssistWorld();
                }
                else
                {

                    var rand = new Random();
                    int width;
                    int start;

                    string inputText;

                    // Long inputs are cut to a random seventh. For 7000 characters, width is 1000
                    // and start falls in 0..999, so the slice ends before 2000. start + width
                    // stays below 2 × Length / 7, so Substring stays in range.
                    if (textBox1.Text.Length > 1000)
                    {
                        width = textBox1.Text.Length / 7;
                        start = rand.Next(0, width);
                        inputText = textBox1.Text.Substring(start, width);
                    }
                    else
                    {
                        inputText = textBox1.Text;
                    }
                    var aozoraWakati = DistanceWorld.wakatiParagram.WakatigakiLines(inputText, WakatiLineModes.Normal);
                    
                    // Uses the no-argument overload, unlike RepluyButton_Click, which passes the
                    // selected character.
                    aozoraChangeModel.LoadAozoraModel();

                    aozoraChangeModel.SetWakati(aozoraWakati);

                    if (ModeNoneradioButton1.IsChecked == true)
                    {
                        AozoraWrite(aozoraWakati);
                    }
                }

            }
        }
        /// <summary>
        /// Appends one chunk to textBox2 for each input line longer than one character. Each chunk
        /// comes from two replies: one to the last accepted line and one to the input line itself.
        /// lines and texts hold every accepted line, and texts is checked so a line is not emitted
        /// twice. mode is 0 for the first call, becomes 1 after any step with candidates, and
        /// becomes 3 after a step whose second reply found a line.
        /// </summary>
        void AozoraWrite(WakatiLine[] wakati)
        {
            List<WakatiLine> lines = new List<WakatiLine>();
            List<string> texts = new List<string>();
            int mode = 0;


            foreach (var m in wakati)
            {
                if (m.Text != null && m.Text.Length > 1)
                {
                    // The first qualifying line seeds the history, so on that step it is asked to
                    // follow itself.
                    if (lines.Count == 0)
                    {
                        lines.Add(m);
                        texts.Add(m.Text);
                    }
                    // Copies the reply into a dictionary so a key that comes back twice keeps its
                    // first value.
                    Dictionary<WakatiLine, double> distances = new Dictionary<WakatiLine, double>();

                    var backline = lines.Last();
                    var line = backline.Text;

                    bool exusiro = IDF.ExistUshiroKakko(line) || IDF.ExistKakko(line);


                    var reply = aozoraChangeModel.Reply2GramLines(mode, backline, 20, false);
                    foreach (var pair in reply)
                    {
                        if (!distances.ContainsKey(pair.Key))
                        {
                            distances.Add(pair.Key, pair.Value);
                        }
                    }
                    if (distances.Count > 0)
                    {
                        string stackString = null;

                        var pairs = distances.ToList();
                        // The order comes from PairComparer4, and only the first pair after
                        // sorting is used.
                        pairs.Sort(new BaseModel.PairComparer4());


                        var selectline = pairs[0].Key.Text;


                        bool exist = false;
                        if (pairs.Count() > 0)
                        {

                            // This is a substring test, not equality, so a candidate already
                            // contained inside any accepted line is also rejected.
                            foreach (var chek in texts)
                            {

                                if (chek.Contains(selectline))
                                {
                                    exist = true;
                                    break;
                                }
                            }
                            if (!exist)
                            {
                                stackString = selectline;
                                exusiro = IDF.ExistUshiroKakko(stackString) || IDF.ExistKakko(stackString);

                                lines.Add(pairs[0].Key);
                                texts.Add(selectline);

                                // mode becomes 1 whether or not the candidate was new.
                                mode = 1;
                            }
                            else
                            {
                                mode = 1;
                            }
                        }


                        string getLine = m.Text;
                        exusiro = IDF.ExistUshiroKakko(getLine) || IDF.ExistKakko(getLine);

                        // Second reply, to the input line itself with one result requested,
                        // passing the IDF bracket check for that line.
                        var lineReply = aozoraChangeModel.Reply2GramLines(mode, m, 1, exusiro);
                        if (lineReply.Count() == 0)
                        {
                            // When the current mode gives nothing, the same request is retried
                            // once with mode 2.
                            lineReply = aozoraChangeModel.Reply2GramLines(2, m, 1, exusiro);
                        }


                        if (lineReply.Count() > 0)
                        {
                            var pickWord = lineReply.First().Key;

                            var pickText = pickWord.Text;
                            // Set before the duplicate check, so the next step starts with mode 3
                            // even when the picked text was already used.
                            mode = 3;
                            if (!texts.Contains(pickText))
                            {
                                exusiro = IDF.ExistUshiroKakko(pickText) || IDF.ExistKakko(pickText);

                                lines.Add(pickWord);
                                texts.Add(pickText);

                                stackString += pickText;
                            }
                            else
                            {
                                // A repeated reply falls back to the input line's own text.
                                stackString += m.Text;
                            }
                        }
                        else
                        {
                            stackString += m.Text;
                        }
                        // stackString is still null when the first candidate was rejected. C#
                        // string concatenation treats null as empty, so only the appended text
                        // shows.
                        textBox2.Text += (stackString);

                    }
                }

            }
        }
        /// <summary>
        /// Completes a Ctrl+V seen by the polling loop: the clipboard text is appended unless the
        /// box already ends with it. Example: box "abc" with clipboard "bc" ends with "bc", so
        /// nothing is added. Box "bcx" contains "bc" but ends with "cx", so "bc" is appended.
        /// </summary>
        private void textBox1_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (System.Windows.Clipboard.ContainsText())
            {
                if (isDown | isDown2)
                {
                    string PasteText = System.Windows.Clipboard.GetText();
                    var box = (System.Windows.Controls.TextBox)sender;
                    if (box.Text.Contains(PasteText))
                    {

                        // The slice is in range because Contains above means Text is at least as
                        // long as PasteText.
                        string Nokori = box.Text.Substring(
                            box.Text.Length - PasteText.Length, PasteText.Length);

                        if (PasteText != Nokori)
                        {
                            box.Text += PasteText;
                        }

                    }
                    else
                    {
                        box.Text += PasteText;
                    }
                }
            }
            // Both flags are cleared after every key release, whether or not a paste was handled,
            // so the next append needs a new Ctrl+V from the polling loop.
            isDown = false;
            isDown2 = false;
        }

        public static System.Threading.Thread keyThreader;

        /// <summary>
        /// Polls DxLib's full key state until ProcessMessage returns a positive value. LCONTROL and V
        /// must both be down for the paste flags to be set. The two flags are set under the
        /// same condition.
        /// </summary>
        public static void keyThread()
        {
            while (DxLibDLL.DX.ProcessMessage() <= 0)
            {
                // キー入力
                byte[] dat = new byte[256];
                DxLibDLL.DX.GetHitKeyStateAll(dat);
                if (dat[DX.KEY_INPUT_V] > 0)
                {
                    if (dat[DX.KEY_INPUT_LCONTROL] > 0 & dat[DX.KEY_INPUT_V] > 0)
                    {
                        isDown = true;
                    }
                }
                if (dat[DX.KEY_INPUT_V] > 0)
                {
                    if (dat[DX.KEY_INPUT_LCONTROL] > 0 & dat[DX.KEY_INPUT_V] > 0)
                    {
                        isDown2 = true;
                    }
                }
            }
        }
        private void aozoraGakushubutton1_Click(object sender, RoutedEventArgs e)
        {
            var Cache2GramPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "CachIdf");
            System.IO.Directory.CreateDirectory(Cache2GramPath);

            foreach (var Charadir in AozoraCharaComboBox.Items)
            {
                // Skips the empty first combo entry.
                if (Charadir.ToString().Length > 0)
                {
                    System.IO.Directory.CreateDirectory(Path.Combine(Cache2GramPath, Charadir.ToString()));
                }
            }
            
            int counter = 1;
            foreach (var mfile in AozoraFiles)
            {
                var outFile = Path.GetFileNameWithoutExtension(mfile);
                foreach(var dirs in AozoraCharaComboBox.Items)
                {
                    if(dirs.ToString().Length > 0 & mfile.Contains(dirs.ToString()))
                    {
                        var OutputFile = Path.Combine(Path.Combine(Cache2GramPath, dirs.ToString()), outFile);
                        
                        if (!File.Exists(OutputFile))
                        {
                            AozoraCharaIDF aozoraChara = new AozoraCharaIDF(mfile, true);

                            aozoraChara.Save(OutputFile, true);
                            // The entry loop ends after a build, so one file produces at most one
                            // new model per run.
                            break;
                        }
                    }
                }
                // Reports progress to the console as done/total.
                Console.WriteLine(counter + "/" + AozoraFiles.Count);
                counter++;
            }
            

        }

        /// <summary>
        /// Trains FastText with ten iterations on the tokenized textBox1 text, passing the startup
        /// folder as the output location.
        /// </summary>
        private void AIGakushubutton_Click(object sender, RoutedEventArgs e)
        {

            var aozoraWakati = DistanceWorld.wakatiParagram.WakatigakiLines(textBox1.Text, WakatiLineModes.Normal);


            Gensim gensim = new Gensim();
            gensim.TrainFastText(aozoraWakati, System.Windows.Forms.Application.StartupPath, iterate: 10);
        }

        /// <summary>
        /// Builds one W5H1 model file per source file under CachW5H1\&lt;entry&gt;, gathering each
        /// model's dialogue and background noun tags. Models from earlier runs are reopened only
        /// for their tags. All tags are then written to the AllTags index.
        /// </summary>
        private void W5H1TrainButton_Click(object sender, RoutedEventArgs e)
        {
            var CacheW5H1Path = Path.Combine(System.Windows.Forms.Application.StartupPath, "CachW5H1");
            System.IO.Directory.CreateDirectory(CacheW5H1Path);

            foreach (var Charadir in AozoraCharaComboBox.Items)
            {
                if (Charadir.ToString().Length > 0)
                {
                    System.IO.Directory.CreateDirectory(Path.Combine(CacheW5H1Path, Charadir.ToString()));
                }
            }
            // Keyed "entry_file", where each value holds the dialogue and background tags of one
            // model. Add throws on a repeated key, so each pair of entry and base file name must
            // be unique.
            Dictionary<string, Tuple<string[], string[]>> MyTags = new Dictionary<string, Tuple<string[], string[]>>();

            int counter = 1;
            foreach (var mfile in AozoraFiles)
            {
                var outFile = Path.GetFileNameWithoutExtension(mfile);
                foreach (var dirs in AozoraCharaComboBox.Items)
                {
                    if (dirs.ToString().Length > 0 & mfile.Contains(dirs.ToString()))
                    {
                        var OutputFile = Path.Combine(Path.Combine(CacheW5H1Path, dirs.ToString()), outFile);

                        if (!File.Exists(OutputFile))
                        {
                            using (StreamReader sr = new StreamReader(mfile, Encoding.GetEncoding("Shift_JIS")))
                            {
                                var result = sr.ReadToEnd();
                                // SaveW5H1Model writes the model file and returns its tags.
                                var theme_actors = SaveW5H1Model(OutputFile, result);

                                MyTags.Add(dirs.ToString() + "_" + outFile, theme_actors);

                                break;
                            }
                        }
                        else
                        {
                            // A model from an earlier run keeps the tags read from its file.
                            using (BinaryReader reader = new BinaryReader(File.OpenRead(OutputFile)))
                            {
                                DocModel docKaiwa = new DocModel();
                                DocModel docHikei = new DocModel();
                                // The worker is read only to move the reader past it to the two
                                // DocModels.
                                new BeizianWorker().LoadBinary(reader);
                                docKaiwa.LoadBinary(reader, true);
                                docHikei.LoadBinary(reader, true);
                                MyTags.Add(dirs.ToString() + "_" + outFile, new Tuple<string[], string[]>(docKaiwa.MeisiTags, docHikei.MeisiTags));
                            }
                        }
                    }
                }
                Console.WriteLine(counter + "/" + AozoraFiles.Count);
                counter++;
            }
            // AllTags holds the models built in this run and those kept from earlier runs. The
            // layout is a count, then for each entry: key,
            // dialogue tag count, the tags, background tag count, the tags. KakkoAfterText reads
            // it back in that order.
            using(BinaryWriter writer = new BinaryWriter(System.IO.File.OpenWrite(Path.Combine(System.Windows.Forms.Application.StartupPath, @"CachW5H1\AllTags"))))
            {
                writer.Write(MyTags.Count);
                foreach(var pair in MyTags)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.Item1.Count());
                    foreach(var text in pair.Value.Item1)
                    {
                        writer.Write(text);
                    }

                    writer.Write(pair.Value.Item2.Count());
                    foreach (var text in pair.Value.Item2)
                    {
                        writer.Write(text);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the text into bracket clusters for a BeizianWorker, then trains one TF-IDF
        /// DocModel on its dialogue list and another on its children list. An empty list leaves its
        /// model untrained and its tags empty, so the caller always gets two arrays and never null.
        /// </summary>
        Tuple<string[], string[]> SaveW5H1Model(string fileName,string text)
        {
            BeizianWorker worker = new BeizianWorker();
            worker.Nodes = DistanceWorld.wakatiParagram.WakatiKakkoClasta(text).ToList();

            DocModel docKaiwa = null;
            DocModel docHikei = null;


            var gensim = new Gensim();
            var Kaiwas = worker.ToKaiwaList();

            if (Kaiwas.Count > 0)
            {
                docKaiwa = gensim.TrainFastTfIdf(Kaiwas, true, iterate: 10);
            }

            var hikeis = worker.ToChildrenList();



            if (hikeis.Count > 0)
            {
                docHikei = gensim.TrainFastTfIdf(hikeis, true, iterate: 10);
            }



            // KakkoAfterText always reads the worker, the dialogue model and the background model
            // in that order, so a model that was not trained is written empty.
            using (var writer = new BinaryWriter(System.IO.File.OpenWrite(Path.Combine(System.Windows.Forms.Application.StartupPath, fileName))))
            {
                worker.SaveBinary(writer);

                (docKaiwa ?? new DocModel()).SaveBinary(writer, true);
                (docHikei ?? new DocModel()).SaveBinary(writer, true);
            }

            return new Tuple<string[], string[]>(
                docKaiwa != null ? docKaiwa.MeisiTags : new string[0],
                docHikei != null ? docHikei.MeisiTags : new string[0]);
        }
        /// <summary>
        /// Rebuilds textBox2 from the bracket lines, inserting nearby lines from one cached model.
        /// The dialogue source adds lines after each input line, while the background or worker
        /// source adds new lines and then one joined line of repeats.
        /// </summary>
        void KakkoAfterText(WakatiLine[] kakkosWakati)
        {
            var rand = new Random();
            bool LetKaiwa = false;
            bool LetHikei = false;
            bool LetWorker = false;

            // Random mode turns on exactly one of the three sources, each with a one-in-three
            // chance. Otherwise each source follows its own radio button.
            if (afterRndRadioButton.IsChecked.Value)
            {
                int mode = rand.Next(0, 3);
                if (mode == 0)
                    LetKaiwa = true;
                if (mode == 1)
                    LetHikei = true;
                if (mode == 2)
                    LetWorker = true;
            }
            else
            {
                LetKaiwa = afterKaiwaRadioButton.IsChecked.Value;
                LetHikei = afterHikeiRadioButton.IsChecked.Value;
                LetWorker = afterWorkerRadioButton.IsChecked.Value;

            }



            List<string> lineList = new List<string>();

            List<string> adds = new List<string>();

            BeizianWorker worker = new BeizianWorker();

            DocModel docKaiwa = new DocModel();
            DocModel docHikei = new DocModel();
            Dictionary<string, Tuple<string[], string[]>> dic = new Dictionary<string, Tuple<string[], string[]>>();
            // Reads the whole index into dic. FileMode.Open throws FileNotFoundException when
            // AllTags is missing, so the W5H1 training must have run first.
            using (FileStream fileStream = new System.IO.FileStream(
                Path.Combine(System.Windows.Forms.Application.StartupPath, @"CachW5H1\AllTags"), System.IO.FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    int dicCount = reader.ReadInt32();

                    for (int i = 0; i < dicCount; i++)
                    {
                        string key = reader.ReadString();
                        var kaiwaTags = new List<string>();
                        int kaiwaCount= reader.ReadInt32();
                        for (int m = 0; m < kaiwaCount; m++)
                        {
                            kaiwaTags.Add(reader.ReadString());
                        }

                        var hikeiTags = new List<string>();
                        int hikeiCount = reader.ReadInt32();
                        for (int m = 0; m < hikeiCount; m++)
                        {
                            hikeiTags.Add(reader.ReadString());
                        }
                        var tuple = new Tuple<string[],string[]>(kaiwaTags.ToArray(),hikeiTags.ToArray());
                        dic.Add(key, tuple);
                    }
                }

                
                

            }

            // A model becomes a target when any noun theme of two or more characters, from any
            // input line, is among its dialogue tags. The break leaves only the theme loop, and
            // later lines find the key already added.
            List<string> targetModels = new List<string>();
            foreach (var pair in dic)
            {
                foreach (var line in kakkosWakati)
                {

                    foreach (var theme in line.GetThemes(CabRecord.RecTypes.Meisi))
                    {
                        if (theme.Length >= 2)
                        {
                            if (pair.Value.Item1.Contains(theme))
                            {
                                if (!targetModels.Contains(pair.Key))
                                {
                                    targetModels.Add(pair.Key);
                                    break;

                                }
                            }
                        }
                    }
                }

            }

            // GetRndCachW5H1 turns the candidate keys into one model path. The three parts are
            // read in the order SaveW5H1Model wrote them.
            using (FileStream fileStream = new System.IO.FileStream(aozoraChangeModel.GetRndCachW5H1(targetModels.ToArray()), System.IO.FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    worker.LoadBinary(reader);
                    docKaiwa.LoadBinary(reader, true);
                    docHikei.LoadBinary(reader, true);

                }
            }


            foreach(var mline in kakkosWakati)
            {
                if (mline.Text != null && mline.Text.Count() > 0)
                {
                    if (LetKaiwa)
                    {
                        IEnumerable<WordDistance3> nearsKaiwa = docKaiwa.NearestWords_Line(
                            mline.GetThemes(CabRecord.RecTypes.Meisi)
                            , 10);

                        // Between zero and two nearby dialogue lines follow each input line,
                        // skipping texts already in the output.
                        int kaiwaCount = rand.Next(0, 3);
                        lineList.Add(mline.Text);

                        int kaiwaAdded = 0;
                        foreach (var near in nearsKaiwa)
                        {
                            if (kaiwaAdded >= kaiwaCount)
                                break;

                            var text = CabParagram.WakatiLinesToText(near.Key);
                            if (!lineList.Contains(text))
                            {
                                lineList.Add(text);
                                kaiwaAdded++;
                            }
                        }
                    }
                    else
                    {
                        lineList.Add(mline.Text);
                    }
                }

                // LetWorker is checked second, so its result replaces the background one when both
                // flags are set.
                IEnumerable<WordDistance3> nears = null;
                if (LetHikei)
                {
                    nears = docHikei.NearestWords_Line(
                        mline.GetThemes(CabRecord.RecTypes.Meisi)
                        , 10);
                }
                if (LetWorker)
                {
                    nears = worker.NearestWords_Line(
                        mline.GetThemes(CabRecord.RecTypes.Meisi)
                        , 10,true);
                }

                if (LetHikei | LetWorker)
                {
                    // counter is 0 to 9 and caps how many repeated texts are gathered into
                    // builder. counter2 is at least 1 when compared, so a counter of 0 never stops
                    // the loop early.
                    int counter = rand.Next(0, 10);

                    if (nears.Count() > 0)
                    {
                        var kyori = nears.ToArray();
                        int counter2 = 0;
                        StringBuilder builder = new StringBuilder();

                        for (int i = 0; i < kyori.Count(); i++)
                        {
                            var text = CabParagram.WakatiLinesToText(kyori[i].Key);

                            // New texts go into the output as their own lines. Texts already
                            // output, but not yet added by this branch, are gathered into one
                            // joined line.
                            if (!lineList.Contains(text))
                            {
                                lineList.Add(text);
                                adds.Add(text);
                            }
                            else
                            {
                                if (!adds.Contains(text))
                                {
                                    builder.Append(text);
                                    adds.Add(text);
                                    counter2++;
                                    if (counter == counter2)
                                        break;
                                }
                            }

                        }
                        // The joined line is added even when empty, which gives a blank line in
                        // the output.
                        lineList.Add(builder.ToString());
                    }
                }
            }

            StringBuilder str = new StringBuilder();
            foreach(var line in lineList)
            {
                str.AppendLine(line);
            }
            // The output replaces textBox2, one entry per line through AppendLine.
            textBox2.Text = str.ToString();
        }
        
        /// <summary>
        /// Joins each bracket cluster's ParentKakko lines into one line with LinesToLine and passes
        /// them to KakkoAfterText. Nothing happens when the text holds no clusters.
        /// </summary>
        void AssistWorld()
        {
            if (textBox1.Text != null) {


                var KakkoClasta = DistanceWorld.wakatiParagram.WakatiKakkoClasta(textBox1.Text);

                List<WakatiLine> Kakkos = new List<WakatiLine>();

                foreach (var pa in KakkoClasta)
                {
                    Kakkos.Add(CabParagram.LinesToLine(pa.ParentKakko));
                }
                if (Kakkos.Count > 0)
                {
                    KakkoAfterText(Kakkos.ToArray());
                }
            }
        }

        /// <summary>
        /// IDF.IsTaigigoScore is static, so this check box changes scoring for every IDF use in the
        /// process.
        /// </summary>
        private void TaigigoCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            IDF.IsTaigigoScore = true;
        }

        private void TaigigoCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            IDF.IsTaigigoScore = false;
        }
    }
}
