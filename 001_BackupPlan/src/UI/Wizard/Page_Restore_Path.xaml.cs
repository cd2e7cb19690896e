/*
 * Final page of the restore wizard, bound to the old plan from WizardData. On Finish it stores the
 * restore destination: the typed new path, or an empty string when the old path is chosen. The
 * browse button writes the picked folder straight into the plan.
 */
using ASTUIWidget.Dialogs;
using ASTUIWidget.Wizards;
using BackupPlan.UI;
using BackupPlan.Plan;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Utility;

namespace BackupPlan.UI.Wizard
{
    /// <summary>
    /// Page_Restore_Path.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Restore_Path : BaseWizardPage
    {
        PlanVM _plan;

        public Page_Restore_Path()
        {
            InitializeComponent();
            _plan = (WizardData["OldPlan"] as PlanVM);
 
            LayoutRoot.DataContext = _plan;
            this.CanGoToNextPage = true;
        }

        public override bool? On_Finish()
        {
            // Finish is refused, with a warning, when a new path is chosen but its box is empty.
            if (RdoBtn_NewPath.IsChecked == true && TXTBox_NewPath.Text == "")
            {
                MessageDialog.Show(Window.GetWindow(this), LanguageControl.Get_String("str_warn_restore_dest"));
                return false;
            }
            if (RdoBtn_NewPath.IsChecked == true)
            {
                _plan.RestoreDesFolder = TXTBox_NewPath.Text;
            }
            else if(RdoBtn_OldPath.IsChecked==true)
            {
                // If neither radio button is checked, RestoreDesFolder keeps its earlier value.
                _plan.RestoreDesFolder = "";
            }

            return base.On_Finish();
        }
        private void On_BTN_PathBrowser_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog FBD = new System.Windows.Forms.FolderBrowserDialog();
            FBD.Description = LanguageControl.Get_String("str_bwsh_txt_sf");
            // A cancel keeps the folder already chosen.
            if (FBD.ShowDialog() == DialogResult.OK)
            {
                _plan.RestoreDesFolder = FBD.SelectedPath;
            }
        }

    }
}
