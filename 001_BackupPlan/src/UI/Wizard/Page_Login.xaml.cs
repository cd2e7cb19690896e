/*
 * Collects a user name and password for the plan's NAS and tests them with an SMB login. On_Next
 * runs a logout and then a login on a worker thread while a modal Dlg_Wait is shown, then routes
 * by the return code. Code 0 goes to Page_Select_PlanMode, 1219 goes there or to Page_AccountChk
 * depending on a credential-conflict check, and any other code shows the error text. The text and
 * password handlers keep Next enabled only while a user name is entered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ASTUIWidget.Wizards;
using BackupPlan.UI.Dialog;

namespace BackupPlan.UI.Wizard
{
	/// <summary>
	/// Page_Login.xaml 的互動邏輯
	/// </summary>
	public partial class Page_Login : BaseWizardPage
	{
		private Plan.PlanVM _newPlan = null;
		/// <summary>
		/// Holds the password captured at the last On_Next, which is written back into the plan
		/// when the password box unloads. Before any On_Next it is null, and that null is what gets
		/// written.
		/// </summary>
		private string _tempPW;

		public Page_Login()
		{
			_newPlan = WizardData["NewPlan"] as Plan.PlanVM;

			this.InitializeComponent();


            string cmdKey = (string)WizardData["CmdType"];

            if ("CmdKey_Plan_Edit" == cmdKey)
            {
                this.Title = this.TXT_Title.Title = Utility.LanguageControl.Get_String("str_edit_wizard");
            }

            this.DataContext = _newPlan;

			this.CanGoToNextPage = false;
		}

        public override bool On_Next()
        {
            uint retCode = 0;
            Dlg_Wait waitDlg = new Dlg_Wait();
            System.Threading.Thread waitThread = new System.Threading.Thread(delegate()
            {
                ASTComAPI.CommFunction.LogoutSMB(_newPlan.EncryptIP);
                retCode = ASTComAPI.CommFunction.LoginSMB(_newPlan.EncryptIP, _newPlan.UserName, _newPlan.PassWord);
                waitDlg.Dispatcher.Invoke(new Action(
                    delegate()
                    {
                        // This runs only once ShowDialog pumps messages, when the dialog is
                        // already visible, active or not; a dialog the user already cancelled is
                        // not visible.
                        if (waitDlg.IsVisible)
                            waitDlg.Close();
                    }
                    ));
            });
            waitThread.Start();
            waitDlg.Owner = Window.GetWindow(this);
            // Close without a DialogResult makes ShowDialog return false, so the login result
            // below is used. A true result leaves the page without acting on retCode.
            bool? runResult = waitDlg.ShowDialog();
            if (true == runResult) return false;

            _tempPW = _newPlan.PassWord;
            if (retCode == 0)
            {
                Go_To_Next_Page(new Page_Select_PlanMode());
                return base.On_Next();
            }
            else if (retCode == 1219)
            {
                string msg = ASTComAPI.CommFunction.Is_Credential_Conflict_CS(
                    "\\\\" + _newPlan.EncryptIP, _newPlan.UserName);

                // An empty string from the conflict check leads straight on; any other message
                // sends the user to Page_AccountChk.
                if ("" == msg)
                {
                    Go_To_Next_Page(new Page_Select_PlanMode());
                }
                else
                {
                    Go_To_Next_Page(new Page_AccountChk());
                }

                return true;
            }
            else
            {
                this.CanGoToNextPage = false;
                this.TXT_Login_Erorr.Visibility = Visibility.Visible;
            }

            return false;
        }

		private void On_TXTBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TXTBox_User.Text.Length > 0)
				this.CanGoToNextPage = true;
			else
				this.CanGoToNextPage = false;
			this.TXT_Login_Erorr.Visibility = Visibility.Hidden;
		}

		private void On_PWBox_Unloaded(object sender, RoutedEventArgs e)
		{
			_newPlan.PassWord = _tempPW;
		}

		private void On_PWBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			_newPlan.PassWord = PWBox_PW.Password;
			if (TXTBox_User.Text.Length > 0)
				this.CanGoToNextPage = true;
			else
				this.CanGoToNextPage = false;
			this.TXT_Login_Erorr.Visibility = Visibility.Hidden;
		}
	}
}
