/*
 * Creates a visible notification-area icon whose context menu shows an Open item followed by an
 * Exit item; the icon and both items are public so the caller can attach click handlers. The icon
 * image is read from the stream passed to the constructor.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Drawing;
using System.IO;

namespace BackupPlan.Common
{
    public class WinTray
    {
        private ContextMenu _contextMenu;
        public NotifyIcon TrayIcon;
        public MenuItem MenuItem_Open, MenuItem_Exit;

        public WinTray(Stream stream)
        {
            Init();
            // Init must run first because it creates TrayIcon; setting Icon earlier would hit a
            // null field.
            TrayIcon.Icon = new Icon(stream);
        }

        private void Init()
        {
            TrayIcon = new NotifyIcon();
            _contextMenu = new ContextMenu();
            MenuItem_Open = new MenuItem();
            MenuItem_Exit = new MenuItem();

            // Initialize open item
            MenuItem_Open.Index = 0;
            MenuItem_Open.Text = "Open";

            
            // Initialize exit item
            MenuItem_Exit.Index = 1;
            MenuItem_Exit.Text = "Exit";

            // Add menu items to the context menu
            _contextMenu.MenuItems.AddRange(new MenuItem[] { MenuItem_Open});
            _contextMenu.MenuItems.AddRange(new MenuItem[] {MenuItem_Exit });

            TrayIcon.ContextMenu = _contextMenu;
            TrayIcon.Visible = true;
        }
    }
}
