/*
 * Downloads files from the file server over one TCP connection. Outgoing packets are queued and
 * written by a dedicated background thread through SendPacket, while replies are read
 * synchronously on the calling thread by ReceivePacket, so the stream is shared by two threads.
 * Initialize must run first to open the socket and complete the connection handshake. ReceiveFile
 * can then be called repeatedly, and Dispose announces the close, stops the send thread and closes
 * the socket.
 */
using OneClickMini.Foundation;
using OneClickMini.Model;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// 원클릭 파일서버와 TCP로 연결하여 파일을 다운로드하는 클래스
    /// </summary>
    public class OneClickFileServerProvider : IDisposable
    {
        // definitions..
        private const int SOCKET_TIMEOUT = 10 * 1000;   // 송수신 대기 시간(ms)

        // members..
        private TcpClient _tcpClient;
        /// <summary>
        /// Written by the send-queue thread and read by the calling thread at the same time.
        /// </summary>
        private NetworkStream _networkStream;
        private readonly OnePacketQueue _sendPacketQueue = new OnePacketQueue();
        private Thread _sendPacketThread;
        /// <summary>
        /// Set by SendPacket once the CloseSocket packet has been handled, so that Dispose can wait
        /// for it.
        /// </summary>
        private readonly ManualResetEvent _closeSocketSentEvent = new ManualResetEvent(false);

        /// <summary>
        /// 파일서버와 세션이 연결되었는지 여부
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// 파일서버에 TCP로 연결하고 세션을 시작함
        /// </summary>
        public bool Initialize(string serverIP, int port)
        {
            try
            {
                _tcpClient = new TcpClient();
                // A Read or Write that blocks for more than 10 seconds throws; in Initialize and
                // ReceiveFile this lands in their catch blocks.
                _tcpClient.ReceiveTimeout = SOCKET_TIMEOUT;
                _tcpClient.SendTimeout = SOCKET_TIMEOUT;
                _tcpClient.Connect(serverIP, port);
                _networkStream = _tcpClient.GetStream();

                // 전송 패킷 대기열 처리 쓰레드 시작
                _sendPacketQueue.ProcessPacketEventHander += SendPacket;
                // SendPacket is subscribed just above, before the thread starts, so every packet
                // taken from the queue is written to the stream.
                _sendPacketThread = new Thread(_sendPacketQueue.ProcessQueue);
                _sendPacketThread.IsBackground = true;
                _sendPacketThread.Start();

                // 세션 연결 요청
                _sendPacketQueue.Enqueue(new OnePacket((int)OneNetworkMessage.OPERATION_CODE.RequestConnection, 0, null));
                // The request goes out on the queue thread while this thread blocks here for the
                // reply.
                OnePacket response = ReceivePacket();
                // Any reply other than ResponseConnection, or a closed stream, counts as a refused
                // connection.
                if (response == null || response.OperationCode != (int)OneNetworkMessage.OPERATION_CODE.ResponseConnection)
                {
                    throw new ApplicationException("원클릭 파일서버가 연결을 허용하지 않았습니다.");
                }

                // Set only after a successful handshake; ReceiveFile and Dispose both depend on
                // this flag.
                IsConnected = true;
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("원클릭 파일서버({0}:{1})에 연결하지 못하였습니다.\n- 오류 : {2}", serverIP, port, e.Message);
            }

            // False after any failure, which has already been logged.
            return IsConnected;
        }

        /// <summary>
        /// 서버의 파일을 요청하여 로컬 경로에 저장함, 파일 전체를 받았을 때만 true
        /// </summary>
        public bool ReceiveFile(string localFilePath, string serverFileName, ITransferProgressInfo progressInfo)
        {
            bool isSuccess = false;
            // Data is written to this temporary name and moved to the final path only after the
            // whole file has arrived, so a partial download never appears under localFilePath.
            string downloadingFilePath = localFilePath + ".download";

            // The progress object is reset before the request, so a previous transfer's result is
            // not shown during this one.
            if (progressInfo != null)
            {
                progressInfo.IsTransfering = true;
                progressInfo.TransferPercentage = 0;
                progressInfo.IsCompletedTransfer = false;
                progressInfo.IsSucceededTransfer = false;
                progressInfo.ErrorMessage = null;
            }

            try
            {
                // Checked inside the try block so that this case also sets ErrorMessage and the
                // completion flags.
                if (IsConnected == false)
                {
                    throw new ApplicationException("원클릭 파일서버에 연결되어 있지 않습니다.");
                }

                // 다운로드 요청 (바디 : 파일명)
                _sendPacketQueue.Enqueue(new OnePacket((int)OneNetworkMessage.OPERATION_CODE.RequestDownload,
                    (int)OneNetworkMessage.FILE_TYPE.ImageFile, Encoding.UTF8.GetBytes(serverFileName)));

                // The request body is the UTF-8 encoded server file name, with ImageFile as the
                // extra field.
                OnePacket response = ReceivePacket();
                if (response == null)
                {
                    throw new ApplicationException("원클릭 파일서버로부터 응답이 없습니다.");
                }
                // A missing file is reported as a FileNotFoundException, whose message names the
                // server file.
                if (response.OperationCode == (int)OneNetworkMessage.OPERATION_CODE.FileNotExist)
                {
                    throw new FileNotFoundException(string.Format("원클릭 파일서버에 파일이 없습니다. : {0}", serverFileName));
                }
                if (response.OperationCode != (int)OneNetworkMessage.OPERATION_CODE.ResponseDownload)
                {
                    throw new ApplicationException(string.Format("원클릭 파일서버의 응답이 올바르지 않습니다. : {0}", response.OperationCode));
                }

                // 응답 바디 : 파일 크기
                long fileLength = BitConverter.ToInt64(response.Body, 0);
                // Only the valid bytes of each block are counted. The total must equal fileLength,
                // which is read from the first 8 bytes of the response body.
                long receivedLength = 0;

                // A bare file name has no directory part, so no folder is created for it.
                string folderPath = Path.GetDirectoryName(localFilePath);
                if (string.IsNullOrEmpty(folderPath) == false && Directory.Exists(folderPath) == false)
                {
                    Directory.CreateDirectory(folderPath);
                }

                // FileMode.Create truncates any .download file left over from an earlier attempt.
                using (FileStream fileStream = new FileStream(downloadingFilePath, FileMode.Create, FileAccess.Write))
                {
                    while (true)
                    {
                        OnePacket block = ReceivePacket();
                        if (block == null)
                        {
                            throw new ApplicationException("파일을 받는 도중 원클릭 파일서버와의 연결이 끊어졌습니다.");
                        }
                        // Only Block and LastBlock are accepted here; anything else ends the
                        // transfer as an error.
                        if (block.OperationCode != (int)OneNetworkMessage.FILE_TRANSFER_STAUS.Block
                            && block.OperationCode != (int)OneNetworkMessage.FILE_TRANSFER_STAUS.LastBlock)
                        {
                            throw new ApplicationException(string.Format("파일 블록이 아닌 패킷을 받았습니다. : {0}", block.OperationCode));
                        }

                        // 추가 정보 : 바디 중 유효한 바이트 수
                        int validLength = Math.Min(block.ExtraInformation, block.BodySize);
                        // Blocks are fixed-size, so ExtraInformation caps how much of the body is
                        // real data. For example, ExtraInformation 300 with a 4096-byte body
                        // writes 300 bytes.
                        fileStream.Write(block.Body, 0, validLength);
                        receivedLength += validLength;

                        // The fileLength guard avoids dividing by zero. For example, 250 of 1000
                        // bytes gives 25, and the result is capped at 100.
                        if (progressInfo != null && 0 < fileLength)
                        {
                            progressInfo.TransferPercentage = (int)Math.Min(100, receivedLength * 100 / fileLength);
                        }

                        // The last block's data has already been written before the loop ends.
                        if (block.OperationCode == (int)OneNetworkMessage.FILE_TRANSFER_STAUS.LastBlock)
                        {
                            break;
                        }
                    }
                }

                // 다운로드 완료 통보
                _sendPacketQueue.Enqueue(new OnePacket((int)OneNetworkMessage.OPERATION_CODE.DownloadCompleted, 0, null));

                // The size is checked after the completion message is queued, so the server is
                // told the transfer ended even when the size check fails.
                if (receivedLength != fileLength)
                {
                    throw new ApplicationException(string.Format("받은 파일의 크기({0})가 서버의 파일 크기({1})와 다릅니다.", receivedLength, fileLength));
                }

                // The old file is deleted first because File.Move fails when the target already
                // exists.
                if (File.Exists(localFilePath))
                {
                    File.Delete(localFilePath);
                }
                File.Move(downloadingFilePath, localFilePath);

                isSuccess = true;
            }
            catch (Exception e)
            {
                // Every failure in the steps above ends here, so the method returns false instead
                // of throwing.
                Logger._OutputErrorMsg("원클릭 파일서버로부터 파일을 받지 못하였습니다.\n- 파일 : {0}\n- 오류 : {1}", serverFileName, e.Message);

                if (progressInfo != null)
                {
                    progressInfo.ErrorMessage = e.Message;
                }

                // Removing the partial file is best effort; any error during the delete is
                // ignored.
                try
                {
                    if (File.Exists(downloadingFilePath))
                    {
                        File.Delete(downloadingFilePath);
                    }
                }
                catch
                {
                }
            }

            // Runs on both success and failure: IsCompletedTransfer is always true here, and only
            // IsSucceededTransfer shows the result.
            if (progressInfo != null)
            {
                progressInfo.IsTransfering = false;
                progressInfo.IsCompletedTransfer = true;
                progressInfo.IsSucceededTransfer = isSuccess;
            }

            return isSuccess;
        }

        /// <summary>
        /// 세션을 종료하고 소켓을 닫음
        /// </summary>
        public void Dispose()
        {
            // CloseSocket is sent only for a session that completed the handshake.
            if (IsConnected)
            {
                // 소켓 종료를 알리고 전송될 때까지 기다림
                _sendPacketQueue.Enqueue(new OnePacket((int)OneNetworkMessage.OPERATION_CODE.CloseSocket, 0, null));
                // Waits at most 10 seconds for the queue thread to send CloseSocket before
                // shutting the queue down.
                _closeSocketSentEvent.WaitOne(SOCKET_TIMEOUT);
                IsConnected = false;
            }

            if (_sendPacketThread != null)
            {
                _sendPacketQueue.EndQueue();
                // Join waits for the queue thread to finish before the stream is closed below.
                _sendPacketThread.Join();
                _sendPacketThread = null;
            }
            // Unsubscribed so a later Initialize on this object does not add SendPacket twice.
            _sendPacketQueue.ProcessPacketEventHander -= SendPacket;

            if (_networkStream != null)
            {
                _networkStream.Close();
                _networkStream = null;
            }

            // Each resource is nulled after closing, so calling Dispose again skips it.
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }
        }

        /// <summary>
        /// 전송 대기열에서 꺼낸 패킷을 서버로 보냄 (대기열 처리 쓰레드)
        /// </summary>
        private void SendPacket(OnePacket packet)
        {
            // Runs on the queue thread. A write error is logged rather than thrown, so one failed
            // packet does not stop the queue thread.
            try
            {
                byte[] bytes = packet.GetBytes();
                _networkStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("원클릭 파일서버로 패킷을 보내지 못하였습니다.\n- 오류 : {0}", e.Message);
            }
            finally
            {
                // Signalled in finally, even when the write failed, so Dispose does not wait out
                // the full timeout.
                if (packet.OperationCode == (int)OneNetworkMessage.OPERATION_CODE.CloseSocket)
                {
                    _closeSocketSentEvent.Set();
                }
            }
        }

        /// <summary>
        /// 서버로부터 패킷 하나를 모두 받음, 연결이 끊어지면 null
        /// </summary>
        private OnePacket ReceivePacket()
        {
            // Every packet is read as exactly MaxPacketSize bytes, looping because one Read may
            // return fewer bytes.
            byte[] buffer = new byte[OnePacket.MaxPacketSize];
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = _networkStream.Read(buffer, offset, buffer.Length - offset);
                // A closed stream returns null, and any partly read packet is dropped.
                if (read <= 0)
                {
                    return null;
                }
                offset += read;
            }

            return new OnePacket(buffer);
        }
    }
}
