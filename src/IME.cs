/*
 * Gets the reading of Japanese text through the MSIME.Japan COM object and converts hiragana to
 * katakana using the Visual Basic StrConv function.
 */
using System;
using System.Runtime.InteropServices;

namespace NobelNoTou_Limit_Wpf
{
    class IME
    {
        //読み仮名を取得する
        public static string Yomigana(string text)
        {
            IFELanguage language = null;
            // Any failure, including a missing ProgID or a failed cast that leaves language null,
            // is logged to the console and yields null.
            try
            {
                language = Activator.CreateInstance(Type.GetTypeFromProgID("MSIME.Japan")) as IFELanguage;
                language.Open();
                string yomigana = language.GetPhonetic(text, 1, -1);
                language.Close();
                return yomigana;
            }
            catch (Exception ex)
            {
                if (language != null)
                {
                    language.Close();
                }
                Console.WriteLine(ex);
                return null;
            }
        }

        //ひらがなをカタカナに変換する
        public static string Katakana(string hiragana)
        {
            return Microsoft.VisualBasic.Strings.StrConv(hiragana, Microsoft.VisualBasic.VbStrConv.Katakana, 1041);
        }

        /// <summary>
        /// The methods are declared in vtable order; the Dummy entries fill unused slots so that
        /// GetPhonetic lands in the right slot.
        /// </summary>
        [ComImport]
        [Guid("019F7152-E6DB-11D0-83C3-00C04FDDB82E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFELanguage
        {
            void Open();
            void Close();
            void Dummy5();
            void Dummy6();
            [return: MarshalAs(UnmanagedType.BStr)]
            string GetPhonetic([MarshalAs(UnmanagedType.BStr)] string str, int start, int length);
            void Dummy8();
        }
    }
}
