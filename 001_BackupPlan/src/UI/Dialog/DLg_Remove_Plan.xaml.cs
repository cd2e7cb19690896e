/*
 * Builds the dialog from its XAML layout and sets the OK and Cancel button titles from the string
 * keys "str_ok" and "str_cancel". It adds no other logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for DLg_Remove_Plan.xaml
    /// </summary>
    public partial class Dlg_Remove_Plan : BaseDialog
    {
        public Dlg_Remove_Plan()
        {
            this.InitializeComponent();

            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_Cancel, "str_cancel");
        }
    }
}
