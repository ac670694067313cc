using System;

namespace OneClickMini.Model
{
    /// <summary>
    /// 원클릭 서버의 환자 정보를 나타내는 모델 클래스
    /// </summary>
    public class PatientInfoModel : ICloneable, ITransferProgressInfo
    {
        /// <summary>
        /// 차트번호
        /// </summary>
        public string ID { get; set; }

        public string Name { get; set; }

        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// 성별 ("M", "F" 또는 null)
        /// </summary>
        public string Gender { get; set; }

        /// <summary>
        /// 화면에 표시하는 성별 문자열
        /// </summary>
        public string Sex
        {
            get
            {
                if (Gender == "M") return "남";
                if (Gender == "F") return "여";
                return string.Empty;
            }
        }

        /// <summary>
        /// 생년월일로부터 계산한 만 나이
        /// </summary>
        public int Age
        {
            get
            {
                if (DateOfBirth.HasValue == false)
                    return 0;

                DateTime today = DateTime.Today;
                int age = today.Year - DateOfBirth.Value.Year;
                if (DateOfBirth.Value.Date > today.AddYears(-age))
                    age--;

                return Math.Max(age, 0);
            }
        }

        /// <summary>
        /// 화면 표시용 생년월일 (yyyy.MM.dd)
        /// </summary>
        public string BirthDateString
        {
            get { return DateOfBirth.HasValue ? DateOfBirth.Value.ToString("yyyy.MM.dd") : string.Empty; }
        }

        /// <summary>
        /// 외부 연동 프로그램에 전달하는 생년월일 (yyyyMMdd)
        /// </summary>
        public string BirthDateString2
        {
            get { return DateOfBirth.HasValue ? DateOfBirth.Value.ToString("yyyyMMdd") : string.Empty; }
        }

        /// <summary>
        /// 주민등록번호 앞자리
        /// </summary>
        public string ResiNumber { get; set; }

        public string DoctorID { get; set; }

        public string DoctorName { get; set; }

        public string HygienistName { get; set; }

        /// <summary>
        /// 최초내원일
        /// </summary>
        public DateTime? FistVisit { get; set; }

        /// <summary>
        /// 최종내원일
        /// </summary>
        public DateTime? LastVisit { get; set; }

        /// <summary>
        /// 원클릭 파일서버의 환자사진 식별자
        /// </summary>
        public string PortraitID { get; set; }

        /// <summary>
        /// 로컬에 다운로드한 환자사진 파일 경로
        /// </summary>
        public string PortraitImageFilePath { get; set; }

        #region ITransferProgressInfo
        public bool IsTransfering { get; set; }
        public int TransferPercentage { get; set; }
        public bool IsCompletedTransfer { get; set; }
        public bool IsSucceededTransfer { get; set; }
        public string ErrorMessage { get; set; }
        #endregion

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
