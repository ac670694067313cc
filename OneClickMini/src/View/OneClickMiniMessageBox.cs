/*
 * Wraps the custom message box window in static helpers shaped like the standard MessageBox.Show
 * family. Each helper builds a window through one of its constructors, which already picks the
 * icon and the visible buttons. It may then replace button texts, attach an owner and blur that
 * owner, and it blocks on ShowDialog. When the dialog closes, the owner's Effect is set to null
 * and the Result stored by the window's click handlers is returned. Overloads without an owner
 * parameter use the application's main window, except three plain Show overloads, which open
 * unowned and blur nothing.
 */
using OneClickMini.View;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace OneClickMini.View
{
    /// <summary>
    /// OneClickMiniMessageBoxクラス
    /// </summary>
    public static class OneClickMiniMessageBox
    {
        /// <summary>
        /// Opens an unowned box with the information icon and a single OK button, and blocks until
        /// it closes. The caption row shows only the × button because no caption is passed.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText);
            msgBoxWindow.ShowDialog();
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// No owner is set here, unlike the owner overload with the same arguments. So no window is
        /// blurred and the box opens at the default startup location instead of centred on another
        /// window.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, button, icon);
            msgBoxWindow.ShowDialog();
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// The caption goes into the custom title row, and the icon and buttons keep the
        /// information/OK defaults. Like the two overloads above, it is unowned and unblurred.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption);
            msgBoxWindow.ShowDialog();
            return msgBoxWindow.Result;
        }


               /// <summary>
               /// The blur goes on before ShowDialog and comes off after it returns, because
               /// ShowDialog blocks until the box is closed. A null owner throws at the Effect
               /// assignment before any window is shown.
               /// </summary>
               public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText);
            owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.Owner = owner;
            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgBoxWindow.ShowDialog();
            owner.Effect = null;
            return msgBoxWindow.Result;
        }


        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption);
            owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.Owner = owner;
            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgBoxWindow.ShowDialog();
            owner.Effect = null;
            return msgBoxWindow.Result;
        }


        /// <summary>
        /// The owner is the application's main window, so Application.Current.MainWindow must
        /// already be set. If it is null, the Effect line below throws.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, button);

            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;
            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The blur target is read through Owner, so the Owner assignment above must come
            // first.
            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }


        /// <summary>
        /// The same as the unowned overload with these arguments, except that it blurs and centres
        /// on the given owner, which must not be null.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, button, icon);
            msgBoxWindow.Owner = owner;
            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// The ShowOK overloads force a single OK button and then replace its text.
        /// TryAddKeyboardAccelerator prefixes an underscore, so "Send" becomes "_Send" and S is
        /// the Alt access key, while "Se_nd" keeps its own marker on n.
        /// </summary>
        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK);
            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            // The text is set after construction, once the constructor has made OK the only
            // visible button. A null text throws inside the string extension.
            msgBoxWindow.OkButtonText = okButtonText;

            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// Uses the caller's owner instead of the main window for the blur and for centring.
        /// Everything else matches the main-window ShowOK with an icon.
        /// </summary>
        public static MessageBoxResult ShowOK(Window owner, string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK, icon);
            msgBoxWindow.Owner = owner;
            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.OkButtonText = okButtonText;
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK, icon);
            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.OkButtonText = okButtonText;

            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// Both texts land on buttons the OKCancel layout shows, and OK gets the focus call.
        /// Closing with the title row's × also returns Cancel.
        /// </summary>
        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel);

            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;
            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.OkButtonText = okButtonText;
            msgBoxWindow.CancelButtonText = cancelButtonText;

            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel, icon);

            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;
            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.OkButtonText = okButtonText;
            msgBoxWindow.CancelButtonText = cancelButtonText;

            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// Shows the yes no.
        /// </summary>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="yesButtonText">The yes button text.</param>
        /// <param name="noButtonText">The no button text.</param>
        /// <returns></returns>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText)
        {
            // The YesNo layout has no Cancel button, yet the title row's × still closes the box
            // with MessageBoxResult.Cancel. So the result here can be Yes, No or Cancel, and a
            // check for No alone misses the × case.
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo);

            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.YesButtonText = yesButtonText;
            msgBoxWindow.NoButtonText = noButtonText;
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// Shows the yes no.
        /// </summary>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo, icon);
            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.YesButtonText = yesButtonText;
            msgBoxWindow.NoButtonText = noButtonText;
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// Shows the yes no.
        /// </summary>
        public static MessageBoxResult ShowYesNo(Window owner, string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon)
        {
            // The owner variant: the blur and centring use the passed window. Owner is assigned
            // before Owner.Effect is read.
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo, icon);
            msgBoxWindow.Owner = owner;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.YesButtonText = yesButtonText;
            msgBoxWindow.NoButtonText = noButtonText;
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// Yes, No and Cancel appear left to right in the order fixed by the XAML, and Yes gets the
        /// focus call. Each text gets an access-key underscore unless it already contains one.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel);

            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.YesButtonText = yesButtonText;
            msgBoxWindow.NoButtonText = noButtonText;
            msgBoxWindow.CancelButtonText = cancelButtonText;
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }


        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel, icon);

            msgBoxWindow.Owner = System.Windows.Application.Current.MainWindow;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.YesButtonText = yesButtonText;
            msgBoxWindow.NoButtonText = noButtonText;
            msgBoxWindow.CancelButtonText = cancelButtonText;
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }

        /// <summary>
        /// The same as the main-window YesNoCancel with an icon, but blurring and centring on the
        /// given owner.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(Window owner, string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            OneClickMiniMessageBoxWindow msgBoxWindow = new OneClickMiniMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel, icon);
            msgBoxWindow.Owner = owner;

            msgBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            msgBoxWindow.Owner.Effect = new System.Windows.Media.Effects.BlurEffect();
            msgBoxWindow.YesButtonText = yesButtonText;
            msgBoxWindow.NoButtonText = noButtonText;
            msgBoxWindow.CancelButtonText = cancelButtonText;
            msgBoxWindow.ShowDialog();
            msgBoxWindow.Owner.Effect = null;
            return msgBoxWindow.Result;
        }
     
    }
}
