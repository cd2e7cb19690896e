/*
 * Collects FTP connection settings for a new or edited plan and tests them before moving on. The
 * input controls live inside CP_FtpInfo's content template, so On_Page_Loaded first fetches them
 * with GetDataTemplateControl and binds the template to the plan; the handlers that use those
 * fields depend on that step. On Next, the mode and user name are written into the plan, and a
 * separate FtpIO logs in on a worker thread behind a modal wait dialog. Only a successful login
 * leads to the plan-mode page.
 */
using BackupPlan.IO;
using ASTUIWidget.Dialogs;
using ASTUIWidget.Wizards;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Utility;
using BackupPlan.UI.Dialog;
using BackupPlan.Plan;

namespace BackupPlan.UI.Wizard
{
    /// <summary>
    /// Page_Set_FTP_Info.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Set_FTP_Info : BaseWizardPage
    {
        PlanVM _newPlan;
        FtpIO _ftpLoginTest;
        /// <summary>
        /// Holds the password as it stood at the last Next. On_PWBox_Unloaded copies it back into
        /// the plan.
        /// </summary>
        string _tempPW;
        DataTemplate DataTemp;
        /// <summary>
        /// Fields filled by GetDataTemplateControl, because controls inside a template are not
        /// generated as named fields.
        /// </summary>
        RadioButton RB_Quick, RB_Advance;
        RadioButton RB_Anonymous, RB_Normal;
        RadioButton RB_ACTIVE, RB_PASSIVE;
        TextBox TXTBox_IP, TXTBox_Port, TXTBox_User;
        PasswordBox PWBox_PW;

        public Page_Set_FTP_Info()
        {
            _newPlan = (WizardData["NewPlan"] as PlanVM);

            InitializeComponent();
            string cmdType = (string)WizardData["CmdType"];
            // Editing an existing plan only changes the page titles.
            if ("CmdKey_Plan_Edit" == cmdType)
            {
                this.Title = TXT_Title.Title = LanguageControl.Get_String("str_edit_wizard");
            }
            // Next stays disabled until IP, port and user name are all non-empty.
            this.CanGoToNextPage = false;
        }

        public override bool On_Next()
        {
            _ftpLoginTest = new FtpIO();
            // Any state other than ACTIVE being checked stores PASSIVE.
            _newPlan.FTPMode = (RB_ACTIVE.IsChecked == true) ? (int)FTP_Config.ConnectionMode.ACTIVE : (int)FTP_Config.ConnectionMode.PASSIVE;
            _ftpLoginTest.FtpConfig.Mode = (FTP_Config.ConnectionMode)_newPlan.FTPMode;
            _ftpLoginTest.FtpConfig.Type = (FTP_Config.ProtocolType)_newPlan.FTPType;
            _ftpLoginTest.FtpConfig.Port = _newPlan.Port;
            _newPlan.UserName = TXTBox_User.Text;
            _tempPW = _newPlan.PassWord;

            bool bLogin = false;
            // The lambda captures this local, so a later Next that replaces _ftpLoginTest cannot
            // change which connection the thread logs out.
            FtpIO ftpLoginTest = _ftpLoginTest;
            Dlg_Wait waitDlg = new Dlg_Wait();
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                // bLogin is written on the worker thread and read on the UI thread after
                // ShowDialog returns.
                bLogin = ftpLoginTest.Login(_newPlan.IP, _newPlan.UserName, _newPlan.PassWord);
          
                waitDlg.Dispatcher.Invoke(() =>
                {
                    // This runs only once ShowDialog pumps messages, when the dialog is already
                    // visible, active or not; the check skips Close only after the user has
                    // cancelled it.
                    if (waitDlg.IsVisible)
                    {
                        waitDlg.Close();
                    }
                    // After a cancel nobody reads this login, so it is closed here.
                    else if (bLogin)
                    {
                        ftpLoginTest.Logout();
                    }
                });
            });
            t.Start();

            waitDlg.Owner = Window.GetWindow(this);
            bool? result=waitDlg.ShowDialog();
            // A cancel keeps the user on this page.
            if (result == true)
            {//User Cancel !!
                return false;
            }

            if (bLogin)
            {
                // The connection only tests the settings and is closed before the page moves on.
                _ftpLoginTest.Logout();
                Go_To_Next_Page(new Page_Select_PlanMode(), false);
                return base.On_Next();
            }
            else
            {//Login fail , Show error message 
                MessageDialog.Show(Window.GetWindow(this), MessageDialogButton.OK,
                                   LanguageControl.Get_String("str_warn_ftp_canntconnt"));
                return false;
            }
        }

        private void On_Page_Loaded(object sender, RoutedEventArgs e)
        {
            GetDataTemplateControl();
            CP_FtpInfo.DataContext = _newPlan;
            TXTBox_IP.Focus(); 
            // Advanced settings are shown when mode or protocol is non-zero or the user is
            // "anonymous". For example, mode 0, protocol 0 and user "bob" leave the radio buttons
            // as the template sets them.
            if (_newPlan.FTPMode != 0||_newPlan.FTPType!=0 || _newPlan.UserName=="anonymous")
            {
                RB_Advance.IsChecked = true;
                if (_newPlan.UserName == "anonymous")
                {
                    RB_Anonymous.IsChecked = true;
                }                
            }
            // Both buttons follow FTPMode; a value matching neither enum member leaves both
            // unchecked.
            RB_ACTIVE.IsChecked = (_newPlan.FTPMode == (int)FTP_Config.ConnectionMode.ACTIVE);
            RB_PASSIVE.IsChecked = (_newPlan.FTPMode == (int)FTP_Config.ConnectionMode.PASSIVE);
        }

        private void On_TXTBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only emptiness is checked; the port text is not parsed here.
            if ((TXTBox_User.Text.Length > 0)
                &&(TXTBox_Port.Text.Length > 0)
                &&(TXTBox_IP.Text.Length>0))
            {
                this.CanGoToNextPage = true;
            }
            else
            {
                this.CanGoToNextPage = false;
            }
        }
        
        private void On_TXTBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void On_PWBox_Unloaded(object sender, RoutedEventArgs e)
        {//string not safe , need to get back 
            // _tempPW is set only in On_Next, so an unload before any Next writes null into the
            // plan.
            _newPlan.PassWord = _tempPW; 
        }

        private void On_PWBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each change copies the typed password into the plan as plain text.
            _newPlan.PassWord = (sender as PasswordBox).Password;
        }

        /// <summary>
        /// An anonymous login signs in as the user "anonymous", which On_Page_Loaded reads back.
        /// </summary>
        private void On_RB_Anonymous_Checked(object sender, RoutedEventArgs e)
        {
            TXTBox_User.Text = "anonymous";
        }

        #region Private Function

        /// <summary>
        /// FindName looks the controls up in the template instance applied to CP_FtpInfo. Names
        /// missing from the template leave the matching field null.
        /// </summary>
        private void GetDataTemplateControl()
        { 
            DataTemp = CP_FtpInfo.ContentTemplate;
            RB_Quick = DataTemp.FindName("RB_Quick", CP_FtpInfo) as RadioButton;
            RB_Advance = DataTemp.FindName("RB_Advance", CP_FtpInfo) as RadioButton;
            RB_Anonymous = DataTemp.FindName("RB_Anonymous", CP_FtpInfo) as RadioButton;
            RB_Normal = DataTemp.FindName("RB_Normal", CP_FtpInfo) as RadioButton;
            RB_ACTIVE = DataTemp.FindName("RB_ACTIVE", CP_FtpInfo) as RadioButton;
            RB_PASSIVE = DataTemp.FindName("RB_PASSIVE", CP_FtpInfo) as RadioButton;
            TXTBox_IP = DataTemp.FindName("TXTBox_IP", CP_FtpInfo) as TextBox;
            TXTBox_Port = DataTemp.FindName("TXTBox_Port", CP_FtpInfo) as TextBox;
            TXTBox_User = DataTemp.FindName("TXTBox_User", CP_FtpInfo) as TextBox;
            PWBox_PW = DataTemp.FindName("PWBox_PW", CP_FtpInfo) as PasswordBox;
 
        }
        #endregion
    }
}
