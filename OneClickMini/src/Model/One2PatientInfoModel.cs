/*
 * Plain data classes for the patient information passed to One2, with the name and birth date as
 * nested objects, plus the folder and file name used for it.
 */
namespace OneClickMini.Model
{
    /// <summary>
    /// One2 연동 실행 시 전달하는 환자 정보 XML (PatientInfoSetting.xml)
    /// </summary>
    public class One2PatientInfoModel
    {
        public string FolderPath { get; set; }

        public string XmlFileName { get; set; }

        public string PatientID { get; set; }

        public One2PatientName Name { get; set; }

        public One2PatientBirth Birth { get; set; }

        public string Gender { get; set; }
    }

    public class One2PatientName
    {
        public string FirstName { get; set; }
    }

    public class One2PatientBirth
    {
        /// <summary>
        /// The birth date is kept as three separate strings rather than a DateTime.
        /// </summary>
        public string Year { get; set; }

        public string Month { get; set; }

        public string Day { get; set; }
    }
}
