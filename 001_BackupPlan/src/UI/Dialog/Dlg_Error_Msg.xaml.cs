/*
 * A dialog that shows a plan's error messages in a text box, with only an OK button. The text is
 * built when the dialog loads: each message from ErrorMsgCollection is followed by a CRLF line
 * break.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BackupPlan.Common;
using BackupPlan.Plan;
using ASTUIExtendAPI.MVVM.ViewModels;
using ASTUIExtendAPI.MVVM;
using ASTUIExtendAPI.Controls;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Dlg_Error_Msg.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Error_Msg : BaseDialog
    {
        PlanVM _plan;
        public Dlg_Error_Msg(PlanVM plan)
        {
            InitializeComponent();
            // Only an OK button is built, so the dialog offers no Cancel.
            ViewModelButtons.Build_Button_List(ButtonOptions.OK);
            ViewModelButtons.Set_Button_Title(ButtonOptions.OK,"str_ok");
            _plan = plan;
        }

        /// <summary>
        /// The text is filled on load, so messages added to the plan after this point are not
        /// shown. An empty collection leaves the box blank.
        /// </summary>
        private void On_Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            StringBuilder Errsb = new StringBuilder();
            foreach (var v in _plan.ErrorMsgCollection)
            {
                Errsb.Append(v + "\r\n");
            }
            TXTBOX_ErrMsg.Text = Errsb.ToString();
        }
    }
}
