// Stand-in for DxLib's DxLibDLL.DX (a game library's native DLL, used here as the keyboard
// device): only the members the program calls. There is no keyboard device here, so every key
// reads up, and ProcessMessage only waits one frame.
using System.Threading;

namespace DxLibDLL
{
    public static class DX
    {
        public const int KEY_INPUT_LCONTROL = 0x1D;
        public const int KEY_INPUT_V = 0x2F;

        public static int DxLib_Init()
        {
            return 0;
        }

        public static int ProcessMessage()
        {
            Thread.Sleep(16);
            return 0;
        }

        public static int GetHitKeyStateAll(byte[] keyStateBuf)
        {
            System.Array.Clear(keyStateBuf, 0, keyStateBuf.Length);
            return 0;
        }
    }
}
