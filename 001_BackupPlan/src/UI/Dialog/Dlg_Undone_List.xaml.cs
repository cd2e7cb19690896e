/*
 * Close-only dialog that lists a plan's undone files by binding the given PlanVM's
 * UndoneFileCollection straight to the grid.
 */
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using BackupPlan.Plan;
using System.Windows;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Dlg_Undone_List.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Undone_List : BaseDialog
    {
        PlanVM _plan;
        public Dlg_Undone_List(PlanVM plan)
        {
            InitializeComponent();

            // Limits the dialog to a single OK button, which the next line retitles as close.
            this.ViewModelButtons.Build_Button_List(ButtonOptions.OK);
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_close");
            _plan = plan;

            DG_UndoneList.ItemsSource = _plan.UndoneFileCollection;
        }
    }
}
