/*
 * Code-behind for the patient search control. It builds a PatientSearchViewModel from the running
 * App's engine, gives it this view and the search text box, and makes it the data context. Load,
 * unload, keyboard, focus and mouse events are then forwarded to the view model's methods and
 * commands.
 */
using OneClickMini.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OneClickMini.View
{
    /// <summary>
    /// PatientSearchView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PatientSearchView : UserControl
    {
        public PatientSearchView()
        {
            InitializeComponent();

            // When Application.Current is not an App, VM stays null. The handlers that check for
            // null then return early.
            var app = System.Windows.Application.Current as App;
            if (app != null)
            {
                this.VM = new PatientSearchViewModel(app.Engine)
                {
                    OwnerView = this,
                    SearchTextBox = this.CommonSearchTextBox,
                };

                this.DataContext = this.VM;
            }
        }

        public PatientSearchViewModel VM { get; private set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Load and Unload are paired through the control's Loaded and Unloaded events.
            if (null == VM) return;

            VM.Load();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (null == VM) return;

            VM.Unload();
        }

        private void DisplayBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Leaves search mode with false, then makes the text box show the view model's keyword
            // before focusing it.
            VM.TogglePatientSearchMode(false);

            if (CommonSearchTextBox.Text != VM.SearchKeyword)
            {
                CommonSearchTextBox.Text = VM.SearchKeyword;
            }

            CommonSearchTextBox.Focus();
            // Selecting all text lets the next keystroke replace the whole keyword.
            CommonSearchTextBox.SelectAll();

            // Marks the click handled so it does not bubble to parent elements.
            e.Handled = true;
        }

        private void CommonSearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (null == VM) return;

            VM.KeyUpSearchTextBoxCommand.Execute(e);
        }

        private void CommonSearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (null == VM) return;

            // The view model sees the key first, so on Escape its command runs before the text is
            // cleared.
            VM.KeyDownSearchTextBoxCommand.Execute(e);

            if (Key.Escape == e.Key)
            {
                CommonSearchTextBox.Text = string.Empty;
                // Clears the logical focus in the text box's focus scope, and then the keyboard
                // focus. The box therefore stops being the focused element for both.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(CommonSearchTextBox), null);
                Keyboard.Focus(null);
            }
        }

        private void CommonSearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (null == VM) return;

            VM.LostFocusSearchTextBoxCommand.Execute(null);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (null == VM) return;

            this.VM.SelectPatientInListByMouseCommand.Execute(e);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (null == VM) return;

            VM.MouseEnterOnViewCommand.Execute(e);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (null == VM) return;

            VM.MouseLeaveOnViewCommand.Execute(e);
        }
    }
}
