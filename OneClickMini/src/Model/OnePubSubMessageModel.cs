using Newtonsoft.Json;
using OneClickMini.Utils;

namespace OneClickMini.Model
{
    /// <summary>
    /// 원클릭 서버와 주고받는 PUB/SUB 메시지
    /// </summary>
    public class OnePubSubMessageModel
    {
        private string _serializedData;

        public string ClientIP { get; set; }

        public string ClientPCName { get; set; }

        public PublishSenderType SenderAppType { get; set; }

        public string Topic { get; set; }

        /// <summary>
        /// 발행할 데이터 객체, 전송 시에는 SerializedData(JSON 문자열)로 실림
        /// </summary>
        [JsonIgnore]
        public object PushObject { get; set; }

        /// <summary>
        /// 데이터 객체의 JSON 문자열
        /// </summary>
        public string SerializedData
        {
            get { return PushObject != null ? JsonUtils.Serialize(PushObject) : _serializedData; }
            set { _serializedData = value; }
        }
    }
}
