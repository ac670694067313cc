using System.Reflection;
using System.Windows;

namespace OneClickMini.View
{
    /// <summary>
    /// AboutWindowView.xaml에 대한 상호 작용 논리 (프로그램 이름과 버전 표시)
    /// </summary>
    public partial class AboutWindowView : Window
    {
        public AboutWindowView()
        {
            InitializeComponent();

            // 어셈블리 버전 표시
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            VersionTextBlock.Text = string.Format("버전 {0}", version);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
