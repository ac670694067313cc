/*
 * Drives a patient search box in which keys from a text box or an on-screen keypad set a trimmed
 * keyword. A System.Timers timer delays the search by an interval chosen from the keyword's length
 * and whether it parses as an integer. Its elapsed handler moves back to the UI dispatcher before
 * querying the data manager. Results are sorted by name then ID: a single hit is selected at once,
 * and several hits open a list popup. Selecting loads the full record by ID, fills two display
 * strings, records the patient in a history list deduplicated by ID, and broadcasts
 * ChangePatientSearchSelection; a reset broadcasts the same message with a null value. Load
 * subscribes to broadcasts and to connection changes, and Unload detaches both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;

using OneClickMini.Defines;
using OneClickMini.Foundation;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using System.Timers;


namespace OneClickMini.View
{
    /// <summary>
    /// Observer on the engine's notify manager whose Update runs broadcast messages on the UI
    /// dispatcher. Many view-state properties are plain auto-properties, so each writer raises
    /// OnPropertyChanged by name right after setting them.
    /// </summary>
    public class PatientSearchViewModel : ViewModelBase
    {
        PatientInfoModel _selectedPatientInfo;
        /// <summary>
        /// SearchPatientByKeyword writes this field directly and then raises the change itself.
        /// </summary>
        PatientInfoModel _selectedNowSearchingPatientInfo;
        /// <summary>
        /// The pending delayed search, or null when none is pending. Only one exists at a time
        /// because StartSearchDelayTimer stops the previous one first. SearchDelayTimer_Elapsed
        /// compares its sender with this field to drop ticks from stopped timers.
        /// </summary>
        System.Timers.Timer _searchDelayTimer;

        bool _isOpenSearchingListPopup;
        bool _isShowSearchedHistoryPopup;

        /// <summary>
        /// Source of the data manager, which provides patient lookups and connection state, and of
        /// the notify manager, which carries broadcasts.
        /// </summary>
        OneClickMiniEngine _engine;

        #region Constructors, Destuctors..
        public PatientSearchViewModel(OneClickMiniEngine engine) : base()
        {
            _engine = engine;

            // Starts in edit mode with the text box focus flag raised and the list popup told to
            // stay open.
            IsTextBoxFocus = true;
            IsStaysOpenSearchingListPopup = true;
        }
        #endregion

        #region Init, Clean Up
        public override bool Load()
        {
            // Registering is what makes Update receive broadcasts; Unload removes it again.
            _engine.NotifyManager.RegObserver(this);
            _engine.OneClickDataManager.OneClickServerConnectionChangedEvent += new OneClickDataManager.OneClickServerConnectionChangedEventHandler(OnOneClickServerConnectionChangedEvent);
            // Search is enabled only while the data manager reports a server connection. The
            // property is an auto-property, so the change is raised explicitly.
            IsEnabledPatientSearch = _engine.OneClickDataManager.IsConnectedServer;
            OnPropertyChanged("IsEnabledPatientSearch");
            return true;
        }

        public override void Unload()
        {
            // A new delegate instance still removes the handler, because delegates to the same
            // method on the same target compare equal.
            _engine.OneClickDataManager.OneClickServerConnectionChangedEvent -= new OneClickDataManager.OneClickServerConnectionChangedEventHandler(OnOneClickServerConnectionChangedEvent);
            _engine.NotifyManager.UnregObserver(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The patient currently chosen, loaded by ID. It is null after a list reset or a failed
        /// lookup.
        /// </summary>
        public PatientInfoModel CurPatientInfo { get; set; }

        /// <summary>
        /// "Name(ID)" for the current patient; empty after a list reset and null after a failed
        /// lookup.
        /// </summary>
        public string PatientInfoFirstString { get; set; }

        /// <summary>
        /// Age and sex as "{Age}세, {Sex}", with the same empty and null states as the first string.
        /// </summary>
        public string PatientInfoSecondString { get; set; }

        /// <summary>
        /// History of chosen patients, one entry per ID. It is created on the first successful
        /// selection, and in this class entries are only ever added.
        /// </summary>
        public ObservableCollection<PatientInfoModel> SearchedPatientList { get; set; }

        public PatientInfoModel SelectedPatientInfo
        {
            get { return _selectedPatientInfo; }
            set
            {
                _selectedPatientInfo = value;
                OnPropertyChanged("SelectedPatientInfo");
            }
        }

        /// <summary>
        /// Results of the latest search. Each search with hits replaces it with a new collection,
        /// and a reset clears it.
        /// </summary>
        public ObservableCollection<PatientInfoModel> NowSearchingPatientList { get; set; }

        public PatientInfoModel SelectedNowSearchingPatient
        {
            get { return _selectedNowSearchingPatientInfo; }
            set
            {
                _selectedNowSearchingPatientInfo = value;
                OnPropertyChanged("SelectedNowSearchingPatient");
            }
        }

        /// <summary>
        /// Supplied by the view and used directly by the keypad path. It must be set before any
        /// ShowHideKeypad or PressSearchKeypad message arrives.
        /// </summary>
        public TextBox SearchTextBox { get; set; }

        /// <summary>
        /// Trimmed text from the key handlers, or the selected patient's name after a selection.
        /// </summary>
        public string SearchKeyword { get; private set; }

        public bool IsShowDisplayPatientInfo { get; set; }

        public bool IsTextBoxFocus { get; set; }

        /// <summary>
        /// Set true on mouse enter, and false on mouse leave and on every list reset.
        /// </summary>
        public bool IsStaysOpenSearchingListPopup { get; set; }

        public bool IsOpenSearchingListPopup
        {
            get { return _isOpenSearchingListPopup; }
            set
            {
                _isOpenSearchingListPopup = value;
                OnPropertyChanged("IsOpenSearchingListPopup");
            }
        }

        public bool IsShowSearchedHistoryPopup
        {
            get { return _isShowSearchedHistoryPopup; }
            set
            {
                _isShowSearchedHistoryPopup = value;
                OnPropertyChanged("IsShowSearchedHistoryPopup");
                // Opening the history popup closes the search list popup, so the two are never
                // open together.
                if (IsShowSearchedHistoryPopup)
                {
                    IsOpenSearchingListPopup = false;
                }
            }
        }

        public bool IsEnabledPatientSearch { get; set; }

        /// <summary>
        /// Set by ShowHideKeypad. While it is true, losing focus does not switch the box to display
        /// mode.
        /// </summary>
        public bool IsShowingKeypad { get; set; }

        #endregion

        #region Commands

        ICommand _mouseEnterOnViewCommand;
        /// <summary>
        /// Created once on first read, and the same instance is returned afterward.
        /// </summary>
        public ICommand MouseEnterOnViewCommand
        {
            get
            {
                if (_mouseEnterOnViewCommand == null)
                {
                    _mouseEnterOnViewCommand = new DelegateCommand(OnMouseEnterOnView);
                }

                return _mouseEnterOnViewCommand;
            }
        }

        ICommand _mouseLeaveOnViewCommand;
        public ICommand MouseLeaveOnViewCommand
        {
            get
            {
                if (_mouseLeaveOnViewCommand == null)
                {
                    _mouseLeaveOnViewCommand = new DelegateCommand(OnMouseLeaveOnView);
                }

                return _mouseLeaveOnViewCommand;
            }
        }

        ICommand _keyDownSearchTextBoxCommand;
        public ICommand KeyDownSearchTextBoxCommand
        {
            get
            {
                if (_keyDownSearchTextBoxCommand == null)
                {
                    _keyDownSearchTextBoxCommand = new DelegateCommand(OnKeyDownSearchTextBox);
                }

                return _keyDownSearchTextBoxCommand;
            }
        }

        ICommand _keyUpSearchTextBoxCommand;
        public ICommand KeyUpSearchTextBoxCommand
        {
            get
            {
                if (_keyUpSearchTextBoxCommand == null)
                {
                    _keyUpSearchTextBoxCommand = new DelegateCommand(OnKeyUpSearchTextBox);
                }

                return _keyUpSearchTextBoxCommand;
            }
        }

        ICommand _lostFocusSearchTextBoxCommand;
        public ICommand LostFocusSearchTextBoxCommand
        {
            get
            {
                if (_lostFocusSearchTextBoxCommand == null)
                {
                    _lostFocusSearchTextBoxCommand = new DelegateCommand(OnLostFocusSearchTextBox);
                }

                return _lostFocusSearchTextBoxCommand;
            }
        }

        ICommand _selectPatientInListByMouseCommand;
        public ICommand SelectPatientInListByMouseCommand
        {
            get
            {
                if (_selectPatientInListByMouseCommand == null)
                {
                    _selectPatientInListByMouseCommand = new DelegateCommand(OnSelectPatientInListByMouse);
                }

                return _selectPatientInListByMouseCommand;
            }
        }
        #endregion

        #region Notify
        /// <summary>
        /// Each handled message is posted at Background priority, so its work runs on the UI
        /// dispatcher whatever thread sent the message. Messages with a null sender or msg are
        /// ignored.
        /// </summary>
        public override void Update(object sender, NotifyMsg msg)
        {
            if (null == sender || null == msg)
            {
                return;
            }

            switch ((OneClickMiniMessage.NOTIFY_MESSAGE)msg.Message)
            {
                case OneClickMiniMessage.NOTIFY_MESSAGE.ClearPatientSearch:
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // 환자 검색 데이터를 초기화 합니다.
                            ResetPatientSelection();
                        }));
                    }
                    break;
                case OneClickMiniMessage.NOTIFY_MESSAGE.SelectAcceptedPatient:
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // A value that is not an AcceptInfoModel is ignored.
                            AcceptInfoModel acceptInfo = msg.MainValue as AcceptInfoModel;
                            if (null == acceptInfo) { return; }

                            SetupCurPatientInfoByID(acceptInfo.PatientID);
                        }));
                    }
                    break;
                case OneClickMiniMessage.NOTIFY_MESSAGE.SelectNewPatient:
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // The ID is whatever MainValue.ToString() yields.
                            SetupCurPatientInfoByID(msg.MainValue.ToString());
                        }));
                    }
                    break;
                case OneClickMiniMessage.NOTIFY_MESSAGE.PressSearchKeypad:
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                // An unboxing cast, so a value that is not a Key throws, and the
                                // catch only logs it.
                                Key key = (Key)msg.MainValue;
                                ProcessSearchKeypad(key);
                            }
                            catch (Exception ex)
                            {
                                Logger._OutputErrorMsg("키패드 입력을 처리하는 도중 예외가 발생하였습니다.\n- 오류 : {0}", ex.Message);
                            }
                        }));
                    }
                    break;
                case OneClickMiniMessage.NOTIFY_MESSAGE.ShowHideKeypad:
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // Hiding the keypad returns to display mode. Showing it enters edit
                            // mode, puts the keyword back into the box and selects it, so the next
                            // keypad digit replaces the whole text.
                            IsShowingKeypad = (bool)msg.MainValue;

                            if (false == IsShowingKeypad)
                            {
                                // 키패드를 숨기면 다시 검색 키워드를 보여줍니다.
                                TogglePatientSearchMode(true);
                            }
                            else
                            {
                                TogglePatientSearchMode(false);

                                // 키패드를 보이면 검색 텍스트박스에 포커스를 줍니다.
                                if (SearchTextBox.Text != SearchKeyword)
                                {
                                    SearchTextBox.Text = SearchKeyword;
                                }

                                SearchTextBox.Focus();
                                SearchTextBox.SelectAll();
                            }
                        }));
                    }
                    break;
                // This class broadcasts this message itself, so its own broadcasts arrive here and
                // are deliberately ignored.
                case OneClickMiniMessage.NOTIFY_MESSAGE.ChangePatientSearchSelection:
                    {
                    }
                    break;
            }
        }
        #endregion

        #region Events

        void OnMouseEnterOnView(object param = null)
        {
            IsStaysOpenSearchingListPopup = true;
            OnPropertyChanged("IsStaysOpenSearchingListPopup");
        }

        void OnMouseLeaveOnView(object param = null)
        {
            IsStaysOpenSearchingListPopup = false;
            OnPropertyChanged("IsStaysOpenSearchingListPopup");
        }

        /// <summary>
        /// Every key press first cancels the pending delayed search. Escape resets everything.
        /// Return searches at once and shows an alert when nothing is found, but it first takes a
        /// short cut when exactly one listed patient matches exactly.
        /// </summary>
        void OnKeyDownSearchTextBox(object param)
        {
            KeyEventArgs key = param as KeyEventArgs;
            if (null == key) { return; }

            // 검색 타이머 중지
            StopSearchDelayTimer();

            if (key.Key == Key.Escape)
            {
                // 환자 검색을 취소합니다.
                ResetPatientSelection();
            }
            else if (key.Key == Key.Return)
            {
                TextBox textbox = key.Source as TextBox;
                if (null == textbox) { return; }

                SearchKeyword = textbox.Text.Trim();

                // 로컬 리스트에서 검색 키워드로 검색을 시도해 봅니다.
                if (null != NowSearchingPatientList && 1 == NowSearchingPatientList.Count)
                {
                    // 검색된 환자가 1명 일 때
                    PatientInfoModel patientInfo = NowSearchingPatientList.FirstOrDefault();
                    // The match must be exact: with one listed patient whose ID is "1001", typing
                    // "1001" selects them directly, while "100" runs a fresh search.
                    if (patientInfo.Name == SearchKeyword || patientInfo.ID == SearchKeyword)
                    {
                        // 환자 이름이나 ID가 완전 일치하는 경우 검색 종료
                        SetupCurPatientInfoByID(patientInfo.ID);
                        return;
                    }
                }

                // 일반적인 검색을 시도 합니다.
                SearchPatientByKeyword(true);
            }
        }

        /// <summary>
        /// Down opens the result popup. Return is skipped because KeyDown already handled it. Any
        /// other key stores the text and restarts the delay, so continuous typing keeps pushing the
        /// search back.
        /// </summary>
        void OnKeyUpSearchTextBox(object param)
        {
            KeyEventArgs key = param as KeyEventArgs;
            if (null == key) { return; }

            // 방향키 Down 인 경우
            if (Key.Down == key.Key)
            {
                IsOpenSearchingListPopup = true;
                OnPropertyChanged("IsOpenSearchingListPopup");
                return;
            }

            // 엔터키인 경우
            if (Key.Return == key.Key) { return; }

            TextBox textbox = key.Source as TextBox;
            if (null == textbox) { return; }

            // 검색 쿼리를 변경 합니다.
            SearchKeyword = textbox.Text.Trim();

            // 검색 키워드가 변경됐을 때 타이머 설정
            StartSearchDelayTimer();
        }

        /// <summary>
        /// While the keypad is showing, the box stays in edit mode even without focus.
        /// </summary>
        void OnLostFocusSearchTextBox(object param = null)
        {
            if (IsShowingKeypad) { return; }

            // 키워드 표시모드로 변경 합니다.
            TogglePatientSearchMode(true);
        }

        /// <summary>
        /// Takes the patient from the DataContext of the clicked element. Clicks on anything not
        /// bound to a PatientInfoModel are ignored.
        /// </summary>
        void OnSelectPatientInListByMouse(object param = null)
        {
            if (null == param) { return; }

            MouseButtonEventArgs mouseButtonEvent = param as MouseButtonEventArgs;
            if (null == mouseButtonEvent) { return; }

            FrameworkElement sourceElement = mouseButtonEvent.Source as FrameworkElement;
            if (null == sourceElement) { return; }

            PatientInfoModel patientInfo = sourceElement.DataContext as PatientInfoModel;
            if (null == patientInfo) { return; }

            SetupCurPatientInfoByID(patientInfo.ID);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Always starts by clearing the list, which also clears CurPatientInfo and both display
        /// strings. The timer path passes false, so a silent miss during typing just leaves the
        /// list empty. The Return paths pass true, so a miss resets the search and logs an error.
        /// </summary>
        void SearchPatientByKeyword(bool isShowAlertIfEmpty = false)
        {
            // 검색된 환자 리스트를 초기화 합니다.
            ResetNowSearchingPatientList();

            if (string.IsNullOrEmpty(SearchKeyword))
            {
                // 검색 키워드가 없을 때
                return;
            }

            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "환자 검색을 시작합니다. 키워드 : {0}", SearchKeyword);

            // 원격 서버 or OneClick DB 에서 검색된 환자 리스트를 얻어옵니다.
            List<PatientInfoModel> foundPatientList = _engine.OneClickDataManager.GetPatientListBySearchKeyword(SearchKeyword);

            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "환자 검색을 종료합니다. [검색한 환자 수 : {0}명]", foundPatientList == null ? 0 : foundPatientList.Count);

            if (null == foundPatientList || foundPatientList.Count < 1)
            {
                // 검색된 결과가 없을 때
                if (isShowAlertIfEmpty)
                {
                    // 환자 검색 모드를 종료 합니다.
                    ResetPatientSelection();

                    Logger._OutputErrorMsg("환자를 찾을 수 없습니다.");
                }
                return;
            }

            // 검색된 리스트로 검색된 환자 리스트를 생성 합니다.
            NowSearchingPatientList = new ObservableCollection<PatientInfoModel>(foundPatientList.OrderBy(data => data.Name).ThenBy(data => data.ID));
            OnPropertyChanged("NowSearchingPatientList");
            
            // 리스트의 첫번째 아이템을 선택된 환자로 설정 합니다.
            _selectedNowSearchingPatientInfo = NowSearchingPatientList.FirstOrDefault();
            OnPropertyChanged("SelectedNowSearchingPatient");

            // A single hit is selected at once, even from the timer path, without opening the
            // popup.
            if (1 == NowSearchingPatientList.Count && null != _selectedNowSearchingPatientInfo)
            {
                // 검색된 환자가 1명 일 때
                SetupCurPatientInfoByID(_selectedNowSearchingPatientInfo.ID);
                return;
            }

            // 검색된 환자 리스트 팝업을 오픈 합니다.
            IsOpenSearchingListPopup = true;
            OnPropertyChanged("IsOpenSearchingListPopup");
        }

        /// <summary>
        /// Clears the keyword and the results, switches to edit mode, and tells observers that
        /// nothing is selected.
        /// </summary>
        void ResetPatientSelection()
        {
            SearchKeyword = string.Empty;
            OnPropertyChanged("SearchKeyword");

            // 검색된 환자 리스트를 초기화 합니다.
            ResetNowSearchingPatientList();

            // 환자 검색모드로 변경 합니다.
            TogglePatientSearchMode(false);

            // 환자 검색을 초기화 했다고 이벤트를 Broadcast 합니다.
            _engine.NotifyManager.Notify(this, new NotifyMsg(OneClickMiniMessage.NOTIFY_MESSAGE.ChangePatientSearchSelection, null, null));
        }

        /// <summary>
        /// The delay grows for short keywords. Integers of 1–2 characters wait 400 ms, 3–5 wait 300
        /// ms, and longer ones 50 ms. Other text of 1 character waits 500 ms, 2–3 wait 400 ms, and
        /// longer text 50 ms. "-12" parses, so length 3 gives 300 ms. "12345678901" overflows int,
        /// so it counts as text and gets 50 ms. An empty keyword gets 50 ms, and the search then
        /// just clears the list.
        /// </summary>
        void StartSearchDelayTimer()
        {
            if (null != _searchDelayTimer)
            {
                // 오래된 타이머는 없애고 새로 시작합니다.
                StopSearchDelayTimer();
            }

            int interval = 50; // 최초 검색시간 지연은 50ms
            int value = 0;

            // 키워드가 숫자일 때
            if (int.TryParse(SearchKeyword, out value))
            {
                if (1 == SearchKeyword.Length || 2 == SearchKeyword.Length)
                {
                    interval = 400;
                }
                else if (3 == SearchKeyword.Length || 4 == SearchKeyword.Length || 5 == SearchKeyword.Length)
                {
                    interval = 300;
                }
            }
            // 키워드가 문자일 때
            else
            {
                if (1 == SearchKeyword.Length)
                {
                    interval = 500;
                }
                else if (2 == SearchKeyword.Length || 3 == SearchKeyword.Length)
                {
                    interval = 400;
                }
            }

            // AutoReset keeps its default. The elapsed handler stops and disposes the timer on the
            // first tick it accepts, so the search runs once per timer.
            _searchDelayTimer = new System.Timers.Timer();
            _searchDelayTimer.Elapsed += SearchDelayTimer_Elapsed;
            _searchDelayTimer.Interval = interval;

            _searchDelayTimer.Start();
        }

        /// <summary>
        /// Unsubscribes before disposing and then nulls the field, so any tick already queued fails
        /// the sender check in SearchDelayTimer_Elapsed.
        /// </summary>
        void StopSearchDelayTimer()
        {
            if (null == _searchDelayTimer)
            {
                return;
            }

            _searchDelayTimer.Stop();
            _searchDelayTimer.Elapsed -= SearchDelayTimer_Elapsed;
            _searchDelayTimer.Dispose();
            _searchDelayTimer = null;
        }

        /// <summary>
        /// Timer ticks arrive on a pool thread. The handler re-posts itself to the dispatcher and
        /// does its work only on the UI thread, where the timer field is read and replaced.
        /// </summary>
        void SearchDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // 검색 쿼리를 수행 합니다.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // 타이머는 UI 스레드에서만 멈추거나 바꿉니다.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    SearchDelayTimer_Elapsed(sender, e);
                }));
            }
            else if (sender == _searchDelayTimer)
            {
                // 이미 멈췄거나 새로 시작한 타이머의 이벤트는 건너뜁니다.
                StopSearchDelayTimer();
                SearchPatientByKeyword();
            }
        }

        /// <summary>
        /// Loads the full record and switches to display mode. It clears the result list, which
        /// also nulls CurPatientInfo, before assigning the new patient; in the reverse order the
        /// reset would wipe the patient just loaded.
        /// </summary>
        void SetupCurPatientInfoByID(string patientID)
        {
            // 환자 상세 정보를 데이터베이스에서 얻어 옵니다. (외부 API or 클릭 DB)
            PatientInfoModel patientInfo = _engine.OneClickDataManager.GetPatientByID(patientID);

            // Together with the toggle below, this raises IsShowDisplayPatientInfo as false and
            // then as true.
            IsShowDisplayPatientInfo = false;
            OnPropertyChanged("IsShowDisplayPatientInfo");

            TogglePatientSearchMode(true);
            ResetNowSearchingPatientList();

            CurPatientInfo = patientInfo;
            OnPropertyChanged("CurPatientInfo");

            // A failed lookup leaves nothing selected, and observers get a null value.
            if (null == CurPatientInfo)
            {
                PatientInfoFirstString = null;
                PatientInfoSecondString = null;

                // 환자 검색을 초기화 했다고 이벤트를 Broadcast 합니다.
                _engine.NotifyManager.Notify(this, new NotifyMsg(OneClickMiniMessage.NOTIFY_MESSAGE.ChangePatientSearchSelection, null, null));
            }
            else
            {
                PatientInfoFirstString = string.Format("{0}({1})", CurPatientInfo.Name, CurPatientInfo.ID);
                PatientInfoSecondString = string.Format("{0}세, {1}", CurPatientInfo.Age, CurPatientInfo.Sex);

                // The keyword becomes the patient's name, which the keypad path restores into the
                // text box when it is shown.
                SearchKeyword = CurPatientInfo.Name;
                OnPropertyChanged("SearchKeyword");

                // 선택한 환자 기록을 갱신 합니다.
                if (null == SearchedPatientList)
                {
                    SearchedPatientList = new ObservableCollection<PatientInfoModel>();
                }

                // History is deduplicated by ID. A known patient becomes the selected history
                // entry, while a new one is appended without being selected here.
                PatientInfoModel searchedInfo = SearchedPatientList.Where(data => data.ID == CurPatientInfo.ID).FirstOrDefault();
                if (null == searchedInfo)
                {
                    // 검색 기록에 추가 시킵니다.
                    SearchedPatientList.Add(CurPatientInfo);
                    OnPropertyChanged("SearchedPatientList");
                }
                else
                {
                    // 검색 기록이 있다면 선택된 항목을 바꾸어 줍니다.
                    SelectedPatientInfo = searchedInfo;
                }

                IsShowSearchedHistoryPopup = false;
                OnPropertyChanged("IsShowSearchedHistoryPopup");

                // 환자 검색이 수행됐다고 이벤트를 Broadcast 합니다.
                _engine.NotifyManager.Notify(this, new NotifyMsg(OneClickMiniMessage.NOTIFY_MESSAGE.ChangePatientSearchSelection, CurPatientInfo.Clone(), null));
            }
            OnPropertyChanged("PatientInfoFirstString");
            OnPropertyChanged("PatientInfoSecondString");
        }

        /// <summary>
        /// Display mode and text-box focus are always set opposite to each other. True shows the
        /// patient summary, and false returns to editing the keyword.
        /// </summary>
        internal void TogglePatientSearchMode(bool isDisplayMode)
        {
            IsShowDisplayPatientInfo = isDisplayMode;
            OnPropertyChanged("IsShowDisplayPatientInfo");

            IsTextBoxFocus = !isDisplayMode;
            OnPropertyChanged("IsTextBoxFocus");
        }

        /// <summary>
        /// Clears the results and closes the popup, and also clears the current patient and both
        /// display strings. Every new search or selection therefore starts from an empty summary.
        /// </summary>
        void ResetNowSearchingPatientList()
        {
            if (null != NowSearchingPatientList)
            {
                NowSearchingPatientList.Clear();
                OnPropertyChanged("NowSearchingPatientList");
            }

            IsOpenSearchingListPopup = false;
            OnPropertyChanged("IsOpenSearchingListPopup");

            IsStaysOpenSearchingListPopup = false;
            OnPropertyChanged("IsStaysOpenSearchingListPopup");

            // 팝업메뉴의 정보도 초기화 합니다.
            CurPatientInfo = null;
            OnPropertyChanged("CurPatientInfo");
            PatientInfoFirstString = string.Empty;
            OnPropertyChanged("PatientInfoFirstString");
            PatientInfoSecondString = string.Empty;
            OnPropertyChanged("PatientInfoSecondString");
        }
        #endregion

        #region Notification (구)OneClickServer Connection.
        /// <summary>
        /// Enables or disables search to match the connection. A disconnect posts a full reset to
        /// the dispatcher.
        /// </summary>
        void OnOneClickServerConnectionChangedEvent(bool isConnected)
        {
            IsEnabledPatientSearch = isConnected;
            OnPropertyChanged("IsEnabledPatientSearch");

            if (false == isConnected)
            {
                // 연결이 끊기면 환자 검색을 초기화 시켜줍니다.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    ResetPatientSelection();
                }));
            }
        }
        #endregion

        #region 키패드 관련
        /// <summary>
        /// Makes sure the box is in edit mode and has keyboard focus before injecting input. Digits
        /// go in as text compositions, so they follow the normal text-input route, and Back runs
        /// the Backspace editing command.
        /// </summary>
        void ProcessSearchKeypad(Key key)
        {
            if (false == IsTextBoxFocus)
            {
                TogglePatientSearchMode(false);
            }

            if (SearchTextBox != Keyboard.FocusedElement)
            {
                Keyboard.Focus(SearchTextBox);
            }

            switch (key)
            {
                case Key.NumPad0: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "0")); break;
                case Key.NumPad1: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "1")); break;
                case Key.NumPad2: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "2")); break;
                case Key.NumPad3: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "3")); break;
                case Key.NumPad4: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "4")); break;
                case Key.NumPad5: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "5")); break;
                case Key.NumPad6: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "6")); break;
                case Key.NumPad7: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "7")); break;
                case Key.NumPad8: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "8")); break;
                case Key.NumPad9: TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, SearchTextBox, "9")); break;
                case Key.Back: EditingCommands.Backspace.Execute(null, SearchTextBox); break;

                case Key.Return:
                    {
                        // The keypad's Return switches to display mode first, then follows the
                        // same exact-match short cut and alerting search as the Return key.
                        TogglePatientSearchMode(true);
                        SearchKeyword = SearchTextBox.Text.Trim();

                        if (null != NowSearchingPatientList && 1 == NowSearchingPatientList.Count)
                        {
                            // 검색된 환자가 1명 일 때
                            PatientInfoModel patientInfo = NowSearchingPatientList.FirstOrDefault();
                            if (patientInfo.Name == SearchKeyword || patientInfo.ID == SearchKeyword)
                            {
                                // 환자 이름이나 ID가 완전 일치하는 경우 검색 종료
                                SetupCurPatientInfoByID(patientInfo.ID);
                                return;
                            }
                        }

                        SearchPatientByKeyword(true);
                    }
                    break;
                default: break;
            }

            // Stores the box contents untrimmed and raises no change for it.
            SearchKeyword = SearchTextBox.Text;
        }
        #endregion
    }
}
