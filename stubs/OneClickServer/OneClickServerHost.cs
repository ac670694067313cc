/*
 * 병원의 OneClick 서버 대역(stand-in) : 이 프로그램(OneClickMini)을 여기서 실행하고 시험하기 위한 것.
 * - REST (HttpListener) : OneClickDataManager가 부르는 경로에 {"Result": …}로 답함 (메모리의 데이터로 계산)
 * - PUB/SUB (NetMQ) : PULL로 받은 2프레임 메시지를 그대로 PUB으로 내보내고, 접수 저장 시 TOPIC_PATIENT_ACCEPT를 발행함
 * - 환자사진 파일서버 (TCP) : OnePacket(1024 바이트) 규약으로 {dataFolder}/portraits 의 파일을 내려줌
 * 127.0.0.1 에서만 대기함.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OneClickMini.Defines;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using OneClickMini.Utils;

namespace OneClickServer
{
    public class OneClickServerHost : IDisposable
    {
        public static readonly string DATA_FILE_NAME = "OneClickServerData.json";
        public static readonly string PORTRAIT_FOLDER = "portraits";

        // 서버 데이터 (모든 접근은 _dataLock 안에서)
        private readonly object _dataLock = new object();
        private readonly ServerData _data;
        private readonly string _portraitFolder;

        // REST
        private const string ECHO_ROUTE = "GET /REST/echo/";
        private HttpListener _httpListener;
        private Thread _restThread;

        // PUB/SUB
        private PullSocket _pullSocket;
        private PublisherSocket _publisherSocket;
        private NetMQQueue<NetMQMessage> _publishQueue;
        private NetMQPoller _poller;

        // 환자사진 파일서버
        private TcpListener _fileListener;
        private Thread _fileAcceptThread;
        private readonly Dictionary<TcpClient, Thread> _fileClients = new Dictionary<TcpClient, Thread>();

        private bool _isDisposed = false;

        /// <summary>
        /// 데이터를 읽고 REST, PUB/SUB, 파일서버를 시작함 (실패하면 시작한 것을 정리하고 예외를 던짐)
        /// </summary>
        public OneClickServerHost(int restPort, int pullPushPort, int pubSubPort, int filePort, string dataFolder)
        {
            _data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(Path.Combine(dataFolder, DATA_FILE_NAME), Encoding.UTF8));
            _portraitFolder = Path.Combine(dataFolder, PORTRAIT_FOLDER);

            try
            {
                // REST
                _httpListener = new HttpListener();
                _httpListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", restPort));
                _httpListener.Start();
                _restThread = new Thread(RestLoop) { IsBackground = true, Name = "REST" };
                _restThread.Start();

                // PUB/SUB : 소켓은 폴러 쓰레드에서만 사용함
                _pullSocket = new PullSocket();
                _pullSocket.Options.Linger = TimeSpan.Zero;
                _pullSocket.Bind(string.Format("tcp://127.0.0.1:{0}", pullPushPort));
                _publisherSocket = new PublisherSocket();
                _publisherSocket.Options.Linger = TimeSpan.Zero;
                _publisherSocket.Bind(string.Format("tcp://127.0.0.1:{0}", pubSubPort));
                _publishQueue = new NetMQQueue<NetMQMessage>();
                _pullSocket.ReceiveReady += PullSocket_ReceiveReady;
                _publishQueue.ReceiveReady += PublishQueue_ReceiveReady;
                _poller = new NetMQPoller { _pullSocket, _publishQueue };
                _poller.RunAsync();

                // 환자사진 파일서버
                _fileListener = new TcpListener(IPAddress.Loopback, filePort);
                _fileListener.Start();
                _fileAcceptThread = new Thread(FileAcceptLoop) { IsBackground = true, Name = "FileServer" };
                _fileAcceptThread.Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// 모든 대기를 멈추고 쓰레드가 끝날 때까지 기다림
        /// </summary>
        public void Dispose()
        {
            List<KeyValuePair<TcpClient, Thread>> clients;
            lock (_fileClients)
            {
                if (_isDisposed)
                    return;
                _isDisposed = true;
                clients = _fileClients.ToList();
            }

            if (_httpListener != null)
            {
                try { _httpListener.Stop(); } catch { }
                try { _httpListener.Close(); } catch { }
            }
            if (_restThread != null)
                _restThread.Join();

            if (_fileListener != null)
                _fileListener.Stop();
            if (_fileAcceptThread != null)
                _fileAcceptThread.Join();
            foreach (var client in clients)
            {
                client.Key.Close();
                client.Value.Join();
            }

            if (_poller != null)
            {
                if (_poller.IsRunning)
                    _poller.Stop();
                _poller.Dispose();
            }
            if (_publishQueue != null)
                _publishQueue.Dispose();
            if (_pullSocket != null)
                _pullSocket.Dispose();
            if (_publisherSocket != null)
                _publisherSocket.Dispose();
        }

        #region REST
        private void RestLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _httpListener.GetContext();
                }
                catch (Exception)
                {
                    return; // Stop/Close 되었음
                }

                try
                {
                    HandleRequest(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("REST 요청 처리 오류 : {0}", e.Message);
                    try { context.Response.StatusCode = 500; } catch { }
                }
                finally
                {
                    try { context.Response.Close(); } catch { }
                }
            }
        }

        private void HandleRequest(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string rawUrl = request.RawUrl ?? string.Empty;
            int queryIndex = rawUrl.IndexOf('?');
            NameValueCollection query = HttpUtility.ParseQueryString(queryIndex < 0 ? string.Empty : rawUrl.Substring(queryIndex + 1), Encoding.UTF8);
            string route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');

            object result;
            AcceptInfoModel savedAccept = null;
            lock (_dataLock)
            {
                switch (route.StartsWith(ECHO_ROUTE) ? ECHO_ROUTE : route)
                {
                    case ECHO_ROUTE:
                        result = Uri.UnescapeDataString(route.Substring(ECHO_ROUTE.Length));
                        break;
                    case "GET /REST/patient":
                        result = _data.Patients.FirstOrDefault(p => p.ID == query["pnt_uid"]);
                        break;
                    case "GET /REST/patient/search":
                        string keyword = query["keyword"] ?? string.Empty;
                        result = _data.Patients.Where(p => Contains(p.Name, keyword) || Contains(p.ID, keyword)).ToList();
                        break;
                    case "GET /REST/patient/new_pnt_uid":
                        result = NewPatientID();
                        break;
                    case "POST /REST/patient/save":
                        PatientInfoModel patient = ReadBody<PatientInfoModel>(request, "patientInfo");
                        if (patient == null || string.IsNullOrEmpty(patient.ID))
                        {
                            context.Response.StatusCode = 400;
                            return;
                        }
                        _data.Patients.RemoveAll(p => p.ID == patient.ID);
                        _data.Patients.Add(patient);
                        result = true;
                        break;
                    case "GET /REST/accept/today":
                        result = _data.AcceptList;
                        break;
                    case "POST /REST/accept/save":
                        AcceptInfoModel accept = ReadBody<AcceptInfoModel>(request, "acceptInfo");
                        if (accept == null)
                        {
                            context.Response.StatusCode = 400;
                            return;
                        }
                        int acceptIndex = _data.AcceptList.FindIndex(a => a.ID == accept.ID);
                        if (0 <= acceptIndex)
                        {
                            _data.AcceptList[acceptIndex] = accept;
                            savedAccept = accept;
                        }
                        result = savedAccept != null;
                        break;
                    case "GET /REST/interlock_program/support/list":
                        result = _data.SupportedPrograms;
                        break;
                    case "GET /REST/interlock_program/setting/list":
                        result = _data.ProgramSettings;
                        break;
                    case "POST /REST/interlock_program/setting/add_new":
                    case "POST /REST/interlock_program/setting/delete":
                        InterlockingProgramInfoModel setting = ReadBody<InterlockingProgramInfoModel>(request, "interlockingProgramInfo");
                        if (setting == null)
                        {
                            context.Response.StatusCode = 400;
                            return;
                        }
                        int removed = _data.ProgramSettings.RemoveAll(s => s.ID == setting.ID);
                        if (route.EndsWith("add_new"))
                        {
                            _data.ProgramSettings.Add(setting);
                            result = true;
                        }
                        else
                        {
                            result = 0 < removed;
                        }
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        return;
                }

                // 잠금 안에서 직렬화 (목록이 바뀌는 도중에 읽지 않도록)
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Result = result }));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }

            if (savedAccept != null)
                PublishAcceptChanged(savedAccept);
        }

        private static bool Contains(string text, string keyword)
        {
            return text != null && 0 <= text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 숫자로 된 차트번호 중 가장 큰 번호의 다음 번호 (같은 자릿수, 없으면 "00001")
        /// </summary>
        private string NewPatientID()
        {
            long maxNumber = 0;
            int width = 5;
            foreach (PatientInfoModel patient in _data.Patients)
            {
                long number;
                if (patient.ID != null && patient.ID.All(char.IsDigit) && long.TryParse(patient.ID, out number) && maxNumber <= number)
                {
                    maxNumber = number;
                    width = patient.ID.Length;
                }
            }
            return (maxNumber + 1).ToString().PadLeft(width, '0');
        }

        /// <summary>
        /// POST 바디 {"name": {...}} 에서 name 항목을 읽음 (없거나 형식이 틀리면 null)
        /// </summary>
        private static T ReadBody<T>(HttpListenerRequest request, string name) where T : class
        {
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();

                JToken token = JObject.Parse(body)[name];
                return (token == null || token.Type == JTokenType.Null) ? null : token.ToObject<T>();
            }
            catch (JsonException)
            {
                return null;
            }
        }
        #endregion

        #region PUB/SUB
        /// <summary>
        /// PULL로 받은 2프레임 메시지를 그대로 발행함 (폴러 쓰레드)
        /// </summary>
        private void PullSocket_ReceiveReady(object sender, NetMQSocketEventArgs e)
        {
            NetMQMessage message = null;
            while (e.Socket.TryReceiveMultipartMessage(ref message))
            {
                if (message.FrameCount == 2)
                    _publisherSocket.SendMultipartMessage(message);
                message = null;
            }
        }

        /// <summary>
        /// 서버가 직접 발행할 메시지를 큐에서 꺼내 발행함 (폴러 쓰레드)
        /// </summary>
        private void PublishQueue_ReceiveReady(object sender, NetMQQueueEventArgs<NetMQMessage> e)
        {
            NetMQMessage message;
            while (e.Queue.TryDequeue(out message, TimeSpan.Zero))
                _publisherSocket.SendMultipartMessage(message);
        }

        /// <summary>
        /// 접수 정보가 저장되었음을 "PublishData" 토픽으로 알림
        /// </summary>
        private void PublishAcceptChanged(AcceptInfoModel accept)
        {
            string topic = OnePubSubProvider.원클릭_PUB_DATA_메시지;
            OnePubSubMessageModel pubSubMessage = new OnePubSubMessageModel()
            {
                ClientIP = "127.0.0.1",
                ClientPCName = Environment.MachineName,
                SenderAppType = PublishSenderType.OneClick,
                Topic = topic,
                PushObject = new OnePubSubDataModel()
                {
                    WorkMessageType = OneClickPubSubMessage.PubSubIdentifiers.TOPIC_PATIENT_ACCEPT,
                    PntUID = accept.PatientID,
                    DataUID = accept.ID,
                },
            };

            NetMQMessage message = new NetMQMessage(2);
            message.Append(topic, Encoding.UTF8);
            message.Append(JsonUtils.Serialize(pubSubMessage), Encoding.UTF8);
            _publishQueue.Enqueue(message);
        }
        #endregion

        #region 환자사진 파일서버
        private void FileAcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _fileListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // Stop 되었음
                }

                Thread thread = new Thread(() => ServeFileClient(client)) { IsBackground = true, Name = "FileClient" };
                lock (_fileClients)
                {
                    if (_isDisposed)
                    {
                        client.Close();
                        return;
                    }
                    _fileClients.Add(client, thread);
                }
                thread.Start();
            }
        }

        /// <summary>
        /// 한 연결의 요청을 차례로 처리함, 연결이 끊어지면 조용히 끝남
        /// </summary>
        private void ServeFileClient(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    OnePacket request = ReadPacket(stream);
                    if (request == null)
                        return;

                    switch ((OneNetworkMessage.OPERATION_CODE)request.OperationCode)
                    {
                        case OneNetworkMessage.OPERATION_CODE.RequestConnection:
                            WritePacket(stream, (int)OneNetworkMessage.OPERATION_CODE.ResponseConnection, 0, null);
                            break;
                        case OneNetworkMessage.OPERATION_CODE.RequestDownload:
                            SendFile(stream, Encoding.UTF8.GetString(request.Body).TrimEnd('\0'));
                            break;
                        case OneNetworkMessage.OPERATION_CODE.DownloadCompleted:
                            break;
                        case OneNetworkMessage.OPERATION_CODE.CloseSocket:
                            return;
                        default:
                            WritePacket(stream, (int)OneNetworkMessage.OPERATION_CODE.StateError, 0, null);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // 연결이 끊어졌음
            }
            finally
            {
                lock (_fileClients)
                    _fileClients.Remove(client);
                client.Close();
            }
        }

        private void SendFile(NetworkStream stream, string fileName)
        {
            string filePath = Path.Combine(_portraitFolder, fileName);
            if (fileName.Length == 0 || Path.GetFileName(fileName) != fileName || File.Exists(filePath) == false)
            {
                WritePacket(stream, (int)OneNetworkMessage.OPERATION_CODE.FileNotExist, 0, null);
                return;
            }

            byte[] data = File.ReadAllBytes(filePath);
            WritePacket(stream, (int)OneNetworkMessage.OPERATION_CODE.ResponseDownload, 0, BitConverter.GetBytes((long)data.Length));

            // 블록의 추가 정보 : 바디 중 유효한 바이트 수, 마지막은 LastBlock (빈 파일은 LastBlock 하나)
            int offset = 0;
            do
            {
                int count = Math.Min(OnePacket.MaxDataSize, data.Length - offset);
                byte[] block = new byte[count];
                Array.Copy(data, offset, block, 0, count);
                offset += count;

                OneNetworkMessage.FILE_TRANSFER_STAUS status = offset < data.Length
                    ? OneNetworkMessage.FILE_TRANSFER_STAUS.Block
                    : OneNetworkMessage.FILE_TRANSFER_STAUS.LastBlock;
                WritePacket(stream, (int)status, count, block);
            }
            while (offset < data.Length);
        }

        /// <summary>
        /// 패킷 하나(1024 바이트)를 모두 읽음, 연결이 끊어지면 null
        /// </summary>
        private static OnePacket ReadPacket(NetworkStream stream)
        {
            byte[] buffer = new byte[OnePacket.MaxPacketSize];
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                    return null;
                offset += read;
            }
            return new OnePacket(buffer);
        }

        private static void WritePacket(NetworkStream stream, int operationCode, int extraInformation, byte[] body)
        {
            byte[] bytes = new OnePacket(operationCode, extraInformation, body).GetBytes();
            stream.Write(bytes, 0, bytes.Length);
        }
        #endregion

        /// <summary>
        /// OneClickServerData.json 의 내용
        /// </summary>
        private class ServerData
        {
            public List<PatientInfoModel> Patients { get; set; } = new List<PatientInfoModel>();
            public List<AcceptInfoModel> AcceptList { get; set; } = new List<AcceptInfoModel>();
            public List<InterlockingProgramInfoModel> SupportedPrograms { get; set; } = new List<InterlockingProgramInfoModel>();
            public List<InterlockingProgramInfoModel> ProgramSettings { get; set; } = new List<InterlockingProgramInfoModel>();
        }
    }
}
