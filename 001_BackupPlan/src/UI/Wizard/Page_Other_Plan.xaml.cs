/*
 * Takes a destination folder for a plan that backs up either to a local folder or to a shared
 * network path. On_Next treats paths that PathDiffer accepts as local folders that must exist.
 * Everything else is handled as a share path whose first part becomes the plan's IP before
 * Page_Login. Next stays disabled until the path box has text, and the browse button fills
 * DesFolder from a folder dialog.
 */
using System;
using System.Windows;
using ASTUIWidget.Dialogs;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;
using ASTUIWidget.Wizards;

namespace BackupPlan.UI.Wizard
{
	/// <summary>
	/// Page_Other_Plan.xaml 的互動邏輯
	/// </summary>
	public partial class Page_Other_Plan : BaseWizardPage
	{
		private Plan.PlanVM _newPlan = null;

		public Page_Other_Plan()
		{
			_newPlan = WizardData["NewPlan"] as Plan.PlanVM;

			this.InitializeComponent();

			string cmdKey = (string)WizardData["CmdType"];
			if ("CmdKey_Plan_Edit" == cmdKey)
			{
				this.Title = this.TXT_Title.Title = Utility.LanguageControl.Get_String("str_edit_wizard");
			}
            
            this.DataContext = _newPlan;
			this.CanGoToNextPage = false;
		}

        public override bool On_Next()
        {
            if (PathDiffer(_newPlan.DesFolder))
            {
                if (Directory.Exists(_newPlan.DesFolder))
                    Go_To_Next_Page(new Page_Select_PlanMode());
                else
                {
                    MessageDialog.Show(Window.GetWindow(this), Utility.LanguageControl.Get_String("str_warn_cant_finddir"));
                    return false;
                }                
            }            
            else
            {
                // Example: \\server\share splits into server and share, so server becomes the IP;
                // \\server alone gives one part and is rejected.
                string[] cutInfoArr = _newPlan.DesFolder.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                if (cutInfoArr.Length <= 1)
                {
                    MessageDialog.Show(Window.GetWindow(this), Utility.LanguageControl.Get_String("str_warn_wrong_format"));
                    return false;
                }
                _newPlan.IP = cutInfoArr[0];
                BackupPlan.Common.IPMapper.Add(_newPlan.IP, _newPlan.EncryptIP);
                Go_To_Next_Page(new Page_Login());                              
            }
        
            return base.On_Next();
        }

		private void On_TXTBox_Path_TextChanged(object sender, TextChangedEventArgs e)
		{			
			if (0 < TXTBox_Path.Text.Length)
				this.CanGoToNextPage = true;
			else
				this.CanGoToNextPage = false;
		}

		private void On_BTN_PathBrowser_Click(object sender, RoutedEventArgs e)
		{
			var fbd = new FolderBrowserDialog();
			fbd.Description = Utility.LanguageControl.Get_String("str_bwsh_txt_sf");
			if (fbd.ShowDialog() == DialogResult.OK)
			{
				_newPlan.DesFolder = fbd.SelectedPath;
			}
		}

        private bool PathDiffer(string path)
        {
            // True for paths that do not start with a backslash and are at least three characters
            // long, such as C:\Data. A path like ab is too short, so it falls to the share branch,
            // where it is rejected.
            return path.Substring(0, 1) != @"\" && path.Length >= 3;
        }
	}
}
