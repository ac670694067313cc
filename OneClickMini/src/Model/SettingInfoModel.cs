using System.Collections.Generic;

namespace OneClickMini.Model
{
    /// <summary>
    /// OneClickMini 환경 설정 정보 (OneClickMiniSetting.json)
    /// </summary>
    public class SettingInfoModel
    {
        public static readonly string DEFAULT_SERVER_IP = "localhost";
        public static readonly int DEFAULT_SERVER_PORT = 18080;
        public static readonly int DEFAULT_PULL_PUSH_PORT = 18081;
        public static readonly int DEFAULT_PUB_SUB_PORT = 18082;

        /// <summary>
        /// 원클릭 서버 이름 또는 IP 주소
        /// </summary>
        public string OneClickServerIP { get; set; } = DEFAULT_SERVER_IP;

        /// <summary>
        /// 원클릭 서버 REST Port
        /// </summary>
        public int OneClickServerPort { get; set; } = DEFAULT_SERVER_PORT;

        /// <summary>
        /// 원클릭 서버 PUSH/PULL Port
        /// </summary>
        public int OneClickPullPushPort { get; set; } = DEFAULT_PULL_PUSH_PORT;

        /// <summary>
        /// 원클릭 서버 PUB/SUB Port
        /// </summary>
        public int OneClickPubSubPort { get; set; } = DEFAULT_PUB_SUB_PORT;

        /// <summary>
        /// One2 실행 파일 경로 (레지스트리에서 찾음)
        /// </summary>
        public string One2ExeFilePath { get; set; } = string.Empty;

        public bool IsUsedOne2 { get; set; } = true;

        public bool IsUsedOtherViewer { get; set; } = false;

        /// <summary>
        /// 외부 XRAY 연동 프로그램 설정 목록
        /// </summary>
        public List<InterlockingProgramInfoModel> InterlockingProgramInfoList { get; set; } = new List<InterlockingProgramInfoModel>();

        /// <summary>
        /// 파일에서 읽은 설정 정보를 현재 형식에 맞춤 (저장 시 null 대신 ""로 기록된 값은 기본값으로 되돌림)
        /// </summary>
        public void OldDataSync()
        {
            if (string.IsNullOrEmpty(OneClickServerIP))
                OneClickServerIP = DEFAULT_SERVER_IP;
            if (OneClickServerPort <= 0)
                OneClickServerPort = DEFAULT_SERVER_PORT;
            if (OneClickPullPushPort <= 0)
                OneClickPullPushPort = DEFAULT_PULL_PUSH_PORT;
            if (OneClickPubSubPort <= 0)
                OneClickPubSubPort = DEFAULT_PUB_SUB_PORT;
            if (One2ExeFilePath == null)
                One2ExeFilePath = string.Empty;
            if (InterlockingProgramInfoList == null)
                InterlockingProgramInfoList = new List<InterlockingProgramInfoModel>();
        }
    }
}
