/*
 * Lets the user pick individual backed-up files and folders to restore from the old plan. When the
 * page loads, InitIO logs in through a local or FTP IO object behind a modal wait dialog. After a
 * successful login, the entries of the backup root that contain "Drive#" become top-level tree
 * nodes. Expanding a node loads its subfolders on demand, and selecting a node fills the data grid
 * with that folder's subfolders and files. VerifyFileListCheckState and VerifyTreeViewCheckState
 * keep the tree and grid check boxes in step and maintain _fileList and _folderList, which On_Next
 * copies into the plan before moving to the path page.
 */
using BackupPlan.IO;
using BackupPlan.UI.ViewModel;
using BackupPlan.Common;
using ASTUIWidget.Wizards;
using ASTUIWidget.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BackupPlan.Plan;
using Utility;
using BackupPlan.UI.Dialog;
using System.Threading;

namespace BackupPlan.UI.Wizard
{
    /// <summary>
    /// Page_Restore_Partial.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Restore_Partial : BaseWizardPage
    {
        #region private member 
        /// <summary>
        /// The plan being restored, taken from WizardData "OldPlan"; SaveToPlan writes the
        /// selection back into its restore lists.
        /// </summary>
        PlanVM _plan;
        /// <summary>
        /// Chosen by InitIO from the plan's target; every listing and size query on this page goes
        /// through it.
        /// </summary>
        BaseIO _fileIO;
        /// <summary>
        /// Full paths of checked files and checked folders. They can briefly hold duplicates, which
        /// the Distinct calls in the two Verify methods remove.
        /// </summary>
        List<string> _fileList;
        List<string> _folderList;
        private Dlg_Wait waitLoginDlg;
        /// <summary>
        /// Read by On_Page_Loaded after InitIO returns. It is cleared when the login fails or the
        /// wait dialog reports a cancel.
        /// </summary>
        private bool bLoginSuccess = true;
        #endregion
        public Page_Restore_Partial()
        {
            // WizardData must hold a PlanVM under "OldPlan"; InitIO and GetRestoreSourcePath read
            // it without a null check.
            _plan = (WizardData["OldPlan"] as PlanVM);
            _fileList = new List<string>();
            _folderList = new List<string>();
            InitializeComponent();

            // Next stays disabled until EnableGoToNextPage finds a root node that is checked or
            // partly checked.
            base.CanGoToNextPage = false;
        }

        public override bool On_Next()
        {
            // The selection must be copied into the plan before leaving, because only _plan
            // travels on to the next page.
            SaveToPlan();
            base.Go_To_Next_Page(new Page_Restore_Path(), true);
            return base.On_Next();
        }

        #region UI Controller Function
        private void On_Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Blocks on the modal wait dialog until the login thread closes it or the user
            // cancels.
            InitIO();

            if (bLoginSuccess)
            {
                string strRestoreSource = GetRestoreSourcePath();
                // For example, if the root lists "Drive#C" and "Logs", only "<root>/Drive#C"
                // becomes a tree node (the match is case-sensitive).
                List<string> list = _fileIO.Do_Get_Dir_List(strRestoreSource, false);

                foreach (string strdir in list)
                {
                    if (strdir.IndexOf("Drive#") != -1)
                        AddTreeViewItem(strRestoreSource + "/" + strdir, PathType.Folder);
                }

            }

        }

        private void On_TreeView_Initialized(object sender, System.EventArgs e)
        {
        }

        private void On_TreeViewItem_Expanded(object sender, EventArgs e)
        {
            // The sender is the TreeViewVM itself, since AddTreeViewItem wires this handler to the
            // node's Expanded event. Selecting the node drives the grid, and GetSubTree replaces
            // its placeholder child with real subfolders.
            TreeViewVM item = sender as TreeViewVM;
            item.IsSelected = true;
            GetSubTree(item);
        }

        private void On_TreeViewCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checks below read TV_Tree.SelectedItem, so the clicked node is selected first.
            TreeViewVM treeItem = ((sender as CheckBox).DataContext) as TreeViewVM;
            treeItem.IsSelected = true;
            VerifyFileListCheckState();
            EnableGoToNextPage();

        }

        private void On_TreeViewItem_Selected(object sender, RoutedEventArgs e)
        { 
            TreeViewItem item = sender as TreeViewItem;

            // Selected bubbles up through every ancestor TreeViewItem. This check lets only the
            // item whose header is the selected node (or has no header) rebuild the grid.
            if (!(TV_Tree.SelectedItem == item.Header || item.Header== null))
            {
                return;
            }

            FrameworkElement fElement = sender as FrameworkElement;
            fElement.BringIntoView();
            TreeViewVM selItem = TV_Tree.SelectedItem as TreeViewVM;

            // The grid is rebuilt on each selection: subfolders first, then files.
            DG_FileList.Items.Clear();
            List<string> List_FolderInfo = _fileIO.Do_Get_Dir_List(selItem.FullPath,false);
            foreach (string _folder in List_FolderInfo)
            {
                FileDataGridVM fFileInfo = new FileDataGridVM();
                fFileInfo.FullPath = selItem.FullPath + "/" + _folder;
                fFileInfo.Name = _folder;
                fFileInfo.Type = PathType.Folder;
                // Folders carry no size.
                fFileInfo.FileSize = null;
                DG_FileList.Items.Add(fFileInfo);
            }


            List<string> List_FileInfo = _fileIO.Do_Get_File_List(selItem.FullPath,false);
            foreach (string _file in List_FileInfo)
            {

                FileDataGridVM fFileInfo = new FileDataGridVM();
                fFileInfo.FullPath = selItem.FullPath + "/" + _file;
                fFileInfo.Name = _file;
                fFileInfo.Type = PathType.File;
                // The size returned by the IO object is divided by 1024, so a 2048-byte file shows
                // as 2.
                fFileInfo.FileSize = _fileIO.Do_Get_FileSize(fFileInfo.FullPath) / 1024;
                DG_FileList.Items.Add(fFileInfo);
            }
            // Applies the node's check state to the freshly built rows.
            VerifyFileListCheckState();
        }

        private void On_FileList_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Rescans every row on each click, adding paths of checked rows and removing paths of
            // unchecked rows. A row that stays checked is added again, and
            // VerifyTreeViewCheckState removes the duplicate.
            foreach (FileDataGridVM fileInfo in DG_FileList.Items)
            {
                if (fileInfo.IsChecked)
                {
                    if (fileInfo.Type == PathType.File)
                    {
                        _fileList.Add(fileInfo.FullPath);
                    }
                    else
                    {
                        _folderList.Add(fileInfo.FullPath);
                    }
                }
                else
                {
                    if (fileInfo.Type == PathType.File)
                    {
                        _fileList.Remove(fileInfo.FullPath);
                    }
                    else
                    {
                        _folderList.Remove(fileInfo.FullPath);
                    }
                }
            }
            VerifyTreeViewCheckState();
        }

        private void On_DataGrid_FileList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FileDataGridVM item = DG_FileList.SelectedItem as FileDataGridVM;
            TreeViewVM folder = (TV_Tree.SelectedItem as TreeViewVM);

            // Double-clicking a folder row expands the current node, which loads its children
            // through the Expanded event. It then selects the child with the same path, so the
            // grid moves into that folder.
            if (item != null && item.Type == PathType.Folder)
            {
                folder.IsExpanded = true ;
                foreach (TreeViewVM treeItem in folder.Children)
                {
                    if (item.FullPath == treeItem.FullPath)
                    {
                        treeItem.IsSelected = true;
                    }
                }

            }
        }
        #endregion  

        #region Private Function
        private void InitIO()
        {
            // NAS, local and Samba targets all use LocalIO; only FTP needs connection settings.
            switch ((CommDef.ID_BACKUP_TARGET)_plan.Target)
            {
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_NAS:
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_LOCAL:
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_SAMBA: 
                    _fileIO = new LocalIO();
                    break;
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_FTP:
                    _fileIO = new FtpIO();
                    // The plan stores FTP mode and protocol as integers, which are cast back to
                    // the FtpConfig enums here.
                    _fileIO.FtpConfig.Mode = (FTP_Config.ConnectionMode)_plan.FTPMode;
                    _fileIO.FtpConfig.Type = (FTP_Config.ProtocolType)_plan.FTPType;
                    _fileIO.FtpConfig.Port = _plan.Port;
                    break;
            }
            // IO errors raised during listing are shown through On_IO_ErrorHandle.
            _fileIO.ErrHandler = new BaseIO.DelegateErrMethod(On_IO_ErrorHandle);

            #region Login operation with login wait Dlg
            // The login runs on a worker thread so the UI thread can show the wait dialog. The
            // thread closes the dialog through its Dispatcher once the login returns.
            Thread t = new Thread(() =>
            {
                // Written on the worker thread and read on the UI thread after ShowDialog returns.
                bLoginSuccess = true;           
                if (!_fileIO.Login(_plan.EncryptIP,_plan.UserName, _plan.PassWord))
                {
                    bLoginSuccess = false;
                }

                waitLoginDlg.Dispatcher.Invoke(() =>
                {
                    // This runs only once ShowDialog pumps messages, when the dialog is already
                    // visible, active or not; a dialog the user already cancelled is not visible.
                    if (waitLoginDlg.IsVisible)
                    {
                        waitLoginDlg.Close();
                    }
                });
            });

            // The dialog is created before the thread starts because the thread's lambda reads
            // waitLoginDlg.
            waitLoginDlg = new Dlg_Wait();
            t.Start();
            waitLoginDlg.Owner = Window.GetWindow(this);

            // Closing the dialog from the thread sets no DialogResult, so ShowDialog returns
            // false. Only a true result is treated as a cancel.
            bool? result= waitLoginDlg.ShowDialog();

            if (!bLoginSuccess)
            {
                MessageDialog.Show(Window.GetWindow(this), LanguageControl.Get_String("str_plan_connect_error"));
            }
            if (result == true)
            {//User Cancel 
                bLoginSuccess = false;
            }
            #endregion
        }

        /// <summary>
        /// Builds a tree node for a path, using the text after the last backslash, or after the
        /// last slash if there is none, as its name. For example, "share/root/Drive#C" is named
        /// "Drive#C". Nodes with a parent start checked if the parent is fully checked or if their
        /// path is already in _folderList.
        /// </summary>
        private void AddTreeViewItem(string path,PathType type, TreeViewVM parentItem=null)
        {
            TreeViewVM item = new TreeViewVM();
            item.FullPath = path;
            item.Type = type;
            item.Expanded += new System.EventHandler<EventArgs>(On_TreeViewItem_Expanded);
            int chIndex=0;
            switch (type)
            {
                case PathType.Drive:
                    chIndex = path.LastIndexOf(@"\") + 1;
                    if (chIndex == 0)
                    {
                        chIndex = path.LastIndexOf("/") + 1;
                    }
                    item.Name = path.Substring(chIndex);
                    // A null placeholder child makes the node expandable before its subfolders are
                    // loaded; GetSubTree clears it.
                    item.Children.Add(null);
                    break;
                case PathType.Folder:
                    chIndex = path.LastIndexOf(@"\") + 1;
                    if (chIndex == 0)
                    {
                        chIndex = path.LastIndexOf("/") + 1;
                    }
                    item.Name = path.Substring(chIndex);
                    item.Children.Add(null);
                    break;
            }
          
            if (parentItem == null)
            {
                TV_Tree.Items.Add(item);
                
            }
            else
            {
                // A parent in the partly checked (null) state passes nothing down; only a fully
                // checked parent does.
                if (parentItem.IsChecked == true)
                {
                    item.IsChecked = true;
                }

                if (_folderList.IndexOf(item.FullPath) != -1)
                {
                    item.IsChecked = true;
                }

                item.Parent = parentItem;
                parentItem.Children.Add(item);
            }
  
        }

        private string GetRestoreSourcePath()
        {
            string strSourceFolder = "";
            // Backups are found under DesFolder/DALTANIA/<machine>@<user>, so restoring works only
            // as the same machine and user that made the backup.
            string restoreSourceFolder = _plan.DesFolder + "/" + $"DALTANIA/{System.Environment.MachineName}@{System.Environment.UserName}";
            if (_plan.Target == (byte)CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_SAMBA && _plan.IP != "")
            {
                // For Samba, everything up to and including the IP and one following character is
                // stripped. For example, "\\srv\share/DALTANIA/m@u" with IP "srv" becomes
                // "share/DALTANIA/m@u".
                restoreSourceFolder = restoreSourceFolder
                    .Substring(restoreSourceFolder.IndexOf(_plan.IP) + _plan.IP.Length + 1, restoreSourceFolder.Length - restoreSourceFolder.IndexOf(_plan.IP) - _plan.IP.Length - 1);
            }
            // Backslashes become slashes so that the "/" joins used for child paths stay
            // consistent.
            strSourceFolder = restoreSourceFolder.Replace("\\", "/");
            return strSourceFolder;

        }

        private void GetSubTree(TreeViewVM item)
        {
            // Listing runs synchronously on the UI thread, so a wait cursor is shown meanwhile.
            this.Cursor = Cursors.Wait;
            List<string> strDirList;
            strDirList = _fileIO.Do_Get_Dir_List(item.FullPath, false);

            // Clears the placeholder and any earlier children, so each expand reloads the
            // subfolders from the IO object.
            item.Children.Clear();

            foreach (string dirName in strDirList)
            {
                AddTreeViewItem(item.FullPath + "/" + dirName, PathType.Folder,item);
            }
            this.Cursor = Cursors.Arrow;
 
        }

        private void SaveToPlan()
        {
            // Both plan lists are cleared first, so going Next more than once replaces the
            // selection instead of adding to it.
            _plan.RestoreFolderList.Clear();
            _plan.RestoreFileList.Clear();
 
            foreach (string file in _fileList)
            {
                _plan.RestoreFileList.Add(file);
            }

            foreach (string folder in _folderList)
            {
                _plan.RestoreFolderList.Add(folder);
            }
            
        }

        /// <summary>
        /// Pushes the grid's folder check states onto the matching child nodes, then sets the
        /// selected node's tri-state from the rows. Despite its name, uncheckCount counts checked
        /// rows. For example, three rows with two checked give null (partial), and the node's own
        /// path is dropped from _folderList. An empty grid gives 0 == 0, so the node becomes
        /// checked.
        /// </summary>
        private void VerifyTreeViewCheckState()
        {
            int uncheckCount = 0;
            for (int j = 0; j < DG_FileList.Items.Count; j++)
            {
                FileDataGridVM fileInfo = DG_FileList.Items[j] as FileDataGridVM;
                if (fileInfo.Type == PathType.Folder)
                {
                    foreach (TreeViewVM treeItem in (TV_Tree.SelectedItem as TreeViewVM).Children)
                    {
                        // Skips the null placeholder child of a node that has not been expanded
                        // yet.
                        if (treeItem != null && fileInfo.FullPath == treeItem.FullPath)
                        {
                            treeItem.IsChecked = fileInfo.IsChecked;
                        }

                    }
                }
              
                if (fileInfo.IsChecked)
                {
                    uncheckCount++;
                }

            }

            if (uncheckCount == DG_FileList.Items.Count)
            {
                (TV_Tree.SelectedItem as TreeViewVM).IsChecked = true;
            }
            else if (uncheckCount == 0)
            {
                (TV_Tree.SelectedItem as TreeViewVM).IsChecked = false;
                // A folder that is not fully checked must not be restored whole, so its path
                // leaves _folderList.
                _folderList.Remove((TV_Tree.SelectedItem as TreeViewVM).FullPath);
            }
            else
            {
                (TV_Tree.SelectedItem as TreeViewVM).IsChecked = null;
                _folderList.Remove((TV_Tree.SelectedItem as TreeViewVM).FullPath);
            }

            _fileList = _fileList.Distinct().ToList();
            _folderList = _folderList.Distinct().ToList();
            // Next is re-evaluated because the root nodes' states may have changed.
            EnableGoToNextPage();
        }

        /// <summary>
        /// Carries the selected node's state down to the grid. When checked, the node's path is
        /// listed and every row is ticked. When unchecked, the node and all row paths are removed.
        /// In the partial state, rows whose paths are already listed are ticked again.
        /// </summary>
        private void VerifyFileListCheckState()
        { 
            TreeViewVM selItem = TV_Tree.SelectedItem as TreeViewVM;

            if (selItem.IsChecked == true)
            {
                _folderList.Add(selItem.FullPath);
                foreach (FileDataGridVM fileInfo in DG_FileList.Items)
                {
                    fileInfo.IsChecked = true;
                }
            }
            else if(selItem.IsChecked == false)
            {
                _folderList.Remove(selItem.FullPath);
                foreach (FileDataGridVM fileInfo in DG_FileList.Items)
                {
                    fileInfo.IsChecked = false;
                    _folderList.Remove(fileInfo.FullPath);
                    _fileList.Remove(fileInfo.FullPath);
                }
            }
            else
            {
                foreach (FileDataGridVM fileInfo in DG_FileList.Items)
                {                 
                    // Restores row ticks when returning to a partly checked folder, because the
                    // grid was rebuilt unticked.
                    if (_fileList.IndexOf(fileInfo.FullPath) != -1 || _folderList.IndexOf(fileInfo.FullPath) != -1)
                    {
                        fileInfo.IsChecked = true;
                        if (fileInfo.Type == PathType.File)
                        {
                            _fileList.Add(fileInfo.FullPath);
                        }
                        else
                        {
                            _folderList.Add(fileInfo.FullPath);
                        }
                    }
                }

            }
            _fileList = _fileList.Distinct().ToList();
            _folderList = _folderList.Distinct().ToList();
        }

        private void EnableGoToNextPage()
        { 
            bool bCheckState=false;
            // Only top-level nodes count. Any root that is checked or partly checked (null)
            // enables Next.
            foreach (TreeViewVM treeItem in TV_Tree.Items)
            {
                if (treeItem.IsChecked == false)
                {
                    continue;
                }
                bCheckState = true;
                break;
            }
            this.CanGoToNextPage = bCheckState;
        }

        private void On_IO_ErrorHandle(string methodName, Exception ex)
        {
            string strErrMsg = "";
            // Each occurrence of _plan.EncryptIP in the message is replaced with _plan.IP before
            // the message is shown.
            strErrMsg = ex.Message.Replace(_plan.EncryptIP, _plan.IP);
            MessageDialog.Show(Window.GetWindow(this), strErrMsg);
        }
        #endregion


    }
}
