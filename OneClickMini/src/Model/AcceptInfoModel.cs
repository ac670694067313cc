using System;
using OneClickMini.Defines;

namespace OneClickMini.Model
{
    /// <summary>
    /// 당일 접수 정보를 나타내는 모델 클래스
    /// </summary>
    public class AcceptInfoModel : ICloneable
    {
        public string ID { get; set; }

        public string PatientID { get; set; }

        public string PatientName { get; set; }

        public OneClickMiniEnums.ACCEPT_STATUS Status { get; set; }

        /// <summary>
        /// 접수 목록의 정렬 순서
        /// </summary>
        public int StatusSeq { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
