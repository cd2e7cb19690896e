/*
 * Dialog that lets the user pick between keeping one name and changing to another for a server
 * address. It formats localized strings with the passed values to fill the title and two radio
 * button labels. It also relabels the OK and Cancel buttons.
 */
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using System.Windows;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Dlg_Account_Conflict.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Account_Conflict : BaseDialog
    {
        public Dlg_Account_Conflict(string serverAddr, string keepName, string changeName)
        {
            // InitializeComponent builds the XAML controls, so it must run before TXT_Title,
            // RB_Keep and RB_Change are used below.
            InitializeComponent();

            this.ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");

            TXT_Title.Text = string.Format(Utility.LanguageControl.Get_String("str_map_acct_chk_desc"), serverAddr);
            RB_Keep.Content = string.Format(Utility.LanguageControl.Get_String("str_map_acct_chk_keep"), keepName);
            RB_Change.Content = string.Format(Utility.LanguageControl.Get_String("str_map_acct_chk_change"), changeName);
        }
    }
}
