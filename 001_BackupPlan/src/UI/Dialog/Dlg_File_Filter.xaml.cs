/*
 * Lets the user edit a plan's exclusion and inclusion filters on separate working collections that
 * the constructor fills with cloned entries from the plan. Once the dialog loads, the two panels
 * bind to these collections. The checkbox handlers keep the list selection in step with the
 * clicked row and keep the "All" extension consistent with the other extensions. Add and Remove
 * change the extension list of the entry at index 6 in whichever collection belongs to the panel
 * that was clicked. Only the OK handler assigns the working collections back to the plan.
 */
using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using BackupPlan.Plan;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Dlg_File_Filter.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_File_Filter : BaseDialog
    {
        PlanVM _plan;
        /// <summary>
        /// Set only in On_ExtCheckBox_Click, so it holds the extension list of the last clicked
        /// extension checkbox.
        /// </summary>
        ListView LV_ExtList;
        /// <summary>
        /// The dialog binds to these collections rather than the plan's own, so edits reach the
        /// plan only when OK assigns them.
        /// </summary>
        FilterCollection _oldExcFilter = new FilterCollection(true);
        FilterCollection _oldIncFilter = new FilterCollection(true);

        public Dlg_File_Filter(PlanVM plan)
        {
            _plan = plan;
            InitializeComponent();

            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_Cancel, "str_cancel");

            // Each entry goes in through Clone rather than as the plan's own object.
            foreach (FilterType filter in _plan.ExclusionFilter)
                _oldExcFilter.Add(filter.Clone());

            foreach (FilterType filter in _plan.InclusionFilter)
                _oldIncFilter.Add(filter.Clone());
        }

        #region "Function"
        public override bool On_Button_OK_Click()
        {
            // Replaces the plan's collections as whole objects with the working ones; the dialog
            // keeps references to the same objects.
            _plan.ExclusionFilter = _oldExcFilter;
            _plan.InclusionFilter = _oldIncFilter;

            return base.On_Button_OK_Click();
        }
        #endregion

        #region "Event"
        private void On_Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding is done in Loaded, so the presenters use the collections after the
            // constructor has filled them.
            CP_ExcFilter.DataContext = _oldExcFilter;
            CP_IncFilter.DataContext = _oldIncFilter;
        }

        private void On_TypeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // The checkbox Tag is expected to hold its ListView and its DataContext the row's
            // filter; the row is then selected so the selection follows the click.
            var lv = cb.Tag as ListView;
            var type = cb.DataContext as FilterType;

            lv.SelectedItem = type;
        }

        private void On_ExtCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            LV_ExtList = cb.Tag as ListView;
            var ext = cb.DataContext as FilterType.FilterExt;

            LV_ExtList.SelectedItem = ext;

            // Toggling "All" copies its new state to every extension in the list. For example,
            // unchecking it sets Enable to false on each item.
            if (ext.ExtFileName == "All")
            {
                foreach (FilterType.FilterExt item in LV_ExtList.Items)
                    item.Enable = ext.Enable;
            }
            else
            {
                // Toggling any single extension turns "All" off, so "All" never stays checked
                // beside a hand-picked choice; the loop stops at the first "All" found.
                foreach (FilterType.FilterExt item in LV_ExtList.Items)
                {
                    if (item.ExtFileName == "All")
                    {
                        item.Enable = false;
                        break;
                    }
                }
            }
        }

        private void On_Add_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Dlg_File_Filter_Add dlg;
            var lv = btn.Tag as ListView;
            // The panel is found by comparing the button's templated parent with the exclusion
            // presenter. Both branches read index 6, so each collection must hold at least seven
            // entries.
            if (btn.TemplatedParent as ContentPresenter == CP_ExcFilter)
            {
                lv.SelectedItem = _oldExcFilter[6];
                // The second argument is true for the exclusion panel and false for the inclusion
                // panel.
                dlg = new Dlg_File_Filter_Add(_oldExcFilter[6], true);
            }
            else
            {
                lv.SelectedItem = _oldIncFilter[6];
                dlg = new Dlg_File_Filter_Add(_oldIncFilter[6], false);
            }

            dlg.Owner = this;
            dlg.ShowBaseDialog();
        }

        private void On_Remove_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button Tag carries the extension to remove; with no Tag nothing happens.
            if (btn.Tag != null)
            {
                if (btn.TemplatedParent as ContentPresenter == CP_ExcFilter)
                {
                    _oldExcFilter[6].FilterExtlist.Remove(btn.Tag as FilterType.FilterExt);
                }
                else
                {
                    _oldIncFilter[6].FilterExtlist.Remove(btn.Tag as FilterType.FilterExt);
                }
            }
        }
        #endregion

    }
}
