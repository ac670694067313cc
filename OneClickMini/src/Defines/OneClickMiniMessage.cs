namespace OneClickMini.Defines
{
    public class OneClickMiniMessage
    {
        /// <summary>
        /// 다른 글로벌 객체에 알려 줄 메시지
        /// </summary>
        public enum NOTIFY_MESSAGE
        {
            ClearPatientSearch,             // 환자검색 초기화
            ChangePatientSearchSelection,   // 환자검색 입력값 변경
            SelectAcceptedPatient,          // 기접수 환자 선택
            SelectNewPatient,               // 환자검색 환자 선택
            PressSearchKeypad,              // 환자검색 조회 키패드 선택
            ShowHideKeypad,                 // 키패드 보이기/숨기기
        }
    }
}
