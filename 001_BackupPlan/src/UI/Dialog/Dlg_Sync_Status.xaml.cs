/*
 * Shows a plan's sync status with a single OK button and binds the file-name text to the plan, so
 * the name shown follows the plan's bound property.
 */
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using BackupPlan.Plan;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Sync_Status.xaml
    /// </summary>
    public partial class Dlg_Sync_Status : BaseDialog
    {
        PlanVM _plan;

        public Dlg_Sync_Status(PlanVM plan)
        {
            this.InitializeComponent();

            // Button
            ViewModelButtons.Build_Button_List(ButtonOptions.Button_OK);
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_OK, "str_ok");

            _plan = plan;
            TXT_FileName.DataContext = _plan;
        }
    }
}
