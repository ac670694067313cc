using OneClickMini.Defines;

namespace OneClickMini.Model
{
    /// <summary>
    /// PUB/SUB 메시지에 실리는 동기화 데이터
    /// </summary>
    public class OnePubSubDataModel
    {
        public OneClickPubSubMessage.PubSubIdentifiers WorkMessageType { get; set; }

        /// <summary>
        /// 환자 차트번호
        /// </summary>
        public string PntUID { get; set; }

        /// <summary>
        /// 데이터(접수 등)의 식별자
        /// </summary>
        public string DataUID { get; set; }
    }
}
