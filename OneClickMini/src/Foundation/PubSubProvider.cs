/*
 * Connects two NetMQ sockets to one server, one to send and one to receive two-frame UTF-8
 * messages, and tracks the topics subscribed on the receive side. Init resolves the server
 * address, checks both ports, builds the sockets from SendType and ReceiveType, subscribes topics
 * and then starts a background poller. Term undoes these steps, and Dispose runs Term. SendMessage
 * sends a header/body pair, while the poller raises ReceiveReady on its own thread and passes each
 * incoming header/body pair to ReceiveMessage. Calling Init again on a live instance first tears
 * down the old sockets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NetMQ;
using NetMQ.Sockets;

namespace OneClickMini.Foundation
{
    public partial class PubSubProvider : IDisposable
    {
        /// <summary>
        /// Runs the socket event loop on its own thread once Init starts it, and is null whenever
        /// the provider is not initialized.
        /// </summary>
        protected NetMQ.NetMQPoller _poller;
        protected NetMQ.NetMQSocket _sendSocket;    // NetMQ.Sockets.PushSocket or NetMQ.Sockets.PublisherSocket
        protected NetMQ.NetMQSocket _receiveSocket; // NetMQ.Sockets.PullSocket or NetMQ.Sockets.SubscriberSocket

        /// <summary>
        /// Guards Dispose so the teardown runs at most once through it.
        /// </summary>
        private bool disposed = false;

        public PubSubProvider()
        {
            TopicList = new List<string>();
        }

        /// <summary>
        /// On the finalizer path the instance is only marked disposed; the sockets are released
        /// only when Dispose is called directly.
        /// </summary>
        ~PubSubProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    GC.SuppressFinalize(this);

                    Term();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// True only after every step of Init has succeeded; Term sets it back to false.
        /// </summary>
        public bool IsInit
        {
            get;
            private set;
        }

        /// <summary>
        /// Only derived classes set this. If it is never set it stays Push, the enum's first
        /// member, so Init builds a PushSocket.
        /// </summary>
        public SEND_TYPE SendType
        {
            get;
            protected set;
        }

        public int SendPort
        {
            get;
            protected set;
        }

        /// <summary>
        /// If it is never set it stays Pull, the enum's first member, so Init builds a PullSocket.
        /// </summary>
        public RECEIVE_TYPE ReceiveType
        {
            get;
            protected set;
        }

        public int ReceivePort
        {
            get;
            protected set;
        }

        /// <summary>
        /// Holds the topics added through AddSubscribeTopic in the order they were added,
        /// duplicates included.
        /// </summary>
        public List<string> TopicList
        {
            get;
            private set;
        }

        public string LocalIpAddress
        {
            get;
            private set;
        }

        public string LocalHostName
        {
            get;
            private set;
        }

        public enum SEND_TYPE
        {
            Push,
            Publisher,
        };

        public enum RECEIVE_TYPE
        {
            Pull,
            Subscriber,
        };

        public virtual bool Init(string hostNameOrIPAddress, int sendPort, int receivePort)
        {
            try
            {
                // Re-initializing replaces the current sockets and poller, so those are released
                // first.
                if (IsInit)
                    Term();

                string localIpAddress, localHostName;
                // Both local values must be non-empty, so a machine with no IPv4 address fails
                // here.
                if (!RetrieveLocalIPAddress(out localIpAddress, out localHostName) || string.IsNullOrEmpty(localIpAddress) || string.IsNullOrEmpty(localHostName))
                    throw new System.ApplicationException("현재 PC의 IP 정보를 조회할 수 없습니다.");
                else
                {
                    LocalIpAddress = localIpAddress;
                    LocalHostName = localHostName;
                }

                // 메시지를 보낼 원격지 정보 설정
                IPAddress serverIPAddress = null;
                if (!GetResolvedConnectionIPAddress(hostNameOrIPAddress, out serverIPAddress))
                    throw new ArgumentException("PUB/SUB 대상 서버 주소가 유효하지 않습니다.");

                // 메시지 전송 Port 설정
                if (sendPort < IPEndPoint.MinPort || sendPort > IPEndPoint.MaxPort)
                    throw new ArgumentOutOfRangeException("전송 Port 번호가 유효하지 않습니다.");
                else
                    SendPort = sendPort;

                // 메시지 수신 Port 설정
                if (receivePort < IPEndPoint.MinPort || receivePort > IPEndPoint.MaxPort)
                    throw new ArgumentOutOfRangeException("수신 Port 번호가 유효하지 않습니다.");
                else
                    ReceivePort = receivePort;

                // 송신용 소켓 초기화
                switch (SendType)
                {
                    case SEND_TYPE.Push:
                        _sendSocket = new PushSocket(string.Format("tcp://{0}:{1}", serverIPAddress.ToString(), sendPort));
                        break;

                    case SEND_TYPE.Publisher:
                        _sendSocket = new PublisherSocket(string.Format(">tcp://{0}:{1}", serverIPAddress.ToString(), sendPort));
                        break;
                }
                // Also catches a SendType outside the two enum members, which matches no case and
                // leaves the socket null.
                if (_sendSocket == null)
                    throw new ApplicationException("전송 소켓을 초기화하지 못하였습니다.");

                // 수신용 소켓 초기화
                switch (ReceiveType)
                {
                    case RECEIVE_TYPE.Pull:
                        _receiveSocket = new PullSocket(string.Format(">tcp://{0}:{1}", serverIPAddress.ToString(), receivePort));
                        break;

                    case RECEIVE_TYPE.Subscriber:
                        _receiveSocket = new SubscriberSocket(string.Format("tcp://{0}:{1}", serverIPAddress.ToString(), receivePort));
                        break;
                }
                if (_receiveSocket == null)
                    throw new ApplicationException("수신 소켓을 초기화하지 못하였습니다.");

                // The handler is attached before the poller starts, so every ready event the
                // poller raises reaches it.
                _receiveSocket.ReceiveReady += ReceiveSocket_ReceiveReady;

                // Topics are subscribed before polling begins; a subscriber socket with no
                // subscribed topic receives nothing.
                if (_receiveSocket is SubscriberSocket)
                    SubscribeTopics();

                // The poller is created last, once both sockets exist. RunAsync returns at once
                // while polling continues on a background thread.
                _poller = new NetMQPoller();
                _poller.Add(_sendSocket);
                _poller.Add(_receiveSocket);
                _poller.RunAsync();

                IsInit = true;
            }
            catch (System.Exception ex)
            {
                Logger._OutputErrorMsg("메시지 PUB/SUB 제공자를 초기화하는 도중 예외가 발생하였습니다.\n- 오류 : {0}", ex.Message);

                // Sockets made before the failure are released here, since IsInit stays false
                // and the next Init would not run Term for them.
                Term();
            }

            return IsInit;
        }

        /// <summary>
        /// Every step checks for null, so Term can run on an uninitialized instance or twice in a
        /// row. The poller is stopped and disposed before the sockets are disposed.
        /// </summary>
        public virtual void Term()
        {
            if (_poller != null)
            {
                if (_receiveSocket != null)
                    _poller.Remove(_receiveSocket);

                if (_sendSocket != null)
                    _poller.Remove(_sendSocket);

                _poller.StopAsync();
                _poller.Dispose();
                _poller = null;
            }

            if (_receiveSocket != null)
            {
                // Only subscriber sockets carry topics; in this class UnsubscribeTopics just
                // empties TopicList.
                if (_receiveSocket is SubscriberSocket)
                    UnsubscribeTopics();

                _receiveSocket.ReceiveReady -= ReceiveSocket_ReceiveReady;
                _receiveSocket.Dispose();
                _receiveSocket = null;
            }

            if (_sendSocket != null)
            {
                _sendSocket.Dispose();
                _sendSocket = null;
            }

            SendPort = 0;
            ReceivePort = 0;

            IsInit = false;
        }

        /// <summary>
        /// Hook where derived classes call AddSubscribeTopic. Init runs it after the receive socket
        /// exists and before polling starts.
        /// </summary>
        protected virtual void SubscribeTopics()
        {
            // Do Nothing.
        }

        protected virtual void UnsubscribeTopics()
        {
            TopicList.Clear();
        }

        /// <summary>
        /// Null or empty topics, and receive sockets that are not subscribers, are ignored without
        /// error. The socket subscription and the TopicList entry are always added together.
        /// </summary>
        protected void AddSubscribeTopic(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                return;

            var subscriberSocket = _receiveSocket as SubscriberSocket;
            if (subscriberSocket == null)
                return;

            subscriberSocket.Subscribe(topic, Encoding.UTF8);
            TopicList.Add(topic);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so a topic added twice keeps one entry
        /// in TopicList.
        /// </summary>
        protected void RemoveSubscribeTopic(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                return;

            var subscriberSocket = _receiveSocket as SubscriberSocket;
            if (subscriberSocket == null)
                return;

            subscriberSocket.Unsubscribe(topic, Encoding.UTF8);
            TopicList.Remove(topic);
        }

        /// <summary>
        /// Sends header and body as two UTF-8 frames, the shape the receive handler expects.
        /// Returns false if the message cannot be queued within 3 seconds. Unlike Init, exceptions
        /// for an empty part or a missing socket reach the caller.
        /// </summary>
        protected bool SendMessage(string header, string body)
        {
            var result = false;

            try
            {
                if (string.IsNullOrEmpty(header) || string.IsNullOrEmpty(body))
                    throw new System.ArgumentNullException("전송할 메시지가 없습니다.");

                if (_sendSocket == null)
                    throw new System.ApplicationException("전송 소켓을 초기화하지 않았습니다.");

                var message = new NetMQMessage(2);
                message.Append(header, Encoding.UTF8);
                message.Append(body, Encoding.UTF8);

                result = _sendSocket.TrySendMultipartMessage(TimeSpan.FromSeconds(3), message);
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Hook where derived classes handle each received header/body pair.
        /// </summary>
        protected virtual void ReceiveMessage(string header, string body)
        {
            // Do Nothing.
        }

        /// <summary>
        /// Runs on the poller thread, so ReceiveMessage is also called there and not on the
        /// caller's or the UI thread.
        /// </summary>
        private void ReceiveSocket_ReceiveReady(object sender, NetMQ.NetMQSocketEventArgs e)
        {
            if (e == null || !e.IsReadyToReceive || e.Socket == null)
                return;

            var recvMsg = e.Socket.ReceiveMultipartMessage(4);
            // A message with any frame count other than two is read and dropped.
            if (recvMsg == null || recvMsg.FrameCount != 2)
                return;

            this.ReceiveMessage(recvMsg.First.ConvertToString(Encoding.UTF8), recvMsg.Last.ConvertToString(Encoding.UTF8));
        }

        private bool GetResolvedConnectionIPAddress(string hostNameOrIPAddress, out IPAddress resolvedIPAddress)
        {
            var result = false;

            IPHostEntry ipHostInfo = null;
            IPAddress ipAddress = null;

            try
            {
                if (IPAddress.TryParse(hostNameOrIPAddress, out ipAddress))
                {
                    result = true;
                }
                else
                {
                    ipHostInfo = Dns.GetHostEntry(hostNameOrIPAddress);

                    if (ipHostInfo != null
                        && ipHostInfo.AddressList != null
                        && ipHostInfo.AddressList.Length > 0)
                    {
                        if (ipHostInfo.AddressList.Length == 1)
                        {
                            ipAddress = ipHostInfo.AddressList[0];
                            result = true;
                        }
                        else
                        {
                            foreach (var addr in ipHostInfo.AddressList)
                            {
                                if (addr.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    ipAddress = addr;
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger._OutputErrorMsg(ex.Message);
            }
            finally
            {
                // Runs on every path, including after an exception, so the out value is always
                // assigned.
                resolvedIPAddress = ipAddress;
            }

            return result;
        }

        /// <summary>
        /// Returns the machine name and its first IPv4 address. If no IPv4 address is found or an
        /// exception is swallowed, it returns false with ipAddress empty.
        /// </summary>
        protected bool RetrieveLocalIPAddress(out string ipAddress, out string hostName)
        {
            var result = false;

            ipAddress = hostName = string.Empty;

            try
            {
                hostName = Dns.GetHostName();
                foreach (var addr in Dns.GetHostEntry(hostName).AddressList)
                {
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = addr.ToString();
                        result = true;
                        break;
                    }
                }
            }
            catch (System.Exception)
            {

            }

            return result;
        }
    }
}
