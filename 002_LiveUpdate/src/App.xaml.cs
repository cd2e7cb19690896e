using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using ASTUIExtendAPI.MVVM.ViewModels;
using Utility;

namespace LiveUpdate
{
    /// <summary>
    /// Started by the calling program as
    /// -name "app" -ver version -lang language -classname "window class" [-active];
    /// checks the update server and offers the newer version. Only with -active does it also say
    /// when there is nothing newer or the check failed.
    /// </summary>
    public partial class App : Application
    {
        #region ============ Arguments ============
        /// <summary>
        /// The calling program's name, the key of its entry in the update list.
        /// </summary>
        public string argName = "";
        public string argVer = "";
        public string argLang = "en-US";
        public string argClassName = "";
        public bool argActive = false;
        #endregion

        private DownloadVM _downloadVM = new DownloadVM();
        private string _patchFile;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private const uint WM_CLOSE = 0x0010;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            for (int i = 0; i < e.Args.Length; i++)
            {
                string next = (i + 1 < e.Args.Length) ? e.Args[i + 1] : "";
                switch (e.Args[i].ToLowerInvariant())
                {
                    case "-name": argName = next; i++; break;
                    case "-ver": argVer = next; i++; break;
                    case "-lang": argLang = next; i++; break;
                    case "-classname": argClassName = next; i++; break;
                    case "-active": argActive = true; break;
                }
            }
            new LanguageControl(false, DownloadVM.REG_KEY_PATH).LoadLanguage(argLang);

            // Both events are raised with no null check, so both are subscribed before the start.
            _downloadVM.Event_Download_Info_Completed += On_Download_Info_Completed;
            _downloadVM.Event_Download_Patch_Completed += On_Download_Patch_Completed;
            _downloadVM.DownloadUpdateInfo();
        }

        private void On_Download_Info_Completed(object sender, DownloadVM.DownloadEventArgs e)
        {
            Version newest, current;
            if (e.Result != DownloadVMResult.Success || !Version.TryParse(_downloadVM.NewestVer, out newest) || !Version.TryParse(argVer, out current))
            {
                End("str_update_check_fail");
                return;
            }
            if (newest <= current)
            {
                End("str_no_update");
                return;
            }
            UpdateNoteDialog dlg = new UpdateNoteDialog(argName, _downloadVM.NewestVer, _downloadVM.NewestNote);
            if (dlg.ShowBaseDialog() != ButtonResult.OK)
            {
                End(null);
                return;
            }
            _patchFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(_downloadVM.NewestLink).LocalPath));
            _downloadVM.DownloadUpdatePatch(_patchFile);
        }

        private void On_Download_Patch_Completed(object sender, DownloadVM.DownloadEventArgs e)
        {
            if (e.Result != DownloadVMResult.Success)
            {
                End("str_update_download_fail");
                return;
            }
            // The calling program is closed first, so the patch can replace its files.
            IntPtr hWnd = FindWindow(argClassName, null);
            if (hWnd != IntPtr.Zero)
            {
                PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            Process.Start(_patchFile);
            End(null);
        }

        /// <summary>
        /// Shows the message of that key when the user asked for the check, then ends the process.
        /// </summary>
        private void End(string msgKey)
        {
            if (argActive && msgKey != null)
            {
                MessageBox.Show(LanguageControl.Get_String(msgKey), argName);
            }
            Shutdown();
        }
    }
}
