/*
 * Watches source folders, one FileSystemWatcher per path, and passes file changes to a
 * caller-supplied handler in debounced batches. Events from all watchers land in a shared list,
 * and each one restarts a one-shot timer. Once no event has arrived for the timeout, OnTimer takes
 * the batch, merges temp-file save sequences into one Changed event, drops Changed events on
 * folders and invokes the handler for each remaining event. Files that cannot be opened yet are
 * queued for the next round. Watcher errors trigger a notification and a rebuild of all watchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;


namespace BackupPlan.IO
{
    public class SyncWatcher
    {
        /// <summary>
        /// Mutex is very serious, createa naed mutex to prevent multiple plan operation
        /// </summary>
        private const string _mutexName = "FSW";

        private int _timeoutMillis;
        private int _retryTimeoutMillis;
        private bool _bErrorProcessing;
        
        List<string> _srcPaths = new List<string>();
        List<FileSystemWatcher> _fswList = new List<FileSystemWatcher>();
        /// <summary>
        /// _eventList collects raw events between timer runs, and _reportEvent is the batch OnTimer
        /// works on; both are touched only while holding the named mutex.
        /// </summary>
        List<FileSystemEventArgs> _eventList = new List<FileSystemEventArgs>();
        List<FileSystemEventArgs> _reportEvent;

        FileSystemEventHandler _fswEvnetHandler;
        System.Threading.Timer _timer;
        public DelegateWatcherErrorMethod OnWatcherError;

        public bool IncludeSubdirectories { get; set; }
        public int BufferSize { get; set; }
        public NotifyFilters NotifyFilter { get; set; }                     // what you want to watch
        public delegate void DelegateWatcherErrorMethod(Exception e);  
  
        public SyncWatcher(FileSystemEventHandler fswEventHandler, int timeoutMillis = 500, int retryTimeoutMillis = 500)
        {
            _timeoutMillis = timeoutMillis;
            _fswEvnetHandler = fswEventHandler;
            _retryTimeoutMillis = retryTimeoutMillis;
            // The timer is created disabled, and each event calls Change(timeout, -1), which
            // replaces any pending due time instead of adding a second callback. With the default
            // 500 ms, events at 0, 200 and 400 ms give a single OnTimer call at about 900 ms.
            _timer = new Timer(new TimerCallback(OnTimer), null, -1, -1);
            _reportEvent = new List<FileSystemEventArgs>();

            IncludeSubdirectories = true;
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite
                            | NotifyFilters.CreationTime;

            BufferSize = 8192;           
        }

        public void Start(List<string> srcPaths)
        {
            _srcPaths = srcPaths;
            // All watchers are built before any is enabled, so if a path is invalid and InitFSW
            // throws, no watcher raises events; the ones already built stay in the list until Stop
            // disposes them.
            InitFSW(srcPaths);

            foreach(FileSystemWatcher fsw in _fswList)
                fsw.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            foreach (FileSystemWatcher fsw in _fswList)
            {
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
            }
            
            _fswList.Clear();
        }
        
        /// <summary>
        /// Initializes FSW.
        /// </summary>
        private void InitFSW(List<string> srcPaths)
        {
            FileSystemWatcher fsw;
            foreach (string srcPath in srcPaths)
            {
                fsw = new FileSystemWatcher();
                fsw.Path = srcPath;

                //  sub directory watched
                fsw.IncludeSubdirectories = IncludeSubdirectories;

                // need mass file change ?  2048 is min could set
                fsw.InternalBufferSize = BufferSize;

                //  notify filter
                fsw.NotifyFilter = NotifyFilter; 
               
                fsw.Filter = "*.*";

                //  event filter
                fsw.Changed += new FileSystemEventHandler(On_FileChanged);
                fsw.Created += new FileSystemEventHandler(On_FileChanged);
                fsw.Deleted += new FileSystemEventHandler(On_FileChanged);
                // Renamed resolves to the RenamedEventArgs overload below, which keeps the old
                // name; the other three events share the plain overload.
                fsw.Renamed += new RenamedEventHandler(On_FileChanged);

                //  event error
                fsw.Error += new ErrorEventHandler(On_FSW_Error);

                _fswList.Add(fsw);
            }
        }

        /// <summary>
        /// Captures the FSW rename event.
        /// </summary>
        private void On_FileChanged(object sender, RenamedEventArgs e)
        {
            // The mutex is named, so it is shared by every SyncWatcher in every process on the
            // machine; events from all of them are serialized through it, and the timer is
            // restarted only after release.
            Mutex mux = new Mutex(false, _mutexName);
            mux.WaitOne();

            // Drops an event whose path's last event in the batch has the same change type, so a
            // create after a delete of the same path is kept.
            var index = _eventList.FindLastIndex(x => x.FullPath.Equals(e.FullPath));
            if (index == -1 || _eventList[index].ChangeType != e.ChangeType)
            {
                // The copy is rebuilt from the directory of FullPath and the bare file names, so
                // its FullPath is unchanged and OldFullPath is the old file name in that same
                // directory.
                RenamedEventArgs rn = new RenamedEventArgs(e.ChangeType, Path.GetDirectoryName(e.FullPath), Path.GetFileName(e.Name), Path.GetFileName(e.OldName));
                _eventList.Add(rn);
            }

            mux.ReleaseMutex();
            mux.Dispose();
            _timer.Change(_timeoutMillis, -1);
        }

        /// <summary>
        /// Captures any FSW event other than rename.
        /// </summary>
        private void On_FileChanged(object sender, FileSystemEventArgs e)
        {
            Mutex mux = new Mutex(false, _mutexName);
            mux.WaitOne();

            // Same de-duplication as for renames: for Changed, Changed, Deleted, Created on one
            // path, the second Changed is dropped and the other three are kept in order.
            var index = _eventList.FindLastIndex(x => x.FullPath.Equals(e.FullPath));
            if (index == -1 || _eventList[index].ChangeType != e.ChangeType)
            {
                _eventList.Add(e);
            }

            mux.ReleaseMutex();
            mux.Dispose();
            _timer.Change(_timeoutMillis, -1);
        }

        private void On_FSW_Error(object sender, System.IO.ErrorEventArgs e)
        {
            // The flag keeps Error events that arrive during a restart from starting a second
            // restart loop. It is read and set under a lock, so two watchers failing at once
            // start one loop.
            bool bRestart;
            lock (_fswList)
            {
                bRestart = (_bErrorProcessing == false);
                _bErrorProcessing = true;
            }
            if (bRestart)
            {

                if (OnWatcherError != null)
                {
                    Exception ex = e.GetException();
                    OnWatcherError(ex);
                }

                bool bSuccess = false;
                // Rebuilds every watcher for the saved paths until Start succeeds, for example
                // once a missing source folder exists again; this blocks the thread that raised
                // Error for as long as it takes.
                while (bSuccess == false)
                {
                    try
                    {
                        Stop();
                        Start(_srcPaths); //this fail when before start, delete source manually
                        bSuccess = true;
                    }
                    catch
                    {
                        bSuccess = false;
                        // bSuccess is false here, so SpinUntil never sees its condition met and
                        // waits the full 3000 ms before the next attempt.
                        SpinWait.SpinUntil(() => bSuccess, 3000);
                    }
                }

                _bErrorProcessing = false;
            }
        }

        private void OnTimer(object state)
        {

            Mutex mux = new Mutex(false, _mutexName);
            mux.WaitOne();                              // mutex must release in end of function, or replication disrupt

            // Pending events move into the report batch and _eventList is emptied; events arriving
            // during processing wait on the mutex and go into the next round.
            _reportEvent.AddRange(_eventList);          // add list is simply than clone          
            _eventList.Clear();

            // type1: create - delete - change
            // type2: delete - create - change
            // type3: create - create - change
            _reportEvent = CheckFileModifyBehavior(_reportEvent);

            _reportEvent = FilterFolderChangeEvent(_reportEvent);    // directory change event is not needed           

            foreach (FileSystemEventArgs e in _reportEvent)
            {
                // Deleted events are sent without checks because the path no longer exists to
                // open; every other event needs its path to pass BaseIO.IsNormalAttributes and to
                // open for reading.
                if (e.ChangeType == WatcherChangeTypes.Deleted)
                {
                    // BeginInvoke runs the handler on a thread-pool thread and returns at once, so
                    // handlers for one batch may run concurrently and finish out of order.
                    _fswEvnetHandler.BeginInvoke(this, e, null, null);
                }
                else if (BaseIO.IsNormalAttributes(e.FullPath))
                {
                    if (IsFileReady(e.FullPath))
                    {
                        _fswEvnetHandler.BeginInvoke(this, e, null, null);
                    }
                    else
                    {
                        // This thread already holds the named mutex, so this nested WaitOne
                        // returns at once and the matching ReleaseMutex only lowers its count; the
                        // event is retried after another timeout.
                        mux.WaitOne();                                      // waiting timer finish and get _eventList
                        _eventList.Add(e);
                        mux.ReleaseMutex();                                 // prevent share variable change

                        _timer.Change(_timeoutMillis, -1);
                    }
                }
            }

            _reportEvent.Clear();
            mux.ReleaseMutex();
            mux.Dispose();
        }

        private bool IsFileReady(string fullPath)
        {
            bool bResult = false;

            try
            {
                // A folder counts as ready at once; a file is ready only if it can be opened for
                // reading while others keep read and write access, so a file still held
                // exclusively by another program returns false.
                if (Directory.Exists(fullPath) == true)
                {
                    bResult = true;
                }
                else
                {
                    using (Stream inputStream = File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (inputStream != null)
                            bResult = true;
                    }
                }
            }
            catch (Exception)
            {
                bResult = false;
            }

            return bResult;
        }

        // type1: create - delete - change
        // type2: delete - create - change
        // type3: create - create - change
        private List<FileSystemEventArgs> CheckFileModifyBehavior(List<FileSystemEventArgs> evQueue)
        {
            List<FileSystemEventArgs> removeEvList = new List<FileSystemEventArgs>();
            List<FileSystemEventArgs> addEvList = new List<FileSystemEventArgs>();
            List<string> addSuccessfulTmpFileOldName = new List<string>();

            string originFilePath = "";
            string tmpFilePath = "";            // new file
            string prevFilePath = "";           // old file            

            for (int i = 0; i < evQueue.Count; i++)
            {
                // Finds a save done through a temporary file: the original is renamed to a .tmp
                // name, another file is renamed to the original name, and the .tmp file is
                // deleted. For report.doc renamed to A1.tmp, then B2 renamed to report.doc, then
                // A1.tmp deleted, the three events and every event on B2 are removed and one
                // Changed for report.doc is appended.
                if (evQueue.ElementAt(i).ChangeType == WatcherChangeTypes.Renamed &&
                    Path.GetExtension(evQueue.ElementAt(i).Name) == ".tmp")             
                {
                    // rename to .tmp, save rename events
                    RenamedEventArgs rn = evQueue.ElementAt(i) as RenamedEventArgs;     // origin name                
                    originFilePath = rn.OldFullPath;                                    // save origin file name
                    tmpFilePath = rn.FullPath;                                          // excel *.tmp
                    
                    for (int j = i; j < evQueue.Count; j++)
                    {
                        if (evQueue.ElementAt(j).ChangeType == WatcherChangeTypes.Renamed &&
                            evQueue.ElementAt(j).FullPath == originFilePath)
                        {
                            RenamedEventArgs rn2 = evQueue.ElementAt(j) as RenamedEventArgs;
                            prevFilePath = rn2.OldFullPath;
                            
                            for (int k = 0; k < evQueue.Count; k++)
                            {
                                if (evQueue.ElementAt(k).ChangeType == WatcherChangeTypes.Deleted &&
                                    evQueue.ElementAt(k).FullPath == tmpFilePath)
                                {
                                    removeEvList.Add(evQueue.ElementAt(i));
                                    removeEvList.Add(evQueue.ElementAt(j));
                                    removeEvList.Add(evQueue.ElementAt(k));

                                    addSuccessfulTmpFileOldName.Add(prevFilePath);
                                    addEvList.Add(new FileSystemEventArgs(WatcherChangeTypes.Changed,
                                                                          Path.GetDirectoryName(originFilePath), 
                                                                          Path.GetFileName(originFilePath)));
                                    break;
                                }
                            }
                            break;
                        }
                    }

                }
            }

            foreach (string tmpFileA in addSuccessfulTmpFileOldName)
            {
                // RemoveAll changes the caller's list in place, while Except below builds a new
                // list; Except compares by reference, so only the exact event objects collected
                // above are removed.
                evQueue.RemoveAll(x => x.FullPath == tmpFileA);                 // remove OldTmpFile change event
            }

            evQueue = evQueue.Except(removeEvList).ToList();
            evQueue.AddRange(addEvList);

            return evQueue;
        }

        // filter folder change event
        private List<FileSystemEventArgs> FilterFolderChangeEvent(List<FileSystemEventArgs> _reportEvent)
        {
            List<FileSystemEventArgs> fileEv = new List<FileSystemEventArgs>();

            foreach (FileSystemEventArgs e in _reportEvent)
            {
                // important bug fix, between timer event interval
                // there is file duplicate event which type is Changed, filter it.
                // Issue : PYAFFI-8
                if (e.ChangeType != WatcherChangeTypes.Changed || Directory.Exists(e.FullPath) == false)
                {
                    // Created, Deleted and Renamed events for folders are kept; only a Changed
                    // event on a path that currently exists as a folder is dropped.
                    fileEv.Add(e);
                }
            }

            return fileEv;
        }
    }
}
