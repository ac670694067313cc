/*
 * Downloads missing patient portrait images from the file server on a background thread.
 * AddPatient queues a patient only when its portrait file is absent or empty. The thread takes one
 * patient per pass, opens a new OneClickFileServerProvider to ServerIP, receives the file into the
 * patient's portrait path and raises OneClickFileDownloadCompletedEvent on success. Init must
 * succeed first so that ServerIP holds a resolved address. The thread stops itself after about a
 * second without work, and Term empties the queue and joins the thread.
 */
using OneClickMini.Defines;
using OneClickMini.Foundation;
using OneClickMini.Model;
using OneClickMini.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// 동기화되지 않은 환자 사진을 다운로드하는 클래스
    /// </summary>
    public class OneClickFileDownloader
    {
        // members..
        private Thread _imageDownloadQueueThread;
        /// <summary>
        /// Set for the span of one dequeue-and-download in ProcessDownloadingQueue, and while it is
        /// true further passes return false as if idle. The thread's exception handler clears it so
        /// a later thread can work again.
        /// </summary>
        private bool _isDownloading = false;
        /// <summary>
        /// Counts empty passes of the worker loop; at 100 the loop ends, and
        /// StopImageDownloadQueueThread sets it back to 0.
        /// </summary>
        private int _downloadIdleCount = 0;
        private const int ONE_VISIOIN_FILE_SERVER_PORT = 19136;

        private ManualResetEvent _downloadingQueueResetEvent = new ManualResetEvent(true);
        private volatile Queue<PatientInfoModel> _downloadingQueue = new Queue<PatientInfoModel>();

        // properties..
        public string ServerIP { get; set; }
        /// <summary>
        /// Starts true, so the worker loop runs only after StartImageDownloadQueueThread clears it;
        /// it is set true again by StopImageDownloadQueueThread, by the idle exit and by the
        /// exception handler.
        /// </summary>
        public bool IsStopDownloading { get; private set; } = true;

        // declare event..
        public delegate void OneClickFileDownloadCompletedEventHandler(PatientInfoModel patientInfo);
        public event OneClickFileDownloadCompletedEventHandler OneClickFileDownloadCompletedEvent;

        /// <summary>
        /// 객체 초기화
        /// </summary>
        /// <param name="serverNameOrIP"></param>
        /// <returns></returns>
        public bool Init(string serverNameOrIP)
        {
            String resolvedServerIP;
            if (IPAddressUtils.GetResolvedConnectionIPAddress(serverNameOrIP, out resolvedServerIP) == false)
            {
                Logger._OutputErrorMsg("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                return false;
            }
            this.ServerIP = resolvedServerIP;
            return true;
        }

        /// <summary>
        /// 객체를 종료할 때 호출함
        /// </summary>
        public void Term()
        {
            if(this._downloadingQueue != null)
            {
                lock (this._downloadingQueue) this._downloadingQueue.Clear();
            }

            this.StopImageDownloadQueueThread();
        }

        /// <summary>
        /// 파일 다운로드 대기열에 메시지를 추가함
        /// </summary>
        /// <param name="patientInfo"></param>
        public void AddPatient(PatientInfoModel patientInfo)
        {
            if(patientInfo == null || String.IsNullOrEmpty(patientInfo.PortraitID) || String.IsNullOrEmpty(patientInfo.PortraitImageFilePath))
            {
                return;
            }

            System.IO.FileInfo info = new System.IO.FileInfo(patientInfo.PortraitImageFilePath);
            // A file that exists and has at least one byte counts as already synchronized, while a
            // zero-length file is queued again for download.
            if(info.Exists == true && 0 < info.Length)
            {
                return;
            }

            // Enqueueing does not start the worker: StartImageDownloadQueueThread must have been
            // called, and after an idle exit it must be called again before this item is
            // processed.
            lock (this._downloadingQueue) this._downloadingQueue.Enqueue(patientInfo);
        }


        /// <summary>
        /// 환자사진 및 응급환자 신호 이미지 다운로드 스레드를 시작함
        /// </summary>
        public void StartImageDownloadQueueThread()
        {
            this.IsStopDownloading = false;

            this._imageDownloadQueueThread = new Thread(ImageDownloadingQueueThreadCallback);
            this._imageDownloadQueueThread.SetApartmentState(ApartmentState.MTA);
            this._imageDownloadQueueThread.Priority = ThreadPriority.Lowest;
            this._imageDownloadQueueThread.IsBackground = true;
            this._imageDownloadQueueThread.Start();
        }

        /// <summary>
        /// 이미지 다운로드 큐 스레드를 종료함
        /// </summary>
        private void StopImageDownloadQueueThread()
        {
            if(this._imageDownloadQueueThread == null)
            {
                return;
            }

            this.IsStopDownloading = true;
            // Blocks until the loop checks the flag again, which can mean waiting for a download
            // already in progress to finish.
            this._imageDownloadQueueThread.Join();
            this._imageDownloadQueueThread = null;
            this._downloadIdleCount = 0;
        }

        /// <summary>
        /// 이미지 다운로딩 큐 스레드가 동작하는 콜백 함수
        /// </summary>
        private void ImageDownloadingQueueThreadCallback()
        {
            try
            {
                while(this.IsStopDownloading == false)
                {
                    // A false result means nothing was taken because the queue was empty or the
                    // busy flag was set; a processed item, even a failed one, returns true and
                    // skips the idle wait.
                    if(this.ProcessDownloadingQueue() == false)
                    {
                        if(_downloadIdleCount < 100)
                        {
                            // 대기열이 비어 있으면 잠시 기다림 (약 1초 동안 새 요청이 없으면 종료)
                            _downloadIdleCount++;
                            // With a 10 ms sleep per empty pass, 100 passes add up to about 1000
                            // ms before the idle branch stops the loop.
                            Thread.Sleep(10);
                        }
                        else
                        {
                            _downloadIdleCount = 0;
                            // The thread ends itself here, and _imageDownloadQueueThread still
                            // refers to the finished thread, so a later Term's Join returns at
                            // once.
                            this.IsStopDownloading = true;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Logger._OutputErrorMsg(e.Message);

                // 스레드가 끝났으므로 다음 요청 때 다시 시작할 수 있게 함
                _isDownloading = false;
                this.IsStopDownloading = true;
            }
        }

        /// <summary>
        /// 파일 다운로드 큐에서 메시지를 발췌하여 파일 다운로드를 실시함
        /// </summary>
        private bool ProcessDownloadingQueue()
        {
            if(this._downloadingQueue.Count <= 0)
            {
                return false;
            }

            if(_isDownloading == true)
            {
                return false;
            }

            _isDownloading = true;

                // 환자사진 다운로드 요청
                PatientInfoModel patientInfo;
                // The count is checked again under the same lock that AddPatient and Term use, and
                // the result is null if the queue was emptied after the unlocked check above.
                lock (this._downloadingQueue) patientInfo = this._downloadingQueue.Count > 0 ? this._downloadingQueue.Dequeue() : null;
                if(patientInfo == null)
                {
                    _isDownloading = false;
                    return false;
                }

                // A new provider, and so a new connection, is made for each patient and disposed
                // when the block ends, whether or not the transfer worked.
                using(OneClickFileServerProvider oneFileServerProvider = new OneClickFileServerProvider())
                {
                    if(oneFileServerProvider.Initialize(this.ServerIP, ONE_VISIOIN_FILE_SERVER_PORT) == false)
                    {
                        Logger._OutputErrorMsg("환자 {0}({1})에 대한 환자사진을 다운로드하지 못하였습니다.", 
                            patientInfo.Name, patientInfo.ID);
                    }
                    else
                    {
                        // 서버로부터 받을 파일의 이름(사진은 경로까지만 알면됨), 
                        String localFilePath = patientInfo.PortraitImageFilePath;
                        String serverFileName = String.Format("1PMS10_{0}", patientInfo.PortraitID);

                        // The server name is a fixed prefix followed by the portrait ID. A false
                        // result is only logged, and no completion event is raised.
                        if (oneFileServerProvider.ReceiveFile(localFilePath, serverFileName, patientInfo) == false)
                        {
                            Logger._OutputErrorMsg("환자 {0}({1})에 대한 환자사진을 다운로드하지 못하였습니다.", 
                                patientInfo.Name, patientInfo.ID);
                        }
                        else
                        {
                            // 다운로드 완료되었음을 통보함
                            if (this.OneClickFileDownloadCompletedEvent != null)
                            {
                                this.OneClickFileDownloadCompletedEvent(patientInfo);
                            }
                        }
                    }
                }

                _isDownloading = false;
                return true;
            }
        }
}
