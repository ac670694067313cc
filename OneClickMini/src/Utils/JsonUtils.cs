/*
 * Thin wrappers over Newtonsoft.Json's JsonConvert with its default settings, so JSON errors never
 * reach the caller.
 */
using System;
using Newtonsoft.Json;
using OneClickMini.Foundation;

namespace OneClickMini.Utils
{
    /// <summary>
    /// JSON 직렬화/역직렬화 도우미 (실패하면 로그를 남기고 null/기본값을 반환함)
    /// </summary>
    public static class JsonUtils
    {
        public static string Serialize<T>(T value)
        {
            try
            {
                return JsonConvert.SerializeObject(value);
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("JSON 직렬화 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
                return null;
            }
        }

        public static T Deserialize<T>(string jsonString)
        {
            try
            {
                // Null or empty text returns default(T) without logging, so a missing payload is
                // not reported as an error; that is null for reference types and, for example, 0
                // for int.
                if (string.IsNullOrEmpty(jsonString))
                    return default(T);

                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("JSON 역직렬화 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
                return default(T);
            }
        }
    }
}
