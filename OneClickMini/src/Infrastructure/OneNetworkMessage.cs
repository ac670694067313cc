namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// [OPERATION CODE 200 ~ 300 문서번호 PMS02_CR_C10_03]
    /// </summary>
    public class OneNetworkMessage
    {
        /// <summary>
        /// 파일 유형
        /// </summary>
        public enum FILE_TYPE
        {
            NormalFile = 0,
            ImageFile = 1
        };

        /// <summary>
        /// Operation Code를 타입별로 정의해 놓은 열거형
        /// </summary>
        public enum OPERATION_CODE
        {
            // STATE, 연산 완료에 대한 리퀘스트로 6XX에 정의된 SOCKET CODE를 사용해야 함
            StateOK = 0,
            StateError = 1,

            // LOGIC REQUEST
            RequestUpload = 101,
            RequestDownload = 102,
            RequestUpdate = 103,
            RequestRemove = 104,
            RequestExistance = 105,
            RequestConnection = 106,
            RequestUnlock = 107,
            RequestRename = 108,
            RequestDownloadNormal = 109,
            RequestSpecificRemove = 110,
            ReqeustServerShutDown = 111,

            // LOGIC RESPONSE
            ResponseUpload = 201,
            ResponseDownload = 202,
            ResponseUpdate = 203,
            ResponseRemove = 204,
            ResponseExistance = 205,
            ResponseConnection = 206,
            ResponseConnectionDeny = 207,
            ResponseRename = 208,

            // CONTROL COMPLETE REQUEST
            UploadCompleted = 301,
            DownloadCompleted = 302,
            UpdateCompleted = 303,
            RemoveCompleted = 304,
            ExistanceComplete = 305,
            LockCompleted = 306,
            UnlockCompleted = 307,
            RenameCompleted = 308,

            // CONTROL COMMAND
            SetKey = 401,
            SetStyle = 402,
            SetSize = 403,
            SetLoop = 404,

            // FILE STATUS
            FileExist = 501,
            FileNotExist = 502,
            FileLocked = 503,
            FileNotLocked = 504,
            InvalidFileFormat = 505,

            // CLOSE SOCKET, 소켓 연결을 종료할 때 사용함
            CloseSocket = 700
        };

        /// <summary>
        /// 서버/클라이언트 통신 문제가 발생하였을 때 파일 전송을 취소하는 상태 코드
        /// </summary>
        public enum FILE_TRANSFER_STAUS
        {
            Block = 600,
            LastBlock = 601,
            ReceiveCompleted = 602
        };

        /// <summary>
        /// 원클릭 파일 서버와 소켓 연결을 해제시키는 이유
        /// </summary>
        public enum SOCKET_STATUS
        {
            DisconnectByLocal = 0,       // 클라이언트 로컬에서 연결을 끊었음
            DisconnectByServer = 1,      // 서버로부터 FileExchangeCompleted이라는 메시지를 받았음
            AbortSocket = 2,             // 소켓 연결 오류
            TimeOut = 3                  // 타임 아웃
        };
    }
}
