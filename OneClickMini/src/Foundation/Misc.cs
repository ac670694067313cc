/*
 * Holds plain data objects for passing notifications and a command object for binding UI actions.
 * QueueMsg pairs a sender with a NotifyMsg, and NotifyMsg carries a message plus two optional
 * values. DelegateCommand adapts an action and an optional predicate to ICommand so WPF controls
 * can bind to them.
 */
using System;
using System.Windows.Input;

namespace OneClickMini.Foundation
{
    public class QueueMsg
    {
        private object _sender;
        public object Sender
        {
            get
            {
                return _sender;
            }
            set
            {
                _sender = value;
            }
        }

        private NotifyMsg _msg;
        public NotifyMsg Msg
        {
            get
            {
                return _msg;
            }
            set
            {
                _msg = value;
            }
        }
    }

    public class NotifyMsg
    {
        private object _message;
        public object Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }
        private object _mainValue;
        public object MainValue
        {
            get
            {
                return _mainValue;
            }
            set
            {
                _mainValue = value;
            }
        }
        private object _subValue;
        public object SubValue
        {
            get
            {
                return _subValue;
            }
            set
            {
                _subValue = value;
            }
        }

        /// <summary>
        /// mainValue and subValue default to null, so a notification can be built from the message
        /// alone.
        /// </summary>
        public NotifyMsg( object message, object mainValue = null, object subValue = null)
        {
            _message = message;
            _mainValue = mainValue;
            _subValue = subValue;
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Creates a command with no predicate, which CanExecute then always reports as enabled.
        /// </summary>
        public DelegateCommand(Action<object> execute) : this(execute, null)
        {

        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// Returns true when no predicate was given; otherwise the predicate decides for the given
        /// parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Bound controls ask CanExecute again only when this event is raised, so call this after
        /// any state the predicate reads has changed.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }
    }
}
