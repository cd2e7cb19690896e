/*
 * View model for one node of a file and folder tree with tri-state checks and shell icons. Setting
 * IsChecked pushes a definite value down to all descendants and makes the parent recompute its
 * state from its children. That recompute climbs toward the root, so a node is true or false only
 * when its children agree, and null otherwise. ImgFileIcon asks the Windows shell for the path's
 * icon, falls back to a generic folder or extension icon, and converts the result to a WPF image.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using ASTUIExtendAPI.MVVM;

namespace BackupPlan.UI
{
    public class TreeViewVM : ViewModelBase
    {
        private TreeViewVM _parent;
        private string _fullPath;
        private string _name;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isFolder = false;
        private ImageSource _icon = null;
        private int _styleHeight = 16, _styleWidth = 16;

        public event EventHandler<EventArgs> Expanded;

        public ObservableCollection<TreeViewVM> Children { get; private set; }

        /// <summary>
        /// P/Invoke declarations for the shell icon lookup and for freeing the icon handle it
        /// returns.
        /// </summary>
        private class Win32
        {
            public const uint SHGFI_ICON = 0x000000100;              // get icon

            public const uint SHGFI_FILE_ATTRIBUTE_NORMAL = 0x00000080; //File

            public const uint SHGFI_FILE_ATTRIBUTE_DIRECTORY = 0x00000010; //Directory

            public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;

            public const uint SHGFI_TYPENAME = 0x000000400;

            public const uint SHGFI_LARGEICON = 0x000000000;    // get large icon

            public const uint SHGFI_SMALLICON = 0x000000001;    // get small icon

            [DllImport("shell32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

            [DllImport("User32.dll", CharSet = CharSet.Auto)]
            public static extern int DestroyIcon(IntPtr hIcon);
        }

        /// <summary>
        /// Marshalled to match the native shell file-info structure, with fixed-length text buffers
        /// of 256 and 80 characters; its Marshal.SizeOf is passed as the buffer size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;

            public IntPtr iIcon;

            public uint dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]

            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]

            public string szTypeName;
        };

        public TreeViewVM Parent
        {
            get { return _parent; }
            set { _parent = value; OnPropertyChanged("Parent"); }
        }

        /// <summary>
        /// Null is the mixed state used when children disagree.
        /// </summary>
        private bool? _isChecked = false;

        /// <summary>
        /// Decides which fallback icon is used when the shell has none for the path.
        /// </summary>
        public PathType Type;

        public TreeViewVM()
        {
            this.Children = new ObservableCollection<TreeViewVM>();
        }


        public bool? IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                this.SetIsChecked(value, true, true);
            }
        }

        /// <summary>
        /// The two flags stop the recursion from bouncing: children are updated with updateParent
        /// false, and the parent's recompute runs with updateChildren false.
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning early on an unchanged value ends the upward climb once a parent's state
            // stops changing.
            if (value == this._isChecked)
            {
                return;
            }
            
            this._isChecked = value;

            // A null value is never pushed down, so a parent becoming mixed leaves its children as
            // they are; nothing is pushed when there are no children or when the first child is
            // null.
            if (updateChildren && this._isChecked.HasValue && 0 < Children.Count && Children[0] != null)
            {
                foreach (TreeViewVM vm in this.Children)
                {
                    vm.SetIsChecked(this._isChecked, true, false);
                }
            }

            // The parent's recompute calls SetIsChecked on the parent with updateParent true, so
            // the change keeps rising until the root or an unchanged state.
            if (updateParent && this._parent != null)
            {
                this._parent.VerifyCheckState();
            }

            OnPropertyChanged("IsChecked");
        }

        private void VerifyCheckState()
        {
            // Example: children true, true give true; children true, false give null; no children
            // give null.
            bool? state = null;
            for (int i = 0; i < this.Children.Count; i++)
            {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }

            // updateChildren is false so that the state derived from the children does not
            // overwrite those same children.
            this.SetIsChecked(state, false, true);
        }

        //*** Function : 檔案名稱 ***
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        //*** Function : 檔案路徑 ***
        public String FullPath
        {
            get
            {
                return this._fullPath;
            }
            set
            {
                this._fullPath = value;
                this.OnPropertyChanged("FullPath");
            }
        }

        public bool IsExpanded
        {
            get { return this._isExpanded; }
            set
            {
                this._isExpanded = value;

                // Expanded fires on every set, when collapsing as well as expanding, and before
                // the property-change notification.
                if (this.Expanded != null)
                    this.Expanded(this, new EventArgs());

                this.OnPropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                this._isSelected = value;
                base.OnPropertyChanged("IsSelected");
            }
        }


        //*** Function : 檔案路徑圖示 ***
        public ImageSource ImgFileIcon
        {
            get
            {
                // Until a value is set, the icon is fetched from the shell on every read; the
                // fetched image is not stored in _icon.
                if (this._icon == null)
                {
                    this._isFolder = (this.Type == PathType.Folder);
                    return GetIconToImage(this._fullPath, this._isFolder);
                }
                else
                {
                    return this._icon;
                }
            }
            set
            {
                this._icon = value;
                this.OnPropertyChanged("ImgFileIcon");
            }
        }

        public int StyleHeight
        {
            get
            {
                return this._styleHeight;
            }
            set
            {
                this._styleHeight = value;
                this.OnPropertyChanged("StyleHeight");
            }
        }

        public int StyleWidth
        {
            get
            {
                return this._styleWidth;
            }
            set
            {
                this._styleWidth = value;
                this.OnPropertyChanged("StyleWidth");
            }
        }

        //*** Function : 檔案取得圖示圖片 ***
        private ImageSource GetIconToImage(string filePath, bool isFolder)
        {
            SHFILEINFO shfi = new SHFILEINFO();

            System.IO.MemoryStream memoryStream = new MemoryStream();

            // The first lookup asks for the icon of the actual path.
            Win32.SHGetFileInfo(filePath, 0, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON);
            if (shfi.hIcon == IntPtr.Zero)
            {
                //Icon file is not exist, the system will give default attribute
                Win32.DestroyIcon(shfi.hIcon);
                if (isFolder)
                {
                    // SHGFI_USEFILEATTRIBUTES makes the shell use the supplied attributes instead
                    // of reading the path, which yields a generic folder icon here; for files only
                    // the extension is passed, so the icon for that file type comes back.
                    Win32.SHGetFileInfo(@"DIR", Win32.SHGFI_FILE_ATTRIBUTE_DIRECTORY, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON | Win32.SHGFI_USEFILEATTRIBUTES);
                }
                else
                {
                    Win32.SHGetFileInfo(Path.GetExtension(filePath), Win32.SHGFI_FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON | Win32.SHGFI_USEFILEATTRIBUTES);
                }
            }

            Icon m_icn;
            m_icn = Icon.FromHandle(shfi.hIcon);
            // Icon.FromHandle does not own the handle, so a clone is converted and then disposed,
            // and the shell's handle is released with DestroyIcon.
            System.Drawing.Icon cloneIcon = (System.Drawing.Icon)m_icn.Clone();

            ImageSource IS = Imaging.CreateBitmapSourceFromHIcon(cloneIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            cloneIcon.Dispose();
            Win32.DestroyIcon(shfi.hIcon);

            return IS;
        }

        public override string ToString()
        {
            return this._fullPath;
        }
    }
}
