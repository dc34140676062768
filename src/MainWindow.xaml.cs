using System.Windows;

namespace ChinesePinyinConverter
{
    /// <summary>
    /// 主窗口，DataContext 为新的 MainViewModel（见 MainWindow.xaml）
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
