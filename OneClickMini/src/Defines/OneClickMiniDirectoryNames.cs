/*
 * Holds the folder names for logs and portraits as static read-only strings.
 */
namespace OneClickMini.Defines
{
    public class OneClickMiniDirectoryNames
    {
        public static readonly string LOG_FOLDER = "log";
        public static readonly string PORTRAIT_FOLDER = "portrait";
    }
}
