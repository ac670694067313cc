/*
 * Two plain data classes that LaunchOtherViewer fills and serializes with JsonUtils into the two
 * strings passed to XRayExec.ExecuteForOneClick. Their constructors start every string as empty
 * and every number at zero, except the patient sex, which starts at 1.
 */
namespace OneClickMini.Model
{
    /// <summary>
    /// Program settings for the COM call: lOption0 carries the zero-padding code 0, 7, 8 or -1, and
    /// the two name-order fields carry NAME_ORDER_MODE values cast to int.
    /// </summary>
    public class ExternalProgramInfoModel
    {
        public ExternalProgramInfoModel()
        {
            lProgramType = 0;
            lOption0 = 0;
            lNameOrder1 = 0;
            lNameOrder2 = 0;
            strProgramName = string.Empty;
            strProgramPath = string.Empty;
            strDBPath = string.Empty;
            strImagePath = string.Empty;
        }

        public int lProgramType { get; set; }
        public int lOption0 { get; set; }
        public int lNameOrder1 { get; set; }
        public int lNameOrder2 { get; set; }
        public string strProgramName { get; set; }
        public string strProgramPath { get; set; }
        public string strDBPath { get; set; }
        public string strImagePath { get; set; }
    }

    /// <summary>
    /// 연동 실행 시 사용되는 환자 정보를 나타내는 모델 클래스입니다.
    /// 연동 프로그램 DLL에 이 모델 클래스를 JSON 데이터로 직렬화 하여 전달합니다.
    /// </summary>
    public class ExternalPatientInfoModel
    {
        public ExternalPatientInfoModel()
        {
            pstrPatientID = string.Empty;
            pstrPatientName = string.Empty;
            pstrRegistrationNo = string.Empty;
            pstrDoctorID = string.Empty;
            pstrDoctorName = string.Empty;
            // LaunchOtherViewer never sets the phone and address fields, so they are sent as empty
            // strings.
            pstrPhoneNo = string.Empty;
            pstrCellPhoneNo = string.Empty;
            pstrAddress1 = string.Empty;
            pstrAddress2 = string.Empty;
            pstrBirthday = string.Empty;
            // The default of 1 matches the value LaunchOtherViewer uses for gender M.
            pnSex = 1;
        }

        public string pstrPatientID { get; set; }
        public string pstrPatientName { get; set; }
        public string pstrRegistrationNo { get; set; }
        public string pstrDoctorID { get; set; }
        public string pstrDoctorName { get; set; }
        public string pstrPhoneNo { get; set; }
        public string pstrCellPhoneNo { get; set; }
        public string pstrAddress1 { get; set; }
        public string pstrAddress2 { get; set; }
        public string pstrBirthday { get; set; }
        public int pnSex { get; set; }
    }
}
