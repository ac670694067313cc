/*
 * Backs a window that registers a new patient with a chart number, name, gender and date of birth.
 * Load subscribes the view model to the engine's NotifyManager and proposes a new patient ID, and
 * Unload removes that subscription. Choosing a year or month rebuilds the day list. Save validates
 * the input, asks for confirmation, rejects an ID already in use, stores the record, briefly
 * raises a success flag, notifies observers to select the new patient and sets DialogResult.
 */
using OneClickMini.Defines;
using OneClickMini.Foundation;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace OneClickMini.View
{
    public class PatientSimpleRegistrationWindowViewModel : ViewModelBase
    {
        public enum GENDER
        {
            Unknwon,
            Male,
            Female,
        }

        public PatientSimpleRegistrationWindowViewModel(OneClickMiniEngine engine)
        {
            _engine = engine;

            InitializeComboListForDateOfBirth();
        }

        public override bool Load()
        {
            _engine.NotifyManager.RegObserver(this);

            // Fills the ID field with a value from the data manager. PatientID has no change
            // notification of its own, so it is raised by hand on the next line.
            PatientID = _engine.OneClickDataManager.GetNewPatientID(string.Empty);
            OnPropertyChanged("PatientID");

            return true;
        }

        public override void Unload()
        {
            _engine.NotifyManager.UnregObserver(this);
        }

        private OneClickMiniEngine _engine = null;

        private bool? _dialogResult = null;
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }

        public string PatientID { get; set; }
        public string PatientName { get; set; }

        public ObservableCollection<int> YearComboList { get; set; }
        private int _selectedYear = 0;
        public int SelectedYear
        {
            get { return _selectedYear; }
            set
            {
                _selectedYear = value;
                OnPropertyChanged("SelectedYear");

                // Each change of year or month rebuilds the day list, so the days always match the
                // chosen month.
                RefreshDayComboList();
            }
        }

        public ObservableCollection<int> MonthComboList { get; set; }
        private int _selectedMonth = 0;
        public int SelectedMonth
        {
            get { return _selectedMonth; }
            set
            {
                _selectedMonth = value;
                OnPropertyChanged("SelectedMonth");

                RefreshDayComboList();
            }
        }

        public ObservableCollection<int> DayComboList { get; set; }
        private int _selectedDay = 0;
        public int SelectedDay
        {
            get { return _selectedDay; }
            set
            {
                _selectedDay = value;
                OnPropertyChanged("SelectedDay");
            }
        }
        public int MaximumDay { get; set; }

        private GENDER _gender;
        public GENDER Gender
        {
            get { return _gender; }
            set
            {
                _gender = value;

                OnPropertyChanged("Gender");

                // The three bool properties are derived from Gender, so every change re-notifies
                // all of them. This keeps each radio-style binding in sync.
                OnPropertyChanged("IsUnknown");
                OnPropertyChanged("IsMale");
                OnPropertyChanged("IsFemale");
            }
        }

        public bool IsShowMessageForSuccessSaving { get; set; }

        public bool IsUnknown
        {
            get { return Gender == GENDER.Unknwon; }
            // Setting false leaves Gender unchanged. Unchecking one option while another is
            // checked therefore cannot reset the choice.
            set { Gender = value ? GENDER.Unknwon : Gender; }
        }

        public bool IsMale
        {
            get { return Gender == GENDER.Male; }
            set { Gender = value ? GENDER.Male : Gender; }
        }

        public bool IsFemale
        {
            get { return Gender == GENDER.Female; }
            set { Gender = value ? GENDER.Female : Gender; }
        }

        /// <summary>
        /// Each read of the property returns a new DelegateCommand wrapping the same method.
        /// </summary>
        public ICommand SaveCommand { get { return new DelegateCommand(Save); } }
        public ICommand CloseCommand { get { return new DelegateCommand(Close); } }

        private void InitializeComboListForDateOfBirth()
        {
            this.YearComboList = new ObservableCollection<int>();
            // Years run in descending order from the current year down to 1900 inclusive, so the
            // newest year appears first.
            for (int nYear = DateTime.Now.Year; 1900 <= nYear; nYear--)
            {
                this.YearComboList.Add(nYear);
            }
            OnPropertyChanged("YearComboList");

            this.MonthComboList = new ObservableCollection<int>();
            for (int nMonth = 1; nMonth <= 12; nMonth++)
            {
                this.MonthComboList.Add(nMonth);
            }
            OnPropertyChanged("MonthComboList");
        }

        private void RefreshDayComboList()
        {
            // Nothing happens until both year and month are positive. The 0 defaults mean "not
            // chosen", and DaysInMonth requires valid values.
            if (0 >= this.SelectedYear || 0 >= this.SelectedMonth) return;

            // For example, a leap-year February gives 29 days, so the list holds 1 to 29.
            this.MaximumDay = DateTime.DaysInMonth(this.SelectedYear, this.SelectedMonth);

            this.DayComboList = new ObservableCollection<int>();
            for (int nDay = 1; nDay <= this.MaximumDay; nDay++)
            {
                this.DayComboList.Add(nDay);
            }
            OnPropertyChanged("DayComboList");

            // A day past the new month's end is clamped. For example, day 31 becomes 30 when April
            // is picked.
            if (this.MaximumDay < this.SelectedDay)
            {
                this.SelectedDay = this.MaximumDay;
            }
            // Raised even when no clamping occurred, so the combo box re-reads its selection after
            // DayComboList was replaced.
            OnPropertyChanged("SelectedDay");
        }

        private void Close(object param = null)
        {
            // Close also reports true, the same value Save sets after a successful store.
            DialogResult = true;
        }

        private void Save(object param = null)
        {
            // Validation order matters: ID, then name, then user confirmation, then the duplicate
            // check. Each failure shows a message and returns without saving.
            if (string.IsNullOrEmpty(PatientID))
            {
                Logger._OutputErrorMsg("차트번호를 입력하지 않았습니다.");
                OneClickMiniMessageBox.ShowOK(OwnerView as Window, "차트번호를 입력하세요.", "차트번호", "확인", MessageBoxImage.Exclamation);
                return;
            }

            if (string.IsNullOrEmpty(PatientName))
            {
                Logger._OutputErrorMsg("환자명을 입력하지 않았습니다.");
                OneClickMiniMessageBox.ShowOK(OwnerView as Window, "환자명을 입력하세요.", "환자명", "확인", MessageBoxImage.Exclamation);
                return;
            }

            if (MessageBoxResult.Yes != OneClickMiniMessageBox.ShowYesNo(OwnerView as Window, string.Format("'{0}({1})' 환자의 정보를 저장하시겠습니까?", PatientName, PatientID), "환저 정보 저장", "예", "아니오", MessageBoxImage.Question))
            {
                return;
            }

            // A non-null result means the ID is taken. The save stops here, so an existing record
            // is never overwritten.
            PatientInfoModel existPatient = _engine.OneClickDataManager.GetPatientByID(PatientID);
            if (null != existPatient)
            {
                Logger._OutputErrorMsg("이미 사용 중인 차트번호입니다.");
                OneClickMiniMessageBox.ShowOK(OwnerView as Window, "이미 사용 중인 차트번호입니다.", "중복 차트번호", "확인", MessageBoxImage.Exclamation);
                return;
            }

            PatientInfoModel patientInfoModel = new PatientInfoModel
            {
                ID = PatientID,
                Name = PatientName,
                Gender = IsMale == true ? "M" : IsFemale == true ? "F" : null,
                FistVisit = DateTime.Now,
                LastVisit = DateTime.Now,
            };

            // A partial date, where any part is still 0, falls back to the first day of 1900
            // rather than failing.
            if (0 < this.SelectedYear && 0 < this.SelectedMonth && 0 < this.SelectedDay)
            {
                patientInfoModel.DateOfBirth = new DateTime(this.SelectedYear, this.SelectedMonth, this.SelectedDay);
            }
            else
            {
                patientInfoModel.DateOfBirth = new DateTime(1900, 1, 1);
            }

            if (!_engine.OneClickDataManager.SavePatientInfo(patientInfoModel))
            {
                Logger._OutputErrorMsg("환자 정보를 저장할 수 없습니다.");
                OneClickMiniMessageBox.ShowOK(OwnerView as Window, "환자 정보를 저장할 수 없습니다.", "환자 저장 실패", "확인", MessageBoxImage.Hand);
                return;
            }
            // The success flag is raised before observers are notified and before DialogResult is
            // set.
            ShowHideMessageForSuccessSaving();

            // The new ID is sent with SelectNewPatient, so subscribers can select the patient just
            // created.
            _engine.NotifyManager.Notify(this, new NotifyMsg(OneClickMiniMessage.NOTIFY_MESSAGE.SelectNewPatient, this.PatientID, null));

            DialogResult = true;
        }

        /// <summary>
        /// Holds only the latest timer, so repeated saves keep a single pending hide.
        /// </summary>
        DispatcherTimer _hideSaveMessageTimer = null;
        private void ShowHideMessageForSuccessSaving()
        {
            IsShowMessageForSuccessSaving = true;
            OnPropertyChanged("IsShowMessageForSuccessSaving");

            // A timer left from an earlier save is stopped and detached. The flag then stays up
            // for one full second after the latest save.
            if (null != _hideSaveMessageTimer)
            {
                _hideSaveMessageTimer.Stop();
                _hideSaveMessageTimer.Tick -= new EventHandler(HideSaveMessageTimer_Tick);
                _hideSaveMessageTimer = null;
            }

            _hideSaveMessageTimer = new DispatcherTimer();
            _hideSaveMessageTimer.Interval = TimeSpan.FromSeconds(1);
            _hideSaveMessageTimer.Tick += new EventHandler(HideSaveMessageTimer_Tick);
            _hideSaveMessageTimer.Start();
        }

        /// <summary>
        /// One tick hides the flag, then stops and releases the timer, so it never fires twice.
        /// </summary>
        private void HideSaveMessageTimer_Tick(object sender, EventArgs e)
        {
            IsShowMessageForSuccessSaving = false;
            OnPropertyChanged("IsShowMessageForSuccessSaving");

            if (null != _hideSaveMessageTimer)
            {
                _hideSaveMessageTimer.Stop();
                _hideSaveMessageTimer.Tick -= new EventHandler(HideSaveMessageTimer_Tick);
                _hideSaveMessageTimer = null;
            }
        }
    }
}
