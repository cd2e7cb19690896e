// Stand-in for the outside ASTUIExtendAPI library: a window whose system menu (Alt+Space /
// title-bar menu) gets extra entries, through user32 and a window-message hook.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace ASTUIExtendAPI.Controls
{
    /// <summary>
    /// A window that appends the items of SystemMenuItems to its native system menu.
    /// </summary>
    public class SystemMenuWindow : Window
    {
        #region Constants
        private const int WM_SYSCOMMAND = 0x0112;
        private const uint MF_BYCOMMAND = 0x0000;
        private const uint MF_STRING = 0x0000;
        private const uint MF_SEPARATOR = 0x0800;

        // Command ids below 0xF000 (the system's own) with the four low bits free, as
        // WM_SYSCOMMAND uses those bits internally.
        private const uint SeparatorId = 0x0FF0;
        private const uint FirstItemId = 0x1000;
        private const uint ItemIdStep = 0x0010;
        #endregion

        #region Fields
        private readonly ObservableCollection<SystemMenuItemVM> _systemMenuItems = new ObservableCollection<SystemMenuItemVM>();
        private readonly Dictionary<uint, SystemMenuItemVM> _menuItems = new Dictionary<uint, SystemMenuItemVM>();
        private IntPtr _systemMenu = IntPtr.Zero;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the window with an empty item list.
        /// </summary>
        public SystemMenuWindow()
        {
            _systemMenuItems.CollectionChanged += On_Items_Changed;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Entries appended to the system menu, in order, after a separator.
        /// </summary>
        public ObservableCollection<SystemMenuItemVM> SystemMenuItems
        {
            get
            {
                return _systemMenuItems;
            }
        }
        #endregion

        #region Window overrides
        /// <summary>
        /// Once the native window exists: hooks its messages and fills its system menu.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            if (source != null)
            {
                source.AddHook(On_Window_Message);
            }

            _systemMenu = NativeMethods.GetSystemMenu(handle, false);
            Build_Menu();
        }
        #endregion

        #region Menu
        private void Build_Menu()
        {
            Clear_Menu();
            if (_systemMenu == IntPtr.Zero || _systemMenuItems.Count == 0)
            {
                return;
            }

            NativeMethods.AppendMenu(_systemMenu, MF_SEPARATOR, (UIntPtr)SeparatorId, null);
            uint id = FirstItemId;
            foreach (SystemMenuItemVM item in _systemMenuItems)
            {
                _menuItems.Add(id, item);
                item.PropertyChanged += On_Item_PropertyChanged;
                NativeMethods.AppendMenu(_systemMenu, MF_STRING, (UIntPtr)id, item.StringTitle ?? string.Empty);
                id += ItemIdStep;
            }
        }

        private void Clear_Menu()
        {
            if (_menuItems.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<uint, SystemMenuItemVM> pair in _menuItems)
            {
                pair.Value.PropertyChanged -= On_Item_PropertyChanged;
                NativeMethods.DeleteMenu(_systemMenu, pair.Key, MF_BYCOMMAND);
            }

            NativeMethods.DeleteMenu(_systemMenu, SeparatorId, MF_BYCOMMAND);
            _menuItems.Clear();
        }

        private void On_Items_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            Build_Menu();
        }

        private void On_Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "StringTitle")
            {
                return;
            }

            foreach (KeyValuePair<uint, SystemMenuItemVM> pair in _menuItems)
            {
                if (ReferenceEquals(pair.Value, sender))
                {
                    NativeMethods.ModifyMenu(_systemMenu, pair.Key, MF_BYCOMMAND | MF_STRING, (UIntPtr)pair.Key, pair.Value.StringTitle ?? string.Empty);
                }
            }
        }

        private IntPtr On_Window_Message(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                uint command = (uint)(wParam.ToInt64() & 0xFFF0);
                SystemMenuItemVM item;
                if (_menuItems.TryGetValue(command, out item))
                {
                    handled = true;
                    // Raised after the menu message is done, so handlers may open modal windows.
                    Dispatcher.BeginInvoke(new Action(item.Raise_Click));
                }
            }

            return IntPtr.Zero;
        }
        #endregion

        #region Native methods
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool AppendMenu(IntPtr hMenu, uint uFlags, UIntPtr uIDNewItem, string lpNewItem);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool ModifyMenu(IntPtr hMenu, uint uPosition, uint uFlags, UIntPtr uIDNewItem, string lpNewItem);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);
        }
        #endregion
    }
}
