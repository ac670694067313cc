/*
 * Runs OneClickMiniEngine and its data manager against the shared server from ServerFixture. It
 * covers connecting and saving settings, patient search and quick registration, accept status
 * changes, the pub/sub and pull/push sockets, and viewer settings. Most tests use the fixture's
 * already connected engine through DataManager, so they share server data and see each other's
 * changes, such as a newly registered patient or an accept marked Paid. Tests that stop an engine
 * or change its ports create their own engine, so the shared one stays usable.
 */
using System;
using System.Linq;
using System.Text;
using NetMQ;
using NetMQ.Sockets;
using OneClickMini.Defines;
using OneClickMini.Foundation;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using OneClickMini.Utils;
using Xunit;

namespace OneClickMini.Tests
{
    /// <summary>
    /// Membership in the "Server" collection makes xUnit pass in the one ServerFixture shared by
    /// every class in that collection, instead of building a server per class.
    /// </summary>
    [Collection("Server")]
    public class EngineTests
    {
        private readonly ServerFixture _fixture;

        public EngineTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The fixture engine is initialized and connected before any test runs, so tests can call
        /// the data manager directly without their own Init.
        /// </summary>
        private OneClickDataManager DataManager
        {
            get { return _fixture.Engine.OneClickDataManager; }
        }

        /// <summary>
        /// 발행 소켓과 기본(Pull) 수신 소켓으로 서버에 연결하는 제공자
        /// </summary>
        private class PublishPullProvider : PubSubProvider
        {
            /// <summary>
            /// Filled by ReceiveMessage as "header|body" and polled by the test through WaitUntil,
            /// so a changed value shows a pushed message arrived.
            /// </summary>
            public string Received;

            public PublishPullProvider()
            {
                // With Publisher chosen, Init publishes on its first port and pulls on its second,
                // as the socket test below expects with a bound subscriber on 18191 and a bound
                // pusher on 18192.
                SendType = SEND_TYPE.Publisher;
            }

            /// <summary>
            /// Makes the protected SendMessage callable from the test and passes on its success
            /// flag.
            /// </summary>
            public bool Publish(string header, string body)
            {
                return SendMessage(header, body);
            }

            protected override void ReceiveMessage(string header, string body)
            {
                Received = header + "|" + body;
            }
        }

        [Fact]
        public void StartConnectsAndExitSavesSettings()
        {
            // A separate engine is used because Term is called at the end, and the shared fixture
            // engine must stay running for other tests.
            var engine = new OneClickMiniEngine();
            bool? connected = null;
            // The connection result arrives through this event and may come after Init returns, so
            // the nullable flag stays null until then and the test polls for true.
            engine.OneClickDataManager.OneClickServerConnectionChangedEvent += isConnected => connected = isConnected;

            Assert.True(engine.Init());
            Assert.True(ServerFixture.WaitUntil(() => connected == true));
            Assert.True(engine.OnePubSubProvider.IsInit);
            Assert.True(engine.OneClickDataManager.IsConnectable2OneClickServer("127.0.0.1"));
            // Refreshing the provider must leave it initialized, so a reconnect through this call
            // keeps publishing available.
            engine.RefreshOnePubSubProvider();
            Assert.True(engine.OnePubSubProvider.IsInit);

            // These values are changed only to show that Term writes settings: the reload must
            // keep IsUsedOtherViewer and turn the null program list back into a non-null one.
            engine.SettingInfo.IsUsedOtherViewer = true;
            engine.SettingInfo.InterlockingProgramInfoList = null;
            engine.Term();

            // A fresh engine reads the file Term wrote to the fixture's temporary config folder,
            // and the server address and ports must match.
            var reloaded = new OneClickMiniEngine();
            Assert.True(reloaded.LoadSettings());
            Assert.Equal(engine.SettingInfo.OneClickServerIP, reloaded.SettingInfo.OneClickServerIP);
            Assert.Equal(engine.SettingInfo.OneClickServerPort, reloaded.SettingInfo.OneClickServerPort);
            Assert.Equal(engine.SettingInfo.OneClickPubSubPort, reloaded.SettingInfo.OneClickPubSubPort);
            Assert.True(reloaded.SettingInfo.IsUsedOtherViewer);
            Assert.NotNull(reloaded.SettingInfo.InterlockingProgramInfoList);
        }

        [Fact]
        public void ServerWithoutListenerIsNotConnectedAndLogsError()
        {
            var engine = new OneClickMiniEngine();
            // Nothing listens on port 1, so the connectability check must return false and leave
            // its error as the last logged message; the change stays on this local engine.
            engine.SettingInfo.OneClickServerPort = 1;

            Assert.False(engine.OneClickDataManager.IsConnectable2OneClickServer());
            Assert.Contains("OneClick 서버 연결 가능 여부를 확인하는 도중 오류", Logger._GetLastMsg());
        }

        [Fact]
        public void PatientSearchFindsByNameOrChartNumber()
        {
            // The keyword "0" is taken to list all test patients, and exactly one of them must
            // have a PortraitID, or Single throws.
            var all = DataManager.GetPatientListBySearchKeyword("0");
            Assert.NotNull(all);
            var withPortrait = all.Single(p => string.IsNullOrEmpty(p.PortraitID) == false);
            // The local portrait path must end with the portrait ID and lie under ProgramFolder,
            // where the downloader stores images.
            Assert.EndsWith(withPortrait.PortraitID, withPortrait.PortraitImageFilePath);
            Assert.StartsWith(_fixture.ProgramFolder, withPortrait.PortraitImageFilePath);

            // A name search must return the same patient, and every hit must contain the name as a
            // substring.
            var byName = DataManager.GetPatientListBySearchKeyword(withPortrait.Name);
            Assert.Contains(byName, p => p.ID == withPortrait.ID);
            Assert.All(byName, p => Assert.Contains(withPortrait.Name, p.Name));

            var byId = DataManager.GetPatientByID(withPortrait.ID);
            Assert.Equal(withPortrait.Name, byId.Name);
            Assert.Equal(withPortrait.DateOfBirth, byId.DateOfBirth);
        }

        [Fact]
        public void PatientSearchErrorsGiveNull()
        {
            // An empty keyword gives null and logs a message, and an unknown name or ID also gives
            // null, not an empty list.
            Assert.Null(DataManager.GetPatientListBySearchKeyword(string.Empty));
            Assert.Contains("검색어가 없습니다", Logger._GetLastMsg());

            Assert.Null(DataManager.GetPatientListBySearchKeyword("존재하지않는환자"));
            Assert.Null(DataManager.GetPatientByID("99999999"));
        }

        [Fact]
        public void QuickRegistrationSavesAndPublishesNewPatient()
        {
            using (var subscriber = new SubscriberSocket())
            {
                // The subscriber connects before the save, and the sleep lets its subscription
                // reach the publisher, since PUB/SUB drops messages sent before a subscriber has
                // joined.
                subscriber.Connect("tcp://127.0.0.1:" + _fixture.Engine.SettingInfo.OneClickPubSubPort);
                subscriber.Subscribe(OnePubSubProvider.원클릭_환자정보_동기화_메시지);
                System.Threading.Thread.Sleep(500);

                // With an empty argument the server hands out an unused ID; after the save it must
                // hand out a different one.
                string newId = DataManager.GetNewPatientID(string.Empty);
                Assert.False(string.IsNullOrEmpty(newId));
                Assert.Null(DataManager.GetPatientByID(newId));

                var patient = new PatientInfoModel { ID = newId, Name = "신규환자", Gender = "F", DateOfBirth = new DateTime(1990, 3, 4) };
                Assert.True(DataManager.SavePatientInfo(patient));

                var saved = DataManager.GetPatientByID(newId);
                Assert.Equal("신규환자", saved.Name);
                Assert.NotEqual(newId, DataManager.GetNewPatientID(string.Empty));

                // The message is multipart: the first frame is the topic, and the last frame is
                // JSON of OnePubSubMessageModel whose SerializedData holds a second JSON
                // OnePubSubDataModel naming the insert and the new patient ID.
                NetMQMessage message = null;
                Assert.True(subscriber.TryReceiveMultipartMessage(TimeSpan.FromSeconds(5), ref message));
                Assert.Equal(OnePubSubProvider.원클릭_환자정보_동기화_메시지, message.First.ConvertToString(Encoding.UTF8));
                var messageInfo = JsonUtils.Deserialize<OnePubSubMessageModel>(message.Last.ConvertToString(Encoding.UTF8));
                Assert.Equal(PublishSenderType.OneClickMini, messageInfo.SenderAppType);
                var data = JsonUtils.Deserialize<OnePubSubDataModel>(messageInfo.SerializedData);
                Assert.Equal(OneClickPubSubMessage.PubSubIdentifiers.PUBSUB_DATA_PNT_INSERT, data.WorkMessageType);
                Assert.Equal(newId, data.PntUID);
            }
        }

        [Fact]
        public void AcceptStatusChangeIsKeptAndPublished()
        {
            var acceptList = DataManager.GetAcceptInfoList();
            Assert.NotNull(acceptList);
            // First needs at least one accept not yet Paid, and this test leaves the chosen accept
            // Paid in the server data.
            var accept = acceptList.First(a => a.Status != OneClickMiniEnums.ACCEPT_STATUS.Paid);

            // A second provider connected to the same pull/push and pub/sub ports plays another
            // client, and it must receive the change published by the fixture engine.
            using (var other = new OnePubSubProvider())
            {
                OnePubSubDataModel received = null;
                other.SubscribeMessageReceivedEvent += (message, data) => received = data;
                Assert.True(other.Init("127.0.0.1", _fixture.Engine.SettingInfo.OneClickPullPushPort, _fixture.Engine.SettingInfo.OneClickPubSubPort));
                System.Threading.Thread.Sleep(500);

                accept.Status = OneClickMiniEnums.ACCEPT_STATUS.Paid;
                Assert.True(DataManager.SaveAcceptInfo(accept));

                // The notice must name the accept topic, the patient in PntUID and the accept
                // itself in DataUID.
                Assert.True(ServerFixture.WaitUntil(() => received != null));
                Assert.Equal(OneClickPubSubMessage.PubSubIdentifiers.TOPIC_PATIENT_ACCEPT, received.WorkMessageType);
                Assert.Equal(accept.PatientID, received.PntUID);
                Assert.Equal(accept.ID, received.DataUID);
            }

            Assert.Equal(OneClickMiniEnums.ACCEPT_STATUS.Paid, DataManager.GetAcceptInfoList().Single(a => a.ID == accept.ID).Status);
        }

        [Fact]
        public void PublisherAndPullSocketsConnectToServerPorts()
        {
            // The "@" prefix makes these NetMQ sockets bind, so they act as the server side that
            // the provider connects to.
            using (var serverSubscriber = new SubscriberSocket("@tcp://127.0.0.1:18191"))
            using (var serverPusher = new PushSocket("@tcp://127.0.0.1:18192"))
            using (var provider = new PublishPullProvider())
            {
                // 65536 is one past the highest TCP port, so Init must refuse it and log the port
                // error.
                Assert.False(provider.Init("127.0.0.1", 65536, 18192));
                Assert.Contains("전송 Port 번호가 유효하지 않습니다", Logger._GetLastMsg());

                // The subscription is set before the provider connects, so the later publish can
                // match "Topic".
                serverSubscriber.Subscribe("Topic");
                Assert.True(provider.Init("127.0.0.1", 18191, 18192));

                var pushed = new NetMQMessage();
                pushed.Append("Topic");
                pushed.Append("Pushed");
                Assert.True(serverPusher.TrySendMultipartMessage(TimeSpan.FromSeconds(5), pushed));
                Assert.True(ServerFixture.WaitUntil(() => provider.Received == "Topic|Pushed"));

                NetMQMessage message = null;
                // Publishing is retried inside WaitUntil, because early messages are lost until
                // the subscription reaches the provider, and each try waits up to 100 ms for a
                // receive.
                Assert.True(ServerFixture.WaitUntil(() => provider.Publish("Topic", "Published")
                    && serverSubscriber.TryReceiveMultipartMessage(TimeSpan.FromMilliseconds(100), ref message)));
                Assert.Equal("Published", message.Last.ConvertToString(Encoding.UTF8));
            }
        }

        [Fact]
        public void ViewerSettingsAreAddedAndDeletedOnServer()
        {
            var supported = DataManager.GetInterlockProgramList();
            Assert.NotNull(supported);
            // The clone keeps the listed program unchanged while the test sets its scope and path.
            var program = supported.First().Clone() as InterlockingProgramInfoModel;
            program.Scope = InterlockingProgramInfoModel.SCOPE.전체PC;
            program.InstallPath = @"C:\Viewer\viewer.exe";

            Assert.True(DataManager.SaveOrUpdateInterlockProgramSetting(program));
            var saved = DataManager.GetInterlockProgramSettings().Single(p => p.ID == program.ID);
            Assert.Equal(program.InstallPath, saved.InstallPath);

            Assert.True(DataManager.DeleteInterlockProgramSetting(program));
            var remaining = DataManager.GetInterlockProgramSettings();
            // After the delete, the settings list may be null or just lack this ID, and both count
            // as removed.
            Assert.True(remaining == null || remaining.All(p => p.ID != program.ID));
        }
    }
}
