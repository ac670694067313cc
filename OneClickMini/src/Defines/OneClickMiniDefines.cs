/*
 * Holds the program name and the file names for its settings, log and log4net configuration as
 * static read-only strings.
 */
namespace OneClickMini.Defines
{
    public class OneClickMiniDefines
    {
        public static readonly string PROGRAM_NAME = "OneClickMini";
        public static readonly string SETTING_FILE_NAME = "OneClickMiniSetting.json";
        public static readonly string LOG_FILE_NAME = "OneClickMini.log";
        public static readonly string LOG4NET_CONFIG_FILE_NAME = "OneClickMini.Log4Net.config";
    }
}
