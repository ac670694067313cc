/*
 * Builds the main window's view model from the engine that the App holds and uses it as the data
 * context. The window's Loaded event calls the view model's Load, and Closing calls Unload. The
 * file also holds a binding converter that turns a portrait file path into a frozen bitmap. The
 * converter reads the image fully into memory, so the file stays free to be replaced.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace OneClickMini
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // If Application.Current is not an App, VM stays null and both window handlers below
            // do nothing.
            var app = App.Current as App;
            if (app != null)
            {
                // The view model gets the engine shared by all views and a reference back to this
                // window.
                this.VM = new MainWindowViewModel(app.Engine)
                {
                    OwnerView = this,
                };

                this.DataContext = this.VM;
            }
        }

        public MainWindowViewModel VM { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (null == VM) return;

            VM.Load();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (null == VM) return;

            // Unload runs while the window is closing, before App.OnExit terminates the engine.
            VM.Unload();
        }
    }

    /// <summary>
    /// 환자 사진 파일 경로를 이미지로 변환함
    /// (경로가 없거나 파일이 없으면 null, 파일을 잠그지 않도록 메모리에 읽어 둠)
    /// </summary>
    public class PortraitImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            // An empty path or a missing file shows no picture rather than throwing.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not locked
                // afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                // The image cache is bypassed, so a new portrait saved under the same path is read
                // again instead of reusing the earlier image.
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                image.UriSource = new Uri(path, UriKind.Absolute);
                image.EndInit();
                // A frozen bitmap can no longer change and can be used from threads other than the
                // one that created it.
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                // 손상된 파일 등은 사진 없음으로 표시
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way; nothing is written back to the source.
            return Binding.DoNothing;
        }
    }
}
