/*
 * View model for one row of a file list grid, holding name, full path, size, a checked flag and a
 * selected flag. Each of these raises a property-change notification on set, and checking a row
 * affects only that row. The icon column comes from GetIconToImage, which asks the Windows shell
 * for the path's icon, falls back to a generic folder or extension icon, and converts the result
 * to a WPF image.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using ASTUIExtendAPI.MVVM;

namespace BackupPlan.UI.ViewModel
{
    public class FileDataGridVM : ViewModelBase
    {
        /// <summary>
        /// P/Invoke declarations for the shell icon lookup and for releasing the icon handle.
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
        /// Laid out to match the native shell file-info structure, with 256- and 80-character text
        /// buffers; its marshalled size is passed to SHGetFileInfo.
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

        /// <summary>
        /// Only Folder is told apart: it selects the folder fallback icon, and every other value
        /// selects the extension-based one.
        /// </summary>
        public PathType Type;

        /// <summary>
        /// Name and path start empty rather than null.
        /// </summary>
        private string _name = "";
        private string _fullPath = "";
        /// <summary>
        /// Nullable, so null is an accepted size value; it starts at 0.
        /// </summary>
        private double? _fileSize = 0;
        private bool _isChecked = false;
        private bool _isSelected = false;
        private bool _isFolder = false;
        private ImageSource _icon = null;

        public FileDataGridVM()
        {

        }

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

        public string FullPath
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

        public double? FileSize
        {
            get
            {
                return this._fileSize;
            }
            set
            {
                this._fileSize = value;
                this.OnPropertyChanged("FileSize");
            }
        }

        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                this._isChecked = value;
                this.OnPropertyChanged("IsChecked");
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
                this.OnPropertyChanged("IsSelected");
            }
        }

        public ImageSource ImgFileIcon
        {
            get
            {
                // Until a value is assigned, the icon is fetched from the shell on every read; the
                // fetched image is not kept.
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

        //*** Function : 檔案取得圖示圖片 ***
        private ImageSource GetIconToImage(string filePath, bool isFolder)
        {
            SHFILEINFO shfi = new SHFILEINFO();
            // The first lookup reads the real path. If it yields no icon handle, the second lookup
            // uses SHGFI_USEFILEATTRIBUTES so the shell picks a generic icon from the attributes
            // alone: a folder icon, or for files the icon registered for the extension.
            Win32.SHGetFileInfo(filePath, 0, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON);
            if (shfi.hIcon == IntPtr.Zero)
            {
                //Icon file is not exist, the system will give default attribute
                Win32.DestroyIcon(shfi.hIcon);
                if (isFolder)
                {
                    Win32.SHGetFileInfo(@"DIR", Win32.SHGFI_FILE_ATTRIBUTE_DIRECTORY, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON | Win32.SHGFI_USEFILEATTRIBUTES);
                }
                else
                {
                    Win32.SHGetFileInfo(Path.GetExtension(filePath), Win32.SHGFI_FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON | Win32.SHGFI_USEFILEATTRIBUTES);
                }
            }

            Icon m_icn;
            // Icon.FromHandle does not take ownership, so the image is built from a clone;
            // afterwards the clone is disposed and the shell handle destroyed.
            m_icn = Icon.FromHandle(shfi.hIcon);
            System.Drawing.Icon cloneIcon = (System.Drawing.Icon)m_icn.Clone();

            // Int32Rect.Empty converts the whole icon at its own size.
            ImageSource IS = Imaging.CreateBitmapSourceFromHIcon(cloneIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            cloneIcon.Dispose();
            Win32.DestroyIcon(shfi.hIcon);

            return IS;
        }
    }
}
