/*
 * Backs a settings window: the OneClick server address, the One2 and external-viewer switches, and
 * per-program link settings for external programs. Two combo lists drive it. One is the catalog of
 * linkable programs from the data manager, minus those already set up. The other is the set of
 * saved program settings: server entries merged with local entries from the engine's SettingInfo.
 * Choosing an item in either list copies that program's fields into the detail controls through
 * RefreshSettingDetailsByThisOtherViewer. Saving or deleting writes global-scope entries to the
 * server first, then updates and saves the local settings file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using OneClickMini.Foundation;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using OneClickMini.UI;

namespace OneClickMini.View
{
    public class SettingWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor. Only InitDataOnView checks it for null; every other method
        /// dereferences it directly, so a non-null engine is a precondition.
        /// </summary>
        private OneClickMiniEngine _engine;

        private bool? _dialogResult;
        /// <summary>
        /// Nullable so the view can tell "not set" from false. The setter raises a notification
        /// only when the value changes, so a second assignment of true raises nothing.
        /// </summary>
        public bool? DialogResult
        {
            get { return this._dialogResult; }
            set
            {
                if(this._dialogResult != value)
                {
                    this._dialogResult = value;
                    base.OnPropertyChanged("DialogResult");
                }
            }
        }

        private string _serverNameOrIP;
        /// <summary>
        /// Unlike DialogResult, this setter raises a notification on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public string ServerNameOrIP
        {
            get { return this._serverNameOrIP; }
            set
            {
                this._serverNameOrIP = value; base.OnPropertyChanged("ServerNameOrIP");
            }
        }

        /// <summary>
        /// Shown by ShowHideMessageForSuccessSaving and hidden again one second later by
        /// HideSaveMessageTimer_Tick.
        /// </summary>
        public bool IsShowMessageForSuccessSaving { get; set; }

        public bool IsUsedOne2 { get; set; }

        public bool IsUsedOtherViewers { get; set; }

        public bool IsExpandedOtherViewerDetailSettings { get; set; }

        /// <summary>
        /// These two flags are written by the SelectedOtherViewerSetting setter, EditOtherViewer
        /// and InitDataOnView. Each writer raises its notification by hand because these are plain
        /// auto-properties.
        /// </summary>
        public bool IsShowEditOtherViewerButton { get; set; }
        public bool IsShowDeleteOtherViewerButton { get; set; }

        /// <summary>
        /// Holds the saved settings: server entries from GetInterlockProgramSettings, overridden or
        /// extended by ID with local SettingInfo entries. Each Value is a Clone of the source
        /// model.
        /// </summary>
        public ObservableCollection<ComboInfoModel> OtherViewerSettingComboList { get; set; }
        private ComboInfoModel _selectedOtherViewer;
        /// <summary>
        /// Assigning here does more than store the item. It decides which button shows: Edit when
        /// an item is chosen and the detail panel is collapsed, Delete when it is chosen and the
        /// panel is expanded. It then reloads the detail controls with isRefreshControlButtons set.
        /// A null item clears the details and shows the catalog combo; a real item hides it.
        /// </summary>
        public ComboInfoModel SelectedOtherViewerSetting 
        {
            get { return this._selectedOtherViewer; }
            set 
            {
                this._selectedOtherViewer = value;
                base.OnPropertyChanged("SelectedOtherViewerSetting");
                this.IsShowEditOtherViewerButton = (this._selectedOtherViewer != null && !this.IsExpandedOtherViewerDetailSettings);
                base.OnPropertyChanged("IsShowEditOtherViewerButton");
                this.IsShowDeleteOtherViewerButton = (this._selectedOtherViewer != null && this.IsExpandedOtherViewerDetailSettings);
                base.OnPropertyChanged("IsShowDeleteOtherViewerButton");
                this.RefreshSettingDetailsByThisOtherViewer(this._selectedOtherViewer?.Value as InterlockingProgramInfoModel, true);
            }
        }

        public bool IsShowSubOtherComboList { get; set; }
        /// <summary>
        /// Catalog of programs that can be linked, rebuilt by RefreshSubOtherViewerComboList.
        /// Programs whose ID already appears in OtherViewerSettingComboList are taken out.
        /// </summary>
        public ObservableCollection<ComboInfoModel> SubOtherViewerComboList { get; set; }

        private ComboInfoModel _selectedSubOtherViewer;
        /// <summary>
        /// A null selection leaves the detail controls as they were. A real one reloads them
        /// without touching the button or combo visibility, because the two-argument default leaves
        /// isRefreshControlButtons false.
        /// </summary>
        public ComboInfoModel SelectedSubOtherViewer
        {
            get { return this._selectedSubOtherViewer; }
            set 
            {
                this._selectedSubOtherViewer = value;
                base.OnPropertyChanged("SelectedSubOtherViewer");
                if(this._selectedSubOtherViewer != null)
                {
                    this.RefreshSettingDetailsByThisOtherViewer(this._selectedSubOtherViewer.Value as InterlockingProgramInfoModel);
                }
            }
        }

        /// <summary>
        /// Plain auto-properties. RefreshSettingDetailsByThisOtherViewer raises their notifications
        /// in one batch after it has set them all.
        /// </summary>
        public ObservableCollection<ComboInfoModel> FirstNameOrderComboList { get; set; }
        public ComboInfoModel SelectedFirstNameOrder { get; set; }
        public bool IsEnabledFirstNameOrder { get; set; }

        public ObservableCollection<ComboInfoModel> SecondNameOrderComboList { get; set; }
        public ComboInfoModel SelectedSecondNameOrder { get; set; }
        public bool IsEnabledSecondNameOrder { get; set; }

        public bool IsEnableInstallPath { get; set; }
        /// <summary>
        /// The three path boxes are read and written through LongText by
        /// RefreshSettingDetailsByThisOtherViewer, OpenFolder and SaveSettings. They are never
        /// assigned in this class.
        /// </summary>
        public TextBoxWithEllipsis InstallPathTextBox { get; set; }

        public bool IsEnableDbFilePath { get; set; }
        public TextBoxWithEllipsis DbFilePathTextBox { get; set; }

        public bool IsEnableRepositoryPath { get; set; }
        public TextBoxWithEllipsis RepositoryPathTextBox { get; set; }

        /// <summary>
        /// Starts at SCOPE.전체PC. Once any details refresh has run, the value comes from the chosen
        /// program, or becomes SCOPE.현재PC when none is chosen.
        /// </summary>
        private InterlockingProgramInfoModel.SCOPE _curViewerSettingScope = InterlockingProgramInfoModel.SCOPE.전체PC;
        /// <summary>
        /// Raises notifications for the two radio-style wrappers too, because their getters are
        /// computed from this value.
        /// </summary>
        public InterlockingProgramInfoModel.SCOPE CurViewerSettingScope
        {
            get { return this._curViewerSettingScope; }
            set
            {
                this._curViewerSettingScope = value;
                base.OnPropertyChanged("CurViewerSettingScope");
                base.OnPropertyChanged("IsGlobalViewerSetting");
                base.OnPropertyChanged("IsLocalViewerSetting");
            }
        }
        /// <summary>
        /// The getter compares against SCOPE.전체PC. The setter ignores the assigned value: any
        /// assignment, true or false, makes SCOPE.전체PC current, and it notifies again even if that
        /// scope was already set.
        /// </summary>
        public bool IsGlobalViewerSetting
        {
            get { return (this.CurViewerSettingScope == InterlockingProgramInfoModel.SCOPE.전체PC); }
            set { this.CurViewerSettingScope = (this.CurViewerSettingScope != InterlockingProgramInfoModel.SCOPE.전체PC) ? InterlockingProgramInfoModel.SCOPE.전체PC : this.CurViewerSettingScope; }
        }
        public bool IsLocalViewerSetting
        {
            get { return (this.CurViewerSettingScope == InterlockingProgramInfoModel.SCOPE.현재PC); }
            set { this.CurViewerSettingScope = (this.CurViewerSettingScope != InterlockingProgramInfoModel.SCOPE.현재PC) ? InterlockingProgramInfoModel.SCOPE.현재PC : this.CurViewerSettingScope; }
        }

        /// <summary>
        /// Raises notifications for all four IsSelected wrappers, since each of them is computed
        /// from this one value.
        /// </summary>
        private InterlockingProgramInfoModel.ZERO_PADDING_MODE _curZeroPaddingMode;
        public InterlockingProgramInfoModel.ZERO_PADDING_MODE CurZeroPaddingMode
        {
            get { return this._curZeroPaddingMode; }
            set
            {
                this._curZeroPaddingMode = value;
                base.OnPropertyChanged("CurZeroPaddingMode");
                base.OnPropertyChanged("IsSelectedNoZeroPadding");
                base.OnPropertyChanged("IsSelectedSevenZeroPadding");
                base.OnPropertyChanged("IsSelectedEightZeroPadding");
                base.OnPropertyChanged("IsSelectedZeroTrim");
            }
        }
        /// <summary>
        /// Same pattern as the scope wrappers: assigning either true or false selects this mode.
        /// The getter is true only when CurZeroPaddingMode equals the mode exactly.
        /// </summary>
        public bool IsSelectedNoZeroPadding
        {
            get { return (this.CurZeroPaddingMode == InterlockingProgramInfoModel.ZERO_PADDING_MODE.채우기_없음); }
            set { this.CurZeroPaddingMode = (this.CurZeroPaddingMode != InterlockingProgramInfoModel.ZERO_PADDING_MODE.채우기_없음) ? InterlockingProgramInfoModel.ZERO_PADDING_MODE.채우기_없음 : this.CurZeroPaddingMode; }
        }
        /// <summary>
        /// The four IsEnabled padding flags are set only by RefreshSettingDetailsByThisOtherViewer,
        /// from bit tests on the chosen program's ZeroPaddingMode.
        /// </summary>
        public bool IsEnabledNoZeroPadding { get; set; }

        public bool IsSelectedSevenZeroPadding
        {
            get { return (this.CurZeroPaddingMode == InterlockingProgramInfoModel.ZERO_PADDING_MODE.일곱자리_채우기); }
            set { this.CurZeroPaddingMode = (this.CurZeroPaddingMode != InterlockingProgramInfoModel.ZERO_PADDING_MODE.일곱자리_채우기) ? InterlockingProgramInfoModel.ZERO_PADDING_MODE.일곱자리_채우기 : this.CurZeroPaddingMode; }
        }
        public bool IsEnabledSevenZeroPadding { get; set; }

        public bool IsSelectedEightZeroPadding
        {
            get { return (this.CurZeroPaddingMode == InterlockingProgramInfoModel.ZERO_PADDING_MODE.여덟자리_채우기); }
            set { this.CurZeroPaddingMode = (this.CurZeroPaddingMode != InterlockingProgramInfoModel.ZERO_PADDING_MODE.여덟자리_채우기) ? InterlockingProgramInfoModel.ZERO_PADDING_MODE.여덟자리_채우기 : this.CurZeroPaddingMode; }
        }
        public bool IsEnabledEightZeroPadding { get; set; }

        public bool IsSelectedZeroTrim
        {
            get { return (this.CurZeroPaddingMode == InterlockingProgramInfoModel.ZERO_PADDING_MODE.영_삭제); }
            set { this.CurZeroPaddingMode = (this.CurZeroPaddingMode != InterlockingProgramInfoModel.ZERO_PADDING_MODE.영_삭제) ? InterlockingProgramInfoModel.ZERO_PADDING_MODE.영_삭제 : this.CurZeroPaddingMode; }
        }
        public bool IsEnabledZeroTrim { get; set; }

        private ICommand _connectCommand;
        public ICommand ConnectCommand
        {
            // Created on first read and cached in the field, so the view always binds to the same
            // instance. The four commands below follow the same pattern.
            get { return this._connectCommand ?? (this._connectCommand = new DelegateCommand(this.CheckupConnection)); }
        }

        private ICommand _createNewOtherViewerCommand;
        public ICommand CreateNewOtherViewerCommand
        {
            get { return this._createNewOtherViewerCommand ?? (this._createNewOtherViewerCommand = new DelegateCommand(this.CreateNewOtherViewer)); }
        }

        private ICommand _editOtherViewerCommand;
        public ICommand EditOtherViewerCommand
        {
            get { return this._editOtherViewerCommand ?? (this._editOtherViewerCommand = new DelegateCommand(this.EditOtherViewer)); }
        }

        private ICommand _deleteOtherViewerCommand;
        public ICommand DeleteOtherViewerCommand
        {
            get { return this._deleteOtherViewerCommand ?? (this._deleteOtherViewerCommand = new DelegateCommand(this.DeleteOtherViewer)); }
        }

        private ICommand _openFolderCommand;
        public ICommand OpenFolderCommand
        {
            get { return this._openFolderCommand ?? (this._openFolderCommand = new DelegateCommand(this.OpenFolder)); }
        }

        private ICommand _saveSettingsCommand;
        public ICommand SaveSettingsCommand
        {
            get { return this._saveSettingsCommand ?? (this._saveSettingsCommand = new DelegateCommand(this.SaveSettings)); }
        }

        public ICommand CloseCommand
        {
            // Unlike the cached commands above, this builds a new DelegateCommand on every read.
            get { return new DelegateCommand(this.Close); }
        }

        /// <summary>
        /// Only the name-order lists are built here, and they need no engine. All data from the
        /// engine is loaded later, in Load.
        /// </summary>
        public SettingWindowViewModel(OneClickMiniEngine engine)
            :base()
        {
            this._engine = engine;

            this.InitializeNameOrderComboList();
        }

        /// <summary>
        /// Registers with the notify manager before loading data. Returns true even when
        /// InitDataOnView only logs that settings are missing.
        /// </summary>
        public override bool Load()
        {
            this._engine.NotifyManager.RegObserver(this);

            this.InitDataOnView();

            return true;
        }

        /// <summary>
        /// Undoes the registration made in Load. Each Load should be paired with an Unload.
        /// </summary>
        public override void Unload()
        {
            this._engine.NotifyManager.UnregObserver(this);
        }

        /// <summary>
        /// Builds two lists with the same eight entries. Each list gets its own ComboInfoModel
        /// instances, so the two combos never share item objects. Values are NAME_ORDER_MODE
        /// members, which RefreshSettingDetailsByThisOtherViewer and SaveSettings cast back from
        /// Value.
        /// </summary>
        private void InitializeNameOrderComboList()
        {
            this.FirstNameOrderComboList = new ObservableCollection<ComboInfoModel>();
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = string.Empty, Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.없음 });
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "성별", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.성별 });
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "이름", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.이름 });
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "성씨", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.성씨 });
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "성씨+이름", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.성씨_이름 });
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = ".", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.마침표 });
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "차트번호", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.차트번호 });
            this.FirstNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "공백", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.공백 });
            // Defaults to the first entry, NAME_ORDER_MODE.없음, which has an empty display text.
            // This holds only until details are loaded, which may set the selection to null.
            this.SelectedFirstNameOrder = this.FirstNameOrderComboList.FirstOrDefault();

            this.SecondNameOrderComboList = new ObservableCollection<ComboInfoModel>();
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = string.Empty, Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.없음 });
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "성별", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.성별 });
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "이름", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.이름 });
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "성씨", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.성씨 });
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "성씨+이름", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.성씨_이름 });
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = ".", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.마침표 });
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "차트번호", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.차트번호 });
            this.SecondNameOrderComboList.Add(new ComboInfoModel() { DisplayValue = "공백", Value = InterlockingProgramInfoModel.NAME_ORDER_MODE.공백 });
            this.SelectedSecondNameOrder = this.SecondNameOrderComboList.FirstOrDefault();
        }

        /// <summary>
        /// Copies the top-level settings from SettingInfo into the view and rebuilds both combo
        /// lists. DeleteOtherViewer calls it again to re-read the whole view after a change.
        /// </summary>
        private void InitDataOnView()
        {
            // With no initialized engine or no SettingInfo, nothing is loaded; the method logs and
            // leaves every property as it was.
            if(this._engine == null || !this._engine.IsInit || this._engine.SettingInfo == null)
            {
                Logger._OutputErrorMsg("설정 정보가 없습니다.");
                return;
            }

            this.ServerNameOrIP = this._engine.SettingInfo.OneClickServerIP; base.OnPropertyChanged("ServerNameOrIP");

            this.IsUsedOne2 = this._engine.SettingInfo.IsUsedOne2; base.OnPropertyChanged("IsUsedOne2");
            this.IsUsedOtherViewers = this._engine.SettingInfo.IsUsedOtherViewer; base.OnPropertyChanged("IsUsedOtherViewers");
            // Starts in the collapsed state with both the Edit and Delete buttons hidden. The
            // SelectedOtherViewerSetting assignment inside RefreshInterlockProgramSettingComboList
            // then sets those buttons again.
            this.IsShowEditOtherViewerButton = false; base.OnPropertyChanged("IsShowEditOtherViewerButton");
            this.IsShowDeleteOtherViewerButton = false; base.OnPropertyChanged("IsShowDeleteOtherViewerButton");
            this.IsExpandedOtherViewerDetailSettings = false; base.OnPropertyChanged("IsExpandedOtherViewerDetailSettings");

            // The first call fills the catalog that ResetEnableProperty searches while the
            // settings list is built on the next line.
            this.RefreshSubOtherViewerComboList();
            this.RefreshInterlockProgramSettingComboList();
            // 새로 읽은 설정 목록으로 이미 등록한 프로그램을 다시 걸러냄
            this.RefreshSubOtherViewerComboList();
        }

        /// <summary>
        /// Rebuilds the catalog from GetInterlockProgramList, then removes programs already present
        /// in OtherViewerSettingComboList by matching ID.
        /// </summary>
        private void RefreshSubOtherViewerComboList()
        {
            if(this.SubOtherViewerComboList == null)
            {
                this.SubOtherViewerComboList = new ObservableCollection<ComboInfoModel>();
            }
            // The same collection instance is cleared and refilled rather than replaced, so
            // existing bindings keep working.
            this.SubOtherViewerComboList.Clear();

            var interlockProgramList = this._engine.OneClickDataManager.GetInterlockProgramList();
            // An empty or null list is logged but is not fatal. The method goes on, so the catalog
            // ends up empty and its selection becomes null.
            if(interlockProgramList == null || interlockProgramList.Count < 1)
            {
                Logger._OutputErrorMsg("OneClick 연동 가능한 외부 프로그램 목록 정보가 없습니다.");
            }
            if(interlockProgramList != null)
            {
                foreach(InterlockingProgramInfoModel program in interlockProgramList)
                {
                    // Each entry holds a Clone, so later edits to it, such as the scope change in
                    // CreateNewOtherViewer, go to that copy rather than to the object returned by
                    // the data manager.
                    this.SubOtherViewerComboList.Add(new ComboInfoModel()
                    {
                        DisplayValue = program.Name,
                        Value = program.Clone(),
                    });
                }
            }

            // Remove
            if(this.OtherViewerSettingComboList != null && 0 < this.OtherViewerSettingComboList.Count)
            {
                // Example: the catalog holds IDs 1, 2 and 3, and the settings list holds 2. After
                // this loop the catalog is 1 and 3. At most one catalog entry is removed per
                // setting, the first one with that ID.
                foreach(ComboInfoModel combo in this.OtherViewerSettingComboList)
                {
                    var registeredProgram = combo.Value as InterlockingProgramInfoModel;
                    if(registeredProgram != null)
                    {
                        var removedCombo = this.SubOtherViewerComboList.Where(data => (data.Value as InterlockingProgramInfoModel).ID == registeredProgram.ID).FirstOrDefault();
                        if(removedCombo != null)
                        {
                            this.SubOtherViewerComboList.Remove(removedCombo);
                        }
                    }
                }
            }

            this.OnPropertyChanged("SubOtherViewerComboList");
            // Writes the backing field directly so the SelectedSubOtherViewer setter's details
            // refresh does not run. That refresh then happens only under the condition below.
            this._selectedSubOtherViewer = this.SubOtherViewerComboList.FirstOrDefault();
            this.OnPropertyChanged("SelectedSubOtherViewer");

            // The catalog selection fills the detail controls only when no saved setting is
            // chosen, so it never overwrites details for a chosen setting.
            if(this.SelectedOtherViewerSetting == null && this.SelectedSubOtherViewer != null)
            {
                this.RefreshSettingDetailsByThisOtherViewer(this.SelectedSubOtherViewer.Value as InterlockingProgramInfoModel);
            }
        }

        /// <summary>
        /// Builds the saved-settings list in two passes: first the server entries, then the local
        /// SettingInfo entries. A local entry replaces a server entry with the same ID, or is
        /// appended if no entry has that ID.
        /// </summary>
        private void RefreshInterlockProgramSettingComboList()
        {
            if(this.OtherViewerSettingComboList == null)
            {
                this.OtherViewerSettingComboList = new ObservableCollection<ComboInfoModel>();
            }
            this.OtherViewerSettingComboList.Clear();

            // Server entries come first. A null or empty result is logged, and only the local
            // entries remain.
            var interlockingProgramList = this._engine.OneClickDataManager.GetInterlockProgramSettings();
            if(interlockingProgramList == null || interlockingProgramList.Count < 1)
            {
                Logger._OutputErrorMsg("OneClick 연동 가능한 외부 프로그램 설정 정보가 없습니다.");
            }
            if(interlockingProgramList != null)
            {
                foreach(var interlockingProgram in interlockingProgramList)
                {
                    this.OtherViewerSettingComboList.Add(new ComboInfoModel()
                    {
                        DisplayValue = interlockingProgram.Name,
                        Value = interlockingProgram.Clone(),
                    });
                }
            }

            if(this._engine.SettingInfo != null && this._engine.SettingInfo.InterlockingProgramInfoList != null)
            {
                foreach(var settingInfo in this._engine.SettingInfo.InterlockingProgramInfoList)
                {
                    // Reset disabled properties
                    this.ResetEnableProperty(settingInfo);

                    // Update
                    var index = 
                        this.OtherViewerSettingComboList.Where(item => item.Value is InterlockingProgramInfoModel).ToList()
                        .FindIndex(item => (item.Value as InterlockingProgramInfoModel).ID == settingInfo.ID);
                    // Example: the server has IDs A and B, and local settings have B and C. B is
                    // replaced in place by its local copy and C is appended, giving A, B (local),
                    // C.
                    if(0 <= index)
                    {
                        this.OtherViewerSettingComboList[index] = new ComboInfoModel() 
                        {
                            DisplayValue = settingInfo.Name,
                            Value = settingInfo.Clone()
                        };
                    }
                    else
                    {
                        this.OtherViewerSettingComboList.Add(new ComboInfoModel()
                        {
                            DisplayValue = settingInfo.Name,
                            Value = settingInfo.Clone()
                        });
                    }
                }
            }

            this.OnPropertyChanged("OtherViewerSettingComboList");
            // Goes through the property setter, so choosing the first item also updates the Edit
            // and Delete buttons and the detail controls. An empty list selects null, which clears
            // the details.
            this.SelectedOtherViewerSetting = this.OtherViewerSettingComboList.FirstOrDefault();
        }

        /// <summary>
        /// Copies the five IsUsed flags from the catalog entry with the same ID onto the given
        /// settings model, changing that model in place. SaveSettings builds new models without
        /// these flags, so this is what gives them back on the next load. With no catalog match,
        /// the model is left unchanged.
        /// </summary>
        private void ResetEnableProperty(InterlockingProgramInfoModel model)
        {
            if (this.SubOtherViewerComboList == null) { return; }

            var programCombo = this.SubOtherViewerComboList.Where(item => item.Value is InterlockingProgramInfoModel).FirstOrDefault(item => (item.Value as InterlockingProgramInfoModel).ID == model.ID);
            if (programCombo != null)
            {
                var programInfo = programCombo.Value as InterlockingProgramInfoModel;
                model.IsUsedDbFilePath = programInfo.IsUsedDbFilePath;
                model.IsUsedFirstNameOrderMode = programInfo.IsUsedFirstNameOrderMode;
                model.IsUsedSecondNameOrderMode = programInfo.IsUsedSecondNameOrderMode;
                model.IsUsedInstallPath = programInfo.IsUsedInstallPath;
                model.IsUsedRepositoryPath = programInfo.IsUsedRepositoryPath;
            }
        }

        /// <summary>
        /// Pushes one program's fields into the detail controls, or resets them all when the
        /// argument is null. When isRefreshControlButtons is true, it also decides whether the
        /// catalog combo is shown. It is called from both selection setters, from
        /// CreateNewOtherViewer and from RefreshSubOtherViewerComboList.
        /// </summary>
        private void RefreshSettingDetailsByThisOtherViewer(InterlockingProgramInfoModel interlockingProgramInfo, bool isRefreshControlButtons = false)
        {
            // Null means no program is chosen. Every field is disabled and emptied, and the scope
            // falls back to SCOPE.현재PC.
            if(interlockingProgramInfo == null)
            {
                this.IsEnableInstallPath = false; this.InstallPathTextBox.LongText = string.Empty;
                this.IsEnableDbFilePath = false; this.DbFilePathTextBox.LongText = string.Empty;
                this.IsEnableRepositoryPath = false; this.RepositoryPathTextBox.LongText = string.Empty;
                this.CurZeroPaddingMode = InterlockingProgramInfoModel.ZERO_PADDING_MODE.채우기_없음;
                this.IsEnabledNoZeroPadding = false; this.IsEnabledSevenZeroPadding = false;
                this.IsEnabledEightZeroPadding = false; this.IsEnabledZeroTrim = false;
                this.IsEnabledFirstNameOrder = false; this.IsEnabledSecondNameOrder = false;
                this.SelectedFirstNameOrder = null; this.SelectedSecondNameOrder = null;
                this.CurViewerSettingScope = InterlockingProgramInfoModel.SCOPE.현재PC;

                if (isRefreshControlButtons)
                {
                    this.IsShowSubOtherComboList = true;
                    this.OnPropertyChanged("IsShowSubOtherComboList");
                }
            }
            else
            {
                // Each IsUsed flag of the model decides whether the matching path box can be
                // edited. The path text is copied even when the box is disabled.
                this.IsEnableInstallPath = interlockingProgramInfo.IsUsedInstallPath; this.InstallPathTextBox.LongText = interlockingProgramInfo.InstallPath;
                this.IsEnableDbFilePath = interlockingProgramInfo.IsUsedDbFilePath; this.DbFilePathTextBox.LongText = interlockingProgramInfo.DbFilePath;
                this.IsEnableRepositoryPath = interlockingProgramInfo.IsUsedRepositoryPath; this.RepositoryPathTextBox.LongText = interlockingProgramInfo.RepositoryPath;
                // The whole ZeroPaddingMode value, with every bit it holds, becomes the current
                // mode. The same value also decides which padding options are enabled below.
                this.CurZeroPaddingMode = interlockingProgramInfo.ZeroPaddingMode;
                // Each option is enabled when all of its bits are set in the program's
                // ZeroPaddingMode. Example: a value that combines the 일곱자리_채우기 and 영_삭제 flags
                // enables exactly those two options.
                this.IsEnabledNoZeroPadding = ((interlockingProgramInfo.ZeroPaddingMode & InterlockingProgramInfoModel.ZERO_PADDING_MODE.채우기_없음) == InterlockingProgramInfoModel.ZERO_PADDING_MODE.채우기_없음);
                this.IsEnabledSevenZeroPadding = ((interlockingProgramInfo.ZeroPaddingMode & InterlockingProgramInfoModel.ZERO_PADDING_MODE.일곱자리_채우기) == InterlockingProgramInfoModel.ZERO_PADDING_MODE.일곱자리_채우기);
                this.IsEnabledEightZeroPadding = ((interlockingProgramInfo.ZeroPaddingMode & InterlockingProgramInfoModel.ZERO_PADDING_MODE.여덟자리_채우기) == InterlockingProgramInfoModel.ZERO_PADDING_MODE.여덟자리_채우기);
                this.IsEnabledZeroTrim = ((interlockingProgramInfo.ZeroPaddingMode & InterlockingProgramInfoModel.ZERO_PADDING_MODE.영_삭제) == InterlockingProgramInfoModel.ZERO_PADDING_MODE.영_삭제);
                this.IsEnabledFirstNameOrder = interlockingProgramInfo.IsUsedFirstNameOrderMode;
                this.CurViewerSettingScope = interlockingProgramInfo.Scope;
                if(!this.IsEnabledFirstNameOrder)
                {
                    this.SelectedFirstNameOrder = null;
                }
                else
                {
                    // Finds the combo entry whose NAME_ORDER_MODE equals the model's mode. If none
                    // matches, FirstOrDefault leaves the selection null.
                    this.SelectedFirstNameOrder = this.FirstNameOrderComboList.Where(data => (InterlockingProgramInfoModel.NAME_ORDER_MODE)data.Value == interlockingProgramInfo.FirstNameOrderMode).FirstOrDefault();
                }
                this.IsEnabledSecondNameOrder = interlockingProgramInfo.IsUsedSecondNameOrderMode;
                if(!this.IsEnabledSecondNameOrder)
                {
                    this.SelectedSecondNameOrder = null;
                }
                else
                {
                    this.SelectedSecondNameOrder = this.SecondNameOrderComboList.Where(data => (InterlockingProgramInfoModel.NAME_ORDER_MODE)data.Value == interlockingProgramInfo.SecondNameOrderMode).FirstOrDefault();
                }

                // When a real program is chosen from the saved list, the catalog combo is hidden;
                // the null branch shows it again.
                if (isRefreshControlButtons)
                {
                    this.IsShowSubOtherComboList = false;
                    this.OnPropertyChanged("IsShowSubOtherComboList");
                }
            }

            // The auto-properties set above raise no notifications of their own, so they are all
            // announced here in one batch. CurZeroPaddingMode and CurViewerSettingScope have
            // already notified through their own setters.
            base.OnPropertyChanged("IsEnableInstallPath");
            base.OnPropertyChanged("IsEnableDbFilePath");
            base.OnPropertyChanged("IsEnableRepositoryPath");
            base.OnPropertyChanged("IsEnabledNoZeroPadding");
            base.OnPropertyChanged("IsEnabledSevenZeroPadding");
            base.OnPropertyChanged("IsEnabledEightZeroPadding");
            base.OnPropertyChanged("IsEnabledZeroTrim");
            base.OnPropertyChanged("IsEnabledFirstNameOrder");
            base.OnPropertyChanged("IsEnabledSecondNameOrder");
            base.OnPropertyChanged("SelectedFirstNameOrder");
            base.OnPropertyChanged("SelectedSecondNameOrder");
            base.OnPropertyChanged("IsGlobalViewerSetting");
            base.OnPropertyChanged("IsLocalViewerSetting");
        }

        /// <summary>
        /// Ends the dialog the same way SaveSettings does, by setting DialogResult to true, but
        /// without saving anything.
        /// </summary>
        private void Close(object param = null)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// The command parameter is a button name string that picks which path to browse for. A
        /// null or empty parameter does nothing. An unknown name is logged.
        /// </summary>
        private void OpenFolder(object param)
        {
            string folderType = param as string;
            if(String.IsNullOrEmpty(folderType)) { return; }

            if (folderType == "InstallPathButton")
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = "프로그램 실행할 파일의 경로를 설정하세요.";
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = "실행 파일(*.exe)|*.exe|모든 파일(*.*)|*.*";
                // The dialog opens at the current file only if that file exists, so a bad typed
                // path is simply ignored.
                if (File.Exists(this.InstallPathTextBox.LongText))
                {
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(this.InstallPathTextBox.LongText);
                    openFileDialog.FileName = this.InstallPathTextBox.LongText;
                }
                // Cancelling leaves the current text untouched; only an OK result replaces it.
                if (System.Windows.Forms.DialogResult.OK != openFileDialog.ShowDialog())
                {
                    return;
                }
                this.InstallPathTextBox.LongText = openFileDialog.FileName;
            }
            else if (folderType == "DbFilePathButton")
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = "DB 공유 파일의 경로를 설정하세요.";
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = "모든 파일(*.*)|*.*";
                if (File.Exists(this.DbFilePathTextBox.LongText))
                {
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(this.DbFilePathTextBox.LongText);
                    openFileDialog.FileName = this.DbFilePathTextBox.LongText;
                }
                if (System.Windows.Forms.DialogResult.OK != openFileDialog.ShowDialog())
                {
                    return;
                }
                this.DbFilePathTextBox.LongText = openFileDialog.FileName;
            }
            else if (folderType == "RepositoryPathButton")
            {
                // The repository path is a folder, so a folder browser is used instead of a file
                // dialog. It starts at the current path only when that folder exists.
                System.Windows.Forms.FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDlg.Description = "영상 파일 저장소의 폴더를 선택하세요.";
                folderBrowserDlg.ShowNewFolderButton = true;
                if (Directory.Exists(this.RepositoryPathTextBox.LongText))
                {
                    folderBrowserDlg.SelectedPath = this.RepositoryPathTextBox.LongText;
                }
                if (System.Windows.Forms.DialogResult.OK != folderBrowserDlg.ShowDialog())
                {
                    return;
                }
                this.RepositoryPathTextBox.LongText = folderBrowserDlg.SelectedPath;
            }
            else
            {
                Logger._OutputErrorMsg("지원하지 않는 버튼입니다.");
            }
        }

        /// <summary>
        /// Tests the address currently typed in the box, not the saved one, and reports the result
        /// in a message box owned by the view's window.
        /// </summary>
        private void CheckupConnection(object param = null)
        {
            if (!this._engine.OneClickDataManager.IsConnectable2OneClickServer(this.ServerNameOrIP))
            {
                OneClickMiniMessageBox.ShowOK(this.OwnerView as Window, "OneClick 서버에 연결할 수 없습니다.", "연결 확인", "확인", MessageBoxImage.Error);
                return;
            }
            OneClickMiniMessageBox.ShowOK(this.OwnerView as Window, "OneClick 서버에 연결 가능합니다.", "연결 확인", "확인", MessageBoxImage.Information);
        }

        /// <summary>
        /// Starts a new link setting. Clearing the saved-settings selection through its setter
        /// resets the details and shows the catalog combo. Then, if a catalog program is chosen,
        /// its details are loaded and the detail panel is expanded.
        /// </summary>
        private void CreateNewOtherViewer(object param = null)
        {
            this.SelectedOtherViewerSetting = null;
            if (this.SelectedSubOtherViewer != null)
            {
                var newInterlockingProgramInfo = this.SelectedSubOtherViewer.Value as InterlockingProgramInfoModel;
                // Changes the Scope on the cloned model stored in the catalog combo item, so a new
                // setting starts as SCOPE.현재PC.
                newInterlockingProgramInfo.Scope = InterlockingProgramInfoModel.SCOPE.현재PC;
                this.RefreshSettingDetailsByThisOtherViewer(newInterlockingProgramInfo);
            }
            this.IsExpandedOtherViewerDetailSettings = true;
            this.OnPropertyChanged("IsExpandedOtherViewerDetailSettings");
        }

        /// <summary>
        /// Only acts when external viewers are on and a saved setting is chosen. It expands the
        /// panel and swaps the Edit button for Delete, without reloading any details.
        /// </summary>
        private void EditOtherViewer(object param = null)
        {
            if(!this.IsUsedOtherViewers || this.SelectedOtherViewerSetting == null || !(this.SelectedOtherViewerSetting.Value is InterlockingProgramInfoModel)) { return; }

            this.IsExpandedOtherViewerDetailSettings = true;
            this.OnPropertyChanged("IsExpandedOtherViewerDetailSettings");

            this.IsShowEditOtherViewerButton = false;
            this.OnPropertyChanged("IsShowEditOtherViewerButton");
            this.IsShowDeleteOtherViewerButton = true;
            this.OnPropertyChanged("IsShowDeleteOtherViewerButton");
        }

        /// <summary>
        /// Deletes the chosen saved setting after the user confirms. A global entry is removed from
        /// the server first, and a server failure stops the method before local settings are
        /// touched. The local entry with the same ID is then removed, the file is saved, and the
        /// whole view is reloaded.
        /// </summary>
        private void DeleteOtherViewer(object param = null)
        {
            if(!this.IsUsedOtherViewers || this.SelectedOtherViewerSetting == null || !(this.SelectedOtherViewerSetting.Value is InterlockingProgramInfoModel)) { return; }
            var selectedProgram = this.SelectedOtherViewerSetting.Value as InterlockingProgramInfoModel;
            if(selectedProgram == null) { return; }

            // 알림창
            if(MessageBoxResult.Yes != OneClickMiniMessageBox.ShowYesNo(this.OwnerView as Window, string.Format("현재 [{0}] 연동 설정을 삭제하시겠습니까?", selectedProgram.DisplayName), "외부 프로그램 삭제", "예", "아니오", MessageBoxImage.Question))
            {
                return;
            }

            // 서버에서 
            if (selectedProgram.Scope == InterlockingProgramInfoModel.SCOPE.전체PC)
            {
                if(!this._engine.OneClickDataManager.DeleteInterlockProgramSetting(selectedProgram))
                {
                    Logger._OutputErrorMsg("현재 설정 정보를 서버에서 삭제하지 못하였습니다.");
                    return;
                }
            }

            // 설정 정보에서 
            var deletedInfo = this._engine.SettingInfo.InterlockingProgramInfoList.FirstOrDefault(pg => pg.ID == selectedProgram.ID);
            // A server-only entry may have no local copy; in that case nothing is removed, but the
            // settings are still saved and the view is reloaded.
            if(deletedInfo != null)
            {
                this._engine.SettingInfo.InterlockingProgramInfoList.Remove(deletedInfo);
            }
            // If saving the file fails, the method returns without reloading, so the view still
            // shows the deleted item.
            if(!this._engine.SaveSettings())
            {
                Logger._OutputErrorMsg("변경한 설정 정보를 파일에 저장하지 못하였습니다.");
                return;
            }

            // 뷰 리프레쉬
            this.InitDataOnView();
        }

        /// <summary>
        /// Writes the top-level fields into SettingInfo, and possibly one program setting built
        /// from the detail controls. It then saves the file, checks the server connection again and
        /// ends the dialog. Any failure shows an error and returns, leaving the dialog open.
        /// </summary>
        private void SaveSettings(object param = null)
        {
            this._engine.SettingInfo.OneClickServerIP = this.ServerNameOrIP;
            this._engine.SettingInfo.IsUsedOne2 = this.IsUsedOne2;
            this._engine.SettingInfo.IsUsedOtherViewer = this.IsUsedOtherViewers;
            if (this.IsUsedOtherViewers)
            {
                // A program setting is written when a saved setting is chosen, or when the panel
                // is expanded for a new one. Otherwise only the top-level fields are saved.
                if (this.SelectedOtherViewerSetting != null || this.IsExpandedOtherViewerDetailSettings)
                {
                    // A new model is built from the controls and replaces any stored one with the
                    // same ID. The IsUsed flags are not set here; ResetEnableProperty copies them
                    // back from the catalog on the next load.
                    var newInterlockingProgramInfo = new InterlockingProgramInfoModel()
                    {
                        Scope = this.CurViewerSettingScope,
                        InstallPath = this.InstallPathTextBox.LongText,
                        DbFilePath = this.DbFilePathTextBox.LongText,
                        RepositoryPath = this.RepositoryPathTextBox.LongText,
                        ZeroPaddingMode = this.CurZeroPaddingMode
                    };
                    if (this.SelectedFirstNameOrder != null)
                    {
                        newInterlockingProgramInfo.FirstNameOrderMode = (InterlockingProgramInfoModel.NAME_ORDER_MODE)this.SelectedFirstNameOrder.Value;
                    }
                    if (this.SelectedSecondNameOrder != null)
                    {
                        newInterlockingProgramInfo.SecondNameOrderMode = (InterlockingProgramInfoModel.NAME_ORDER_MODE)this.SelectedSecondNameOrder.Value;
                    }

                    // The ID and Name come from the chosen saved setting, or, for a new entry,
                    // from the chosen catalog program. If neither is chosen, they keep the model's
                    // defaults.
                    if (this.SelectedOtherViewerSetting == null)
                    {
                        if (this.SelectedSubOtherViewer != null)
                        {
                            newInterlockingProgramInfo.ID = (this.SelectedSubOtherViewer.Value as InterlockingProgramInfoModel).ID;
                            newInterlockingProgramInfo.Name = (this.SelectedSubOtherViewer.Value as InterlockingProgramInfoModel).Name;
                        }
                    }
                    else
                    {
                        newInterlockingProgramInfo.ID = (this.SelectedOtherViewerSetting.Value as InterlockingProgramInfoModel).ID;
                        newInterlockingProgramInfo.Name = (this.SelectedOtherViewerSetting.Value as InterlockingProgramInfoModel).Name;
                    }

                    // A global entry must reach the server first. If that fails, the local list
                    // and the file stay unchanged.
                    if (newInterlockingProgramInfo.Scope == InterlockingProgramInfoModel.SCOPE.전체PC)
                    {
                        if (!this._engine.OneClickDataManager.SaveOrUpdateInterlockProgramSetting(newInterlockingProgramInfo))
                        {
                            OneClickMiniMessageBox.ShowOK("현재 설정 정보를 서버에 저장하지 못하였습니다.", "저장 실패", "확인", MessageBoxImage.Error);
                            Logger._OutputErrorMsg("변경한 설정 정보를 서버에 저장하지 못하였습니다.");
                            return;
                        }
                    }

                    // Global entries are also kept in the local list, replaced or appended by ID.
                    // So a server entry and a local entry with the same ID merge back together in
                    // RefreshInterlockProgramSettingComboList.
                    var existedInfoIndex = this._engine.SettingInfo.InterlockingProgramInfoList.FindIndex(pg => pg.ID == newInterlockingProgramInfo.ID);
                    if (0 <= existedInfoIndex)
                    {
                        this._engine.SettingInfo.InterlockingProgramInfoList[existedInfoIndex] = newInterlockingProgramInfo;
                    }
                    else
                    {
                        this._engine.SettingInfo.InterlockingProgramInfoList.Add(newInterlockingProgramInfo);
                    }
                }
            }
            // The in-memory SettingInfo has already been changed at this point, even if writing it
            // to the file fails.
            if(!this._engine.SaveSettings())
            {
                OneClickMiniMessageBox.ShowOK("현재 설정 정보를 현재 PC에 저장하지 못하였습니다.", "저장 실패", "확인", MessageBoxImage.Error);
                Logger._OutputErrorMsg("변경한 설정 정보를 파일에 저장하지 못하였습니다.");
                return;
            }

            // Called with no argument, after the new address has been written to SettingInfo. The
            // result is stored, and the pub/sub provider is refreshed only when the server can be
            // reached.
            this._engine.OneClickDataManager.IsConnectedServer = this._engine.OneClickDataManager.IsConnectable2OneClickServer();
            if(this._engine.OneClickDataManager.IsConnectedServer)
            {
                this._engine.RefreshOnePubSubProvider();
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Holds at most one pending hide timer at a time. It is cleared to null again once the
        /// message is hidden.
        /// </summary>
        private DispatcherTimer _hideSaveMessageTimer;
        /// <summary>
        /// Shows the success message and starts a new one-second hide timer. Any running timer is
        /// stopped and unhooked first, so repeated calls restart the countdown: calls at 0 s and
        /// 0.6 s hide the message at 1.6 s.
        /// </summary>
        private void ShowHideMessageForSuccessSaving()
        {
            this.IsShowMessageForSuccessSaving = true;
            this.OnPropertyChanged("IsShowMessageForSuccessSaving");

            // 이전 타이머를 초기화.
            if (null != this._hideSaveMessageTimer)
            {
                this._hideSaveMessageTimer.Stop();
                this._hideSaveMessageTimer.Tick -= this.HideSaveMessageTimer_Tick;
                this._hideSaveMessageTimer = null;
            }

            // 1초간 보여주고 숨겨주는 타이머 등록.
            this._hideSaveMessageTimer = new DispatcherTimer();
            this._hideSaveMessageTimer.Interval = TimeSpan.FromSeconds(1);
            this._hideSaveMessageTimer.Tick += this.HideSaveMessageTimer_Tick;
            this._hideSaveMessageTimer.Start();
        }

        /// <summary>
        /// Runs once: it hides the message, then stops and unhooks the timer so it does not fire
        /// again.
        /// </summary>
        private void HideSaveMessageTimer_Tick(object sender, EventArgs e)
        {
            this.IsShowMessageForSuccessSaving = false;
            this.OnPropertyChanged("IsShowMessageForSuccessSaving");

            // 타이머 초기화.
            if (null != this._hideSaveMessageTimer)
            {
                this._hideSaveMessageTimer.Stop();
                this._hideSaveMessageTimer.Tick -= this.HideSaveMessageTimer_Tick;
                this._hideSaveMessageTimer = null;
            }
        }
    }
}
