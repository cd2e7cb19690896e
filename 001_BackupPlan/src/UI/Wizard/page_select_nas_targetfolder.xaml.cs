/*
 * Lists the shared folders of the chosen NAS and saves the one the user picks as the plan's
 * destination when the wizard finishes. The share list is fetched on a background thread while a
 * modal wait dialog is shown, and the thread closes the dialog when it is done. After ShowDialog
 * returns, the list box is filled on the UI thread. Next stays disabled until that list is filled.
 */
using BackupPlan.UI.Dialog;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BackupPlan.UI.Wizard
{
    /// <summary>
    /// Page_Select_NAS_TargetFolder.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Select_NAS_TargetFolder : ASTUIWidget.Wizards.BaseWizardPage
    {
        Plan.PlanVM _newPlan;
        public Page_Select_NAS_TargetFolder()
        {
            _newPlan = WizardData["NewPlan"] as Plan.PlanVM;
            InitializeComponent();
            // 顯示Title是哪個Wizard
            var cmdType = WizardData["CmdType"] as string;
            if ( "CmdKey_Plan_Edit" == cmdType )
            {// 當是編輯,修改標題
                this.Title =
                TXT_Title.Title = Utility.LanguageControl.Get_String( "str_edit_wizard" );
            }
            // 先不准跳頁
            CanGoToNextPage = false;
        }
        
        /// <summary>
        /// 增加防存取補強邏輯
        /// </summary>
        /// <returns></returns>
        public override bool? On_Finish()
        {
            _newPlan.DesFolder = LSBox_NasFolders.SelectedItem as string;
            var planList = WizardData["PlanCollection"] as Plan.PlanCollection;
            var oldPlan = WizardData["OldPlan"] as Plan.PlanVM;
            // When editing, the new plan replaces the old one at the same index in the shared
            // PlanCollection, so it keeps its place. A new plan is appended instead.
            if ( oldPlan != null )
                // Save in original order.
                planList[planList.IndexOf( oldPlan )] = _newPlan;
            else
                planList.Add( _newPlan );
            return base.On_Finish();
        }

        private void On_Page_Loaded( object sender , RoutedEventArgs e )
        {
            List<string> folders = new List<string>();
            UI.Dialog.Dlg_Wait waitDlg = new Dialog.Dlg_Wait();
            Thread loadNasFolderThread = new Thread( delegate ()
            {
                // The share names are looked up by the plan's EncryptIP, not by its IP. The thread
                // swaps in a new list rather than filling the one created above.
                folders = ASTComAPI.CommFunction.Get_NetShare_Folder(_newPlan.EncryptIP);

                // 關閉Dlg
                waitDlg.Dispatcher.Invoke( new Action( () =>
                {
                    // This runs only once ShowDialog pumps messages, when the dialog is already
                    // visible, active or not; a dialog the user already cancelled is not visible.
                    if ( waitDlg.IsVisible )
                        waitDlg.Close();
                } ) );
            } );
            loadNasFolderThread.Start();
            waitDlg.Owner = Window.GetWindow( this );
            // This call blocks until the thread closes the dialog or the user does. The folders
            // list is read only after it returns.
            waitDlg.ShowDialog();
            // Any entry named exactly "NAS recycle bin 1" is skipped. After the loop, a saved
            // DesFolder is selected again; otherwise the first row is selected.
            foreach ( string folder in folders )
            {
                if ( "NAS recycle bin 1" == folder ) { continue; }
                LSBox_NasFolders.Items.Add( folder );
            }
            // 預設第一個被選取
            if (_newPlan.DesFolder != "" && _newPlan.DesFolder != null )
                LSBox_NasFolders.SelectedItem = _newPlan.DesFolder;
            else
                LSBox_NasFolders.SelectedIndex = 0;
            // 允許跳頁
            CanGoToNextPage = true;
        }
        
    }
}
