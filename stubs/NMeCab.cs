// Stand-in for NMeCab (the .NET MeCab port, not served on NuGet): only the members the program
// calls. The parse itself is handed to Debian's MeCab library (libmecab.so.2) through P/Invoke.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace NMeCab
{
    public class MeCabParam
    {
        public string DicDir { get; set; }
        public string[] UserDic { get; set; }
        public bool AllMorphs { get; set; }
    }

    public class MeCabNode
    {
        public string Surface { get; set; }
        public string Feature { get; set; }
        public uint CharType { get; set; }
        public long Cost { get; set; }
        public MeCabNode Next { get; set; }
    }

    public class MeCabTagger
    {
        private readonly List<string> args = new List<string> { "mecab" };

        /// <summary>
        /// Create only gathers mecab command-line options here, and a DicDir that does not exist is
        /// left out, so MeCab falls back to its default dictionary. NMeCab opens the dictionary
        /// inside Create, but this stub loads it anew on every ParseToNode call, so a load failure
        /// surfaces there as an InvalidOperationException.
        /// </summary>
        public static MeCabTagger Create(MeCabParam param)
        {
            var tagger = new MeCabTagger();
            string dicDir = param.DicDir == null ? null : param.DicDir.Replace('\\', '/');
            if (dicDir != null && Directory.Exists(dicDir))
            {
                tagger.args.Add("-d");
                tagger.args.Add(dicDir);
            }
            if (param.UserDic != null && param.UserDic.Length > 0)
            {
                tagger.args.Add("-u");
                tagger.args.Add(string.Join(",", param.UserDic).Replace('\\', '/'));
            }
            if (param.AllMorphs)
                tagger.args.Add("-a");
            return tagger;
        }

        /// <summary>
        /// Returns the BOS node; Next leads through every morpheme to EOS. The native tagger is
        /// freed before returning, so every node is a managed copy.
        /// </summary>
        public MeCabNode ParseToNode(string text)
        {
            IntPtr mecab = mecab_new(args.Count, args.ToArray());
            if (mecab == IntPtr.Zero)
                throw new InvalidOperationException("MeCab: " + ReadUtf8(mecab_strerror(IntPtr.Zero), -1));
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                IntPtr node = mecab_sparse_tonode2(mecab, bytes, (UIntPtr)bytes.Length);
                if (node == IntPtr.Zero)
                    throw new InvalidOperationException("MeCab: " + ReadUtf8(mecab_strerror(mecab), -1));
                MeCabNode first = null, last = null;
                while (node != IntPtr.Zero)
                {
                    NativeNode native = Marshal.PtrToStructure<NativeNode>(node);
                    var copy = new MeCabNode
                    {
                        Surface = ReadUtf8(native.surface, native.length),
                        Feature = ReadUtf8(native.feature, -1),
                        CharType = native.char_type,
                        Cost = native.cost.ToInt64(),
                    };
                    if (first == null)
                        first = copy;
                    else
                        last.Next = copy;
                    last = copy;
                    node = native.next;
                }
                return first;
            }
            finally
            {
                mecab_destroy(mecab);
            }
        }

        /// <summary>Reads length bytes, or up to the terminating zero when length is -1.</summary>
        private static string ReadUtf8(IntPtr p, int length)
        {
            if (p == IntPtr.Zero)
                return null;
            if (length < 0)
                for (length = 0; Marshal.ReadByte(p, length) != 0; length++) { }
            byte[] bytes = new byte[length];
            Marshal.Copy(p, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        // mecab_node_t of mecab.h
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeNode
        {
            public IntPtr prev, next, enext, bnext, rpath, lpath, surface, feature;
            public uint id;
            public ushort length, rlength, rcAttr, lcAttr, posid;
            public byte char_type, stat, isbest;
            public float alpha, beta, prob;
            public short wcost;
            public IntPtr cost;
        }

        [DllImport("libmecab.so.2")]
        private static extern IntPtr mecab_new(int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);

        [DllImport("libmecab.so.2")]
        private static extern IntPtr mecab_sparse_tonode2(IntPtr mecab, byte[] str, UIntPtr len);

        [DllImport("libmecab.so.2")]
        private static extern IntPtr mecab_strerror(IntPtr mecab);

        [DllImport("libmecab.so.2")]
        private static extern void mecab_destroy(IntPtr mecab);
    }
}
