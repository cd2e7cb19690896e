/*
 * Finds NAS servers on the network and lets the user pick one for the backup plan being built.
 * Each scan runs on its own thread while a modal wait dialog blocks the page. Found servers and
 * the scan's completion come back as events from that thread and are marshalled to the UI through
 * the Dispatcher. The _cancelScan flag, shared by both threads, discards the rows and the
 * completion of a scan the user cancelled until the next scan starts. Picking a row enables Next,
 * which copies the server into the shared plan and moves on to the login page.
 */
using BackupPlan.Common;
using BackupPlan.Plan;
using BackupPlan.UI.Dialog;
using BackupPlan.UI.ViewModel;
using Microsoft.Win32;
using NasScanManager;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Utility;

namespace BackupPlan.UI.Wizard
{
    /// <summary>
    /// Page_Scan_Nas.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Scan_Nas
    {
        public Page_Scan_Nas()
        {
            _newPlan = WizardData["NewPlan"] as PlanVM;
            InitializeComponent();
            var cmdType = WizardData["CmdType"] as string;
            if ( "CmdKey_Plan_Edit" == cmdType )
            {// 當是編輯,修改標題
                this.Title =
                TXT_Title.Title = LanguageControl.Get_String( "str_edit_wizard" );
            }
            _ctrlScan = new NasScanCtrl();
            _ctrlScan.Event_Server_Found += On_Server_Found;
            _ctrlScan.Event_Scan_Completed += On_Server_Scan_Completed;
            _nasCollection = new NasCollection();
            DG_NAS.ItemsSource = _nasCollection;
            // This thread is created but never started. It exists so that the first ScanNas call
            // has a thread to test with IsAlive, and ScanNas replaces it before starting any scan.
            _myThread = new Thread( () =>
                {
                    _ctrlScan.Scan_Server();
                } );
            // 先不准跳頁
            CanGoToNextPage = false;
        }

        /// <summary>
        /// 點擊下一頁
        /// </summary>
        /// <returns></returns>
        public override bool On_Next()
        {
            // With no row selected, the page stays where it is and Next is disabled again.
            if ( DG_NAS.SelectedItem == null )
            {
                CanGoToNextPage = false;
                return false;
            }
            var nasVM = DG_NAS.SelectedItem as NasVM;
            _newPlan.IP = nasVM.Address;
            // The chosen address is registered in IPMapper together with the plan's EncryptIP
            // before the plan moves on to login.
            IPMapper.Add( _newPlan.IP, _newPlan.EncryptIP );
            _newPlan.MAC = nasVM.MAC;
            _newPlan.NasName = nasVM.ServerName;
            Go_To_Next_Page( new Page_Login() , false );
            return true;
        }
        private void On_Page_Loaded( object sender , RoutedEventArgs e )
        {// 頁面載入完成時
            ScanNas();
        }
        
        private void On_BTN_ReScan_Click( object sender , RoutedEventArgs e )
        {
            ScanNas();
        }

        private void On_DG_NAS_SelectionChanged( object sender , SelectionChangedEventArgs e )
        {
            if ( DG_NAS.SelectedItem != null )
                CanGoToNextPage = true;
            else
                CanGoToNextPage = false;
        }

        /// <summary>
        /// 找到Server的事件（每當掃到一台機器就會發生)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_Server_Found(object sender, ScanEventArgs e)
        {
            var nasInfo = e.nasInfo;
            // The view model is built on the scan thread. Only the insert runs on the UI thread,
            // because the collection is bound to the DataGrid.
            var nasVM = new NasVM( nasInfo );
            DG_NAS.Dispatcher.Invoke( new Action( () =>
                {
                    // A cancelled scan may still be running; its rows are dropped until the next
                    // scan starts, like its completion.
                    if ( !_cancelScan )
                        _nasCollection.Add( nasVM );
                } ) );
        }

        /// <summary>
        /// 掃描server完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void On_Server_Scan_Completed( object sender , ScanEventArgs e )
        {
            // A null e marks the direct call from ScanNas's cancel branch, which goes on to
            // restore the UI. A real completion event from a cancelled scan returns here.
            if ( _cancelScan && e != null )
                return;
            // UI狀態更新(enable掃描按鈕)
            BTN_ReScan.Dispatcher.Invoke( new Action( () =>
            {
                BTN_ReScan.IsEnabled = true;
            } ) );
            _waitDlg.Dispatcher.Invoke( new Action( () =>
                {
                    // This runs only once ShowDialog pumps messages, when the dialog is already
                    // visible, active or not; a dialog the user already cancelled is not visible.
                    if ( _waitDlg.IsVisible )
                        _waitDlg.Close();
                } ) );
            DG_NAS.Dispatcher.Invoke( new Action( () =>
                {
                    // When the plan already holds an address, the row with that address is
                    // selected and scrolled into view. The loop does not break, so if several rows
                    // share the address, the last one stays selected.
                    if ( _newPlan.IP != null && _newPlan.IP != "" )
                    {
                        foreach ( NasVM item in DG_NAS.Items )
                        {
                            if ( item.Address == _newPlan.IP )
                            {
                                DG_NAS.SelectedItem = item;
                                DG_NAS.ScrollIntoView( item );
                            }
                        }
                    }
                    else
                    {
                        if ( DG_NAS.Items.Count != 0 )
                            DG_NAS.SelectedIndex = 0;
                    }
                } ) );
        }
        private void ScanNas()
        {
            BTN_ReScan.IsEnabled = false;
            // 掃描機器
            if ( _myThread.IsAlive )
                _myThread.Abort();
            // The new thread polls every 1 ms until any earlier scan reports it has stopped. Only
            // then does it reset _cancelScan, so that this scan's rows and completion are
            // accepted.
            _myThread = new Thread( () =>
                {
                    while ( _ctrlScan.IsScanning )
                        Thread.Sleep( 1 );
                    _cancelScan = false;
                    _ctrlScan.Scan_Server();
                } );
            // Cleared before the new thread starts; rows a cancelled scan still reports are dropped
            // in On_Server_Found, so they never mix with the new ones.
            _nasCollection.Clear();
            _myThread.Start();
            _waitDlg = new Dlg_Wait();
            _waitDlg.Owner = Window.GetWindow( this );
            // ShowDialog blocks this method but still pumps messages, so the Dispatcher.Invoke
            // calls from the scan thread run while it waits. A true result is taken as the user's
            // cancel; when the completion handler closes the dialog, the result is false and this
            // branch is skipped.
            if ( _waitDlg.ShowDialog() ?? false )
            {// 如果Cancel
                _myThread.Abort();
                BTN_ReScan.IsEnabled = true;
                _cancelScan = true;
                // Null arguments let the UI be restored even though the cancelled scan's own
                // completion is ignored.
                On_Server_Scan_Completed( null, null );
            }
        }
        
        #region 私有變數
        NasScanCtrl _ctrlScan;
        Thread _myThread;
        Dlg_Wait _waitDlg;
        NasCollection _nasCollection;
        PlanVM _newPlan;
        bool _cancelScan;
        #endregion

        
    }
}
