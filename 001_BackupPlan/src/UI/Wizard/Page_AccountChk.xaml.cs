/*
 * Lets the user choose which account to use when the NAS at the plan's IP already has SMB
 * connections under some user name. The constructor reads the shared plan from WizardData, lists
 * the existing connections in LV_Connection and remembers their user name. On_Next takes one of
 * two routes before moving to Page_Select_PlanMode. It either logs those connections out so the
 * plan's own account can be used, or it logs in again with the remembered name and puts that name
 * into the plan.
 */
using System.Collections.Generic;
using System.Windows;
using ASTUIWidget.Wizards;
using ASTComAPI;
using BackupPlan.Common;
using ASTUIWidget.Dialogs;

namespace BackupPlan.UI.Wizard
{
	/// <summary>
	/// Page_AccountChk.xaml 的互動邏輯
	/// </summary>
	public partial class Page_AccountChk : BaseWizardPage
	{
        private Plan.PlanVM _newPlan = null;
        private string _oldName;

		public Page_AccountChk()
		{
			_newPlan = WizardData["NewPlan"] as Plan.PlanVM;

			this.InitializeComponent();

			string cmdKey = (string)WizardData["CmdType"];
			if ("CmdKey_Plan_Edit" == cmdKey)
			{
				this.Title = this.TXT_Title.Title = Utility.LanguageControl.Get_String("str_edit_wizard");
			}

			List<T_CONNECTION_CS> connectionList = CommFunction.Get_Connections_CS(_newPlan.IP, _newPlan.UserName);
            RB_Change.Content = string.Format(Utility.LanguageControl.Get_String("str_bwac_rdo_newconnect"), _newPlan.UserName);
            TXT_Title.Subtitle = string.Format(Utility.LanguageControl.Get_String("str_bwac_txt_acconutmsg"), _newPlan.IP);
			connectionList.ForEach(item =>
			{
				RB_Keep.Content = string.Format(Utility.LanguageControl.Get_String("str_bwca_rdo_curuser"), item.strUserName);
                // Each connection overwrites this field and RB_Keep's label, so the last entry in
                // the list wins. With an empty list, _oldName stays null.
                _oldName = item.strUserName;
				LV_Connection.Items.Add(new ConnectionData() { localName = item.strLocalName, remoteName = item.strRemoteName });
			});

			this.CanGoToNextPage = true;
		}

        public override bool On_Next()
        {
            if (true == RB_Change.IsChecked)
            {
                for(int i = 0; i < LV_Connection.Items.Count; i++)
                {
                    ConnectionData data = (ConnectionData)LV_Connection.Items.GetItemAt(i);
                    CommFunction.LogoutSMB(data.localName);
                }
            }
            else
            {
                // Logs in with an empty password. Codes 0 and 1219 both count as connected; any
                // other code keeps the user on this page.
                uint retCode = CommFunction.LoginSMB(_newPlan.IP, _oldName, "");
                if (0 != retCode && 1219 != retCode)
                {
                    MessageDialog.Show(Window.GetWindow(this), Utility.LanguageControl.Get_String("str_warn_cant_connect"));
                    return false;
                }
                _newPlan.UserName = _oldName;
                _newPlan.PassWord = "";
            }

            Go_To_Next_Page(new Page_Select_PlanMode());

            return base.On_Next();
        }
	}
}
