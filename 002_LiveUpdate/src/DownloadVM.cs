/*
 * Fetches update information over HTTP and then downloads a patch file, reporting each outcome
 * through an event. DownloadUpdateInfo reads a JSON document on a BackgroundWorker thread in
 * chunks of 1024 characters and advances Progress as it goes. When the worker finishes, the
 * section keyed by the running App's argName fills NewestVer, NewestLink and NewestNote, and
 * Event_Download_Info_Completed is raised. DownloadUpdatePatch relies on NewestLink already being
 * set: it downloads from it with WebClient, copies the percentage into Progress and raises
 * Event_Download_Patch_Completed. The info server host is read from a per-user registry value.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using ASTUIExtendAPI.MVVM;

using System.ComponentModel;

namespace LiveUpdate
{
    public enum DownloadVMResult
    {
        Success,
        Fail
    }

    public class DownloadVM : ViewModelBase
    {
        #region ============ Defines ============
        /// <summary>
        /// Starts as Success, so a handler only has to overwrite it when something fails.
        /// </summary>
        public class DownloadEventArgs : EventArgs
        {
            public DownloadVMResult Result;
            public DownloadEventArgs()
            {
                Result = DownloadVMResult.Success;
            }
        }

        public const string REG_KEY_PATH = @"Software\DALTANIA\LiveUpdate";
        #endregion

        #region ============ Public Data ============
        public string NewestVer { get; set; }
        public string NewestLink { get; set; }
        public string NewestNote { get; set; }
        /// <summary>
        /// Every set raises PropertyChanged, so bound views follow both the info read and the patch
        /// download.
        /// </summary>
        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public event EventHandler<DownloadEventArgs> Event_Download_Info_Completed;
        public event EventHandler<DownloadEventArgs> Event_Download_Patch_Completed;
        #endregion

        #region ============ Private Data ============
        private BackgroundWorker _bwUpdateInfo = new BackgroundWorker();
        private double _progress;
        private string _appUpdateJson;
        private WebClient _dlPatch = new WebClient();
        #endregion

        #region ============ Public Invoke Method ===========
        /// <summary>
        /// Cancellation is enabled so that CancelDownloadUpdateInfo can request a stop, which the
        /// read loop checks once per chunk.
        /// </summary>
        public void DownloadUpdateInfo()
        {
            // Setup BackgroundWorker to handle downloading update info in separate thread
            _bwUpdateInfo.WorkerSupportsCancellation = true;
            _bwUpdateInfo.DoWork += new DoWorkEventHandler(DoDownloadUpdateInfo);
            _bwUpdateInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AfterDownloadUpdateInfo);
            _bwUpdateInfo.RunWorkerAsync();
        }
        public void CancelDownloadUpdateInfo()
        {
            if (_bwUpdateInfo.IsBusy)
                _bwUpdateInfo.CancelAsync();
        }
        /// <summary>
        /// NewestLink must hold an absolute URI, or the Uri constructor throws before any download
        /// starts.
        /// </summary>
        public void DownloadUpdatePatch(string patchFileName)
        {
            // Download the file in another thread
            Progress = 0;
            _dlPatch.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadPatchCompleted);
            _dlPatch.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadPatchProgressChanged);
            Uri url = new Uri(NewestLink);
            _dlPatch.DownloadFileAsync(url, patchFileName);
        }
        public void CancelDownloadUpdatePatch()
        {
            if (_dlPatch.IsBusy)
                _dlPatch.CancelAsync();
        }
        #endregion

        #region ============ Private invoke Method  ============
        /// <summary>
        /// Runs on the worker thread. Any exception sets e.Result to Fail for
        /// AfterDownloadUpdateInfo to check, while a cancel request sets e.Cancel instead.
        /// </summary>
        private void DoDownloadUpdateInfo(object sender, DoWorkEventArgs e)
        {
            string update_json = Get_Server_Path();
            WebResponse response = null;
            Stream stream = null;
            StreamReader reader = null;

            try
            {
                WebRequest request = WebRequest.Create(update_json);
                // With no proxy, the request connects directly.
                request.Proxy = null;
                response = request.GetResponse();
                stream = response.GetResponseStream();
                reader  = new StreamReader(stream);

                int dataRead;
                do
                {
                    // 計時器管理
                    System.Threading.Thread.Sleep(100);
                    // A stop request is only seen here, between chunks, after the 100 ms pause.
                    if (_bwUpdateInfo.CancellationPending == true)
                    {
                        e.Cancel = true;
                        break;
                    }

                    char[] data = new char[1024];
                    dataRead = reader.Read(data, 0, 1024);
                    _appUpdateJson += new string(data, 0, dataRead);
                    // Each chunk adds its share of ContentLength, e.g. 1024 characters of a
                    // 4096-long response add 25.
                    Progress += (dataRead / (double)response.ContentLength) * 100;

                } while (dataRead > 0);
            }
            catch (Exception) { e.Result = DownloadVMResult.Fail; }
            finally
            {
                if (stream != null) stream.Close();
                if (response != null) response.Close();
                if (reader != null) reader.Close();
            }
            return;
        }
        /// <summary>
        /// A cancelled run raises no event at all. A Fail result raises the info event with Fail,
        /// and only otherwise is the JSON parsed.
        /// </summary>
        private void AfterDownloadUpdateInfo(object sender, RunWorkerCompletedEventArgs e)
        {
            DownloadEventArgs args = new DownloadEventArgs();
            if (e.Cancelled)
                return;
            if (e.Result != null && (DownloadVMResult)e.Result == DownloadVMResult.Fail)
            {
                args.Result = DownloadVMResult.Fail;
                Event_Download_Info_Completed(sender, args);
                return; 
            }
            dynamic p_data;
            // The top level maps names to JSON objects, and each entry needs "version", "link" and
            // a "release_note" array.
            p_data = JsonConvert.DeserializeObject<Dictionary<string, object>>(_appUpdateJson);
            NewestVer = Convert.ToString(p_data[(Application.Current as App).argName]["version"]);
            NewestLink = Convert.ToString(p_data[(Application.Current as App).argName]["link"]);
            JArray p_item = (JArray)p_data[(Application.Current as App).argName]["release_note"];
            NewestNote = "";
            // Each note line is followed by a newline, so ["a","b"] becomes "a\nb\n".
            for (int i = 0; i < p_item.Count; i++)
            {
                NewestNote = NewestNote + p_item[i] + "\n";
            }
            args.Result = DownloadVMResult.Success;
            Event_Download_Info_Completed(sender, args);
        }
        private void DownloadPatchProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }
        /// <summary>
        /// An error and a user cancel both report Fail, and only a normal finish reports Success.
        /// </summary>
        private void DownloadPatchCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadEventArgs args = new DownloadEventArgs();
            if (e.Error != null || e.Cancelled)
            {
                args.Result = DownloadVMResult.Fail;
                Event_Download_Patch_Completed(sender, args);
                return;
            }
            args.Result = DownloadVMResult.Success;
            Event_Download_Patch_Completed(sender, args);
        }
        /// <summary>
        /// Opens or creates the key under HKEY_CURRENT_USER. If RD_LiveUpdate_Server is set, it
        /// becomes the host of the JSON address; otherwise a fixed default address is used.
        /// </summary>
        private string Get_Server_Path()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_KEY_PATH);
            string AppServerAddress = null;

            if (key != null)
            {
                var temp = (string)key.GetValue("RD_LiveUpdate_Server",null);

                if (temp != null)
                    AppServerAddress = $@"https://{temp}/update_app_win.json";
                else
                    AppServerAddress = "https://update.daltania.com/update_app_win.json";
            }

            key.Close();
            return AppServerAddress;
        }
        #endregion
    }
}
