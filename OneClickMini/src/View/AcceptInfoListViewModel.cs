using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using OneClickMini.Defines;
using OneClickMini.Foundation;
using OneClickMini.Infrastructure;
using OneClickMini.Model;

namespace OneClickMini.View
{
    public class AcceptInfoListViewModel : ViewModelBase
    {
        readonly OneClickMiniEngine _engine;

        DelegateCommand _refreshAcceptInfoListCommand = null;

        public AcceptInfoListViewModel( OneClickMiniEngine engine )
        {
            _engine = engine;

            InitializeStatusFilterComboList();
            BuildContextMenuList();
        }

        /// <summary>
        /// 로드
        /// </summary>
        /// <returns></returns>
        public override bool Load()
        {
            _engine.NotifyManager.RegObserver(this);

            _engine.OneClickDataManager.OneClickServerConnectionChangedEvent += OnOneClickServerConnectionChangedEvent;
            _engine.OnePubSubProvider.SubscribeMessageReceivedEvent += OnePubSubProvider_SubscribeMessageReceivedEvent;

            if (_engine.OneClickDataManager.IsConnectedServer != true)
                IsEnabled = false;
            else
            {
                RefreshAcceptInfoList();
                IsEnabled = true;
            }

            OnPropertyChanged("IsEnabled");
            
            StartAutoRefreshTimer();
            return true;
        }

        /// <summary>
        /// 언로드
        /// </summary>
        /// <returns></returns>
        public override void Unload()
        {
            StopAutoRefreshTimer();

            _engine.OnePubSubProvider.SubscribeMessageReceivedEvent -= OnePubSubProvider_SubscribeMessageReceivedEvent;
            _engine.OneClickDataManager.OneClickServerConnectionChangedEvent -= OnOneClickServerConnectionChangedEvent;
            _engine.NotifyManager.UnregObserver(this);
        }
        
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 접수한 환자 리스트
        /// </summary>
        public List<AcceptInfoModel> AcceptInfoList { get; set; } = null;

        /// <summary>
        /// 검색된 접수한 환자 리스트
        /// </summary>
        public ObservableCollection<AcceptInfoModel> SearchedAcceptInfoList { get; set; } = null;

        /// <summary>
        /// 선택된 접수 환자
        /// </summary>
        public AcceptInfoModel SelectedAcceptInfo { get; set; } = null;

        /// <summary>
        /// 검색 키워드 TextBox Control
        /// </summary>
        public System.Windows.Controls.TextBox SearchTextBox { get; set; } = null;

        /// <summary>
        /// 접수 상태 검색 필터 콤보
        /// </summary>
        public ObservableCollection<ComboInfoModel> StatusFilterComboList { get; set; } = null;

        ComboInfoModel _selectedStatusFilter = null;

        /// <summary>
        /// 선택된 접수 상태 검색 필터
        /// </summary>
        public ComboInfoModel SelectedStatusFilter
        {
            get { return _selectedStatusFilter; }
            set
            {
                _selectedStatusFilter = value;
                OnPropertyChanged("SelectedStatusFilter");

                if (_selectedStatusFilter != null)
                    ApplySearchFiltering();
            }
        }

        /// <summary>
        /// 총 환자 수
        /// </summary>
        public int TotalCount { get; set; } = 0;

        /// <summary>
        /// 접수상태 환자 수
        /// </summary>
        public int AcceptCount { get; set; } = 0;

        /// <summary>
        /// 진료중 환자 수
        /// </summary>
        public int UnderTreatmentCount { get; set; } = 0;

        /// <summary>
        /// 진료 완료 환자 수
        /// </summary>
        public int TreatmentCompletedCount { get; set; } = 0;

        /// <summary>
        /// 수납 완료 환자 수
        /// </summary>
        public int PaidCount { get; set; } = 0;

        /// <summary>
        /// 진료 준비됨 환자 수
        /// </summary>
        public int ReadyCompleteCount { get; set; } = 0;

        /// <summary>
        /// 접수환자 정보 문자열 1
        /// </summary>
        public string AcceptInfoFirstString { get; set; }

        /// <summary>
        /// 접수환자 정보 문자열 2
        /// </summary>
        public string AcceptInfoSecondString { get; set; }

        /// <summary>
        /// 접수환자 정보 문자열 3
        /// </summary>
        public string AcceptInfoThirdString { get; set; }

        /// <summary>
        /// 접수환자 정보 문자열 4
        /// </summary>
        public string AcceptInfoFourthString { get; set; }

        /// <summary>
        /// 접수환자 정보 문자열 5
        /// </summary>
        public string AcceptInfoFifthString { get; set; }

        /// <summary>
        /// 접수환자 정보 문자열 6
        /// </summary>
        public string AcceptInfoSixString { get; set; }

        /// <summary>
        /// 조회 결과가 없을때 표시
        /// </summary>
        public bool IsShowNoResult { get; set; } = false;

        /// <summary>
        /// Context Menu 항목 리스트
        /// </summary>
        public ObservableCollection<ContextMenuItemModel> ContextMenuList { get; set; } = null;

        /// <summary>
        /// Observer Pattern: notifyMsg를 받아서 해당 메시지를 처리하는 함수
        /// </summary>
        /// <param name="sender">메시지 전송자</param>
        /// <param name="msg">수신된 메시지</param>
        public override void Update(object sender, NotifyMsg msg)
        {
            if (sender == null || msg == null)
                return;
            
            if ((OneClickMiniMessage.NOTIFY_MESSAGE)msg.Message == OneClickMiniMessage.NOTIFY_MESSAGE.ChangePatientSearchSelection)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    var patientData = msg.MainValue as PatientInfoModel;

                    // 새로운 환자가 선택되면 환자 리스트에서 선택 해제한다.
                    if (patientData != null && SelectedAcceptInfo != null)
                    {
                        // 다른 환자가 선택되었을때 현재 진료중 환자 선택 해제
                        if (patientData.ID != SelectedAcceptInfo.PatientID)
                        {
                            SelectedAcceptInfo = null;
                            OnPropertyChanged("SelectedAcceptInfo");
                        }
                    }
                }));
            }
        }
        public System.Windows.Input.ICommand RefreshAcceptInfoListCommand
        {
            get
            {
                if (_refreshAcceptInfoListCommand == null)
                    _refreshAcceptInfoListCommand = new DelegateCommand(RefreshAcceptInfoList);
                return _refreshAcceptInfoListCommand;
            }
        }

        /// <summary>
        /// 조회 버튼 커맨드
        /// </summary>
        public DelegateCommand SearchPatientCommand
        {
            get { return new DelegateCommand(SearchPatient); }
        }

        /// <summary>
        /// 조회결과 해제 버튼 커맨드
        /// </summary>
        public DelegateCommand ClearSearchPatientCommand
        {
            get { return new DelegateCommand(ClearSearchPatient); }
        }

        /// <summary>
        /// 접수 상태 검색 필터 콤보 리스트 초기화
        /// </summary>
        void InitializeStatusFilterComboList()
        {
            // 접수 상태 검색 필터 콤보
            StatusFilterComboList = new ObservableCollection<ComboInfoModel>();
            StatusFilterComboList.Add(new ComboInfoModel() { DisplayValue = "전체", Value = null });
            StatusFilterComboList.Add(new ComboInfoModel() { DisplayValue = "접수", Value = OneClickMiniEnums.ACCEPT_STATUS.Accepted });
            StatusFilterComboList.Add(new ComboInfoModel() { DisplayValue = "준비완료", Value = OneClickMiniEnums.ACCEPT_STATUS.ReadyComplete });
            StatusFilterComboList.Add(new ComboInfoModel() { DisplayValue = "진료중", Value = OneClickMiniEnums.ACCEPT_STATUS.UnderTreatment });
            StatusFilterComboList.Add(new ComboInfoModel() { DisplayValue = "진료완료", Value = OneClickMiniEnums.ACCEPT_STATUS.TreatmentCompleted });
            StatusFilterComboList.Add(new ComboInfoModel() { DisplayValue = "수납완료", Value = OneClickMiniEnums.ACCEPT_STATUS.Paid });
            SelectedStatusFilter = StatusFilterComboList.FirstOrDefault();
            OnPropertyChanged("SelectedStatusFilter");
        }

        /// <summary>
        /// 원클릭 서버 연결 변경 이벤트 핸들러
        /// </summary>
        /// <param name="isConnected"></param>
        void OnOneClickServerConnectionChangedEvent( bool isConnected )
        {
            if( IsEnabled != true )
            {
                // 준비중에서 정상활성상태로 진입한 경우
                if( isConnected == true )
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        RefreshAcceptInfoList();        // 최신 상태로 갱신
                    }));
            }

            IsEnabled = isConnected;
            OnPropertyChanged("IsEnabled");

            // 서버 연결이 끊어지면 환자 리스트를 비운다.
            if (isConnected != true)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    ClearAll();
                }));
            }
        }

        /// <summary>
        /// PubSub 메시지 수신 핸들러
        /// </summary>
        /// <param name="message">메시지 정보 모델</param>
        /// <param name="data">데이터 정보 모델</param>
        void OnePubSubProvider_SubscribeMessageReceivedEvent(OnePubSubMessageModel message, OnePubSubDataModel data)
        {
            if (message == null || data == null)
                return;

            switch (data.WorkMessageType)
            {
                case OneClickPubSubMessage.PubSubIdentifiers.TOPIC_PATIENT_ACCEPT:
                case OneClickPubSubMessage.PubSubIdentifiers.TOPIC_EXAMROOM_WORK_START:
                case OneClickPubSubMessage.PubSubIdentifiers.TOPIC_EXAMROOM_WORK_CLOSE:
                case OneClickPubSubMessage.PubSubIdentifiers.TOPIC_MODULE_CONFIG_BACKGROUND_IMAGE_CHANGE:
                case OneClickPubSubMessage.PubSubIdentifiers.TOPIC_MODULE_CONFIG_ACQUISITION_DELAY_CHANGE:
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        RefreshAcceptInfoList();        // 최신 상태로 갱신
                    }));
                break;
            }
        }

        /// <summary>
        /// 화면을 모두 비운다.
        /// </summary>
        void ClearAll()
        {
            // 현재 접수환자 리스트를 비운다.
            if( AcceptInfoList != null )
                AcceptInfoList.Clear();

            // 검색 조건을 초기화 한다.
            SearchTextBox.Text = string.Empty;

            // 조회 결과를 화면에서 반영하기 위해 갱신 함수를 호출한다.
            ApplySearchFiltering();

            // 상태 문구를 갱신한다.
            RefreshCountString();
        }

        /// <summary>
        /// 접수 환자 리스트 갱신
        /// </summary>
        /// <param name="param"></param>
        void RefreshAcceptInfoList(object param = null)
        {
            if (_engine == null || _engine.IsInit != true)
                return;
            
            if (AcceptInfoList == null)
                AcceptInfoList = new List<AcceptInfoModel>();

            // 갱신 전 선택 정보 백업
            var prevSelectedAcceptInfo = SelectedAcceptInfo;

            AcceptInfoList.Clear();
            OnPropertyChanged("AcceptInfoList");

            // 원클릭서버로부터 접수환자 리스트를 받아온다.
            var tempAcceptInfoList = _engine.OneClickDataManager.GetAcceptInfoList();
            if (tempAcceptInfoList != null && 0 < tempAcceptInfoList.Count)
            {
                AcceptInfoList = tempAcceptInfoList.Where(data => string.IsNullOrEmpty(data.PatientName) != true).Select(data => data.Clone() as AcceptInfoModel).OrderBy(data => data.StatusSeq).ToList();
                OnPropertyChanged("AcceptInfoList");
            }

            ApplySearchFiltering();        // 조회 결과를 화면에서 반영하기 위해 갱신 함수를 호출한다.

            // 상태 문구를 갱신한다.
            RefreshCountString();

            // 이전 선택된 정보가 유지되어 있으면 복원한다.
            if (prevSelectedAcceptInfo != null && SearchedAcceptInfoList != null && 0 < SearchedAcceptInfoList.Count)
            {
                SelectedAcceptInfo = SearchedAcceptInfoList.Where(data => data.ID == prevSelectedAcceptInfo.ID).FirstOrDefault();
                OnPropertyChanged("SelectedAcceptInfo");
            }
        }

        /// <summary>
        /// 검색 적용하기
        /// </summary>
        void ApplySearchFiltering()
        {
            // 검색을 위한 TextBox 컨트롤이 준비되지 않았으면 동작하지 않는다.
            if (SearchTextBox == null)
                return;

            if (SearchedAcceptInfoList == null)
                SearchedAcceptInfoList = new ObservableCollection<AcceptInfoModel>();
            SearchedAcceptInfoList.Clear();
            
            // 조회 결과 없을때 표시 상태 초기화
            IsShowNoResult = false;
            OnPropertyChanged("IsShowNoResult");

            if (AcceptInfoList != null && 0 < AcceptInfoList.Count)
            {
                IEnumerable<AcceptInfoModel> searchResultData = AcceptInfoList.Where(data => string.IsNullOrEmpty(data.PatientName) != true && (data.PatientName.Contains(SearchTextBox.Text) || data.PatientID.Contains(SearchTextBox.Text)));
                    
                if (SelectedStatusFilter != null && SelectedStatusFilter.Value != null)
                    searchResultData = searchResultData.Where(data => data.Status == (OneClickMiniEnums.ACCEPT_STATUS)SelectedStatusFilter.Value).ToList();

                searchResultData = searchResultData.GroupBy(data => data.Status).OrderBy(data => data.Key).SelectMany(data => data).OrderBy(data => data.StatusSeq).ToList();    // 수납대기, 진료중, 수납완료 순서로 정렬한다.
                
                SearchedAcceptInfoList = new ObservableCollection<AcceptInfoModel>(searchResultData);
            }
            OnPropertyChanged("SearchedAcceptInfoList");

            if (string.IsNullOrEmpty(SearchTextBox.Text) == true && (SelectedStatusFilter == null || SelectedStatusFilter.Value == null))
            {
                // 조회 버튼을 최초 1회 누르기 전에는 표시하지 않는다.
                return;
            }
            else if (SearchedAcceptInfoList == null || SearchedAcceptInfoList.Count < 1)
            {
                IsShowNoResult = true;
            }
            else
            {
                IsShowNoResult = false;
            }
            OnPropertyChanged("IsShowNoResult");
        }

        /// <summary>
        /// 환자 상태 갯수 카운트 문자열 갱신
        /// </summary>
        void RefreshCountString()
        {
            if (AcceptInfoList == null || AcceptInfoList.Count < 1)
            {
                TotalCount = 0;
                AcceptCount = 0;
                UnderTreatmentCount = 0;
                TreatmentCompletedCount = 0;
                PaidCount = 0;
                ReadyCompleteCount = 0;
                AcceptInfoFirstString = string.Empty;
                AcceptInfoSecondString = string.Empty;
                AcceptInfoThirdString = string.Empty;
                AcceptInfoFourthString = string.Empty;
                AcceptInfoFifthString = "[접수환자 없음]";
                AcceptInfoSixString = string.Empty;
            }
            else
            {
                TotalCount = AcceptInfoList.Count;
                AcceptCount = AcceptInfoList.Count(data => data.Status == OneClickMiniEnums.ACCEPT_STATUS.Accepted);
                UnderTreatmentCount = AcceptInfoList.Count(data => data.Status == OneClickMiniEnums.ACCEPT_STATUS.UnderTreatment);
                TreatmentCompletedCount = AcceptInfoList.Count(data => data.Status == OneClickMiniEnums.ACCEPT_STATUS.TreatmentCompleted);
                PaidCount = AcceptInfoList.Count(data => data.Status == OneClickMiniEnums.ACCEPT_STATUS.Paid);
                ReadyCompleteCount = AcceptInfoList.Count(data => data.Status == OneClickMiniEnums.ACCEPT_STATUS.ReadyComplete);
                AcceptInfoFirstString = string.Format("접수: {0}명", AcceptCount);
                AcceptInfoSixString = string.Format("/준비완료: {0}명", ReadyCompleteCount);
                AcceptInfoSecondString = string.Format("/진료중: {0}명", UnderTreatmentCount);
                AcceptInfoThirdString = string.Format("/진료완료: {0}명", TreatmentCompletedCount);
                AcceptInfoFourthString = string.Format("/수납완료: {0}명", PaidCount);
                AcceptInfoFifthString = string.Format(" [총 {0}명]", TotalCount);
            }
            OnPropertyChanged("AcceptInfoFirstString");
            OnPropertyChanged("AcceptInfoSecondString");
            OnPropertyChanged("AcceptInfoThirdString");
            OnPropertyChanged("AcceptInfoFourthString");
            OnPropertyChanged("AcceptInfoFifthString");
            OnPropertyChanged("AcceptInfoSixString");
        }

        /// <summary>
        /// 조회 버튼 실행
        /// </summary>
        /// <param name="param"></param>
        void SearchPatient(object param = null)
        {
            ApplySearchFiltering();     // 조회 결과를 화면에서 반영하기 위해 갱신 함수를 호출한다.
        }

        /// <summary>
        /// 조회 결과 해제 버튼 실행
        /// </summary>
        /// <param name="param"></param>
        void ClearSearchPatient(object param = null)
        {
            SearchTextBox.Text = string.Empty;

            ApplySearchFiltering();     // 조회 결과를 화면에서 반영하기 위해 갱신 함수를 호출한다.

            // 조회결과 해제 버튼 클릭시 하이라이트 풀기
            System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(SearchTextBox), null);
            System.Windows.Input.Keyboard.Focus(null);
        }

        /// <summary>
        /// 특정 환자 접수 정보로 환자 선택
        /// </summary>
        /// <param name="acceptInfo"></param>
        internal void SelectPatientByThisAcceptInfo(AcceptInfoModel acceptInfo)
        {
            if (acceptInfo == null)
                return;

            _engine.NotifyManager.Notify(this, new NotifyMsg(OneClickMiniMessage.NOTIFY_MESSAGE.SelectAcceptedPatient, acceptInfo.Clone(), null));
        }
        DispatcherTimer _autoRefreshTimer = null;

        /// <summary>
        /// 자동 갱신 타이머 시작
        /// </summary>
        void StartAutoRefreshTimer()
        {
            StopAutoRefreshTimer();

            _autoRefreshTimer = new DispatcherTimer();
            _autoRefreshTimer.Interval = TimeSpan.FromMinutes(1);
            _autoRefreshTimer.Tick += AutoRefreshTimer_Tick;
            _autoRefreshTimer.Start();
        }

        /// <summary>
        /// 타이머 정지
        /// </summary>
        void StopAutoRefreshTimer()
        {
            if (_autoRefreshTimer == null)
                return;

            _autoRefreshTimer.Stop();
            _autoRefreshTimer.Tick -= AutoRefreshTimer_Tick;
            _autoRefreshTimer = null;
        }

        /// <summary>
        /// 타이머 이벤트 핸들러
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AutoRefreshTimer_Tick(object sender, EventArgs e)
        {
            if (_engine.OneClickDataManager.IsConnectedServer != true)
                return;

            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                RefreshAcceptInfoList();        // 최신 상태로 갱신
            }));
        }

        /// <summary>
        /// Context Menu 자료 구조 준비
        /// </summary>
        void BuildContextMenuList()
        {
            ContextMenuList = new ObservableCollection<ContextMenuItemModel>();

            ContextMenuList.Add(new ContextMenuItemModel("접수", ChangeAcceptStatus) { CommandParameter = OneClickMiniEnums.ACCEPT_STATUS.Accepted });
            ContextMenuList.Add(new ContextMenuItemModel("준비완료", ChangeAcceptStatus) { CommandParameter = OneClickMiniEnums.ACCEPT_STATUS.ReadyComplete });
            ContextMenuList.Add(new ContextMenuItemModel("진료중", ChangeAcceptStatus) { CommandParameter = OneClickMiniEnums.ACCEPT_STATUS.UnderTreatment });
            ContextMenuList.Add(new ContextMenuItemModel("진료완료", ChangeAcceptStatus) { CommandParameter = OneClickMiniEnums.ACCEPT_STATUS.TreatmentCompleted });
            ContextMenuList.Add(new ContextMenuItemModel("수납완료", ChangeAcceptStatus) { CommandParameter = OneClickMiniEnums.ACCEPT_STATUS.Paid });
        }
        
        /// <summary>
        /// 환자 대기 상태 바꾸기
        /// </summary>
        /// <param name="param">변경할 대기 상태 정보</param>
        void ChangeAcceptStatus(object param)
        {
            var changeStatus = (OneClickMiniEnums.ACCEPT_STATUS)param;
            if (changeStatus == OneClickMiniEnums.ACCEPT_STATUS.None)
                return;

            if (SelectedAcceptInfo == null || SelectedAcceptInfo.Status == changeStatus)
                return;

            // 임시로 상태를 변경해자.
            var prevStatus = SelectedAcceptInfo.Status;
            SelectedAcceptInfo.Status = changeStatus;

            // 원클릭 서버에 상태를 저장한다. 저장하지 못하면 이전 상태로 되돌린다.
            if (_engine.OneClickDataManager.SaveAcceptInfo(SelectedAcceptInfo) != true)
            {
                SelectedAcceptInfo.Status = prevStatus;
                Logger._OutputErrorMsg("환자 {0}에 대한 접수 상태를 변경할 수 없습니다.", SelectedAcceptInfo.PatientName);
                return;
            }

            // 환자 접수 리스트 새로고침
            RefreshAcceptInfoList();
        }

        /// <summary>
        /// Context Menu 갱신하기
        /// </summary>
        internal void RefreshContextMenu(AcceptInfoModel acceptInfo)
        {
            if (acceptInfo == null)
                return;

            if (ContextMenuList == null)
                return;

            // 기존 표시된 상태를 초기화한다.
            foreach (var item in ContextMenuList)
                item.IsChecked = false;

            // 대기 상태가 변경되면 Context Menu 표시 상태를 반영한다.
            ContextMenuItemModel selected = null;
            switch (acceptInfo.Status)
            {
                case OneClickMiniEnums.ACCEPT_STATUS.Accepted:
                    selected = ContextMenuList.Where(data => data.DisplayName == "접수").FirstOrDefault();
                break;
                case OneClickMiniEnums.ACCEPT_STATUS.ReadyComplete:
                    selected = ContextMenuList.Where(data => data.DisplayName == "준비완료").FirstOrDefault();
                break;
                case OneClickMiniEnums.ACCEPT_STATUS.UnderTreatment:
                    selected = ContextMenuList.Where(data => data.DisplayName == "진료중").FirstOrDefault();
                break;
                case OneClickMiniEnums.ACCEPT_STATUS.TreatmentCompleted:
                    selected = ContextMenuList.Where(data => data.DisplayName == "진료완료").FirstOrDefault();
                break;
                case OneClickMiniEnums.ACCEPT_STATUS.Paid:
                    selected = ContextMenuList.Where(data => data.DisplayName == "수납완료").FirstOrDefault();
                break;
            }

            if (selected == null)
                return;

            selected.IsChecked = true;
        }
    }
}
