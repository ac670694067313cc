using System.ComponentModel;

namespace OneClickMini.Model
{
    public enum PublishSenderType
    {
        /// <summary>
        /// 미지정
        /// </summary>
        [Description("미지정")]
        None,
        /// <summary>
        /// OneClick
        /// </summary>
        [Description("OneClick")]
        OneClick,
        /// <summary>
        /// One2
        /// </summary>
        [Description("One2")]
        One2,
        /// <summary>
        /// OneCodi
        /// </summary>
        [Description("OneCodi")]
        OneCodi,
        /// <summary>
        /// OramExam
        /// </summary>
        [Description("OramExam")]
        OramExam,
        /// <summary>
        /// OneClick_Win32_Mini
        /// </summary>
        [Description("OneClick Mini")]
        OneClickMini,
    }
}
