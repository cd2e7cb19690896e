/*
 * View model for one backup plan: source and destination paths, connection settings, schedule,
 * inclusion and exclusion filters, retry and shutdown options, and the live progress of a run.
 * Nearly every property raises a change notification, and some derived pairs notify each other,
 * such as LastBackupTime with LastBackupTimeStructure and Progress with ProgressMask. The
 * constructor creates every collection and sub-object and sets defaults, so a new plan never
 * starts with a null collection. Six lazily built commands hand a key string and the plan itself
 * to CommandAction, and Clone makes a shallow copy whose commands are rebuilt for the copy.
 */
using ASTUIExtendAPI.MVVM;
using System;
using System.Collections.ObjectModel;
using Utility;

namespace BackupPlan.Plan
{
    public class PlanVM : ViewModelBase
    {
        /// <summary>
        /// Prefix of the value that EncryptIP returns instead of the IP for targets 0 and 3; the
        /// plan number is appended to it.
        /// </summary>
        public const string ASTEncryptIP = "ASTEncryptIP";

        #region private parameters
        private string _planName;
        private string _desFolder;
        /// <summary>
        /// Only Mode 1 keeps the schedule date fields; see SchedProperty.
        /// </summary>
        private int _mode;
        private int _planNum;
        private string _lastBackupTime;
        /// <summary>
        /// Backing value for both LastBackupTime properties. DateTime.MinValue is shown as the
        /// localized str_state_null text.
        /// </summary>
        private DateTime _lastBackupTimeStructure;
        private DateTime _startRunningTimeStructure;
        private string _ip;
        private string _mac;
        private string _userName;
        private string _passWord;
        private string _nasName;
        private string _shareFolder;
        private bool _overWrite;
        private bool _isSyncDel;
        /// <summary>
        /// Only the values 0 and 3 change what EncryptIP returns in this class.
        /// </summary>
        private int _target;
        private int _port;
        private int _ftpType;
        private int _ftpMode;
        private ScheduleProperty _sched;
        private bool _isEnableFilter;
        private bool _isAutoShutdown;
        private int _shutdownMode;
        private bool _retryEnable;
        private int _retryTime;
        private int _retryTimeInterval;
        private int _retryTimeOut;
        private int _retryTimeSlice;
        private int _retryType;
        /// <summary>
        /// Paired with ProgressMask, so the two always add up to 100.
        /// </summary>
        private int _progress;
        private long _transTotalSize;
        private long _transSentSize;
        private string _transFileName;
        private int _scanFilesCount;
        private int _scanFilesIndex;
        private string _scanStatus;
        private int _state;
        private bool _restoreOverWrite;
        private string _restoreDesFolder;
        #endregion

        #region constructor
        /// <summary>
        /// Leaves _planName, _desFolder, _transFileName and _scanStatus null, while the other
        /// strings start empty. The retry count starts at 3, and the retry interval, timeout and
        /// slice each start at 60.
        /// </summary>
        public PlanVM()
        {
            SrcFileList = new ObservableCollection<string>();
            SrcFolderList = new ObservableCollection<string>();
            SchedProperty = new ScheduleProperty();
            // Both filters get the full seven-category FilterCollection, with every category
            // disabled.
            ExclusionFilter = new FilterCollection();
            InclusionFilter = new FilterCollection();
            RestoreFileList = new ObservableCollection<string>();
            RestoreFolderList = new ObservableCollection<string>();
            ErrorMsgCollection = new ObservableCollection<string>();
            UndoneFileCollection = new ObservableCollection<string>();
            _lastBackupTime = _nasName = _shareFolder = _ip = _mac = _userName = _passWord = _restoreDesFolder = "";
            // 21 is the standard FTP control port.
            _port = 21;
            _retryTime = 3;
            _retryTimeInterval = 60;
            _retryTimeOut = 60;
            _retryTimeSlice = 60;
        }
        #endregion

        #region Public parameters
        public string PlanName
        {
            get
            {
                // A null or empty name is replaced by "Plan n" using the current plan number, and
                // the result is stored, so later PlanNum changes do not rename the plan. With
                // PlanNum 3 the name becomes "Plan 3". No notification is raised for this fill-in.
                if (_planName == "" || _planName == null)
                {
                    _planName = string.Format("Plan {0}", _planNum);
                }
                return _planName;
            }
            set
            {
                // Setting null or empty is allowed; the next read replaces it with the numbered
                // default.
                _planName = value;
                OnPropertyChanged("PlanName");
            }
        }

        /// <summary>
        /// Created empty by the constructor; these auto-properties raise no notification when
        /// replaced.
        /// </summary>
        public ObservableCollection<string> SrcFileList { get; set; }
        public ObservableCollection<string> SrcFolderList { get; set; }
        public ObservableCollection<string> RestoreFileList { get; set; }
        public ObservableCollection<string> RestoreFolderList { get; set; }

        public string DesFolder
        {
            get { return _desFolder; }
            set
            {
                _desFolder = value;
                OnPropertyChanged("DesFolder");
            }
        }

        public string RestoreDesFolder
        {
            get { return _restoreDesFolder; }
            set
            {
                _restoreDesFolder = value;
                OnPropertyChanged("RestoreDesFolder");
            }
        }

        public int Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }

        public int PlanNum
        {
            get { return _planNum; }
            // Changing the number does not rename a plan whose default name was already read.
            set
            {
                _planNum = value;
                OnPropertyChanged("PlanNum");
            }
        }

        public string LastBackupTime
        {
            get
            {
                // The string is rebuilt from the DateTime on every read, so
                // LastBackupTimeStructure is the only source; the string field just keeps the last
                // result.
                if (_lastBackupTimeStructure == DateTime.MinValue)
                {
                    _lastBackupTime = LanguageControl.Get_String("str_state_null");
                }
                else
                {
                    // The format drops leading zeros and seconds, so hour 9 and minute 5 print as
                    // 9:5.
                    _lastBackupTime = string.Format("{0:yyyy/M/d H:m}", _lastBackupTimeStructure);
                }
                return _lastBackupTime;
            }
            set
            {
                // Parsing uses the current culture. Any text that does not parse, including null
                // or empty, resets the value to MinValue, which the getter shows as the
                // str_state_null text.
                if (!DateTime.TryParse(value, out _lastBackupTimeStructure))
                {
                    _lastBackupTimeStructure = DateTime.MinValue;
                }
                OnPropertyChanged("LastBackupTime");
                OnPropertyChanged("LastBackupTimeStructure");
            }
        }

        public DateTime LastBackupTimeStructure
        {
            get { return _lastBackupTimeStructure; }
            // Setting the DateTime directly also notifies LastBackupTime, so the formatted text
            // refreshes.
            set
            {
                _lastBackupTimeStructure = value;
                OnPropertyChanged("LastBackupTimeStructure");
                OnPropertyChanged("LastBackupTime");
            }
        }

        /// <summary>
        /// Stored as given; no derived property in this class reads it.
        /// </summary>
        public DateTime StartRunningTimeStructure
        {
            get { return _startRunningTimeStructure; }
            set
            {
                _startRunningTimeStructure = value;
                OnPropertyChanged("StartRunningTimeStructure");
            }
        }

        public string EncryptIP
        {
            get
            {
                // For Target 0 or 3 with a non-empty IP, this returns ASTEncryptIP plus the plan
                // number, for example "ASTEncryptIP2" for plan 2. Any other target, or an empty or
                // null IP, returns _ip unchanged.
                if (_target == 0 || _target == 3)
                {
                    if (_ip != "" && _ip != null)
                    {
                        return string.Format("{0}{1}", ASTEncryptIP, _planNum);
                    }
                }
                return _ip;
            }
            private set
            {
            }
        }

        public string IP
        {
            get { return _ip; }
            // Also notifies EncryptIP, because that value is derived from the IP.
            set
            {
                _ip = value;
                OnPropertyChanged("IP");
                OnPropertyChanged("EncryptIP");
            }
        }

        public string MAC
        {
            get { return _mac; }
            set
            {
                _mac = value;
                OnPropertyChanged("MAC");
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string PassWord
        {
            get { return _passWord; }
            set
            {
                _passWord = value;
                OnPropertyChanged("PassWord");
            }
        }

        public string NasName
        {
            get { return _nasName; }
            set
            {
                _nasName = value;
                OnPropertyChanged("NasName");
            }
        }

        public bool OverWrite
        {
            get { return _overWrite; }
            set
            {
                _overWrite = value;
                OnPropertyChanged("OverWrite");
            }
        }

        public bool IsSyncDel
        {
            get { return _isSyncDel; }
            set
            {
                _isSyncDel = value;
                OnPropertyChanged("IsSyncDel");
            }
        }

        public bool RestoreOverWrite
        {
            get { return _restoreOverWrite; }
            set
            {
                _restoreOverWrite = value;
                OnPropertyChanged("RestoreOverWrite");
            }
        }

        public string ShareFolder
        {
            get { return _shareFolder; }
            set
            {
                _shareFolder = value;
                OnPropertyChanged("ShareFolder");
            }
        }

        public int Target
        {
            get { return _target; }
            set
            {
                _target = value;
                OnPropertyChanged("Target");
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        public int FTPType
        {
            get { return _ftpType; }
            set
            {
                _ftpType = value;
                OnPropertyChanged("FTPType");
            }
        }

        public int FTPMode
        {
            get { return _ftpMode; }
            set
            {
                _ftpMode = value;
                OnPropertyChanged("FTPMode");
            }
        }

        /// <summary>
        /// When Mode is not 1, reading this zeroes Year, Month, Day, Hour and Min on the stored
        /// object itself, and each of those setters fires its own notification. Rtype, ScheWeek and
        /// ScheMonth are kept. A date entered under Mode 1 is therefore cleared on the first read
        /// after Mode changes.
        /// </summary>
        public ScheduleProperty SchedProperty
        {
            get
            {
                if (_mode != 1)
                {
                    _sched.Year = _sched.Month = _sched.Day = _sched.Hour = _sched.Min = 0;
                }
                return _sched;
            }
            set
            {
                _sched = value;
                OnPropertyChanged("SchedProperty");
            }
        }

        public bool IsEnableFilter
        {
            get { return _isEnableFilter; }
            set
            {
                _isEnableFilter = value;
                OnPropertyChanged("IsEnableFilter");
            }
        }

        /// <summary>
        /// Auto-properties: replacing either filter collection raises no notification.
        /// </summary>
        public FilterCollection ExclusionFilter { get; set; }
        public FilterCollection InclusionFilter { get; set; }

        public bool Retry_Enable
        {
            get { return _retryEnable; }
            set
            {
                _retryEnable = value;
                OnPropertyChanged("Retry_Enable");
            }
        }

        public int Retry_Time
        {
            get { return _retryTime; }
            set
            {
                _retryTime = value;
                OnPropertyChanged("Retry_Time");
            }
        }

        public int Retry_TimeInterval
        {
            get { return _retryTimeInterval; }
            set
            {
                _retryTimeInterval = value;
                OnPropertyChanged("Retry_TimeInterval");
            }
        }

        public int Retry_TimeOut
        {
            get { return _retryTimeOut; }
            set
            {
                _retryTimeOut = value;
                OnPropertyChanged("Retry_TimeOut");
            }
        }

        public int Retry_TimeSlice
        {
            get { return _retryTimeSlice; }
            set
            {
                _retryTimeSlice = value;
                OnPropertyChanged("Retry_TimeSlice");
            }
        }

        public int Retry_Type
        {
            get { return _retryType; }
            set
            {
                _retryType = value;
                OnPropertyChanged("Retry_Type");
            }
        }

        /// <summary>
        /// Also notifies ProgressMask, which is derived from Progress.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
                OnPropertyChanged("ProgressMask");
            }
        }

        public int ProgressMask
        {
            // Always 100 minus Progress, so Progress 30 gives 70. Setting the mask writes
            // Progress, which notifies both names.
            get { return 100 - Progress; }
            set
            {
                Progress = 100 - value;
                OnPropertyChanged("ProgressMask");
            }
        }

        public long TransTotalSize
        {
            get { return _transTotalSize; }
            set
            {
                _transTotalSize = value;
                OnPropertyChanged("TransTotalSize");
            }
        }

        public long TransSentSize
        {
            get { return _transSentSize; }
            set
            {
                _transSentSize = value;
                OnPropertyChanged("TransSentSize");
            }
        }

        public string TransFileName
        {
            get { return _transFileName; }
            set
            {
                _transFileName = value;
                OnPropertyChanged("TransFileName");
            }
        }

        public int ScanFilesCount
        {
            get { return _scanFilesCount; }
            set
            {
                _scanFilesCount = value;
                OnPropertyChanged("ScanFilesCount");
            }
        }

        public int ScanFilesIndex
        {
            get { return _scanFilesIndex; }
            set
            {
                _scanFilesIndex = value;
                OnPropertyChanged("ScanFilesIndex");
            }
        }

        public string ScanStatus
        {
            get { return _scanStatus; }
            set
            {
                _scanStatus = value;
                OnPropertyChanged("ScanStatus");
            }
        }

        public int PlanState
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("PlanState");
            }
        }

        public bool IsAutoShutdown
        {
            get { return _isAutoShutdown; }
            set
            {
                _isAutoShutdown = value;
                OnPropertyChanged("IsAutoShutdown");
            }
        }

        public int ShutdownMode
        {
            get { return _shutdownMode; }
            set
            {
                _shutdownMode = value;
                OnPropertyChanged("ShutdownMode");
            }
        }

        public ObservableCollection<string> ErrorMsgCollection { get; set; }

        /// <summary>
        /// Files that failed in the last run.
        /// </summary>
        public ObservableCollection<string> UndoneFileCollection { get; set; }
        #endregion

        #region Function
        /// <summary>
        /// MemberwiseClone copies field values, so the copy shares every collection, SchedProperty,
        /// both filters and CommandAction with the original. The cached commands are cleared
        /// because their delegates capture the original object. The copy then builds its own
        /// commands on first access and passes itself to CommandAction.
        /// </summary>
        public PlanVM Clone()
        {
            PlanVM info = MemberwiseClone() as PlanVM;
            info._cmdPlanEdit = null;
            info._cmdPlanError = null;
            info._cmdPlanInfo = null;
            info._cmdPlanRemove = null;
            info._cmdPlanRestore = null;
            info._cmdPlanSync = null;
            return info;
        }
        #endregion

        #region commands
        /// <summary>
        /// Keys passed to CommandAction to tell the six plan commands apart.
        /// </summary>
        public const string CmdKey_Plan_Edit = "CmdKey_Plan_Edit";
        public const string CmdKey_Plan_Info = "CmdKey_Plan_Info";
        public const string CmdKey_Plan_Remove = "CmdKey_Plan_Remove";
        public const string CmdKey_Plan_Error = "CmdKey_Plan_Error";
        public const string CmdKey_Plan_Sync = "CmdKey_Plan_Sync";
        public const string CmdKey_Plan_Restore = "CmdKey_Plan_Restore";
        /// <summary>
        /// Handler for all six commands, set by the owner; it receives the key and this plan. While
        /// it is null the commands do nothing, and its bool result is ignored.
        /// </summary>
        public Func<string, PlanVM, bool> CommandAction { get; set; }
        private CommandBase _cmdPlanEdit;
        public CommandBase CmdPlanEdit
        {
            get
            {
                // Created on first access and cached; no can-execute callback is passed, and the
                // other five commands follow the same pattern with only the key differing.
                return this._cmdPlanEdit ?? (this._cmdPlanEdit = new CommandBase(
                    delegate (object param)
                    {
                        this._Command_Execute(BackupPlan.Plan.PlanVM.CmdKey_Plan_Edit);
                    },
                    null));
            }
        }
        private CommandBase _cmdPlanInfo;
        public CommandBase CmdPlanInfo
        {
            get
            {
                return this._cmdPlanInfo ?? (this._cmdPlanInfo = new CommandBase(
                    delegate(object param)
                    {
                        this._Command_Execute(BackupPlan.Plan.PlanVM.CmdKey_Plan_Info); 
                    },
                    null));
            }
        }

        private CommandBase _cmdPlanRemove;
        public CommandBase CmdPlanRemove
        {
            get
            {
                return this._cmdPlanRemove ?? (this._cmdPlanRemove = new CommandBase(
                    delegate(object param)
                    {
                        this._Command_Execute(BackupPlan.Plan.PlanVM.CmdKey_Plan_Remove); 
                    },
                    null));
            }
        }

        private CommandBase _cmdPlanError;
        public CommandBase CmdPlanError
        {
            get
            {
                return this._cmdPlanError ?? (this._cmdPlanError = new CommandBase(
                    delegate (object param)
                    {
                        this._Command_Execute(BackupPlan.Plan.PlanVM.CmdKey_Plan_Error);
                    },
                    null));
            }
        }

        private CommandBase _cmdPlanSync;
        public CommandBase CmdPlanSync
        {
            get
            {
                return this._cmdPlanSync ?? (this._cmdPlanSync = new CommandBase(
                    delegate (object param)
                    {
                        this._Command_Execute(BackupPlan.Plan.PlanVM.CmdKey_Plan_Sync);
                    },
                    null));
            }
        }

        private CommandBase _cmdPlanRestore;
        public CommandBase CmdPlanRestore
        {
            get
            {
                return this._cmdPlanRestore ?? (this._cmdPlanRestore = new CommandBase(
                    delegate(object param)
                    {
                        this._Command_Execute(BackupPlan.Plan.PlanVM.CmdKey_Plan_Restore);
                    },
                    null));
            }
        }

        /// <summary>
        /// Shared by all six commands. Each command's delegate captures this instance, which is why
        /// Clone clears the cached commands.
        /// </summary>
        private void _Command_Execute(string cmdKey)
        {
            if (this.CommandAction!=null)
            {
                this.CommandAction(cmdKey, this);
            }
        }
        #endregion
    }
}
