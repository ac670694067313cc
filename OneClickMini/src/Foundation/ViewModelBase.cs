using System.ComponentModel;

namespace OneClickMini.Foundation
{
    /// <summary>
    /// 모든 ViewModel의 기반 클래스 (속성 변경 통지, 메시지 구독)
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IObserver
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ViewModel을 소유한 View
        /// </summary>
        public object OwnerView { get; set; }

        public abstract bool Load();

        public abstract void Unload();

        /// <summary>
        /// 구독한 메시지를 처리함, 기본 동작은 없음
        /// </summary>
        public virtual void Update(object sender, NotifyMsg msg)
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
