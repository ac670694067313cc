/*
 * Backs the main window: it mirrors the patient selected elsewhere in the application, shows that
 * patient's details and portrait, and launches imaging programs for that patient. Load must run
 * before use. It registers this object with the engine's NotifyManager and subscribes to
 * server-connection and download events. It also merges server-provided program entries into
 * SettingInfo and builds the launch list; Unload undoes the registration and subscriptions.
 * Patient changes arrive through Update as notify messages and are applied on the UI thread, after
 * which the text fields are rebuilt and a portrait download may be queued. Keypad presses and
 * keypad visibility travel the other way, sent out as notify messages.
 */
using OneClickMini.Foundation;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using OneClickMini.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace OneClickMini
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared engine that supplies settings, server data, notifications and program launching;
        /// it is passed in once and never replaced.
        /// </summary>
        private readonly OneClickMiniEngine _engine;

        /// <summary>
        /// Owned by this view model: its completion event is subscribed in Load, and it is shut
        /// down with Term in Unload.
        /// </summary>
        public OneClickFileDownloader FileDownloader { get; private set; } = new OneClickFileDownloader();

        public MainWindowViewModel(OneClickMiniEngine engine)
        {
            _engine = engine;
        }

        public override bool Load()
        {
            // Registering as an observer is what makes Update receive the selection and clear
            // messages; without it the patient fields never change.
            _engine.NotifyManager.RegObserver(this);

            // The handler is attached before the current state is read, so a change raised in
            // between still reaches OnOneClickServerConnectionChangedEvent; the read then seeds
            // the flag the view binds to.
            _engine.OneClickDataManager.OneClickServerConnectionChangedEvent += OnOneClickServerConnectionChangedEvent;
            IsConnectedToServer = _engine.OneClickDataManager.IsConnectedServer;
            OnPropertyChanged(nameof(IsConnectedToServer));

            // 원클릭 서버로부터 연동 프로그램 정보 로드
            LoadServerInterlockingProgram();

            // UI갱신
            InterlockingProgramList = new ObservableCollection<InterlockingProgramInfoModel>(_engine.SettingInfo.InterlockingProgramInfoList);
            // The list is built after the server merge so newly added server programs appear;
            // RefreshLaunchButtons then decides whether the other-viewer buttons show at all.
            RefreshLaunchButtons();

            // 파일 다운로드 완료 이벤트 등록
            FileDownloader.OneClickFileDownloadCompletedEvent += FileDownloader_OneClickFileDownloadCompletedEvent;

            return true;
        }

        public override void Unload()
        {
            // Reverses Load. The download handler is detached before Term, so a completion raised
            // during or after shutdown no longer reaches this object.
            FileDownloader.OneClickFileDownloadCompletedEvent -= FileDownloader_OneClickFileDownloadCompletedEvent;
            FileDownloader.Term();

            _engine.OneClickDataManager.OneClickServerConnectionChangedEvent -= OnOneClickServerConnectionChangedEvent;

            _engine.NotifyManager.UnregObserver(this);
        }

        //
        // 원클릭 데이터 (원클릭서버에 붙어있는 상태)
        //
        public bool IsConnectedToServer { get; set; }

        //
        // 화면에 표시하는 속성들...
        //
        public PatientInfoModel CurPatientInfo { get; set; }
        /// <summary>
        /// Text lines shown for the current patient. All of them are rebuilt together by
        /// RefreshPatientInfoString and are null when no patient is selected.
        /// </summary>
        public string PatientInfoFirstString { get; set; }
        public string PatientInfoSecondString { get; set; }
        public string PatientInfoThirdString { get; set; }
        public string PatientFirstVisitString { get; set; }
        public string PatientLastVisitString { get; set; }
        /// <summary>
        /// Unlike the plain auto-properties, this setter raises change notification itself, and
        /// FileDownloader_OneClickFileDownloadCompletedEvent raises it again once a portrait
        /// download completes.
        /// </summary>
        private string _portraitImageFilePath;
        public string PortraitImageFilePath
        {
            get { return _portraitImageFilePath; }
            set
            {
                _portraitImageFilePath = value;
                OnPropertyChanged(nameof(PortraitImageFilePath));
            }
        }

        /// <summary>
        /// Starts empty so bindings have a collection before Load. Load and ShowSettingWindow
        /// replace it with a fresh copy of the settings list rather than editing it in place, and
        /// the setter announces the replacement.
        /// </summary>
        private ObservableCollection<InterlockingProgramInfoModel> _interlockingProgramList = new ObservableCollection<InterlockingProgramInfoModel>();
        public ObservableCollection<InterlockingProgramInfoModel> InterlockingProgramList
        {
            get { return _interlockingProgramList; }
            set
            {
                _interlockingProgramList = value;
                OnPropertyChanged(nameof(InterlockingProgramList));
            }
        }
        /// <summary>
        /// True only while a patient is selected; it is set in Update.
        /// </summary>
        public bool IsEnabledLaunch { get; set; }

        private bool _isShowKeypad;
        public bool IsShowKeypad
        {
            get { return _isShowKeypad; }
            set
            {
                // Besides updating the view, every assignment broadcasts ShowHideKeypad with the
                // new value to the other observers, even when the value did not change.
                _isShowKeypad = value;
                OnPropertyChanged(nameof(IsShowKeypad));
                _engine.NotifyManager.Notify(this, new NotifyMsg(Defines.OneClickMiniMessage.NOTIFY_MESSAGE.ShowHideKeypad, _isShowKeypad, null));
            }
        }

        /// <summary>
        /// Copied from SettingInfo by RefreshLaunchButtons. IsUsedOtherViewers additionally requires
        /// at least one configured program.
        /// </summary>
        public bool IsUsedOne2 { get; set; }
        public bool IsUsedOtherViewers { get; set; }


        //
        // Commadn Binding
        //
        private ICommand _launchOne2ViewerCommand;
        /// <summary>
        /// Each command is created on first access and cached, so the view always gets the same
        /// instance.
        /// </summary>
        public ICommand LaunchOne2Command
        {
            get
            {
                if (_launchOne2ViewerCommand == null)
                    _launchOne2ViewerCommand = new DelegateCommand(LaunchOne2);

                return _launchOne2ViewerCommand;
            }
        }

        private ICommand _launchOtherViewerCommand;
        public ICommand LaunchOtherViewerCommand
        {
            get
            {
                if (_launchOtherViewerCommand == null)
                    _launchOtherViewerCommand = new DelegateCommand(LaunchOtherViewer);

                return _launchOtherViewerCommand;
            }
        }

        private ICommand _registSimplePatientCommand;
        public ICommand RegistSimplePatientCommand
        {
            get
            {
                if (_registSimplePatientCommand == null)
                    _registSimplePatientCommand = new DelegateCommand(ShowSimplePatientRegistrationWindow);

                return _registSimplePatientCommand;
            }
        }

        private ICommand _launchRemoteSupportCommand;
        public ICommand LaunchRemoteSupportCommand
        {
            get
            {
                if (_launchRemoteSupportCommand == null)
                    _launchRemoteSupportCommand = new DelegateCommand(LaunchRemoteSupport);

                return _launchRemoteSupportCommand;
            }
        }

        private ICommand _showSettingWindowCommand;
        public ICommand ShowSettingWindowCommand
        {
            get
            {
                if (_showSettingWindowCommand == null)
                    _showSettingWindowCommand = new DelegateCommand(ShowSettingWindow);

                return _showSettingWindowCommand;
            }
        }

        private ICommand _showAboutWindowCommand;
        public ICommand ShowAboutWindowCommand
        {
            get
            {
                if (_showAboutWindowCommand == null)
                    _showAboutWindowCommand = new DelegateCommand(ShowAboutWindow);

                return _showAboutWindowCommand;
            }
        }

        private ICommand _pressKey0Command;
        /// <summary>
        /// All keypad commands, including backspace and search, share PressKeypad. Which key is
        /// sent depends only on the command parameter the view supplies, not on which property was
        /// bound.
        /// </summary>
        public ICommand PressKey0Command
        {
            get
            {
                if (_pressKey0Command == null)
                    _pressKey0Command = new DelegateCommand(PressKeypad);

                return _pressKey0Command;
            }
        }

        private ICommand _pressKey1Command;
        public ICommand PressKey1Command
        {
            get
            {
                if (_pressKey1Command == null)
                    _pressKey1Command = new DelegateCommand(PressKeypad);

                return _pressKey1Command;
            }
        }

        private ICommand _pressKey2Command;
        public ICommand PressKey2Command
        {
            get
            {
                if (_pressKey2Command == null)
                    _pressKey2Command = new DelegateCommand(PressKeypad);

                return _pressKey2Command;
            }
        }

        private ICommand _pressKey3Command;
        public ICommand PressKey3Command
        {
            get
            {
                if (_pressKey3Command == null)
                    _pressKey3Command = new DelegateCommand(PressKeypad);

                return _pressKey3Command;
            }
        }

        private ICommand _pressKey4Command;
        public ICommand PressKey4Command
        {
            get
            {
                if (_pressKey4Command == null)
                    _pressKey4Command = new DelegateCommand(PressKeypad);

                return _pressKey4Command;
            }
        }

        private ICommand _pressKey5Command;
        public ICommand PressKey5Command
        {
            get
            {
                if (_pressKey5Command == null)
                    _pressKey5Command = new DelegateCommand(PressKeypad);

                return _pressKey5Command;
            }
        }

        private ICommand _pressKey6Command;
        public ICommand PressKey6Command
        {
            get
            {
                if (_pressKey6Command == null)
                    _pressKey6Command = new DelegateCommand(PressKeypad);

                return _pressKey6Command;
            }
        }

        private ICommand _pressKey7Command;
        public ICommand PressKey7Command
        {
            get
            {
                if (_pressKey7Command == null)
                    _pressKey7Command = new DelegateCommand(PressKeypad);

                return _pressKey7Command;
            }
        }

        private ICommand _pressKey8Command;
        public ICommand PressKey8Command
        {
            get
            {
                if (_pressKey8Command == null)
                    _pressKey8Command = new DelegateCommand(PressKeypad);

                return _pressKey8Command;
            }
        }

        private ICommand _pressKey9Command;
        public ICommand PressKey9Command
        {
            get
            {
                if (_pressKey9Command == null)
                    _pressKey9Command = new DelegateCommand(PressKeypad);

                return _pressKey9Command;
            }
        }

        private ICommand _pressBackspaceCommand;
        public ICommand PressBackspaceCommand
        {
            get
            {
                if (_pressBackspaceCommand == null)
                    _pressBackspaceCommand = new DelegateCommand(PressKeypad);

                return _pressBackspaceCommand;
            }
        }

        private ICommand _pressSearchCommand;
        public ICommand PressSearchCommand
        {
            get
            {
                if (_pressSearchCommand == null)
                    _pressSearchCommand = new DelegateCommand(PressKeypad);

                return _pressSearchCommand;
            }
        }

        //
        // Notify receiver
        //
        public override void Update(object sender, NotifyMsg msg)
        {
            if (sender == null || msg == null)
                return;

            // The cast assumes msg.Message holds values of this enum; any other message falls
            // through the switch and is ignored.
            switch ((Defines.OneClickMiniMessage.NOTIFY_MESSAGE)msg.Message)
            {
                case Defines.OneClickMiniMessage.NOTIFY_MESSAGE.ClearPatientSearch:
                    // Notifications can arrive on any thread, so the work is queued to the UI
                    // thread at Background priority; Update returns before the fields actually
                    // change.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        CurPatientInfo = null;
                        OnPropertyChanged(nameof(CurPatientInfo));
                        // The text refresh runs before the portrait refresh. It first clears
                        // PortraitImageFilePath and then restores the patient's path if one is
                        // set, which the portrait check relies on.
                        RefreshPatientInfoString();
                        RefreshPatientPortrait();

                        IsEnabledLaunch = false;
                        OnPropertyChanged(nameof(IsEnabledLaunch));
                    }));
                    break;
                case Defines.OneClickMiniMessage.NOTIFY_MESSAGE.ChangePatientSearchSelection:
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // A MainValue that is not a PatientInfoModel becomes null and is treated
                        // like a cleared selection, with launching disabled.
                        CurPatientInfo = msg.MainValue as PatientInfoModel;
                        OnPropertyChanged(nameof(CurPatientInfo));
                        RefreshPatientInfoString();
                        RefreshPatientPortrait();

                        IsEnabledLaunch = CurPatientInfo != null;
                        OnPropertyChanged(nameof(IsEnabledLaunch));

                        // 숫자패드가 활성화되어 있으면 숨김
                        if (IsShowKeypad && CurPatientInfo != null)
                        {
                            // The keypad is hidden only when a real patient was selected. Setting
                            // IsShowKeypad also broadcasts ShowHideKeypad to the other observers.
                            IsShowKeypad = false;
                            OnPropertyChanged(nameof(IsShowKeypad));
                        }
                    }));
                    break;
            }
        }

        //
        // My Methods...
        //   
        private void OnOneClickServerConnectionChangedEvent(bool isConnected)
        {
            // Only a transition from connected to disconnected drops the selected patient;
            // reconnecting leaves the selection as it is.
            if (IsConnectedToServer && !isConnected)
            {
                // 기존에 연결되어 있었지만, 연결이 해제된 상황이면 환자 검색 초기화와 같이 UI 스레드에서 선택 환자를 비움
                Update(this, new NotifyMsg(Defines.OneClickMiniMessage.NOTIFY_MESSAGE.ClearPatientSearch, null, null));
            }

            IsConnectedToServer = isConnected;
            OnPropertyChanged(nameof(IsConnectedToServer));
        }

        private void RefreshPatientInfoString()
        {
            // Cleared up front so a previous patient's portrait never lingers. It is set again
            // below only when the new patient has a non-empty path.
            PortraitImageFilePath = null;
            if (CurPatientInfo == null)
            {
                PatientInfoFirstString = null;
                PatientInfoSecondString = null;
                PatientInfoThirdString = null;
                PatientFirstVisitString = null;
                PatientLastVisitString = null;
            }
            else
            {
                PatientInfoThirdString = null;
                PatientFirstVisitString = null;
                PatientLastVisitString = null;

                // For a patient with Name N and ID 42 this gives "N (42)". The second line shows
                // the birth date followed by the age in the same parenthesised form.
                PatientInfoFirstString = $"{CurPatientInfo.Name} ({CurPatientInfo.ID})";
                PatientInfoSecondString = $"{CurPatientInfo.BirthDateString} ({CurPatientInfo.Age}세)";

                // Staff line: doctor D and hygienist H give "D / H". A hygienist without a doctor
                // gives " / H", and with neither the line stays null.
                if (!string.IsNullOrEmpty(CurPatientInfo.DoctorName))
                    PatientInfoThirdString = CurPatientInfo.DoctorName;
                if (!string.IsNullOrEmpty(CurPatientInfo.HygienistName))
                    PatientInfoThirdString += $" / {CurPatientInfo.HygienistName}";

                // Each visit date is formatted as yyyy.MM.dd after its label, and its string stays
                // null when the date has no value.
                if (CurPatientInfo.FistVisit.HasValue)
                    PatientFirstVisitString = $"최초내원일 : {CurPatientInfo.FistVisit.Value.ToString("yyyy.MM.dd")}";

                if (CurPatientInfo.LastVisit.HasValue)
                    PatientLastVisitString = $"최종내원일 : {CurPatientInfo.LastVisit.Value.ToString("yyyy.MM.dd")}";

                if (!string.IsNullOrEmpty(CurPatientInfo.PortraitImageFilePath))
                    PortraitImageFilePath = CurPatientInfo.PortraitImageFilePath;

                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "=======================================================================================");
                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "현재 선택한 환자는 다음과 같습니다.");
                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "  - 환자명/차트번호 : {0}", PatientInfoFirstString);
                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "  - 생년월일/나이 : {0}", PatientInfoSecondString);
                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "  - 담당의사/위생사 : {0}", PatientInfoThirdString);
                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "  - 최초내원일 : {0}", PatientFirstVisitString);
                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "  - 최종내원일 : {0}", PatientLastVisitString);
                Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "=======================================================================================");
            }

            // Notifications are raised once at the end for both branches, because these
            // auto-properties do not raise them on assignment.
            OnPropertyChanged(nameof(PatientInfoFirstString));
            OnPropertyChanged(nameof(PatientInfoSecondString));
            OnPropertyChanged(nameof(PatientInfoThirdString));
            OnPropertyChanged(nameof(PatientFirstVisitString));
            OnPropertyChanged(nameof(PatientLastVisitString));
            OnPropertyChanged(nameof(PortraitImageFilePath));
        }

        private void RefreshPatientPortrait()
        {
            // Nothing is downloaded when there is no patient, when the patient has no PortraitID,
            // or when a file already exists at PortraitImageFilePath.
            if (CurPatientInfo == null ||
                string.IsNullOrEmpty(CurPatientInfo.PortraitID) ||
                File.Exists(CurPatientInfo.PortraitImageFilePath))
                return;

            // Init is called with the configured server address on every download request. If it
            // fails, the portrait is skipped and the failure is logged.
            if (FileDownloader.Init(_engine.SettingInfo.OneClickServerIP) == false)
            {
                Logger._OutputErrorMsg("환자 {0}({1})의 사진을 다운로드할 수 없습니다.", CurPatientInfo.Name, CurPatientInfo.ID);
                return;
            }

            // The patient is queued first, and the queue thread is started only if it is not
            // already running, so repeated selections share one worker.
            FileDownloader.AddPatient(CurPatientInfo);
            if (FileDownloader.IsStopDownloading)
            {
                FileDownloader.StartImageDownloadQueueThread();
            }
        }

        private void LoadServerInterlockingProgram()
        {
            // A null result leaves SettingInfo unchanged.
            List<InterlockingProgramInfoModel> list = _engine.OneClickDataManager.GetInterlockProgramSettings();
            if (list == null)
                return;

            // 설정에 처음 넣는 것이면 list에는 없는 것이므로 추가...
            foreach (var pg in list)
            {
                // Entries are matched by ID. An ID already in the settings keeps its local entry,
                // and only unseen IDs are added as clones. Example: settings hold IDs 1 and 2 and
                // the server returns 2 and 3, so only a clone of entry 3 is appended.
                if (!_engine.SettingInfo.InterlockingProgramInfoList.Any(pgInner => pgInner.ID == pg.ID))
                {
                    _engine.SettingInfo.InterlockingProgramInfoList.Add(pg.Clone() as InterlockingProgramInfoModel);
                }
            }
        }

        private void RefreshLaunchButtons()
        {
            IsUsedOne2 = _engine.SettingInfo.IsUsedOne2;
            OnPropertyChanged(nameof(IsUsedOne2));

            // The other-viewer buttons need both the setting flag and at least one program; if the
            // flag is set but the list is null or empty, they stay hidden.
            if (_engine.SettingInfo.IsUsedOtherViewer && _engine.SettingInfo.InterlockingProgramInfoList != null && _engine.SettingInfo.InterlockingProgramInfoList.Count > 0)
                IsUsedOtherViewers = true;
            else
                IsUsedOtherViewers = false;
            OnPropertyChanged(nameof(IsUsedOtherViewers));

            // Raised even when the collection instance is unchanged, so the view reads it again.
            OnPropertyChanged(nameof(InterlockingProgramList));
        }

        #region Button Events...
        private void LaunchOne2(object param = null)
        {
            // Without a selected patient this warns the user and stops before any launch is
            // attempted.
            if (CurPatientInfo == null)
            {
                Logger._OutputErrorMsg("현재 선택한 환자 정보가 없습니다. 프로그램을 실행할 수 없습니다.");
                OneClickMiniMessageBox.ShowOK("환자를 선택해 주십시오.", "영상 실행", "확인", MessageBoxImage.Exclamation);
                return;
            }

            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "[One2] 프로그램을 실행합니다.");
            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, " > 환자명 (차트번호): {0}", PatientInfoFirstString);
            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, " > 생년월일 (나이) : {0}", PatientInfoSecondString);
            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, " > 성별 : {0}", CurPatientInfo.Sex);
            // The launcher receives a clone of the selected patient rather than CurPatientInfo
            // itself. A false result is logged and shown to the user.
            if (!_engine.LaunchManager.LaunchOne2(CurPatientInfo.Clone() as PatientInfoModel))
            {
                Logger._OutputErrorMsg("One2 프로그램을 실행할 수 없습니다.");
                OneClickMiniMessageBox.ShowOK("One2 프로그램을 실행할 수 없습니다.", "One2 실행", "확인", MessageBoxImage.Hand);
            }
        }

        private void LaunchOtherViewer(object param = null)
        {
            if (CurPatientInfo == null)
            {
                Logger._OutputErrorMsg("현재 선택한 환자 정보가 없습니다. 프로그램을 실행할 수 없습니다.");
                OneClickMiniMessageBox.ShowOK("환자를 선택해 주십시오.", "영상 실행", "확인", MessageBoxImage.Exclamation);
                return;
            }

            // The command parameter must be the program entry whose button was pressed. Anything
            // else, including null, stops with an error box.
            if (param is InterlockingProgramInfoModel == false)
            {
                Logger._OutputErrorMsg("현재 설정 정보가 없습니다. 프로그램을 실행할 수 없습니다.");
                OneClickMiniMessageBox.ShowOK("외부 프로그램 정보가 없습니다.", "외부 XRAY 실행", "확인", MessageBoxImage.Hand);
                return;
            }
            
            InterlockingProgramInfoModel interlockingInfo = param as InterlockingProgramInfoModel;
            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "[{0}] 프로그램을 실행합니다.", interlockingInfo.DisplayName);
            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, " > 환자명 (차트번호): {0}", PatientInfoFirstString);
            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, " > 생년월일 (나이) : {0}", PatientInfoSecondString);
            Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, " > 성별 : {0}", CurPatientInfo.Sex);
            // The chosen entry is passed as it is, together with a clone of the patient. A false
            // result is logged and shown to the user.
            if (!_engine.LaunchManager.LaunchOtherViewer(CurPatientInfo.Clone() as PatientInfoModel, interlockingInfo))
            {
                Logger._OutputErrorMsg("[{0}] 프로그램을 실행할 수 없습니다.", interlockingInfo.DisplayName);
                OneClickMiniMessageBox.ShowOK(string.Format("[{0}] 프로그램을 실행할 수 없습니다.", interlockingInfo.DisplayName), "외부 XRAY 실행", "확인", MessageBoxImage.Hand);
            }
        }

        private void ShowSimplePatientRegistrationWindow(object param = null)
        {
            var view = new PatientSimpleRegistrationWindowView();
            // The dialog steps shared by the three window methods: the main window owns the dialog
            // and is blurred while ShowDialog blocks, and the blur is removed only after the
            // dialog closes.
            view.Owner = Application.Current.MainWindow;
            view.Owner.Effect = new BlurEffect();
            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            view.ShowDialog();
            view.Owner.Effect = null;
        }

        private void LaunchRemoteSupport(object param = null)
        {
            // Opens a fixed support address through the shell's default handler.
            Process.Start("http://as82.kr/garlevia");
        }

        private void ShowSettingWindow(object param = null)
        {
            var setting = new SettingWindowView();
            setting.Owner = Application.Current.MainWindow;
            setting.Owner.Effect = new BlurEffect();
            setting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            setting.ShowDialog();
            setting.Owner.Effect = null;

            // UI갱신
            InterlockingProgramList = new ObservableCollection<InterlockingProgramInfoModel>(_engine.SettingInfo.InterlockingProgramInfoList);
            // After the settings dialog closes, the program list is rebuilt from SettingInfo and
            // button visibility is recomputed, so the buttons match whatever the settings now
            // hold.
            RefreshLaunchButtons();
        }

        private void ShowAboutWindow(object param = null)
        {
            var about = new AboutWindowView();
            about.Owner = Application.Current.MainWindow;
            about.Owner.Effect = new BlurEffect();
            about.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            about.ShowDialog();
            about.Owner.Effect = null;
        }

        private void PressKeypad(object param)
        {
            if (param == null)
                return;

            try
            {
                // The parameter text is parsed as a WPF Key name; for example "D5" becomes Key.D5
                // and "Back" becomes Key.Back. Text that matches no Key throws, the exception is
                // swallowed, and nothing is sent.
                Key k = (Key)Enum.Parse(typeof(Key), param.ToString());
                _engine.NotifyManager.Notify(this, new NotifyMsg(Defines.OneClickMiniMessage.NOTIFY_MESSAGE.PressSearchKeypad, k, null));
            }
            catch
            {
                // ignore exception...
            }
        }

        private void FileDownloader_OneClickFileDownloadCompletedEvent(PatientInfoModel patientInfo)
        {
            // Ignores completions for any patient other than the one shown now, compared by ID, so
            // a late download for an earlier selection does not refresh the view.
            if (patientInfo == null || CurPatientInfo == null || patientInfo.ID != CurPatientInfo.ID)
                return;

            // Only the notification is raised. The path was already set from the patient, so the
            // view reads the same path again after the download has finished.
            OnPropertyChanged(nameof(PortraitImageFilePath));
        }
        #endregion
    }
}
