/*
 * Sets up the window, initializes DxLib, then starts LimitedNobelNoTou's key-watching thread as a
 * background thread, so that thread does not keep the process alive after the window closes.
 */
using System.Threading;
using System.Windows;
using DxLibDLL;

namespace NobelNoTou_Limit_Wpf
{
    /// <summary>
    /// LimitedNobelNoTouを一つ置く窓。キー入力を見るスレッドもここで始める
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            DX.DxLib_Init();
            LimitedNobelNoTou.keyThreader = new Thread(LimitedNobelNoTou.keyThread);
            LimitedNobelNoTou.keyThreader.IsBackground = true;
            LimitedNobelNoTou.keyThreader.Start();
        }
    }
}
