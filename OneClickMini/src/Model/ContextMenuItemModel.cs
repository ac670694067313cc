/*
 * A menu entry model whose command calls the action given to the constructor, passing the item's
 * own CommandParameter. It raises IsChecked change notifications so a bound menu item can show its
 * check mark.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using OneClickMini.Foundation;

namespace OneClickMini.Model
{
    /// <summary>
    /// Context Menu 항목, 선택하면 CommandParameter로 실행 동작을 호출함
    /// </summary>
    public class ContextMenuItemModel : INotifyPropertyChanged
    {
        private readonly Action<object> _execute;
        private ICommand _command;
        private bool _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public ContextMenuItemModel(string displayName, Action<object> execute)
        {
            DisplayName = displayName;
            _execute = execute;
        }

        public string DisplayName { get; private set; }

        public object CommandParameter { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // The notification is raised on every set, even when the value has not changed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public ICommand Command
        {
            // Created once on first access. The command's own parameter is ignored, and
            // CommandParameter is read each time the command runs.
            get { return _command ?? (_command = new DelegateCommand(param => _execute(CommandParameter))); }
        }
    }
}
