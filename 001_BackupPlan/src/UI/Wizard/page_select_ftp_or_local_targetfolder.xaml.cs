using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using ASTUIExtendAPI.MVVM.ViewModels;
using BackupPlan.Common;
using BackupPlan.Plan;
using System.Timers;
using BackupPlan.IO;
using System.Windows.Threading;
using Utility;

namespace BackupPlan.UI.Wizard
{
    /// <summary>
    /// Page_Select_FTP_or_Local_TargetFolder.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Select_FTP_or_Local_TargetFolder
    {
        private FtpIO _ftp = new FtpIO();
        #region 變數
        private string _cmdKey = "";
        private List<TreeViewVM> _virList = new List<TreeViewVM>();
        private System.Timers.Timer _animateTime = new System.Timers.Timer( 1 );
        private ElapsedEventHandler _animateHandler;
        private double _animateValue;
        private bool _bEnableAutoCheck = true;
        private PlanVM _newPlan;
        #endregion

        public Page_Select_FTP_or_Local_TargetFolder()
        {
            _newPlan = WizardData["NewPlan"] as PlanVM;
            _cmdKey = WizardData["CmdType"] as string;

            // Target 2 is FTP and 1 is a local disk; the login happens before the tree is built,
            // because building it lists the server's folders.
            if ( 2 == _newPlan.Target )
            {// 當FTP時，登入
                _ftp.FtpConfig.Mode = (BackupPlan.IO.FTP_Config.ConnectionMode)_newPlan.FTPMode;
                _ftp.FtpConfig.Port = _newPlan.Port;
                _ftp.FtpConfig.Type = (BackupPlan.IO.FTP_Config.ProtocolType)_newPlan.FTPType;
                _ftp.Login( _newPlan.IP , _newPlan.UserName , _newPlan.PassWord );
            }
            InitializeComponent();
            // 顯示Title是哪個Wizard
            var cmdType = WizardData["CmdType"] as string;
            if ( "CmdKey_Plan_Edit" == cmdType )
            {// 當是編輯,修改標題
                this.Title =
                TXT_Title.Title = LanguageControl.Get_String( "str_edit_wizard" );
            }
            // Next is allowed at once because the tree preselects its first root when it has any.
            CanGoToNextPage = true;
        }

        /// <summary>
        /// 佔存補強防止存取出來null
        /// </summary>
        /// <returns></returns>
        public override bool? On_Finish()
        {
            var treeVM = TV_Tree.SelectedItem as TreeViewVM;
            // With no folder selected, for example in an empty tree, the wizard stays on this page.
            if ( treeVM == null )
                return false;
            _newPlan.DesFolder = treeVM.FullPath;
            var planList = WizardData["PlanCollection"] as PlanCollection;
            var oldPlan = WizardData["OldPlan"] as PlanVM;
            if ( oldPlan != null )
                // Save in original order.
                planList[planList.IndexOf( oldPlan )] = _newPlan;
            else
                planList.Add( _newPlan );
            return base.On_Finish();
        }
        private void On_TreeView_Initialized( object sender , EventArgs e )
        {
            // Runs during initialisation, so AutoExpandedAndSelect opens the branches leading to
            // the saved folder before the page is shown; after this, expanding no longer
            // auto-selects.
            if ( _newPlan.Target == 2 )
                GetFtpRootTree();
            else if ( _newPlan.Target == 1 )
                GetLocalRootTree();

            // 如果存在，則預選第一個root
            if ( !this.TV_Tree.Items.IsEmpty )
            {
                var treeItem = TV_Tree.Items.GetItemAt( 0 ) as TreeViewVM;
                treeItem.IsSelected = true;
            }
            // 檢查有無相同路徑
            foreach ( TreeViewVM item in TV_Tree.Items )
            {
                AutoExpandedAndSelect( item );
            }
            _bEnableAutoCheck = false;
        }

        private void On_TV_Tree_Loaded( object sender , RoutedEventArgs e )
        {// 在確認是否已選過上次的資料夾
            // Scrolls to the first selected entry in display order; with no selected entry the
            // index is -1 and AnimateScroll does nothing.
            if ( _virList.Count > 0 )
            {// 如果有存在就自動捲軸
                var selectedItem = _virList.FirstOrDefault( x => x.IsSelected );
                var index = _virList.IndexOf( selectedItem );
                AnimateScroll( index );
            }
        }

        private void On_TreeViewItem_Expanded( object sender , EventArgs e )
        {
            // 展開必然被點選
            (sender as TreeViewVM).IsSelected = true;
            // The children are read again on every expand and collapse, so the rows shown below
            // the node leave _virList first; AddTreeViewItem puts the new ones in while it is
            // expanded.
            var shownItems = GetShownItems( sender as TreeViewVM );
            _virList.RemoveAll( new HashSet<TreeViewVM>( shownItems ).Contains );
            // 取資料
            if ( _newPlan.Target == 2 )
                GetFtpSubTree( sender as TreeViewVM );
            else if ( _newPlan.Target == 1 )
                GetLocalSubTree( sender as TreeViewVM );
            // Only true while the tree is first built, so the saved path is followed down level by
            // level as each parent expands.
            if (_bEnableAutoCheck)
            {
                foreach (TreeViewVM subItem in (sender as TreeViewVM).Children)
                {
                    AutoExpandedAndSelect(subItem);
                }
            }
        }

        private void On_TreeViewItem_Selected( object sender , RoutedEventArgs e )
        {
            // Do nothing
        }

        private void TV_Tree_TextInput( object sender , TextCompositionEventArgs e )
        {// 鍵盤如果輸入文字，就即時捲動
            // Searches forward from the item after the selection, wrapping around, for the next
            // name starting with the typed text, case-insensitively.
            var index = _virList.IndexOf( TV_Tree.SelectedItem as TreeViewVM );
            for ( var i = 0 ; i < _virList.Count ; i ++ )
            {
                if ( index == -1 )
                    break;
                index = ( index + 1 ) % _virList.Count;
                var name = _virList[index].Name;
                // Only the first e.Text.Length characters are compared, so a shorter name does
                // not match.
                if ( 0 == String.Compare( name , 0 , e.Text , 0 , e.Text.Length , true ) )
                {
                    AnimateScroll( index );
                    break;
                }
            }
        }
        #region CreateFolder
        private void On_CreateFolderButton_Click( object sender , RoutedEventArgs e )
        {
            DiaLogRetObject dlgRetObj = new DiaLogRetObject();
            var dlgResult = new UI.Dialog.Dlg_Create_Folder( ref dlgRetObj ) { Owner = Window.GetWindow( this ) }.ShowBaseDialog();
            if ( ButtonResult.Ok == dlgResult )
            {
                CreateFolder( dlgRetObj.RefObj as string );
            }
        }
        private void CreateFolder( string folderName )
        {
            var item = TV_Tree.SelectedItem as TreeViewVM;
            // With no folder selected, for example in an empty tree, there is no parent to create in.
            if ( item == null )
                return;
            if ( _newPlan.Target == 1 )
            {
                string path = item.FullPath + @"\" + folderName;
                DirectoryInfo directoryInfo = Directory.CreateDirectory( path );
            }
            else if ( _newPlan.Target == 2 )
            {
                string ftpPath = item.FullPath + @"/" + folderName;
                _ftp.Do_Create_Folder( ftpPath );
            }
            // 更新父資料夾
            item.IsExpanded = false;
            item.IsExpanded = true;
            foreach ( var child in item.Children )
            {
                if ( child.Name == folderName )
                {
                    child.IsSelected = true;
                    break;
                }
            }
        }
        #endregion
        private void GetFtpRootTree()
        {
            var rootItems = _ftp.Do_Get_Dir_List( "" , false );
            foreach ( var item in rootItems )
            {
                // This share name is skipped both here and on the NAS folder page.
                if ( "NAS recycle bin 1" == item ) { continue; }
                AddTreeViewItem( item , PathType.Folder , null );
            }
        }

        private void GetFtpSubTree( TreeViewVM item )
        {
            var subItems = _ftp.Do_Get_Dir_List( item.FullPath , false );
            item.Children.Clear();

            foreach ( var subItem in subItems )
            {
                AddTreeViewItem( item.FullPath + @"/" + subItem , PathType.Folder , item );
            }
        }
        private void GetLocalRootTree()
        {
            // 先加入獨立的
            var specialFolders = new List<String>();
            specialFolders.Add( System.Environment.GetFolderPath( Environment.SpecialFolder.Personal ) );
            specialFolders.Add( System.Environment.GetFolderPath( Environment.SpecialFolder.MyMusic ) );
            specialFolders.Add( System.Environment.GetFolderPath( Environment.SpecialFolder.MyVideos ) );
            specialFolders.Add( System.Environment.GetFolderPath( Environment.SpecialFolder.MyPictures ) );
            foreach ( var item in specialFolders )
            {
                AddTreeViewItem( item , PathType.Folder , null );
            }
            // 再把系統有的硬碟加進去
            var drives = Directory.GetLogicalDrives();
            foreach ( var item in drives )
            {// Filter CD Read Driver
                // DriveInfo is built from the drive letter alone, e.g. "C" from "C:\".
                var di = new DriveInfo( item.Substring( 0 , 1 ) );
                if ( di.DriveType != DriveType.CDRom
                    && di.DriveType != DriveType.Unknown )
                {
                    AddTreeViewItem( item , PathType.Drive , null );
                }
            }
        }

        private void GetLocalSubTree( TreeViewVM item )
        {
            Cursor = System.Windows.Input.Cursors.Wait;
            item.Children.Clear();
            try
            {
                // Folders that cannot be read throw and are skipped, leaving the node with no
                // children.
                var allFolders = Directory.GetDirectories( item.FullPath ).OrderBy( x => x );
                foreach ( var folder in allFolders )
                {
                    AddTreeViewItem( folder , PathType.Folder , item );
                }
            }
            catch ( Exception ) { /* ignore */}
            Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void AddTreeViewItem( string path , PathType type , TreeViewVM parentItem = null )
        {
            var newItem = new TreeViewVM();
            newItem.FullPath = path;
            newItem.Type = type;
            newItem.Expanded += On_TreeViewItem_Expanded;

            switch ( type )
            {
                case PathType.Drive:
                    newItem.Name = path;
                    // A null child gives every node an expand arrow before its real children are
                    // loaded; the first expansion clears it.
                    newItem.Children.Add( null );
                    break;
                case PathType.Folder:
                    // Local paths split at the last backslash; FTP paths have none, so the last
                    // slash is used, e.g. "a/b" gives "b".
                    var index = path.LastIndexOf( @"\" ) + 1;
                    if ( 0 == index ) // maybe Ftp
                        index = path.LastIndexOf( @"/" ) + 1;
                    newItem.Name = path.Substring( index );
                    newItem.Children.Add( null );
                    break;
            }
            if ( null == parentItem )
            {// 當是root時，加在TV_Tree
                TV_Tree.Items.Add( newItem );
                _virList.Add( newItem );
            }
            else
            {// 加在父層
                newItem.Parent = parentItem;
                parentItem.Children.Add( newItem );
                // _virList mirrors the shown rows in display order: the new child goes right after
                // the parent's existing children, e.g. third child at parent index + 3. Children
                // of a collapsed parent are not shown.
                if ( parentItem.IsExpanded )
                    _virList.Insert( _virList.IndexOf( parentItem ) + parentItem.Children.Count , newItem );
            }
        }

        /// <summary>
        /// The rows an item shows below it while expanded, in display order: each child, followed
        /// by the rows below that child when it is expanded too.
        /// </summary>
        private List<TreeViewVM> GetShownItems( TreeViewVM item )
        {
            var shownItems = new List<TreeViewVM>();
            foreach ( var child in item.Children )
            {
                // The null placeholder of an unread folder is no row.
                if ( null == child )
                    continue;
                shownItems.Add( child );
                if ( child.IsExpanded )
                    shownItems.AddRange( GetShownItems( child ) );
            }
            return shownItems;
        }

        private void AutoExpandedAndSelect( TreeViewVM item )
        {
            if (_newPlan.DesFolder != null)
            {
                // 有找到
                if (_newPlan.DesFolder == item.FullPath)
                {
                    item.IsSelected = true;
                }
                // Expands every node whose path is a prefix of the saved folder ending at a path
                // separator, so its ancestors open on the way down but "a" stays shut for "ab/c".
                if (_newPlan.DesFolder.IndexOf(item.FullPath) == 0
                    && (item.FullPath.EndsWith(@"\") || _newPlan.DesFolder.Length <= item.FullPath.Length
                        || @"\/".IndexOf(_newPlan.DesFolder[item.FullPath.Length]) >= 0))
                {
                    item.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// 平滑捲軸功能
        /// </summary>
        /// <param name="toIndex"></param>
        private void AnimateScroll( int toIndex )
        {
            if ( toIndex >= 0 )
            {
                var scrollViewer = TV_Tree.Template.FindName( "_tv_scrollviewer_" , TV_Tree ) as ScrollViewer;
                // The previous call's handler is replaced, so each tick moves toward the latest
                // target only. The timer fires on a pool thread, so the tick runs on the
                // Dispatcher, where the scroll viewer can be read.
                _animateTime.Elapsed -= _animateHandler;
                _animateHandler = ( object sender , ElapsedEventArgs e ) =>
                {
                    TV_Tree.Dispatcher.BeginInvoke( new Action( () => On_AnimateTimeUp( sender , e , scrollViewer ) ) );
                };
                _animateTime.Elapsed += _animateHandler;
                // 設定捲軸最終高度這樣才有合理的結果
                _animateValue = toIndex * 16;

                // 開始Animation
                _animateTime.Enabled = true;
            }
        }

        private void On_AnimateTimeUp( object sender , ElapsedEventArgs e , ScrollViewer scrollViewer )
        {
            // Moves at most 16 units per tick toward the target, then the remaining gap in one
            // step.
            var gapValue = scrollViewer.VerticalOffset - _animateValue;
            if ( 0 != gapValue )
            {// 要花邏輯處理捲軸的高度
                if ( gapValue >= 16 )
                {
                    TV_Tree.Dispatcher.BeginInvoke( new Action( () =>
                    {
                        scrollViewer.ScrollToVerticalOffset( scrollViewer.VerticalOffset - 16 );
                    } ) );
                }
                else if ( gapValue <= -16 )
                {
                    TV_Tree.Dispatcher.BeginInvoke( new Action( () =>
                    {
                        scrollViewer.ScrollToVerticalOffset( scrollViewer.VerticalOffset + 16 );
                    } ) );
                }
                else
                {
                    TV_Tree.Dispatcher.BeginInvoke( new Action( () =>
                    {
                        scrollViewer.ScrollToVerticalOffset( scrollViewer.VerticalOffset - gapValue );
                    } ) );
                }
                // 同時修正橫捲軸歸0
                TV_Tree.Dispatcher.BeginInvoke( new Action( () =>
                {
                    scrollViewer.ScrollToLeftEnd();
                } ) );
            }
            // 若還沒捲軸到定就直接平移，沒有平滑效果
            // Stops once the target is reached or, scrolling down, the view can scroll no further.
            if ( ( gapValue < 0 && scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight ) || 0 == gapValue )
            {
                var index = Convert.ToInt32( _animateValue / 16 );
                _animateTime.Enabled = false;
                // Rows collapsed while the view was scrolling can leave the list shorter than the
                // target.
                if ( index < _virList.Count )
                    _virList[index].IsSelected = true;
            }
        }
    }
}
