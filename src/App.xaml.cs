using System.Windows;

namespace NobelNoTou_Limit_Wpf
{
    public partial class App : Application
    {
    }
}
