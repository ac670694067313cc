/*
 * Code-behind for the accept list control. It builds its view model from the running App's Engine,
 * gives the model back references to the view and its search box, and forwards load, unload,
 * double-click and context-menu events to it. If the current Application is not an App, VM stays
 * null and every handler returns at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OneClickMini.View
{
    /// <summary>
    /// AcceptInfoListView.xaml에 대한 상호 작용 논리 (오늘의 접수 환자 리스트)
    /// </summary>
    public partial class AcceptInfoListView : UserControl
    {
        public AcceptInfoListView()
        {
            InitializeComponent();

            var app = System.Windows.Application.Current as App;
            if (app != null)
            {
                this.VM = new AcceptInfoListViewModel(app.Engine)
                {
                    OwnerView = this,
                    SearchTextBox = this.SearchKeywordTextBox,
                };

                this.DataContext = this.VM;
            }
        }

        public AcceptInfoListViewModel VM { get; private set; }

        /// <summary>
        /// Loaded and Unloaded follow the control entering and leaving the visual tree, which WPF
        /// can repeat, so Load and Unload may each run more than once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (null == VM) return;

            VM.Load();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (null == VM) return;

            VM.Unload();
        }

        private void AcceptInfoListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (null == VM) return;

            // 더블클릭한 접수 환자를 선택 환자로 설정
            VM.SelectPatientByThisAcceptInfo(VM.SelectedAcceptInfo);
        }

        private void AcceptInfoList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (null == VM) return;

            // 선택된 접수 환자가 없으면 메뉴를 열지 않음
            if (null == VM.SelectedAcceptInfo)
            {
                // Marking ContextMenuOpening as handled is what keeps WPF from showing the menu.
                e.Handled = true;
                return;
            }

            // 현재 접수 상태를 메뉴에 체크 표시
            VM.RefreshContextMenu(VM.SelectedAcceptInfo);
        }
    }
}
