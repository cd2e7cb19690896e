/*
 * Dialog whose only setup, after loading its XAML, relabels the OK and Cancel buttons with the
 * str_yes and str_no string keys.
 */
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using System.Windows;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Dlg_Reboot_Remind.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Reboot_Remind : BaseDialog
    {
        public Dlg_Reboot_Remind()
        {
            InitializeComponent();

            this.ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_yes");
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_no");
        }
    }
}
