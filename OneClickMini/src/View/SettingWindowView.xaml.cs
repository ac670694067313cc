/*
 * Code-behind for the settings window. It builds the view model from the App's engine, gives it
 * the window and three path text boxes, and binds Escape to the view model's close command. It
 * calls Load when the window loads and Unload while it closes. It closes itself when the view
 * model raises DialogResult with the value true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using OneClickMini.Defines;
using OneClickMini.Foundation;

namespace OneClickMini.View
{
    public partial class SettingWindowView : Window
    {
        public SettingWindowViewModel VM { get; private set; }

        public SettingWindowView() : base()
        {
            InitializeComponent();

            // If Current is not an App, VM stays null, and the loaded and closing handlers then do
            // nothing.
            App appRef = System.Windows.Application.Current as App;
            if (null != appRef)
            {
                VM = new SettingWindowViewModel(appRef.Engine);
                VM.OwnerView = this;
                VM.InstallPathTextBox = this.InstallPathTextBox;
                VM.DbFilePathTextBox = this.DbFilePathTextBox;
                VM.RepositoryPathTextBox = this.RepositoryPathTextBox;

                this.DataContext = VM;
                VM.PropertyChanged += VM_PropertyChanged;
                // Escape runs the view model's close command instead of closing the window
                // directly.
                this.InputBindings.Add(new KeyBinding(VM.CloseCommand, Key.Escape, ModifierKeys.None));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (null == VM) { return; }
            VM.Load();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (null == VM) { return; }
            VM.Unload();
        }
        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // 뷰모델의 DialogResult가 true가 되면 창을 닫음
            if (e.PropertyName == "DialogResult" && VM.DialogResult == true)
            {
                this.Close();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the grid drag the window, which is valid here because this runs while
            // the left button is down.
            DragMove();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
