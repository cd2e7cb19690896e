/*
 * Starts the plan wizard: it names the plan and chooses the next page from the backup target. The
 * constructor stores the command key, the plan collection, the plan being edited and the working
 * plan in WizardData, where later pages read them. On_Next sets the target from the create command
 * and routes to the NAS, local, FTP or other-share pages. The name handler blocks Next on an empty
 * or duplicate name.
 */
using System.Windows;
using System.Windows.Controls;
using ASTUIWidget.Wizards;
using Utility;
using BackupPlan.Plan;
using BackupPlan.Common;

namespace BackupPlan.UI.Wizard
{
	/// <summary>
	/// Page_Naming_Plan.xaml 的互動邏輯
	/// </summary>
	public partial class Page_Naming_Plan : BaseWizardPage
	{
		private Plan.PlanVM _oldPlan;
		private Plan.PlanCollection _plans;
		private Plan.PlanVM _newPlan = new Plan.PlanVM();

		public Page_Naming_Plan(string cmdKey, ref Plan.PlanCollection plans, Plan.PlanVM editPlan = null)
		{
			this.InitializeComponent();

			this.WizardData["CmdType"] = cmdKey;
			this.WizardData["PlanCollection"] = _plans = plans;
			this.WizardData["OldPlan"] = _oldPlan = editPlan;

			// In edit mode _newPlan is replaced by editPlan.Clone() just below, so only new plans
			// get MinNum from here.
			_newPlan.PlanNum = plans.MinNum;

			if ("CmdKey_Plan_Edit" == cmdKey)
			{
				_newPlan = editPlan.Clone();

				this.Title = this.TXT_Title.Title = Utility.LanguageControl.Get_String("str_edit_wizard");
			}
			this.WizardData["NewPlan"] = _newPlan;			
			this.DataContext = _newPlan;

			this.CanGoToNextPage = true;
		}

		public override bool On_Next()
		{			
			// An edit command matches no case, so the cloned plan keeps the Target it already had.
			switch (WizardData["CmdType"] as string)
			{
				case "CmdKey_CreatePlan_NAS":						
					_newPlan.Target = (int)CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_NAS;
					break;
				case "CmdKey_CreatePlan_Local":
					_newPlan.Target = (int)CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_LOCAL;					
					break;
				case "CmdKey_CreatePlan_FTP":
					_newPlan.Target = (int)CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_FTP;					
					break;
				case "CmdKey_CreatePlan_Other":
					_newPlan.Target = (int)CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_SAMBA;					
					break;
			}
			
			Go_To_Page((CommDef.ID_BACKUP_TARGET)_newPlan.Target);

			return base.On_Next();
		}

        private void On_TxtBox_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            string oldName = null;

			if ((null != this.TxtBox_Name) && (0 < TxtBox_Name.Text.Length))
				this.CanGoToNextPage = true;
			else
				this.CanGoToNextPage = false;

			if (null != _oldPlan)
				oldName = _oldPlan.PlanName;

			foreach(PlanVM item in _plans)
			{
				// Example: with plans A and B while editing A, typing A matches but equals
				// oldName, so no error appears, while typing B shows the error and disables Next.
				// Each non-matching item hides the message; with an empty collection the
				// visibility is left as it was.
				if ((item.PlanName == TxtBox_Name.Text) &&
					(oldName != TxtBox_Name.Text))
				{
					this.Txt_Naming_Erorr.Visibility = Visibility.Visible;
					this.CanGoToNextPage = false;
					break;
				}
				else
				{
                    this.Txt_Naming_Erorr.Visibility = Visibility.Hidden;
				}
			}
        }

        private void Go_To_Page(CommDef.ID_BACKUP_TARGET target)
        {
            switch (target)
            {
                // A target outside the four handled cases sets no next page.
                default:
                    break;
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_NAS:
                    // A NAS plan without an IP goes to scanning; with one, Page_Current_Nas offers
                    // to keep it.
                    if (this._newPlan.IP == "" || this._newPlan.IP == null)
                    {
                        Go_To_Next_Page(new Page_Scan_Nas());                                    
                    }
                    else
                    {
                        Go_To_Next_Page(new Page_Current_Nas());                        
                    }
                    break;
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_LOCAL:
                    Go_To_Next_Page(new Page_Select_PlanMode());
                    break;
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_FTP:
                    Go_To_Next_Page(new Page_Set_FTP_Info());
                    break;
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_SAMBA:
                    Go_To_Next_Page(new Page_Other_Plan());
                    break;
            }
        }
	}
}
