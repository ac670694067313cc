/*
 * Strings that identify Win32 dialog windows: the standard dialog class name, several dialog
 * captions, and the button window class and button captions.
 */
namespace OneClickMini.Utils
{
    public static class DialogStringConstants
    {
        public const string DialogClassName = "#32770";
        public const string DialogCaptionSecurityWarning = "Security Warning";
        public const string DialogCaptionWindowsInternetExplorer = "Windows Internet Explorer";
        public const string DialogCaptionMicrosoftInternetExplorer = "Microsoft Internet Explorer";
        public const string DialogCaptionWebPageMessage = "웹 페이지의 메시지";

        public const string WindowTypeButton = "Button";
        /// <summary>
        /// In Win32 control text the ampersand marks the access key, here Y.
        /// </summary>
        public const string ButtonTextYes = "예(&Y)";
        public const string ButtonTextOk = "확인";
    }
}
