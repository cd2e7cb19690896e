/*
 * A dialog that lists the given plans in a grid with OK and Cancel buttons. Confirming keeps
 * whatever the grid changed on those plans. Cancelling sets IsAutoShutdown to false on every plan
 * in the collection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BackupPlan.Plan;
using BackupPlan.Common;
using ASTUIExtendAPI.MVVM.ViewModels;
using ASTUIExtendAPI.MVVM;
using ASTUIExtendAPI.Controls;

namespace BackupPlan.UI.Dialog
{
    public partial class Dlg_Auto_Shutdown : BaseDialog
    {
        PlanCollection _plans;
        public Dlg_Auto_Shutdown(PlanCollection plans)
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");
            _plans = plans;
            // The grid is bound to the caller's own collection, so edits made in it change those
            // PlanVM objects directly.
            DG_PlanList.ItemsSource = _plans;
        }


        public override bool On_Button_OK_Click()
        {           
            return base.On_Button_OK_Click();
        }

        /// <summary>
        /// Cancel does not restore earlier values. It clears IsAutoShutdown on every plan, even on
        /// plans that had it set before the dialog opened.
        /// </summary>
        public override bool On_Button_Cancel_Click()
        {
            foreach(PlanVM plan in _plans)
            {
                plan.IsAutoShutdown = false;
            }
            return base.On_Button_Cancel_Click();
        }

    }
}
