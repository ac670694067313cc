namespace OneClickMini.Foundation
{
    /// <summary>
    /// 메시지 구독자
    /// </summary>
    public interface IObserver
    {
        /// <summary>
        /// 구독된 ViewModel이 관찰하는 액션
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="msg"></param>
        void Update(object sender, NotifyMsg msg);
    }
}
