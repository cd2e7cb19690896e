/*
 * Runs one backup plan held in a PlanVM on a BackgroundWorker, as a one-off backup, a timed
 * schedule, a live folder sync or a restore. RunTask picks the worker's DoWork and
 * RunWorkerCompleted handlers by the plan's mode; the worker opens an IO backend in InitIO, scans
 * and filters the sources, sums their sizes, creates target folders and uploads each file.
 * MissionModeHandle reconnects and retries after a lost connection. Scheduled mode waits on a
 * one-second timer and an AutoResetEvent, reuses the one-off pass and restarts the worker from its
 * completion handler. Sync mode runs one full pass, then drains a locked queue of file-system
 * events. State, progress and counters are written to the shared PlanVM, and _fileIO.CancelFlag is
 * the one stop signal checked between steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Timers;
using System.Diagnostics;
using static BackupPlan.Common.LogCtrl;
using BackupPlan.Common;
using BackupPlan.RegOperation;
using BackupPlan.IO;
using Utility;

namespace BackupPlan.Plan
{
    /// <summary>
    /// Owns one plan for its whole life. The callback fields that a path uses are called directly,
    /// without a null check, so they must be assigned before RunTask or RunRestoreTask.
    /// </summary>
    public class TaskHandler
    {
        #region class delegate
        /// <summary>
        /// Each callback receives this handler, so a listener can read the plan through GetPlanVM
        /// and the counters and error list.
        /// </summary>
        public delegate void DelegateTaskCompletedMethod(TaskHandler task);
        public delegate void DelegateTaskCanceledMethod(TaskHandler task);
        public delegate void DelegateTaskFailedMethod(TaskHandler task);
        public delegate void DelegateTaskStartMethod(TaskHandler task);
        public delegate void DelegateRestoreTaskStartMethod(TaskHandler task);
        public delegate void DelegateRestoreTaskCanceledMethod(TaskHandler task);
        public delegate void DelegateRestoreTaskCompletedMethod(TaskHandler task);
        public delegate void DelegateSchedTaskCloseMethod(TaskHandler task);
        #endregion

        /// <summary>
        /// Backup callbacks run from the worker thread (OnTaskStart) or from the completion
        /// handlers. The restore callbacks are only used by the restore path.
        /// </summary>
        public DelegateTaskCompletedMethod OnTaskCompleted;
        public DelegateTaskCanceledMethod OnTaskCanceled;
        public DelegateTaskFailedMethod OnTaskFailed;
        public DelegateTaskStartMethod OnTaskStart;
        public DelegateRestoreTaskStartMethod OnRestoreTaskStart;
        public DelegateRestoreTaskCanceledMethod OnRestoreTaskCanceled;
        public DelegateRestoreTaskCompletedMethod OnRestoreTaskCompleted;
        public DelegateSchedTaskCloseMethod OnSchedTaskClose;
        /// <summary>
        /// One worker per handler. Its handlers are attached in RunTask or RunRestoreTask, and
        /// scheduled mode starts it again after each cycle.
        /// </summary>
        private BackgroundWorker _bwPlanProcessor = new System.ComponentModel.BackgroundWorker();
        private PlanVM _planVM = null;
        /// <summary>
        /// Neither counter is reset by this class, so in scheduled and sync modes they add up every
        /// pass this instance runs.
        /// </summary>
        private int _successedCount;
        private int _failCount;
        /// <summary>
        /// Created in InitIO on the worker thread. Its CancelFlag is the stop signal that every
        /// loop here polls.
        /// </summary>
        private BaseIO _fileIO = null;
        /// <summary>
        /// Set only when the login in the one-off pass fails. Backup_Once_TaskCompleted checks it
        /// before CancelFlag, because a failed login also raises CancelFlag.
        /// </summary>
        private bool _bTaskFailed = false;
        /// <summary>
        /// Guards _eventSyncTasks, which On_FileChanged fills from the watcher's thread while the
        /// sync loop on the worker thread empties it.
        /// </summary>
        private ReaderWriterLockSlim _lockSyncTasksQueue = new ReaderWriterLockSlim();
        private Queue<FileSystemEventArgs> _eventSyncTasks = new Queue<FileSystemEventArgs>();
        /// <summary>
        /// Wakes the idle sync loop when an event is queued, when StopTask is called or when a
        /// transfer reports it was cancelled.
        /// </summary>
        private AutoResetEvent _autoEventSync = new AutoResetEvent(false);
        /// <summary>
        /// Ticks every second in scheduled mode and compares the clock with _nextBackupTime.
        /// </summary>
        private System.Timers.Timer _schedMonitorTimer = new System.Timers.Timer();
        private System.DateTime _nextBackupTime = new DateTime();
        /// <summary>
        /// Releases the scheduled wait. It is set by the timer, by RunScheduleTaskRightNow and by
        /// CloseScheduleTask.
        /// </summary>
        private AutoResetEvent _autoEventSched = new AutoResetEvent(false);
        /// <summary>
        /// When true, the scheduled worker is not restarted after the current cycle.
        /// </summary>
        private bool _bCloseSchedTask = false;
        /// <summary>
        /// Collects every IO error reported through On_IO_ErrorHandle. When a one-off run ends with
        /// failures, the messages are copied into the plan.
        /// </summary>
        private List<Exception> _errorExceptionList = new List<Exception>();

        public int SuccessedCount
        {
            get { return _successedCount; }
            private set { _successedCount = value; }
        }

        public int FailCount
        {
            get { return _failCount; }
            private set { _failCount = value; }
        }

        public List<Exception> ErrorExceptionList
        {
            get { return _errorExceptionList; }
            private set { _errorExceptionList = value; }
        }

        /// <summary>
        /// Resets the plan's progress to zero, so a handler built for an earlier run does not show
        /// a stale percentage.
        /// </summary>
        public TaskHandler(PlanVM planVM)
        {
            _planVM = planVM;
            _planVM.Progress = 0;
            ErrorExceptionList = new List<Exception>();
        }

        /// <summary>
        /// Maps a local path to its place on the target: the destination folder, a fixed folder
        /// name, machine@user, then the local path with its drive root written as
        /// "Drive#&lt;letter&gt;/". Example: desFolder "D:/Backup" and "C:\Data\a.txt" on machine
        /// PC1 for user bob give "D:/Backup/&lt;fixed&gt;/PC1@bob/Drive#C/Data/a.txt".
        /// Get_Restore_ToLocal_Path reverses this layout, and Delete_Garbage_Files compares against
        /// it, so the three must stay in step.
        /// </summary>
        public string Get_Target_Path(String desFolder, String localFilePath)
        {
            String result = "";
            // An empty destination folder yields an empty path rather than a relative one.
            if (desFolder == "")
            {
                return result;
            }
            // Every target path starts with DesFolder/DALTANIA/<machine>@<user>. The restore code
            // finds "DALTANIA" to cut the path back to this point.
            String desPathPrefix = desFolder + "/" + string.Format("{0}/{1}@{2}",
                "DALTANIA", Environment.MachineName, Environment.UserName);
            if (_planVM.Target == (int)CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_SAMBA)
            {
                if (_planVM.IP != "")
                {
                    desPathPrefix = (desPathPrefix.Substring(desPathPrefix.IndexOf(_planVM.IP) + _planVM.IP.Length + 1, desPathPrefix.Length - desPathPrefix.IndexOf(_planVM.IP) - _planVM.IP.Length - 1));
                }
            }

            // DriveInfo takes the root from the path. Its Name is the root such as "C:\", which
            // the next line swaps for "Drive#C/".
            DriveInfo curDiskInfo = new DriveInfo(localFilePath);
            String localFilePathTransformed = localFilePath.Replace(curDiskInfo.Name, ("Drive#" + curDiskInfo.Name.Substring(0, 1) + "/"));
            result = string.Format("{0}/{1}", desPathPrefix, localFilePathTransformed);
            // Backslashes become forward slashes first, so the "//" collapse also catches the
            // doubled separator left where the drive root met the following folder.
            result = result.Replace("\\", "/");
            result = result.Replace("//", "/");
            return result;
        }

        /// <summary>
        /// Run Task
        /// </summary>
        public void RunTask()
        {
            // Cancellation support is switched on so the worker can be stopped, although the loops
            // here stop on _fileIO.CancelFlag.
            _bwPlanProcessor.WorkerSupportsCancellation = true;

            // A mode matching none of these cases attaches no handlers, so the worker runs and
            // finishes with no work done.
            switch (_planVM.Mode)
            {
                case (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_BACKUP_ONCE:
                    _bwPlanProcessor.DoWork += Do_Backup_Once_Task;
                    _bwPlanProcessor.RunWorkerCompleted += Backup_Once_TaskCompleted;
                    break;
                case (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED:
                    _bwPlanProcessor.DoWork += Do_Schedulde_Task;
                    _bwPlanProcessor.RunWorkerCompleted += Schedule_TaskCompleted;
                    break;
                case (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS:
                    _bwPlanProcessor.DoWork += Do_Sync_Task;
                    _bwPlanProcessor.RunWorkerCompleted += Sync_TaskCompleted;
                    // Sync mode shows WAIT at once. The worker moves it to SYNC after login.
                    _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.WAIT;
                    break;
            }
            // BackgroundWorker throws if it is already running, so this is called once per
            // handler. Scheduled mode restarts it only from the completion handler.
            _bwPlanProcessor.RunWorkerAsync();
        }

        /// <summary>
        /// Stop Task
        /// </summary>
        public void StopTask()
        {
            // _fileIO is assigned only in InitIO, on the worker thread. Until that runs, there is
            // no transfer to cancel.
            if (_fileIO != null)
                _fileIO.CancelFlag = true;
            // In sync mode the loop may be blocked waiting for events. Setting the event lets it
            // wake, see CancelFlag and leave.
            if (_planVM.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS)
            {
                _autoEventSync.Set();
            }
        }

        /// <summary>
        /// Get planVM
        /// </summary>
        /// <returns></returns>
        public PlanVM GetPlanVM()
        {
            return _planVM;
        }

        /// <summary>
        /// Run Schedule Task Right Now
        /// </summary>
        public void RunScheduleTaskRightNow()
        {
            // Releases the scheduled wait early, so the backup runs now instead of at
            // _nextBackupTime, unless a close was requested first.
            this._autoEventSched.Set();
        }
        /// <summary>
        /// Close Schedule Task
        /// </summary>
        public void CloseScheduleTask()
        {
            // The flag is set before the event, so the released worker sees the close request and
            // returns without backing up.
            _bCloseSchedTask = true;
            _autoEventSched.Set();
        }

        /// <summary>
        /// Run Restore Task
        /// </summary>
        public void RunRestoreTask()
        {
            // Restore uses its own pair of handlers. Mixing it with RunTask on the same handler
            // would attach both sets to one worker.
            _bwPlanProcessor.WorkerSupportsCancellation = true;
            _bwPlanProcessor.DoWork += Do_Restore_Task;
            _bwPlanProcessor.RunWorkerCompleted += Restore_TaskCompleted;
            _bwPlanProcessor.RunWorkerAsync();
        }

        #region  backup mode thread

        /// <summary>
        /// Do Backup Once Task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Do_Backup_Once_Task(object sender, DoWorkEventArgs e)
        {
            List<String> srcFileList = new List<String>();
            List<String> srcDirList = new List<String>();
            List<String> desFileList = new List<String>();
            List<String> desDirList = new List<String>();
            // Runs on the worker thread. In scheduled and sync modes it fires again for every
            // pass.
            OnTaskStart(this);
            _planVM.UndoneFileCollection.Clear();
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.INITIALIZING;
            // Sync mode has already logged in from Do_Sync_Task, so login and start-time stamping
            // happen only for one-off and scheduled passes.
            if (_planVM.Mode != (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS)
            {
                // A failed login leaves the plan stopped and marks the run failed. InitIO has also
                // raised CancelFlag, so the completion handler reports the failure, not a cancel.
                if (!InitIO())
                {
                    _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
                    _bTaskFailed = true;
                    LogCtrl.Log.WriteLoginFailMessage(_planVM.PlanName, _planVM.IP);
                    return;
                }
                // Both the start time and the last-backup time become now, and the plan is saved
                // through RegMethod.SavePlan before any file moves.
                _planVM.LastBackupTimeStructure = _planVM.StartRunningTimeStructure = DateTime.Now;
                RegMethod.SavePlan(_planVM);
            }
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.SCANNING;
            System.Diagnostics.Stopwatch timeWatch = new System.Diagnostics.Stopwatch();
            timeWatch.Start();
            #region Pre-process scan files and dirs
            // Files picked one by one are taken as they are, without checking attributes.
            // CancelFlag is polled after each one.
            for (int i = 0; i < _planVM.SrcFileList.Count; i++)
            {
                srcFileList.Add(_planVM.SrcFileList[i]);
                _planVM.ScanStatus = _planVM.SrcFileList[i];
                if (_fileIO.CancelFlag)
                {
                    return;
                }
            }

            // Each selected folder is added, then every file and folder beneath it that
            // GetEnumResult accepts, to any depth.
            for (int i = 0; i < _planVM.SrcFolderList.Count; i++)// scan src folders
            {
                if (_fileIO.CancelFlag)
                {
                    return;
                }
                srcDirList.Add(_planVM.SrcFolderList[i]);
                EnumResult enumResult = GetEnumResult(_planVM.SrcFolderList[i]);
                srcFileList.AddRange(enumResult.Files);
                srcDirList.AddRange(enumResult.Folders.Distinct());
            }
            timeWatch.Stop();
            #endregion Pre-process scan files and dirs

            #region exclude/include filter process
            // Filtering touches only the file list. An inclusion filter applies only when
            // IsIncFilterEnable finds an enabled extension, then exclusion removes any match.
            // Example: an inclusion extension "txt" keeps "C:\d\a.txt" and drops "C:\d\b.jpg"; an
            // exclusion "tmp" would then drop "C:\d\x.tmp".
            if (_planVM.IsEnableFilter)
            {
                List<String> incFileList = new List<String>();
                if (IsIncFilterEnable(_planVM.InclusionFilter))
                {
                    foreach (String filePath in srcFileList)
                    {
                        if (_fileIO.CancelFlag)
                        {
                            return;
                        }
                        if (InclusionFilterCheck(_planVM.InclusionFilter, filePath))
                        {
                            incFileList.Add(filePath);
                        }
                    }
                    // The list is rebuilt in place, because the later steps read srcFileList
                    // itself.
                    srcFileList.Clear();
                    srcFileList.AddRange(incFileList);
                }

                List<String> excFileList = new List<String>();
                foreach (String filePath in srcFileList)
                {
                    if (_fileIO.CancelFlag)
                    {
                        return;
                    }
                    if (ExclusionFilterCheck(_planVM.ExclusionFilter, filePath))
                    {
                        excFileList.Add(filePath);
                    }
                }
                // Matches are gathered first and removed afterwards, because a list cannot change
                // while foreach runs over it.
                foreach (String excFilePath in excFileList)
                {
                    srcFileList.Remove(excFilePath);
                }
            }
            #endregion exclude/include filter process

            // CalculateUploadTotalSize also removes files that no longer exist, counts each one as
            // a failure and adds it to the undone list.
            _planVM.TransSentSize = 0;
            _planVM.TransTotalSize = CalculateUploadTotalSize(srcFileList);
            if (_fileIO.CancelFlag)
            {
                return;
            }
            // Sync passes show SYNC and the others BACKUP, so the UI state matches the mode while
            // uploading.
            if (_planVM.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS)
            {
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.SYNC;
            }
            else
            {
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.BACKUP;// after calculate size,run original state
            }
            #region Pre-process desFolders
            // Target folders, the selected roots included, are made before any upload. Empty
            // folders then exist on the target and every file has its parent.
            foreach (String srcFolderPath in srcDirList)
            {
                if (_fileIO.CancelFlag)
                {
                    return;
                }
                // The target folder paths are kept so Delete_Garbage_Files can tell which target
                // folders still have a source.
                String desPath = Get_Target_Path(_planVM.DesFolder, srcFolderPath);
                desDirList.Add(desPath);
                _planVM.TransFileName = srcFolderPath;
                this._fileIO.Do_Create_Folder(desPath);
            }
            #endregion Pre-process desFolders

            #region uploading
            // Do_Upload_File gives three results: true counts a success, false goes to the retry
            // handler, and null counts as neither.
            for (int fileCnt = 0; fileCnt < srcFileList.Count; fileCnt++)
            {
                if (_fileIO.CancelFlag)
                {
                    break;
                }
                string desPath = Get_Target_Path(_planVM.DesFolder, srcFileList[fileCnt]);
                desFileList.Add(desPath);
                _planVM.TransFileName = Path.GetFileName(srcFileList[fileCnt]);
                bool? ret = this._fileIO.Do_Upload_File(desPath, srcFileList[fileCnt]);
                // A cancel during the transfer ends the loop before the file is counted either
                // way.
                if (_fileIO.CancelFlag)
                {
                    break;
                }
                if (ret == true)
                {
                    _successedCount++;
                    continue;
                }
                else if (ret == false)
                {
                    // The retry handler reconnects and tries once more after a lost connection. If
                    // every reconnect fails it raises CancelFlag, and the next check ends the
                    // loop.
                    ret = MissionModeHandle(IO_ACTION.UPLOAD_FILE, desPath, srcFileList[fileCnt]);
                    if (ret == true)
                    {
                        ++_successedCount;
                    }
                    else if (ret == false)
                    {
                        _failCount++;
                        _planVM.UndoneFileCollection.Add(srcFileList[fileCnt]);
                    }
                }
            }
            // Clearing the name keeps the UI from showing the last file after the uploads end.
            _planVM.TransFileName = "";
            #endregion uploading

            // The loop only breaks on cancel, and Delete_Garbage_Files does nothing when
            // cancelled, so the comparison always uses a complete list of this pass's targets.
            Delete_Garbage_Files(desFileList, desDirList);
        }

        /// <summary>
        /// Backup Once Task Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Backup_Once_TaskCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the worker ends, on the thread whose synchronisation context started it.
            // Logout happens whatever the outcome.
            if (null != _fileIO)
            {
                _fileIO.Logout();
            }
            // The order matters: a failed login also sets CancelFlag, so it must be tested before
            // the cancel branch.
            if (this._bTaskFailed == true)
            {
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
                OnTaskFailed(this);
            }
            else if (_fileIO.CancelFlag)
            {
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
                OnTaskCanceled(this);
            }
            else
            {
                // A run with failures still reports completion but in ERROR state. The plan's
                // error messages are rebuilt from every error logged so far, not only from this
                // run's failed files.
                if (FailCount > 0)
                {
                    _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.ERROR;
                    _planVM.ErrorMsgCollection.Clear();
                    foreach (Exception ex in this.ErrorExceptionList)
                    {
                        _planVM.ErrorMsgCollection.Add(ex.Message);
                    }
                    OnTaskCompleted(this);
                }
                else
                {
                    _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.COMPLETED;
                    OnTaskCompleted(this);
                }
            }
        }

        #endregion

        #region sync mode thread

        /// <summary>
        /// Do Sync Task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Do_Sync_Task(object sender, DoWorkEventArgs e)
        {
            // The login result is not checked here. A failed login raises CancelFlag, so the full
            // pass returns at its first check and the loop below exits at once.
            InitIO();
            // A sync plan has no single last-backup time, so "--" is saved.
            _planVM.LastBackupTime = string.Format("--");
            RegMethod.SavePlan(_planVM);
            // Watcher events are queued by On_FileChanged, and watcher errors only go to the log.
            SyncWatcher syncEventList = new SyncWatcher(On_FileChanged, 500, 500);
            syncEventList.OnWatcherError = On_FileMonitor_Error;
            // The watcher starts before the full pass, so changes made while the pass runs are
            // queued and replayed afterwards.
            syncEventList.Start(_planVM.SrcFolderList.ToList<String>());
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.SYNC;
            // The full pass runs with the plan in sync mode, so Delete_Garbage_Files also removes
            // target items whose source is gone, when IsSyncDel is on.
            Do_Backup_Once_Task(null, null);
            // Whether inclusion filtering is active is decided once, when the loop starts.
            bool bIncFilter = IsIncFilterEnable(_planVM.InclusionFilter);
            // The loop only ends when CancelFlag is seen, after StopTask, a transfer cancel or a
            // failed retry.
            while (true)
            {
                if (_fileIO.CancelFlag)
                {
                    break;
                }
                _lockSyncTasksQueue.EnterReadLock();
                int queueSize = _eventSyncTasks.Count;
                _lockSyncTasksQueue.ExitReadLock();
                // With nothing queued the state goes to WAIT and the thread blocks until the next
                // event or a stop.
                if (queueSize == 0)
                {
                    _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.WAIT;
                    _autoEventSync.WaitOne();
                }
                else
                {
                    _lockSyncTasksQueue.EnterReadLock();
                    // Events are taken oldest first, so a create and a later rename of the same
                    // file reach the target in that order.
                    FileSystemEventArgs curEvent = _eventSyncTasks.Dequeue();
                    _lockSyncTasksQueue.ExitReadLock();
                    #region check filter
                    // Filters and attribute checks apply only while the path still exists. Deleted
                    // paths, and paths renamed away, go straight to the switch.
                    if (Directory.Exists(curEvent.FullPath))
                    {
                        DirectoryInfo curDirInfo = new DirectoryInfo(curEvent.FullPath);
                        // Items that BaseIO.IsNormalAttributes rejects are ignored, matching how
                        // GetEnumResult skips them during the full pass.
                        if (!BaseIO.IsNormalAttributes(curDirInfo))
                        {
                            continue;
                        }
                        if (_planVM.IsEnableFilter)
                        {
                            if (bIncFilter)
                            {
                                if (!InclusionFilterCheck(_planVM.InclusionFilter, curEvent.FullPath))
                                {
                                    continue;
                                }
                            }
                            if (ExclusionFilterCheck(_planVM.ExclusionFilter, curEvent.FullPath))
                            {
                                continue;
                            }
                        }
                    }
                    else if (File.Exists(curEvent.FullPath))
                    {
                        FileInfo curFileInfo = new FileInfo(curEvent.FullPath);
                        if (!BaseIO.IsNormalAttributes(curFileInfo))
                        {
                            continue;
                        }
                        if (_planVM.IsEnableFilter)
                        {
                            if (bIncFilter)
                            {
                                if (!InclusionFilterCheck(_planVM.InclusionFilter, curEvent.FullPath))
                                {
                                    continue;
                                }
                            }
                            if (ExclusionFilterCheck(_planVM.ExclusionFilter, curEvent.FullPath))
                            {
                                continue;
                            }
                        }
                    }
                    #endregion check filter
                    string desPath = "";
                    _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.SYNC;
                    // Each change type maps to one target action. Other change types do nothing.
                    switch (curEvent.ChangeType)
                    {
                        case WatcherChangeTypes.Created:
                        case WatcherChangeTypes.Changed:
                            #region file changed or file created
                            desPath = Get_Target_Path(_planVM.DesFolder, curEvent.FullPath);
                            _planVM.TransFileName = Path.GetFileName(curEvent.FullPath);
                            // A created or changed folder is sent as a whole with Do_Upload_Dir. A
                            // path that has vanished again by now does nothing.
                            if (Directory.Exists(curEvent.FullPath))
                            {
                                bool? ret = this._fileIO.Do_Upload_Dir(desPath, curEvent.FullPath);
                                if (ret == false)
                                {
                                    MissionModeHandle(IO_ACTION.UPLOAD_DIR, desPath, curEvent.FullPath);
                                }
                            }
                            else if (File.Exists(curEvent.FullPath))
                            {
                                _planVM.TransFileName = curEvent.FullPath;
                                bool? ret = this._fileIO.Do_Upload_File(desPath, curEvent.FullPath);
                                // In the event loop a retry result is not counted. Only
                                // CancelFlag, raised by a failed retry, affects the loop.
                                if (ret == false)
                                {
                                    MissionModeHandle(IO_ACTION.UPLOAD_FILE, desPath, curEvent.FullPath);
                                }
                            }
                            #endregion file changed or file created
                            break;
                        case WatcherChangeTypes.Deleted:
                            #region file or folder deleted
                            // Deletions reach the target only when IsSyncDel is on. Otherwise
                            // target copies stay after the source is removed.
                            if (_planVM.IsSyncDel)
                            {
                                desPath = Get_Target_Path(_planVM.DesFolder, curEvent.FullPath);
                                _planVM.TransFileName = Path.GetFileName(curEvent.FullPath);
                                if (!_fileIO.Do_Delete(desPath))
                                {
                                    MissionModeHandle(IO_ACTION.DELETE, desPath, "");
                                }
                            }
                            #endregion file or folder deleted
                            break;
                        case WatcherChangeTypes.Renamed:
                            #region file or folder renamed
                            // When the old target exists it is renamed in place to the event's
                            // Name, so the file is not sent again. Example: "C:\d\a.txt" renamed
                            // to "b.txt" renames ".../Drive#C/d/a.txt" to "b.txt".
                            RenamedEventArgs curRenamedEvent = (RenamedEventArgs)curEvent;
                            desPath = Get_Target_Path(_planVM.DesFolder, curRenamedEvent.OldFullPath);
                            _planVM.TransFileName = curRenamedEvent.Name;
                            if (_fileIO.Do_Exists(desPath))
                            {
                                if (!_fileIO.Do_Rename(desPath, curRenamedEvent.Name))
                                {
                                    MissionModeHandle(IO_ACTION.RENAME, desPath, curRenamedEvent.Name);
                                }
                            }
                            else
                            {
                                // With no old target to rename, the file is uploaded under its new
                                // path instead.
                                desPath = Get_Target_Path(_planVM.DesFolder, curRenamedEvent.FullPath);
                                bool? ret = this._fileIO.Do_Upload_File(desPath, curRenamedEvent.FullPath);
                                if (ret == false)
                                {
                                    MissionModeHandle(IO_ACTION.UPLOAD_FILE, desPath, curRenamedEvent.FullPath);
                                }
                            }
                            #endregion file or folder renamed
                            break;
                        default:
                            break;
                    }
                }
            }
            // Queued events left when the loop ends are dropped, and the next run starts with a
            // full pass instead.
            syncEventList.Stop();
            _eventSyncTasks.Clear();
        }

        /// <summary>
        ///  File Change Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_FileChanged(object sender, FileSystemEventArgs e)
        {
            // Runs on the watcher's thread. The write lock keeps the enqueue apart from the
            // worker's reads, and the event wakes an idle loop.
            _lockSyncTasksQueue.EnterWriteLock();
            _eventSyncTasks.Enqueue(e);
            _lockSyncTasksQueue.ExitWriteLock();
            _autoEventSync.Set();
        }

        /// <summary>
        /// Sync Task Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sync_TaskCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The sync loop only ends on cancel, so only the cancelled case is reported. That also
            // stops the plan and logs out.
            if (_fileIO.CancelFlag)
            {
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
                _fileIO.Logout();
                OnTaskCanceled(this);
            }
        }
        #endregion

        #region garbage data checker

        /// <summary>
        /// Delete Garbage Files 
        /// </summary>
        private void Delete_Garbage_Files(List<string> srcFileList, List<string> srcDirList)
        {
            // Runs only for sync plans with deletion mirroring, and never after a cancel. Only
            // targets of SrcFolderList entries are examined, so copies of single files are never
            // removed here.
            if (true == _planVM.IsSyncDel && _planVM.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS && !_fileIO.CancelFlag)
            {
                List<String> desPathList = new List<String>();
                List<String> desFileList = new List<String>();
                List<String> desDirList = new List<String>();
                foreach (String folderPath in this._planVM.SrcFolderList)
                {
                    desPathList.Add(this.Get_Target_Path(_planVM.DesFolder, folderPath));
                }
                foreach (String filePath in desPathList)
                {
                    // The target side is listed recursively for every source root, through the
                    // backend, so this works the same for local and FTP targets.
                    desFileList.AddRange(_fileIO.Do_Get_File_List(filePath, true));
                    desDirList.AddRange(_fileIO.Do_Get_Dir_List(filePath, true));
                }
                // Paths are normalised with BaseIO.ConverTo_Unix_Path_Format so they compare
                // against the forward-slash paths built by Get_Target_Path.
                desFileList = BaseIO.ConverTo_Unix_Path_Format(desFileList, true);
                desDirList = BaseIO.ConverTo_Unix_Path_Format(desDirList, true);

                // Except is a case-sensitive set difference. Example: a target
                // ".../Drive#C/d/old.txt" that no pass file maps to is deleted, while
                // ".../Drive#C/d/a.txt" is kept.
                List<string> GarbageFileList = desFileList.Except(srcFileList).ToList();
                List<string> GarbageDirList = desDirList.Except(srcDirList).ToList();
                // Files are removed before folders, and CancelFlag is checked after each delete.
                foreach (String path in GarbageFileList)
                {
                    _fileIO.Do_Delete_File(path);
                    if (_fileIO.CancelFlag)
                    {
                        return;
                    }
                }
                foreach (String path in GarbageDirList)
                {
                    _fileIO.Do_Delete_Dir(path);
                    if (_fileIO.CancelFlag)
                    {
                        return;
                    }
                }
            }
        }
        #endregion garbage data checker

        #region schedule mode thread

        /// <summary>
        /// Do Schedule Task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Do_Schedulde_Task(object sender, DoWorkEventArgs e)
        {
            // The next due time is written back into the plan's schedule, so the stored date and
            // time show the run being waited for.
            this._nextBackupTime = GetNextBackupTime(_planVM.SchedProperty);
            ScheduleProperty schedProperty = _planVM.SchedProperty;
            schedProperty.Year = _nextBackupTime.Year;
            schedProperty.Month = _nextBackupTime.Month;
            schedProperty.Day = _nextBackupTime.Day;
            schedProperty.Hour = _nextBackupTime.Hour;
            schedProperty.Min = _nextBackupTime.Minute;
            _planVM.SchedProperty = schedProperty;
            // Ticks are one second apart, so a run starts at most about a second after its due
            // time.
            _schedMonitorTimer.Interval = 1000;
            // The worker is restarted from Schedule_TaskCompleted on every scheduled cycle, so the
            // handler is taken off first and the timer keeps a single one.
            _schedMonitorTimer.Elapsed -= On_Sched_Monitor_Timeup;
            _schedMonitorTimer.Elapsed += On_Sched_Monitor_Timeup;
            _schedMonitorTimer.AutoReset = true;
            _schedMonitorTimer.Enabled = true;
            // Blocks the worker until the timer finds the time due, RunScheduleTaskRightNow fires,
            // or a close is requested.
            _autoEventSched.WaitOne();
            // This is set by CloseScheduleTask, or by the timer when a REPEAT_ONCE due time has
            // already passed by more than a second. A close runs no backup, so it reports no run.
            if (_bCloseSchedTask)
            {
                _schedMonitorTimer.Enabled = false;
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.NULL;
                return;
            }
            // The timer is stopped before the backup, so ticks do not fire during a long run.
            _schedMonitorTimer.Enabled = false;
            // The one-off pass logs in itself and stamps the start and last-backup times.
            Do_Backup_Once_Task(null, null);
            // Startup and one-time schedules run only once, so the completion handler closes them
            // instead of restarting the worker.
            if (_planVM.SchedProperty.Rtype == (int)CommDef.ID_REPEAT_TYPE.PROGRAM_START ||
                _planVM.SchedProperty.Rtype == (int)CommDef.ID_REPEAT_TYPE.ONCE)
            {
                _bCloseSchedTask = true;
            }

            // A cancelled cycle shows STOP. The completion handler reports the cancel and, unless
            // closing, starts waiting for the next due time.
            if (_fileIO.CancelFlag)
            {
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
                return;
            }
            // COMPLETED is set even when some files failed. The completion handler uses this state
            // to report success.
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.COMPLETED;
        }

        /// <summary>
        /// On Schedule Monitor Timeup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_Sched_Monitor_Timeup(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread on every tick. Example: due at 10:00:00 and a tick at
            // 10:00:00.4 gives -0.4 seconds, so the backup fires.
            TimeSpan toNextBackupTimeSpan = _nextBackupTime - DateTime.Now;
            // A REPEAT_ONCE due time more than one second in the past closes the task without
            // running it. For example, a REPEAT_ONCE time of yesterday ends the schedule.
            if (toNextBackupTimeSpan.TotalSeconds < -1 &&
                _planVM.SchedProperty.Rtype == (int)CommDef.ID_REPEAT_TYPE.ONCE)
            {
                _bCloseSchedTask = true;
                _autoEventSched.Set();
            }
            // Any other due time fires once it is reached, even when a tick comes late and the
            // time is already more than a second past.
            else if (toNextBackupTimeSpan.TotalSeconds <= 0)
            {
                _schedMonitorTimer.Enabled = false;
                _autoEventSched.Set();
            }
        }

        /// <summary>
        /// Schedule Task Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Schedule_TaskCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Logs out after each cycle, so every scheduled run logs in again through InitIO.
            if (null != _fileIO)
            {
                _fileIO.Logout();
            }
            // Only COMPLETED and STOP states are reported. A close before any run leaves the state
            // NULL, so only the close callback fires.
            if (_planVM.PlanState == (int)CommDef.ID_PLAN_STATE.COMPLETED)
            {
                OnTaskCompleted(this);
            }
            else if (_planVM.PlanState == (int)CommDef.ID_PLAN_STATE.STOP)
            {
                OnTaskCanceled(this);
            }
            // A closing schedule fires OnSchedTaskClose, after any completion callback, and the
            // worker is not restarted.
            if (_bCloseSchedTask)
            {
                OnSchedTaskClose(this);
                return;
            }
            // Restarting the worker repeats Do_Schedulde_Task, which works out the next due time
            // from the current clock.
            _bwPlanProcessor.RunWorkerAsync();
            // The progress totals are cleared for the next cycle's scan.
            _planVM.TransTotalSize = _planVM.TransSentSize = 0;
        }
        #endregion

        #region restore mode thread

        /// <summary>
        /// Do Restore Task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Do_Restore_Task(object sender, DoWorkEventArgs e)
        {
            // The restore lists hold target-side paths in the layout built by Get_Target_Path, and
            // each is mapped back to a local path.
            List<String> srcFileList = new List<String>();
            List<String> srcDirList = new List<String>();
            OnRestoreTaskStart(this);
            _planVM.UndoneFileCollection.Clear();
            _planVM.StartRunningTimeStructure = DateTime.Now;
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.INITIALIZING;
            // The login result is not checked here. A failed login raises CancelFlag, and the
            // cancel checks below end the restore.
            InitIO();
            // This must follow InitIO, which set OverWrite from the backup setting. Restore uses
            // its own overwrite choice.
            _fileIO.OverWrite = _planVM.RestoreOverWrite;
            for (int i = 0; i < _planVM.RestoreFileList.Count; i++)
            {
                srcFileList.Add(_planVM.RestoreFileList[i]);
            }
            // Files of every selected folder are listed first, then folders, each recursively
            // through the backend.
            for (int i = 0; i < _planVM.RestoreFolderList.Count; i++)
            {
                List<String> dirList = new List<String>();
                dirList = _fileIO.Do_Get_File_List(_planVM.RestoreFolderList[i], true);
                srcFileList.AddRange(dirList);
                if (_fileIO.CancelFlag)
                {
                    return;
                }
            }
            for (int i = 0; i < _planVM.RestoreFolderList.Count; i++)
            {
                List<String> dirList = new List<String>();
                dirList = _fileIO.Do_Get_Dir_List(_planVM.RestoreFolderList[i], true);
                srcDirList.AddRange(dirList);
                if (_fileIO.CancelFlag)
                {
                    return;
                }
            }
            // Local folders are created before downloads. A folder that cannot be created is
            // skipped silently.
            foreach (String dir in srcDirList)
            {
                String restoreToLocal = Get_Restore_ToLocal_Path(dir);
                try
                {
                    Directory.CreateDirectory(restoreToLocal);
                }
                catch (Exception)
                { }
            }
            _planVM.ScanFilesCount = srcFileList.Count;
            _planVM.ScanFilesIndex = 0;
            _planVM.ScanStatus = "";
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.SCANNING;
            _planVM.TransSentSize = 0;
            _planVM.TransTotalSize = 0;
            // Sizes come from the backend, because the files are on the target rather than on
            // local disk.
            foreach (String filePath in srcFileList)
            {
                _planVM.TransTotalSize += _fileIO.Do_Get_FileSize(filePath);
                _planVM.ScanStatus = string.Format("{0}: {1}/{2}", LanguageControl.Get_String("str_state_scanning_tip"), ++_planVM.ScanFilesIndex, _planVM.ScanFilesCount);
                if (_fileIO.CancelFlag)
                {
                    return;
                }
            }
            // Restore shows the same transfer state as backup while it downloads.
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.BACKUP;
            for (int fileCnt = 0; fileCnt < srcFileList.Count; fileCnt++)
            {
                string desPath = Get_Restore_ToLocal_Path(srcFileList[fileCnt]);
                _planVM.TransFileName = Path.GetFileName(srcFileList[fileCnt]);
                bool? ret = this._fileIO.Do_Download_File(srcFileList[fileCnt], desPath);
                // A cancel during a download ends the restore before the file is counted.
                if (_fileIO.CancelFlag)
                {
                    return;
                }
                if (ret == true)
                {
                    SuccessedCount++;
                    continue;
                }
                else if (ret == false)
                {
                    // The retry handler gets the target path first and the local path second, the
                    // order Do_Download_File expects.
                    ret = MissionModeHandle(IO_ACTION.DOWNLOAD_FILE, srcFileList[fileCnt], desPath);
                    if (ret == true)
                    {
                        ++_successedCount;
                    }
                    else if (ret == false)
                    {
                        _failCount++;
                        _planVM.UndoneFileCollection.Add(srcFileList[fileCnt]);
                    }
                }
            }
        }

        /// <summary>
        /// Restore Task Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Restore_TaskCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unlike backup, the callback fires before the state is set, and logout comes last.
            if (_fileIO.CancelFlag)
            {
                OnRestoreTaskCanceled(this);
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
            }
            else
            {
                OnRestoreTaskCompleted(this);
                _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.COMPLETED;
            }
            _fileIO.Logout();
        }
        #endregion

        #region utility

        /// <summary>
        /// Init IO and Login
        /// </summary>
        /// <returns></returns>
        private bool InitIO()
        {
            // NAS, local and Samba targets all use LocalIO, while FTP gets FtpIO with the plan's
            // connection mode, protocol type and port.
            switch ((CommDef.ID_BACKUP_TARGET)_planVM.Target)
            {
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_NAS:
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_LOCAL:
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_SAMBA:
                    this._fileIO = new LocalIO();
                    break;
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_FTP:
                    this._fileIO = new FtpIO();
                    _fileIO.FtpConfig.Mode = (FTP_Config.ConnectionMode)_planVM.FTPMode;
                    _fileIO.FtpConfig.Type = (FTP_Config.ProtocolType)_planVM.FTPType;
                    _fileIO.FtpConfig.Port = _planVM.Port;
                    break;
            }
            // Progress, cancel and error callbacks are wired before login, so errors raised during
            // login are logged too.
            this._fileIO.TransCountChange = this.On_TransCountChange;
            this._fileIO.TransCanceled = this.On_TransCanceled;
            this._fileIO.ErrHandler = this.On_IO_ErrorHandle;
            this._fileIO.OverWrite = _planVM.OverWrite;
            // A failed login raises CancelFlag, so every later cancel check stops the run even
            // when the caller ignores the result.
            if (false == this._fileIO.Login(_planVM.EncryptIP, _planVM.UserName, _planVM.PassWord))
            {
                _fileIO.CancelFlag = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calculate Total Size For Upload Task
        /// </summary>
        /// <param name="uploadFileList"></param>
        /// <returns></returns>
        private long CalculateUploadTotalSize(List<String> uploadFileList)
        {
            // Also resets the scan counters the UI shows, and removes files that no longer exist
            // from the list it is given. Example: files of 100 and 200 bytes plus one missing file
            // return 300, leave two entries and add one failure.
            long totalSize = 0;
            List<String> needRemoveList = new List<String>();
            _planVM.ScanFilesCount = uploadFileList.Count;
            _planVM.ScanFilesIndex = 0;
            _planVM.ScanStatus = "";
            _planVM.TransSentSize = 0;
            _planVM.TransTotalSize = 0;
            foreach (String filePath in uploadFileList)
            {
                // A missing file is reported as an error, counted as a failure and added to the
                // undone list, so the upload loop never tries it.
                if (!File.Exists(filePath))
                {
                    needRemoveList.Add(filePath);
                    FileNotFoundException fileEx = new FileNotFoundException();
                    Exception ex = new Exception(fileEx.Message + filePath);
                    On_IO_ErrorHandle("CalculateUploadTotalSize", ex);
                    ++_failCount;
                    _planVM.UndoneFileCollection.Add(filePath);
                    continue;
                }
                FileInfo curFileInfo = new FileInfo(filePath);
                totalSize += curFileInfo.Length;
                // The scan index counts only files found, so it can finish below ScanFilesCount
                // when some are missing.
                _planVM.ScanStatus = string.Format("{0}: {1}/{2}", LanguageControl.Get_String("str_state_scanning_tip"), ++_planVM.ScanFilesIndex, _planVM.ScanFilesCount);
                if (_fileIO.CancelFlag)
                {
                    break;
                }
            }
            // Removal happens after the loop, even after a cancel break, because foreach forbids
            // changing the list while it runs.
            foreach (String remoeFilePath in needRemoveList)
            {
                uploadFileList.Remove(remoeFilePath);
            }
            return totalSize;
        }

        /// <summary>
        /// Get NextBackupTime
        /// </summary>
        /// <param name="sched"></param>
        /// <returns></returns>
        private DateTime GetNextBackupTime(ScheduleProperty sched)
        {
            // Starts from today at the scheduled hour and minute with zero seconds. A negative
            // span means that time has already passed today. Example: now 09:00:30 with a 09:00
            // schedule gives -30 seconds, so daily, weekly and monthly schedules move to a later
            // day.
            DateTime nextTime = new DateTime();
            DateTime today = DateTime.Now;
            nextTime = new DateTime(today.Year, today.Month, today.Day, sched.Hour, sched.Min, 0);
            TimeSpan todayTimeSpan = nextTime - today;
            switch (sched.Rtype)
            {
                // One-time schedules use their stored date as it is, even when it is in the past.
                // The timer then closes the task.
                case (int)CommDef.ID_REPEAT_TYPE.ONCE:
                    nextTime = new DateTime(sched.Year, sched.Month, sched.Day, sched.Hour, sched.Min, 0);
                    break;
                // Example: at 14:30 a daily 09:00 schedule moves to tomorrow at 09:00, while at
                // 08:00 it stays today.
                case (int)CommDef.ID_REPEAT_TYPE.DAILY:
                    if (todayTimeSpan.TotalSeconds < 0)
                    {
                        nextTime = nextTime.AddDays(1);
                    }
                    break;
                case (int)CommDef.ID_REPEAT_TYPE.MONTHLY:
                    if (todayTimeSpan.TotalSeconds < 0)
                    {
                        nextTime = nextTime.AddDays(1);
                    }
                    // ScheMonth is indexed by day of month minus one. Days are stepped forward
                    // until a flagged day is reached, crossing into later months if needed.
                    // Example: only index 14 set, on the 20th, gives the 15th of next month.
                    int nextMonthDayIndex = nextTime.Day - 1;
                    while (!sched.ScheMonth[nextMonthDayIndex])
                    {
                        nextTime = nextTime.AddDays(1);
                        nextMonthDayIndex = nextTime.Day - 1;
                    }
                    break;
                case (int)CommDef.ID_REPEAT_TYPE.WEEKLY:
                    if (todayTimeSpan.TotalSeconds < 0)
                    {
                        nextTime = nextTime.AddDays(1);
                    }
                    // DayOfWeek counts Sunday as 0. Adding 6 modulo 7 gives Monday 0 through
                    // Sunday 6, which is how ScheWeek is indexed.
                    int nextWeekIndex = ((int)nextTime.DayOfWeek + 6) % 7;
                    while (!sched.ScheWeek[nextWeekIndex])
                    {
                        nextTime = nextTime.AddDays(1);
                        nextWeekIndex = ((int)nextTime.DayOfWeek + 6) % 7;
                    }
                    break;
                case (int)CommDef.ID_REPEAT_TYPE.PROGRAM_START:
                    // Startup schedules are due now, so the timer's first tick fires them.
                    nextTime = DateTime.Now;
                    break;
            }
            return nextTime;
        }

        /// <summary>
        ///  get restore destination path
        /// </summary>
        /// <param name="restoreSrc"></param>
        /// <returns></returns>
        private String Get_Restore_ToLocal_Path(String restoreSrc)
        {
            // Maps a target-side path back to a local one, reversing Get_Target_Path.
            String result = "";
            string tmpDesPath = "";
            if (_planVM.RestoreDesFolder == "")
            {
                // With no restore folder, files go back to their original drive. Example:
                // ".../PC1@bob/Drive#C/Data/a.txt" gives "Drive#C/Data/a.txt", drive letter "C" at
                // index 6, and "C:/Data/a.txt". The path must contain "Drive#", or Remove throws.
                tmpDesPath = restoreSrc.Remove(0, restoreSrc.IndexOf("Drive#"));
                String diskID = tmpDesPath.Substring(6, 1);
                result = diskID + ":" + tmpDesPath.Remove(0, 7);
            }
            else
            {
                // With a restore folder, the DALTANIA/<machine>@<user>/Drive#X tree is recreated
                // under that folder.
                tmpDesPath = restoreSrc.Remove(0, restoreSrc.IndexOf("DALTANIA"));
                result = string.Format("{0}/{1}", _planVM.RestoreDesFolder, tmpDesPath);
            }
            // Forward slashes are turned back into Windows separators for local file calls.
            result = result.Replace("/", "\\");
            return result;
        }

        /// <summary>
        /// Get Enum Files and Folders
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private EnumResult GetEnumResult(string folderPath)
        {
            // Lists one level with SafeFileEnumerator and recurses into each accepted folder.
            // Folders come out parent before child, which Do_Backup_Once_Task relies on when it
            // creates them.
            EnumResult enumResult = new EnumResult();
            IEnumerable<String> curEnumFileList = SafeFileEnumerator.EnumerateFiles(folderPath, "*", SearchOption.TopDirectoryOnly);
            IEnumerable<String> curEnumFolderList = SafeFileEnumerator.EnumerateDirectories(folderPath, "*", SearchOption.TopDirectoryOnly);
            // CancelFlag is checked once per folder visited, so a cancel during a deep scan ends
            // it one folder at a time.
            if (_fileIO.CancelFlag)
            {
                return enumResult;
            }
            foreach (String filePath in curEnumFileList)
            {
                if (BaseIO.IsNormalAttributes(new FileInfo(filePath)))
                {
                    _planVM.ScanStatus = filePath;
                    enumResult.Files.Add(filePath);
                }
            }
            foreach (String folder in curEnumFolderList)
            {
                // A folder rejected by IsNormalAttributes is skipped along with everything beneath
                // it.
                if (BaseIO.IsNormalAttributes(new DirectoryInfo(folder)))
                {
                    _planVM.ScanStatus = folder;
                    enumResult.Folders.Add(folder);
                    EnumResult nextResult = GetEnumResult(folder);
                    enumResult.Files.AddRange(nextResult.Files);
                    enumResult.Folders.AddRange(nextResult.Folders);
                }
            }
            return enumResult;
        }

        /// <summary>
        /// Exclusion Filter Check
        /// </summary>
        private bool ExclusionFilterCheck(FilterCollection excFilters, string filePath)
        {
            // Returns true at the first match. A CUSTOM category uses each entry as a whole
            // wildcard against the full path, without checking the entry's own Enable. Other
            // categories match "*.<ext>", skipping disabled entries and "All". Example: ext "tmp"
            // becomes "*.tmp" and matches "C:\d\x.tmp".
            foreach (FilterType type in excFilters)
            {
                if (!type.Enable)
                {
                    continue;
                }
                if (type.TypeName == FilterType.Category.CUSTOM)
                {
                    foreach (FilterType.FilterExt ext in type.FilterExtlist)
                    {
                        if (FilterType.WildcardMatch(ext.ExtFileName, filePath, false))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    foreach (FilterType.FilterExt ext in type.FilterExtlist)
                    {
                        if (!ext.Enable || ext.ExtFileName == "All")
                        {
                            continue;
                        }

                        if (FilterType.WildcardMatch("*." + ext.ExtFileName, filePath, false))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///  Inclusion Filter Check
        /// </summary>
        private bool InclusionFilterCheck(FilterCollection incFilters, string filePath)
        {
            // Same matching rules as ExclusionFilterCheck, but a match here means the path is
            // kept.
            foreach (FilterType type in incFilters)
            {
                if (!type.Enable)
                {
                    continue;
                }
                if (type.TypeName == FilterType.Category.CUSTOM)
                {
                    foreach (FilterType.FilterExt ext in type.FilterExtlist)
                    {
                        if (FilterType.WildcardMatch(ext.ExtFileName, filePath, false))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    foreach (FilterType.FilterExt ext in type.FilterExtlist)
                    {
                        if (!ext.Enable || ext.ExtFileName == "All")
                        {
                            continue;
                        }

                        if (FilterType.WildcardMatch("*." + ext.ExtFileName, filePath, false))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// check filter is enabled
        /// </summary>
        /// <param name="incFilters"></param>
        /// <returns></returns>
        private bool IsIncFilterEnable(FilterCollection incFilters)
        {
            // True when any enabled category holds any enabled entry. Callers use this to decide
            // whether an inclusion filter applies at all.
            foreach (FilterType type in incFilters)
            {
                if (!type.Enable)
                {
                    continue;
                }
                foreach (FilterType.FilterExt ext in type.FilterExtlist)
                {
                    if (!ext.Enable)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mission Mode Loss Protect Handle
        /// </summary>
        private bool? MissionModeHandle(IO_ACTION action, String paramPath1, String paramPath2)
        {
            // Acts only when retry is enabled and CheckConnection reports the connection lost.
            // Otherwise it returns false at once, and the caller counts a failure.
            if (_planVM.Retry_Enable && !_fileIO.CheckConnection(paramPath1))
            {
                int retryLimit = 0;
                int retryInterval = 0;
                // Retry by time 
                if (_planVM.Retry_Type == (int)CommDef.ID_BACKUP_MISSION_RETRY.MISSION_RETRY_BY_TIME)
                {
                    retryLimit = _planVM.Retry_Time;
                    retryInterval = 1;
                }
                // Retry by time slice
                else if (_planVM.Retry_Type == (int)CommDef.ID_BACKUP_MISSION_RETRY.MISSION_RETRY_BY_TIME_SLICE)
                {
                    retryLimit = _planVM.Retry_TimeSlice * 60;
                    retryInterval = _planVM.Retry_TimeInterval;
                }
                // Bytes already counted for the interrupted transfer will be sent again, so the
                // total grows by that amount and the percentage stays consistent.
                if (_fileIO.CurTransSize > 0)
                {
                    _planVM.TransTotalSize += _fileIO.CurTransSize;
                    _fileIO.CurTransSize = 0;
                }
                for (int retryCnt = 0; retryCnt < retryLimit && false == _fileIO.CancelFlag; retryCnt += retryInterval)
                {
                    bool? bRet = false;
                    // Each attempt waits the retry interval, in both modes, or stops early once
                    // CancelFlag is raised.
                    SpinWait.SpinUntil(() => _fileIO.CancelFlag == true, _planVM.Retry_TimeInterval * 1000);
                    LogCtrl.Log.WriteRetryStartMessage(_planVM.PlanName);
                    _fileIO.Logout();

                    // The first successful login ends the retries. The action runs once more and
                    // its result is returned, whatever it is.
                    if (_fileIO.Login(_planVM.EncryptIP, _planVM.UserName, _planVM.PassWord))
                    {
                        LogCtrl.Log.WriteLoginSuccessMessage(_planVM.PlanName, _planVM.IP);
                        switch (action)
                        {
                            case IO_ACTION.UPLOAD_FILE:
                                bRet = _fileIO.Do_Upload_File(paramPath1, paramPath2);
                                break;
                            case IO_ACTION.UPLOAD_DIR:
                                bRet = _fileIO.Do_Upload_Dir(paramPath1, paramPath2);
                                break;
                            case IO_ACTION.DOWNLOAD_FILE:
                                bRet = _fileIO.Do_Download_File(paramPath1, paramPath2);
                                break;
                            case IO_ACTION.DOWNLOAD_DIR:
                                bRet = _fileIO.Do_Download_Dir(paramPath1, paramPath2);
                                break;
                            case IO_ACTION.DELETE:
                                bRet = _fileIO.Do_Delete(paramPath1);
                                break;
                            case IO_ACTION.RENAME:
                                bRet = _fileIO.Do_Rename(paramPath1, paramPath2);
                                break;
                        }
                        return bRet;
                    }
                    else
                    {
                        LogCtrl.Log.WriteLoginFailMessage(_planVM.PlanName, _planVM.IP);
                    }
                }
                // When every reconnect fails, CancelFlag is raised so the whole run stops rather
                // than failing file after file.
                LogCtrl.Log.WriteRetryFailMessage(_planVM.PlanName);
                _fileIO.CancelFlag = true;
            }
            return false;
        }

        /// <summary>
        /// on transfer count handler
        /// </summary>
        /// <param name="count"></param>
        private void On_TransCountChange(long count)
        {
            // count is the number of bytes just sent. A zero total skips the update to avoid
            // dividing by zero. Example: 250 of 1000 bytes sent gives Progress 25.
            if (_planVM.TransTotalSize != 0)
            {
                _planVM.TransSentSize += count;
                _planVM.Progress = (int)(((double)_planVM.TransSentSize / (double)_planVM.TransTotalSize) * 100);
            }
        }

        /// <summary>
        /// on transfer canceled handler
        /// </summary>
        private void On_TransCanceled()
        {
            // A cancelled transfer stops the plan, and in sync mode wakes the event loop so it
            // sees CancelFlag.
            _planVM.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
            if (_planVM.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS)
            {
                _autoEventSync.Set();
            }
        }

        /// <summary>
        /// on io error message handler
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="ex"></param>
        private void On_IO_ErrorHandle(string methodName, Exception ex)
        {
            // Messages carry EncryptIP, which is swapped for the plain IP before logging and
            // storing, while the original exception is kept as the inner exception. An empty
            // EncryptIP is skipped because String.Replace throws on an empty search string.
            String exMessage = ex.Message;
            if (_planVM.EncryptIP != "")
            {
                exMessage = ex.Message.Replace(_planVM.EncryptIP, _planVM.IP);
            }
            Exception modifyEx = new Exception(exMessage, ex);
            LogCtrl.Log.WriteErrorMessage(_planVM.PlanName, modifyEx);
            ErrorExceptionList.Add(modifyEx);
        }

        /// <summary>
        /// Sync Folders Change Mornitor Error Message Handler
        /// </summary>
        /// <param name="e"></param>
        private void On_FileMonitor_Error(Exception e)
        {
            // Watcher errors are only logged, and the sync loop keeps running.
            Log.WriteErrorMessage(_planVM.PlanName, e);
        }

        #endregion utility
    }
}
