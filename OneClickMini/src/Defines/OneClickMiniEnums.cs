namespace OneClickMini.Defines
{
    public class OneClickMiniEnums
    {
        /// <summary>
        /// 접수상태
        /// </summary>
        public enum ACCEPT_STATUS
        {
            None,
            /// <summary>
            /// 예약
            /// </summary>
            Reserved,
            /// <summary>
            /// 접수
            /// </summary>
            Accepted,
            /// <summary>
            /// 치료중
            /// </summary>
            UnderTreatment,
            /// <summary>
            /// 치료완료
            /// </summary>
            TreatmentCompleted,
            /// <summary>
            /// 수납완료
            /// </summary>
            Paid,
            /// <summary>
            /// 수납준비완료
            /// </summary>
            ReadyComplete,
        }

        /// <summary>
        /// 파일 전송 종류
        /// </summary>
        public enum FILE_TRANSFER_TYPE
        {
            None,
            Upload,
            Download,
        }
    }
}
