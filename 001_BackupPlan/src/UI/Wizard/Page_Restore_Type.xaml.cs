/*
 * Wizard page that stores the plan in the wizard data under OldPlan and lets the user choose
 * between a direct restore and a partial one. On Next, a direct restore rebuilds the plan's
 * restore file and folder lists from its source lists, mapping each local path to its place under
 * the backup destination, then moves to the path page. Otherwise the page moves to the
 * partial-selection page.
 */
using ASTUIWidget.Wizards;
using BackupPlan.Plan;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BackupPlan.UI.Wizard
{
    /// <summary>
    /// Page_Restore_Type.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Restore_Type : BaseWizardPage
    {
        PlanVM _plan;

        public Page_Restore_Type(PlanVM plan)
        {
            InitializeComponent();

            WizardData[WizardDataKey.OldPlan] = plan;

            _plan = plan;

            this.CanGoToNextPage = true;
        }

        public override bool On_Next()
        {
            // Both lists are cleared on every call, so repeated Next presses do not add duplicate
            // entries.
            _plan.RestoreFileList.Clear();
            _plan.RestoreFolderList.Clear();

            if (RdoBtn_Direct.IsChecked == true)
            {
                foreach (String item in _plan.SrcFileList)
                {
                    _plan.RestoreFileList.Add(Get_Target_Path(_plan.DesFolder, item));
                }

                foreach (String item in _plan.SrcFolderList)
                {
                    _plan.RestoreFolderList.Add(Get_Target_Path(_plan.DesFolder, item));
                }
                Go_To_Next_Page(new Page_Restore_Path(), true);
            }
            else
            {
                Go_To_Next_Page(new Page_Restore_Partial(), false);
            }

            return base.On_Next();
        }

        public string Get_Target_Path(string desFolder, string localFilePath)
        {
            var path = "";

            // An empty destination gives an empty path, and that empty string is still added to
            // the restore list.
            if (desFolder == "")
            {
                return path;
            }

            // E.g. desFolder "D:/bk", machine "PC1", user "u" gives "D:/bk/DALTANIA/PC1@u".
            var targetFolder = desFolder + '/' + string.Format("{0}/{1}@{2}", "DALTANIA", Environment.MachineName, Environment.UserName);
            // For Samba targets, the folder is cut to the part after the IP and the separator that
            // follows it. For example, desFolder "//srv/share" with IP "srv" becomes
            // "share/DALTANIA/PC1@u".
            if ((int)_plan.Target == (int)Common.CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_SAMBA && _plan.IP != "")
            {
                targetFolder = targetFolder.Substring(targetFolder.IndexOf(_plan.IP) + _plan.IP.Length + 1, targetFolder.Length - targetFolder.IndexOf(_plan.IP) - _plan.IP.Length - 1);
            }

            DriveInfo drive = new DriveInfo(localFilePath);
            // The drive root is replaced by "Drive#" plus its letter, so "C:\data\a.txt" becomes
            // "Drive#C/data\a.txt". The next step turns every backslash into a slash, giving
            // "D:/bk/DALTANIA/PC1@u/Drive#C/data/a.txt".
            string convertLocalFilePatch = localFilePath.Replace(drive.Name, "Drive#" + drive.Name.Substring(0, 1) + "/");

            path = string.Format(@"{0}/{1}", targetFolder, convertLocalFilePatch);

            path = path.Replace("\\", "/");
            return path;
        }
    }
}
