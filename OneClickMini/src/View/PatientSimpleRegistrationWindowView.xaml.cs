/*
 * Code-behind for the quick registration window. It builds its view model from the running App's
 * Engine, binds Escape to the view model's close command and turns on Japanese IME for the name
 * box. Loaded and Closing are forwarded to the view model's Load and Unload, and caret placement
 * and a byte cap on the name are handled directly here.
 */
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace OneClickMini.View
{
    /// <summary>
    /// PatientSimpleRegistrationWindowView.xaml の相互作用ロジック
    /// </summary>
    public partial class PatientSimpleRegistrationWindowView : Window
    {
        public PatientSimpleRegistrationWindowViewModel VM { get; private set; }

        public PatientSimpleRegistrationWindowView()
        {
            this.InitializeComponent();
            // When App.Current is not this program's App, VM stays null and no bindings or IME
            // settings are made. The Loaded and Closing handlers then return without calling it.
            var app = App.Current as App;
            if (app != null)
            {
                this.VM = new PatientSimpleRegistrationWindowViewModel(app.Engine)
                {
                    OwnerView = this
                };
                this.DataContext = VM;
                this.VM.PropertyChanged += VM_PropertyChanged;
                this.InputBindings.Add(new KeyBinding(VM.CloseCommand, Key.Escape, ModifierKeys.None));

                // 日本語入力
                System.Windows.Input.InputMethod.SetPreferredImeConversionMode(this.PatientNameTextBox, System.Windows.Input.ImeConversionModeValues.Native);
                System.Windows.Input.InputMethod.SetPreferredImeState(this.PatientNameTextBox, System.Windows.Input.InputMethodState.On);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }
            this.VM.Load();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (VM == null)
            {
                return;
            }
            VM.Unload();
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // 뷰모델의 DialogResult가 true가 되면 창을 닫음
            if (e.PropertyName == "DialogResult" && VM.DialogResult == true)
            {
                this.Close();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PatientIdTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Puts the caret at the end with nothing selected whenever the box gains focus.
            this.PatientIdTextBox.SelectionStart = this.PatientIdTextBox.Text.Length;
            this.PatientIdTextBox.SelectionLength = 0;
        }

        private void PatientNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Encoding.Default is the system ANSI code page, so on a Japanese system a full-width
            // character usually counts as two bytes. The check measures the text before the new
            // input arrives. For example, at 79 bytes one more two-byte character is still
            // accepted, ending at 81.
            if (Encoding.Default.GetBytes((sender as TextBox).Text).Length >= 80)
            {
                e.Handled = true;
            }
        }

        private void PatientNameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.PatientNameTextBox.SelectionStart = this.PatientNameTextBox.Text.Length;
            this.PatientNameTextBox.SelectionLength = 0;
        }

        private void PatientNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key < Key.A && e.Key > Key.Z && e.Key != Key.Enter && e.Key != Key.Tab)
            {
                e.Handled = true;
            }
        }
    }
}
