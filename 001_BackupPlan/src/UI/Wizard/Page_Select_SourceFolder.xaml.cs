/*
 * Lets the user pick the plan's source folders and files in a tree that loads lazily. Initialized
 * adds four special folders and the usable drives as roots, each with a null placeholder child.
 * The first expand of an item replaces that placeholder with its sorted subfolders and, unless
 * Mode is 2, its files. _virList mirrors the shown rows as a flat list in display order;
 * type-ahead search and the timed scroll animation both index into it, at 16 pixels per row. While
 * _bEnableAutoCheck is true, items matching the plan's stored paths are checked or expanded. On
 * Next or Finish, the checked items are written to SrcFolderList and SrcFileList, and Finish also
 * puts the plan into the plan collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ASTUIWidget.Wizards;
using BackupPlan.Common;
using BackupPlan.IO;
using BackupPlan.UI.Dialog;

namespace BackupPlan.UI.Wizard
{
	/// <summary>
	/// Page_Select_SourceFolder.xaml 的互動邏輯
	/// </summary>
	public partial class Page_Select_SourceFolder : BaseWizardPage
	{
        /// <summary>
        /// Shown rows in display order; a row's index times 16 is the vertical offset AnimateScroll
        /// scrolls to.
        /// </summary>
        private List<TreeViewVM> _virList = new List<TreeViewVM>();

        private Plan.PlanVM _newPlan;
        /// <summary>
        /// Target vertical offset of the current scroll animation, in pixels.
        /// </summary>
        private double _animateValue;
        /// <summary>
        /// Interval of 1 ms; in practice the ticks are limited by the system timer resolution.
        /// </summary>
        private Timer _animateTime = new Timer(1); // 1ms
        /// <summary>
        /// Kept so the next AnimateScroll call can detach it before attaching a new one.
        /// </summary>
        private ElapsedEventHandler _animateHandler;
        /// <summary>
        /// True only during Initialized's first pass, so the stored paths are applied while the
        /// tree is first built and not on later expands.
        /// </summary>
        private bool _bEnableAutoCheck = true;


        
        public Page_Select_SourceFolder()
        {
            this._newPlan = (Plan.PlanVM)this.WizardData["NewPlan"];
            this.InitializeComponent();
            string title = (string)base.WizardData["CmdType"];

            if ("CmdKey_Plan_Edit" == title)
            {
                base.Title = this.TXT_Title.Title = Utility.LanguageControl.Get_String("str_edit_wizard");
            }

            // The filter control binds to the same plan the filter dialog edits.
            this.CB_Filter.DataContext = this._newPlan;
        }
        #region ----- Override Function -----
        public override bool On_Next()
        {
            // Saved first, so the target page sees the chosen sources.
            this.SaveToPlan();

            // A target value other than these three matches no case, and Go_To_Next_Page is not
            // called.
            switch((CommDef.ID_BACKUP_TARGET)this._newPlan.Target)
            {
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_NAS:
                    {
                        base.Go_To_Next_Page(new Page_Select_NAS_TargetFolder(), true);
                        break;
                    }
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_LOCAL:
                case CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_FTP:
                    {
                        base.Go_To_Next_Page(new Page_Select_FTP_or_Local_TargetFolder(), true);
                        break;
                    }
            }
            return true;
        }
        /// <summary>
        /// Saves the sources, then adds the plan to the collection or, when editing, puts it at the
        /// old plan's index so the order is kept.
        /// </summary>
        public override bool? On_Finish()
        {
            this.SaveToPlan();

            // "as" yields null when the entry is missing from the cast's type, and a null OldPlan
            // takes the add branch.
            Plan.PlanCollection plans = base.WizardData["PlanCollection"] as Plan.PlanCollection;
            Plan.PlanVM oldPlan = base.WizardData["OldPlan"] as Plan.PlanVM;
            
            if (oldPlan != null)
            {
                plans[plans.IndexOf(oldPlan)] = this._newPlan;
            }
            else
            {
                plans.Add(this._newPlan);
            }

            return base.On_Finish();
        }
        #endregion
        #region ----- Control Events Handler -----
        private void On_Btn_FileFilter_Click(object sender, RoutedEventArgs e)
        {
            new Dlg_File_Filter(this._newPlan)
            { Owner = Window.GetWindow(this) }.ShowBaseDialog();
        }
        private void On_TreeView_Initialized (object sender, EventArgs e)
        {
            // The special folders are added before the drives, so they are the top rows.
            var specialFolders = new List<string>()
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Personal), 
                Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
            };
            
            foreach (string specialFolder in specialFolders)
            {
                this.AddTreeViewItem(specialFolder, PathType.Folder);
            }

            foreach (string drive in Directory.GetLogicalDrives())
            {
                // The drive letter alone builds the DriveInfo; CD drives and drives of unknown
                // type are left out.
                DriveInfo di = new DriveInfo(drive.Substring(0, 1));
                if ((di.DriveType != DriveType.CDRom) && (di.DriveType != DriveType.Unknown))
                {
                    this.AddTreeViewItem(drive, PathType.Drive);
                }

            }
            // Applies the stored paths to every root; expansions raised inside this pass still see
            // the flag as true.
            foreach (TreeViewVM item in this.TV_Tree.Items)
            {
                this.AutoExpandedAndCheck(item);
            }
            this._bEnableAutoCheck = false;
        }
        /// <summary>
        /// Scrolls to the first fully checked row. If none is checked, FirstOrDefault gives null,
        /// IndexOf returns -1, and AnimateScroll returns at once.
        /// </summary>
        private void TV_Tree_Loaded (object sender, RoutedEventArgs e)
        {
            if (this._virList.Count > 0)
            {
                int index = this._virList.IndexOf(this._virList.FirstOrDefault(x =>
                        {
                            return ((x.IsChecked == true) && (x.IsChecked != null));
                        }));

                AnimateScroll(index);
            }
        }
        /// <summary>
        /// The sender is the view model itself, because AddTreeViewItem subscribes this handler to
        /// each item's Expanded event.
        /// </summary>
        private void On_TreeViewItem_Expanded(object sender, EventArgs e)
        {
            TreeViewVM ti = (TreeViewVM)sender;

            ti.IsSelected = true;
            this.Cursor = Cursors.Wait;
            
            // A single null child is the placeholder of an unread folder. For example, D:\ on its
            // first expand drops the placeholder and gets its sorted folders and files; later
            // expands take the else branch.
            if (ti.Children.Count == 1 && ti.Children[0] == null)
            {
                ti.Children.Clear();

                // Any exception while listing, such as a denied folder, is swallowed; the
                // placeholder is already gone, so the item keeps what was read so far and is not
                // read again.
                try
                {
                    // Sorted by full path with the default string comparer.
                    var subDirs = from x in Directory.GetDirectories(ti.FullPath)
                                  orderby x
                                  select x;

                    foreach (string subDir in subDirs) 
                    {
                        if (BaseIO.IsNormalAttributes(new DirectoryInfo(subDir)))
                        {
                            this.AddTreeViewItem(subDir, PathType.Folder, ti);
                        }                     
                    }

                    // When Mode is 2, only folders are listed and files cannot be picked.
                    if (this._newPlan.Mode != 2)
                    {
                        var subFiles = from x in Directory.GetFiles(ti.FullPath)
                                       orderby x 
                                       select x;

                        foreach (var file in subFiles)
                        {
                            if (BaseIO.IsNormalAttributes(new FileInfo(file)))
                            {
                                this.AddTreeViewItem(file, PathType.File, ti);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Loaded children stay in the tree when it collapses, but only shown rows belong
                // in _virList: they leave it on a collapse and come back, with the rows still
                // open below them, on the next expand.
                List<TreeViewVM> shownItems = this.GetShownItems(ti);
                this._virList.RemoveAll(new HashSet<TreeViewVM>(shownItems).Contains);
                if (ti.IsExpanded)
                {
                    this._virList.InsertRange(this._virList.IndexOf(ti) + 1, shownItems);
                }
            }

            // Only during the initial pass are the new children matched against the stored paths.
            if (this._bEnableAutoCheck)
            {
                foreach (TreeViewVM item in ti.Children)
                {
                    this.AutoExpandedAndCheck(item);
                }
            }
            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// Next is enabled when any root is checked or partly checked (null); only roots whose
        /// IsChecked is false are skipped. For example, C:\ false and D:\ null enable Next.
        /// </summary>
        private void On_TreeViewCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool bChoice = false;//沒有被選中項 -> false, 有 -> true

            foreach (TreeViewVM item in this.TV_Tree.Items)
            {
                if (item.IsChecked == false)
                {
                    continue;
                }
                
                bChoice = true;
                break;
            }

            this.CanGoToNextPage = bChoice;
        }
        private void On_TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {}
        /// <summary>
        /// Type-ahead: starting after the selected row, each shown row is tried once, wrapping at
        /// the end, and the first name matching the typed text, ignoring case, is scrolled to. For
        /// example, with 10 rows and row 8 selected, rows 9, 0, 1 and on are tried. Nothing happens
        /// when no row is selected, since the index is then -1.
        /// </summary>
        private void TV_Tree_TextInput(object sender, TextCompositionEventArgs e)
        {
            int index = this._virList.IndexOf(this.TV_Tree.SelectedItem as TreeViewVM);

            for (int i = 0; (i < this._virList.Count) && (index != -1); i++)
            {             
                index = (index + 1) % this._virList.Count;
                // Only the first e.Text.Length characters are compared, so a shorter name does
                // not match.
                if (string.Compare(this._virList[index].Name, 0, e.Text, 0, e.Text.Length, true) == 0)
                {
                    this.AnimateScroll(index);
                    break;
                }
            }
        }
        #endregion
        #region ----- TreeView Control Operatin Function -----     
        /// <summary>
        /// Builds a row, hooks its Expanded event, and gives drives and folders a null placeholder
        /// child so they can be expanded; files get none.
        /// </summary>
        private void AddTreeViewItem(string path, PathType type, TreeViewVM parentItem=null)
        {
            TreeViewVM item = new TreeViewVM();
            item.FullPath = path;
            item.Expanded += new EventHandler<EventArgs>(this.On_TreeViewItem_Expanded);
            
            switch (type)
            {
                case PathType.Drive:
                    DriveInfo drive = new DriveInfo(item.FullPath);
                    // A ready drive with a label shows as, for example, "Data (D:\)"; otherwise
                    // the bare path is shown.
                    if (drive.IsReady && (drive.VolumeLabel != string.Empty))
                    {
                        item.Name = string.Format("{0} ({1})", drive.VolumeLabel, path);
                    }
                    else
                    {
                        item.Name = path;
                    }                      
                    item.Type = PathType.Drive;
                    item.Children.Add(null);
                    break;
                case PathType.Folder:
                    // The name is the text after the last backslash, so "C:\Work\Music" shows as
                    // "Music".
                    item.Name = path.Substring(path.LastIndexOf("\\") + 1);
                    item.Type = PathType.Folder;
                    item.Children.Add(null);
                    break;
                case PathType.File:
                    item.Name = path.Substring(path.LastIndexOf("\\") + 1);
                    item.Type = PathType.File;
                    break;
            }
                           
            // Roots are added only during Initialized, before any expand, so appending keeps
            // _virList in display order.
            if (parentItem == null)
            {                
                this.TV_Tree.Items.Add(item);
                this._virList.Add(item);
            }
            else
            {
                // A child inherits only a full check from its parent, not a partial one.
                if (parentItem.IsChecked == true)
                {
                    item.IsChecked = true;
                }
                item.Parent = parentItem;
                parentItem.Children.Add(item);
                // The new child goes right after the parent's earlier children. For example, a
                // parent at 4 with its 3rd child added puts that child at 7. Children are added
                // only on the parent's first expand, so no earlier sibling has rows below it yet.
                this._virList.Insert(this._virList.IndexOf(parentItem) + parentItem.Children.Count, item);
            }
        }
        /// <summary>
        /// The rows an item shows below it while expanded, in display order: each child, followed
        /// by the rows below that child when it is expanded too.
        /// </summary>
        private List<TreeViewVM> GetShownItems(TreeViewVM item)
        {
            List<TreeViewVM> shownItems = new List<TreeViewVM>();

            foreach (TreeViewVM child in item.Children)
            {
                // The null placeholder of an unread folder is no row.
                if (child == null)
                {
                    continue;
                }

                shownItems.Add(child);
                if (child.IsExpanded)
                {
                    shownItems.AddRange(this.GetShownItems(child));
                }
            }
            return shownItems;
        }
        /// <summary>
        /// A fully checked root is taken whole without looking at its children; a partly checked
        /// one (null) is searched for checked descendants. For example, C:\ partly checked with
        /// Work checked yields Work only.
        /// </summary>
        private List<TreeViewVM> GetTreeViewCheckedItem()
        {
            List<TreeViewVM> checkItems = new List<TreeViewVM>();

            foreach (TreeViewVM item in this.TV_Tree.Items)
            {
                if (item.IsChecked == true)
                {
                    checkItems.Add(item);
                }

                if (item.IsChecked == null)
                {
                    checkItems.AddRange(GetSubCheckedItem(item));
                }
            }
            return checkItems;
        }
        /// <summary>
        /// Same rule one level down: checked children are taken whole, partly checked ones are
        /// searched further, and unchecked ones are skipped.
        /// </summary>
        private List<TreeViewVM> GetSubCheckedItem(TreeViewVM item)
        {
            List<TreeViewVM> checkedItems = new List<TreeViewVM>();

            foreach (TreeViewVM subItem in item.Children)
            {
                if (subItem.IsChecked == false)
                {
                    continue;
                }

                if (subItem.IsChecked == true)
                {
                    checkedItems.Add(subItem);
                }
                else if (subItem.IsChecked == null )
                {
                    checkedItems.AddRange(GetSubCheckedItem(subItem));
                }
            }
            return checkedItems;
        }
        #endregion
        #region ----- Target Web > Save Config to Memory before NextPage -----
        private void SaveToPlan()
        {
            List<TreeViewVM> CheckedItems = this.GetTreeViewCheckedItem();           
            // Distinct compares the items with their default equality.
            CheckedItems = CheckedItems.Distinct().ToList();        
            // Both lists are cleared and rebuilt, so a source that is no longer checked is dropped
            // from the plan.
            this._newPlan.SrcFolderList.Clear();
            this._newPlan.SrcFileList.Clear();

            foreach (TreeViewVM checkedItem in CheckedItems)
            {
                // Drives and folders both go to SrcFolderList; only files go to SrcFileList.
                if (checkedItem.Type == PathType.File)
                {
                    this._newPlan.SrcFileList.Add(checkedItem.FullPath);
                }
                else
                {
                    this._newPlan.SrcFolderList.Add(checkedItem.FullPath);
                }
            }
        }
        #endregion
        #region ----- TreeView Control Animate Function -----
        /// <summary>
        /// Checks the item when a stored path equals its path, and expands it when its path is a
        /// prefix of a stored path. A drive matches with its backslashes removed, so "D:\" matches
        /// a stored "D:". Since &amp;&amp; binds tighter than ||, a prefix match expands the item
        /// when the stored path lies outside the four special folders, or when the item is a root.
        /// So a path under Documents opens only from the Documents root and not from the drive
        /// tree.
        /// </summary>
        private void AutoExpandedAndCheck(TreeViewVM item)
        {
            if (this._newPlan.SrcFolderList.Count != 0)
            {
                foreach (var list in this._newPlan.SrcFolderList)
                {

                    if (item.Type == PathType.Drive && list == item.FullPath.Replace("\\",""))
                    {
                        item.IsChecked = true;
                        // Called with nulls to recompute CanGoToNextPage; the first matching path
                        // ends the loop.
                        this.On_TreeViewCheckBox_Click(null, null);
                        break;
                    }
                    else if (list == item.FullPath)
                    {
                        item.IsChecked = true;
                        this.On_TreeViewCheckBox_Click(null, null);
                        break;
                    }
                    else if (list.IndexOf(item.FullPath) == 0)
                    {
                        if ((list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.Personal) ) < 0) 
                            && (list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) ) < 0)
                            && (list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) ) < 0)
                            && (list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) ) < 0) || item.Parent == null)
                        {
                            item.IsExpanded = true;
                        }
                    }
                }
            }

            // Stored files are applied only when Mode is not 2, the same mode in which the tree
            // lists files.
            if ((this._newPlan.Mode != 2) && (this._newPlan.SrcFileList.Count != 0))
            {
                foreach (var list in this._newPlan.SrcFileList)
                {
                    if (list == item.FullPath)
                    {
                        item.IsChecked = true;
                        this.On_TreeViewCheckBox_Click(null, null);
                        break;
                    }
                    else if (list.IndexOf(item.FullPath) == 0)
                    {
                        if ((list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.Personal) ) < 0) 
                            && (list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) ) < 0)
                            && (list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) ) < 0)
                            && (list.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) ) < 0) || item.Parent == null)
                        {
                            item.IsExpanded = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts or retargets the scroll animation to a row; a negative index is ignored, and the
        /// target offset assumes 16-pixel rows.
        /// </summary>
        private void AnimateScroll(int toIndex)
        {
            if (toIndex < 0)
            {
                return;
            }

            ScrollViewer scrollViewer = TV_Tree.Template.FindName("_tv_scrollviewer_", this.TV_Tree) as ScrollViewer;
            // The previous call's handler is replaced, so each tick moves toward the latest target
            // only. The timer fires on a pool thread, so the tick runs on the Dispatcher, where the
            // scroll viewer can be read.
            this._animateTime.Elapsed -= this._animateHandler;
            this._animateHandler = (sender, e) => this.TV_Tree.Dispatcher.BeginInvoke(new Action(() => this.On_AnimateTimeUp(sender, e, scrollViewer)));
            this._animateTime.Elapsed += this._animateHandler;
            // For example, row 10 gives a target offset of 160.
            this._animateValue = toIndex * 16;
            this._animateTime.Enabled = true;
        }
        private void On_AnimateTimeUp(object sender, ElapsedEventArgs e ,ScrollViewer scrollViewer)
        {
            // Runs on the Dispatcher; each tick moves at most 16 pixels toward the target, then the
            // remaining gap in one step.
            double gapValue = scrollViewer.VerticalOffset - this._animateValue;

            if (gapValue != 0)
            {
                // For example, from offset 200 to target 160, the ticks go to 184 and 168, and the
                // last gap of 8 brings the view to 160.
                if (gapValue >= 16)
                {
                    this.TV_Tree.Dispatcher.BeginInvoke(new Action(() => {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 16);
                    }));
                }
                else if (gapValue <= -16)
                {
                    this.TV_Tree.Dispatcher.BeginInvoke(new Action(() => {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 16);
                    })); 
                }
                else
                {
                    this.TV_Tree.Dispatcher.BeginInvoke(new Action(() => {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - gapValue);
                    })); 
                }
                // Each step also returns the view to its left edge.
                this.TV_Tree.Dispatcher.BeginInvoke(new Action(() => {
                    scrollViewer.ScrollToLeftEnd();
                })); 
            }

            // The animation stops once the target is reached or, scrolling down, the view can
            // scroll no further. The row at the target index is then selected.
            if (((gapValue < 0) && (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)) || (gapValue == 0))
            {
               // The row index comes back from the target offset: 160 / 16 gives row 10.
               int index = Convert.ToInt32(_animateValue / 16);               
               this._animateTime.Enabled = false;

               // Rows collapsed while the view was scrolling can leave the list shorter than the
               // target.
               if (index < this._virList.Count)
               {
                   this._virList[index].IsSelected = true;
               }
            }
        }
        #endregion        
    }
}
