/*
 * Backs the borderless message box. The constructors fill the caption and message, draw an icon
 * geometry taken from application resources, and show only the buttons the MessageBoxButton value
 * calls for. Each button click, and the title row's ×, stores a MessageBoxResult in Result and
 * closes the window. That ends the ShowDialog call the static helpers wait on, and they then read
 * Result. Button text properties are set between construction and showing, and their getters
 * return the content including any access-key underscore.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace OneClickMini.View
{
    /// <summary>
    /// OneClickMiniMessageBoxWindowクラス
    /// </summary>
    public partial class OneClickMiniMessageBoxWindow : Window
    {

        public string Caption
        {
            get { return this.CaptionTextBlock.Text.ToString(); }
            set { this.CaptionTextBlock.Text = value; }
        }

        public string Message
        {
            get { return this.TextBlock_Message.Text; }
            set { this.TextBlock_Message.Text = value; }
        }

        /// <summary>
        /// Setting "Save" stores "_Save", so the getter returns "_Save", not the value passed in.
        /// ToString is needed because Content is an object.
        /// </summary>
        public string OkButtonText
        {
            get { return this.Button_OK.Content.ToString(); }
            set
            {
                this.Button_OK.Content = value.TryAddKeyboardAccelerator();
            }
        }

        public string CancelButtonText
        {
            get { return this.Button_Cancel.Content.ToString(); }
            set { this.Button_Cancel.Content = value.TryAddKeyboardAccelerator(); }
        }

        public string YesButtonText
        {
            get { return this.Button_Yes.Content.ToString(); }
            set { this.Button_Yes.Content = value.TryAddKeyboardAccelerator(); }
        }

        public string NoButtonText
        {
            get { return this.Button_No.Content.ToString(); }
            set { this.Button_No.Content = value.TryAddKeyboardAccelerator(); }
        }

        /// <summary>
        /// Holds MessageBoxResult.None, the enum default, until a click handler sets it. Closing by
        /// any path other than these handlers leaves None.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Only loads the XAML, where all four buttons are visible and the Path has no data. Every
        /// other constructor then calls DisplayImage and DisplayButtons to settle both.
        /// </summary>
        public OneClickMiniMessageBoxWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="OneClickMiniMessageBoxWindow"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public OneClickMiniMessageBoxWindow(string message)
            : this()
        {
            // The caption stays empty, so the title row shows only the × button. The information
            // icon and a single OK button are the defaults.
            this.Message = message;
            DisplayImage(MessageBoxImage.Asterisk);
            DisplayButtons(MessageBoxButton.OK);
        }

        /// <summary>
        ///
        /// Initializes a new instance of the <see cref="OneClickMiniMessageBoxWindow"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        public OneClickMiniMessageBoxWindow(string message, string caption)
            : this()
        {
            this.Caption = caption;
            this.Message = message;
            DisplayImage(MessageBoxImage.Asterisk);
            DisplayButtons(MessageBoxButton.OK);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneClickMiniMessageBoxWindow"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button.</param>
        public OneClickMiniMessageBoxWindow(string message, string caption, MessageBoxButton button)
            : this()
        {
            this.Caption = caption;
            this.Message = message;
            // The icon defaults to the information one, whatever buttons are requested.
            DisplayImage(MessageBoxImage.Asterisk);
            DisplayButtons(button);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="OneClickMiniMessageBoxWindow"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="image">The icon.</param>
        public OneClickMiniMessageBoxWindow(string message, string caption, MessageBoxImage image)
            : this()
        {
            this.Caption = caption;
            this.Message = message;
            DisplayImage(image);
            DisplayButtons(MessageBoxButton.OK);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneClickMiniMessageBoxWindow"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button.</param>
        /// <param name="image">The icon.</param>
        public OneClickMiniMessageBoxWindow(string message, string caption, MessageBoxButton button, MessageBoxImage image)
            : this()
        {
            this.Caption = caption;
            this.Message = message;
            DisplayImage(image);
            DisplayButtons(button);
        }

        /// <summary>
        /// Makes the buttons of the chosen layout visible and collapses the rest, so SizeToContent
        /// shrinks the bottom bar to just those buttons. The first visible button gets the focus
        /// call. MessageBoxButton.OK, and any value not listed, falls to the default branch and
        /// shows OK alone.
        /// </summary>
        private void DisplayButtons(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    this.Button_OK.Visibility = Visibility.Visible;
                    this.Button_OK.Focus();
                    this.Button_Cancel.Visibility = Visibility.Visible;
                    this.Button_Yes.Visibility = Visibility.Collapsed;
                    this.Button_No.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    this.Button_Yes.Visibility = Visibility.Visible;
                    this.Button_Yes.Focus();
                    this.Button_No.Visibility = Visibility.Visible;
                    this.Button_OK.Visibility = Visibility.Collapsed;
                    this.Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.Button_Yes.Visibility = Visibility.Visible;
                    this.Button_Yes.Focus();
                    this.Button_No.Visibility = Visibility.Visible;
                    this.Button_Cancel.Visibility = Visibility.Visible;
                    this.Button_OK.Visibility = Visibility.Collapsed;
                    break;
                default:
                    this.Button_OK.Visibility = Visibility.Visible;
                    this.Button_OK.Focus();
                    this.Button_Yes.Visibility = Visibility.Collapsed;
                    this.Button_No.Visibility = Visibility.Collapsed;
                    this.Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Looks up a Geometry by key in the application's resources and draws it in the 32×32 Path
        /// with a fixed fill for each case. MessageBoxImage aliases share values, so Warning lands
        /// in the Exclamation case, Error and Stop in Hand, and Information in Asterisk.
        /// MessageBoxImage.None or a missing resource leaves the Path empty, but it still takes its
        /// 32×32 space.
        /// </summary>
        private void DisplayImage(MessageBoxImage image)
        {
            // Parses the hex colour strings below into SolidColorBrush values for the icon fill.
            System.Windows.Media.BrushConverter brushconvert = new System.Windows.Media.BrushConverter();
            switch (image)
            {
                case MessageBoxImage.Exclamation:
                    // TryFindResource returns null instead of throwing when the key is absent. The
                    // as cast also gives null for a resource that is not a Geometry, and either
                    // case skips both assignments.
                    var exclamationGeometry = Application.Current.TryFindResource("MessageBoxWarningIcon") as Geometry;
                    if (exclamationGeometry != null)
                    {
                        this.MessageBoxIconPath.Data = exclamationGeometry;
                        this.MessageBoxIconPath.Fill = brushconvert.ConvertFromString("#FFF69C9B") as System.Windows.Media.SolidColorBrush;
                    }
                    break;
                case MessageBoxImage.Hand:
                    var handGeometry = Application.Current.TryFindResource("MessageBoxErrorIcon") as Geometry;
                    if (handGeometry != null)
                    {
                        this.MessageBoxIconPath.Data = handGeometry;
                        this.MessageBoxIconPath.Fill = brushconvert.ConvertFromString("#FFDB87B9") as System.Windows.Media.SolidColorBrush;
                    }
                    break;
                case MessageBoxImage.Asterisk:
                    var asteriskGeometry = Application.Current.TryFindResource("MessageBoxInfoIcon") as Geometry;
                    if (asteriskGeometry != null)
                    {
                        this.MessageBoxIconPath.Data = asteriskGeometry;
                        this.MessageBoxIconPath.Fill = brushconvert.ConvertFromString("#FF6EACDD") as System.Windows.Media.SolidColorBrush;
                    }
                    break;
                case MessageBoxImage.Question:
                    var questionGeometry = Application.Current.TryFindResource("MessageBoxQuestionIcon") as Geometry;
                    if (questionGeometry != null)
                    {
                        this.MessageBoxIconPath.Data = questionGeometry;
                        this.MessageBoxIconPath.Fill = brushconvert.ConvertFromString("#FF76CBC8") as System.Windows.Media.SolidColorBrush;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the Click event of the Button_OK control.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Result must be stored before Close, because Close ends ShowDialog in the caller,
            // which reads Result right after.
            this.Result = MessageBoxResult.OK;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the Button_Cancel control.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the Button_Yes control.
        /// </summary>

        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the Button_No control.
        /// </summary>
        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the CloseButton control.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The × maps to Cancel in every layout, including OK-only and YesNo boxes that show no
            // Cancel button.
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the OutterBorder control.
        /// </summary>
        private void OutterBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window has no system title bar, so a left press on any part of the border that
            // buttons do not handle starts a move. This includes the caption and the message text.
            this.DragMove();
        }
    }
}
