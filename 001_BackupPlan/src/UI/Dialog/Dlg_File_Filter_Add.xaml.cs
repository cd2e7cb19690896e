/*
 * Dialog that appends one custom extension to a filter the caller passes in. OK stays disabled
 * until the name box has text, and the tip shown depends on whether the filter excludes or
 * includes. On OK, the typed name is added as an enabled entry to the filter's extension list.
 */
using System.Windows;
using System.Windows.Controls;

using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;

using BackupPlan.Plan;

using Utility;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_File_Filter_Add.xaml
    /// </summary>
    public partial class Dlg_File_Filter_Add : BaseDialog
    {
        private FilterType _customFilter;

        public Dlg_File_Filter_Add(FilterType customFilter, bool isExclude)
        {
            this._customFilter = customFilter;

            InitializeComponent();

            this.ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");
            this.TXTBox_Name.Focus();

            // OK starts disabled because the name box is empty; On_TextBox_TextChanged re-enables
            // it.
            this.ViewModelButtons.ButtonDisableOptions |= ButtonOptions.OK;

            if (isExclude)
            {
                this.TXT_Tip.Text = LanguageControl.Get_String("str_staw_txt_exc_tipmsg");
            }
            else
            {
                this.TXT_Tip.Text = LanguageControl.Get_String("str_staw_txt_inc_tipmsg");
            }
        }

        public override bool On_Button_OK_Click()
        {
            FilterType filter = new FilterType(FilterType.Category.CUSTOM, true);
            // The text is stored exactly as typed, without trimming, and the entry is switched on
            // right after it is built.
            FilterType.FilterExt ext = new FilterType.FilterExt(this.TXTBox_Name.Text, false);
            ext.Enable = true;

            this._customFilter.FilterExtlist.Add(ext);

            return base.On_Button_OK_Click();
        }

        private void On_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the empty string disables OK, so a name made only of whitespace still enables
            // it.
            if (this.TXTBox_Name.Text != "")
            {
                this.ViewModelButtons.ButtonDisableOptions &= ~ButtonOptions.OK;
            }
            else
            {
                this.ViewModelButtons.ButtonDisableOptions |= ButtonOptions.OK;
            }
        }
    }
}
