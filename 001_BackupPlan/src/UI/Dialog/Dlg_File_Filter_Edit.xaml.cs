/*
 * Dialog that edits the enabled state of a filter's extension entries. The list view binds to
 * copies of the entries, so changes stay local until OK. On OK, the filter's own list is cleared
 * and refilled with the copies, and the filter's Enable flag is recomputed; Cancel leaves the
 * filter untouched. A checkbox labelled All toggles every entry at once.
 */
using System.Windows;
using System.Windows.Controls;

using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;

using BackupPlan.Plan;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_File_Filter_Edit.xaml
    /// </summary>
    public partial class Dlg_File_Filter_Edit : BaseDialog
    {
        private FilterType _oldFilter;
        private FilterType.FilterExtCollection _oldExtList;
        /// <summary>
        /// Working copies shown in the list view; editing these does not touch the filter until OK.
        /// </summary>
        private FilterType.FilterExtCollection _newExtList = new FilterType.FilterExtCollection();

        public Dlg_File_Filter_Edit(FilterType oldFilter)
        {
            this._oldFilter = oldFilter;
            this._oldExtList = oldFilter.FilterExtlist;

            InitializeComponent();

            this.ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");

            foreach (var ext in this._oldExtList)
            {
                this._newExtList.Add(new FilterType.FilterExt(ext.ExtFileName, ext.Enable));
            }

            this.LV_ExtList.ItemsSource = this._newExtList;
        }

        public override bool On_Button_OK_Click()
        {
            // The list is refilled in place rather than replaced, so the filter keeps the same
            // collection object.
            this._oldExtList.Clear();

            foreach(var ext in this._newExtList)
            {
                this._oldExtList.Add(ext);
            }

            // The filter ends up enabled when at least one entry is enabled: entries off, on, off
            // give true, and all off gives false.
            this._oldFilter.Enable = false;
            foreach (var ext in this._oldExtList)
            {
                if (ext.Enable)
                {
                    this._oldFilter.Enable = true;
                }
            }

            return base.On_Button_OK_Click();
        }

        private void On_CheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            FilterType.FilterExt ext = cb.DataContext as FilterType.FilterExt;

            // Ticking All copies its state to every row, All included; clicking any other row
            // unticks All.
            if (ext.ExtFileName == "All")
            {
                foreach (FilterType.FilterExt item in this.LV_ExtList.Items)
                {
                    item.Enable = ext.Enable;
                }
            }
            else
            {
                foreach (FilterType.FilterExt item in this.LV_ExtList.Items)
                {
                    if (item.ExtFileName == "All")
                    {
                        item.Enable = false;
                        break;
                    }
                }
            }
        }
    }
}
