namespace OneClickMini.Model
{
    /// <summary>
    /// 콤보박스 항목 (표시 문자열과 값)
    /// </summary>
    public class ComboInfoModel
    {
        public string DisplayValue { get; set; }

        public object Value { get; set; }
    }
}
