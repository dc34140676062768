using System.Windows;

namespace ChinesePinyinConverter
{
    /// <summary>
    /// 应用程序，启动时打开主窗口
    /// </summary>
    public partial class App : Application
    {
    }
}
