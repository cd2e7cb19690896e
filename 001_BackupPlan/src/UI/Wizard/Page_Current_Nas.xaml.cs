/*
 * Asks whether to keep the NAS already stored in the shared plan or look for another one, with the
 * layout bound to that plan. Keeping it registers the plan's IP and EncryptIP with IPMapper and
 * goes to Page_Login; otherwise Page_Scan_Nas follows.
 */
using ASTUIWidget.Wizards;
using BackupPlan.Common;

namespace BackupPlan.UI.Wizard
{
	/// <summary>
	/// Page_Current_Nas.xaml 的互動邏輯
	/// </summary>
	public partial class Page_Current_Nas : BaseWizardPage
	{
		private Plan.PlanVM _plan = null;

		public Page_Current_Nas()
		{
			this.InitializeComponent();

			_plan = WizardData["NewPlan"] as Plan.PlanVM;
			string cmdKey = (string)WizardData["CmdType"];

			if ("CmdKey_Plan_Edit" == cmdKey)
			{
				this.Title = this.TXT_Title.Title = Utility.LanguageControl.Get_String("str_edit_wizard");
			}

			this.LayoutRoot.DataContext = _plan;

			this.CanGoToNextPage = true;
		}

        public override bool On_Next()
        {
            
            if (true == RB_Keep.IsChecked)
            {
                BackupPlan.Common.IPMapper.Add(_plan.IP, _plan.EncryptIP);
                Go_To_Next_Page(new Page_Login());
            }
            else
            {
                Go_To_Next_Page(new Page_Scan_Nas()); 
            }

            return base.On_Next();
        }
	}
}
