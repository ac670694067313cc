using OneClickMini.Foundation;
using OneClickMini.Model;
using OneClickMini.Utils;
using System;
using System.Linq;

namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// 원클릭 서버와의 데이터 동기화 통신을 관리하는 클래스
    /// </summary>
    public class OnePubSubProvider : PubSubProvider
    {
        // declare event..
        public delegate void SubscribeMessageReceivedEventHandler(OnePubSubMessageModel message, OnePubSubDataModel data);
        public event SubscribeMessageReceivedEventHandler SubscribeMessageReceivedEvent;

        /// <summary>
        /// 생성자
        /// </summary>        
        public OnePubSubProvider()
        {
            this.SendType = SEND_TYPE.Push;
            this.ReceiveType = RECEIVE_TYPE.Subscriber;
        }

        /// <summary>
        /// 객체를 초기화함
        /// </summary>
        /// <param name="hostNameOrIPAddress">Host Name or IP Address</param>
        /// <param name="sendPort">Send Port Number</param>
        /// <param name="receivePort">Receive Port Number</param>
        /// <returns>Return whether it is success to initalize proxy</returns>
        public override bool Init(string hostNameOrIPAddress, int sendPort, int receivePort)
        {
            if (base.Init(hostNameOrIPAddress, sendPort, receivePort) == false)
            {
                return false;
            }

            return true;
        }

        // *************************************************************
        // Relationship Inheritance functions..
        // *************************************************************
        /// <summary>
        /// 구독을 시작하는 토픽을 설정함
        /// </summary>
        protected override void SubscribeTopics()
        {
            this.AddSubscribeTopic(원클릭_PUB_DATA_메시지);
            this.AddSubscribeTopic(원클릭_환자정보_동기화_메시지);

            base.SubscribeTopics();
        }

        /// <summary>
        /// 구독을 해제하는 토픽을 설정함
        /// </summary>
        protected override void UnsubscribeTopics()
        {
            base.UnsubscribeTopics();
            
            this.RemoveSubscribeTopic(원클릭_환자정보_동기화_메시지);
            this.RemoveSubscribeTopic(원클릭_PUB_DATA_메시지);

            base.UnsubscribeTopics();
        }

        /// <summary>
        /// 구독 메시지를 수신했을 때 처리하는 메소드
        /// </summary>
        protected override void ReceiveMessage(string header, string body)
        {
            // Validation Check
            if (String.IsNullOrEmpty(header) || String.IsNullOrEmpty(body))
            {
                return;
            }

            // 구독하는 topic이 아니면 건너뜀
            if (this.TopicList.Contains(header) == false)
            {
                return;
            }

            // 전체 메시지를 구성함 : json형태(OnePubSubMessageModel)
            OnePubSubMessageModel messageInfo = JsonUtils.Deserialize<OnePubSubMessageModel>(body);
            if (messageInfo == null)
            {
                return;
            }

            if (messageInfo.SenderAppType == PublishSenderType.OneClickMini && messageInfo.ClientIP == LocalIpAddress)
            {
                if(messageInfo.ClientPCName == LocalHostName)
                {
                    return;
                }
            }

            // 원본 데이터 : json형태(OnePubSubDataModel)
            OnePubSubDataModel dataInfo = JsonUtils.Deserialize<OnePubSubDataModel>(messageInfo.SerializedData);
            if (dataInfo == null)
            {
                return;
            }

            // 구독 메시지 수신됨을 통보함
            if(this.SubscribeMessageReceivedEvent != null)
            {
                this.SubscribeMessageReceivedEvent(messageInfo, dataInfo);
            }
        }

        // *************************************************************
        // Publish data to OneClick Server functions..
        // *************************************************************
        public static readonly string 원클릭_PUB_DATA_메시지   = "PublishData";      // 동기화 요청이 필요한 데이터
        public static readonly string 원클릭_환자정보_동기화_메시지 = "Account";
        public static readonly string 원클릭_병원정보_동기화_메시지 = "Hospital";
        public static readonly string 원클릭_진료정보_동기화_메시지 = "Treatment";

        /// <summary>
        /// 데이터 동기화가 필요한 정보를 서버로 발행함
        /// </summary>
        /// <param name="header"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool PublishData(string header, OnePubSubDataModel data)
        {
            if(data == null)
            {
                return false;
            }

            // PUBSUB 메시지 구성
            OnePubSubMessageModel message = new OnePubSubMessageModel();
            message.ClientIP = this.LocalIpAddress;
            message.ClientPCName = this.LocalHostName;
            message.SenderAppType = PublishSenderType.OneClickMini;
            message.Topic = header;
            message.PushObject = data;

            // 동기화 데이터를 서버로 전송함
            return this.SendMessage(header, JsonUtils.Serialize(message));
        }
    }
}
