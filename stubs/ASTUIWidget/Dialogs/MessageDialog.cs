// Stand-in for the outside ASTUIWidget library: a modal message box.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ASTUIWidget.Dialogs
{
    /// <summary>
    /// Shows a message, or a yes/no question, modally over an owner window.
    /// </summary>
    public static class MessageDialog
    {
        #region Public API
        /// <summary>
        /// Shows a message with an OK button.
        /// </summary>
        public static MessageDialogResult Show(Window owner, string message)
        {
            return Show_Dialog(owner, MessageDialogButton.OK, message, null);
        }

        /// <summary>
        /// Shows a message with the given buttons.
        /// </summary>
        public static MessageDialogResult Show(Window owner, MessageDialogButton button, string message)
        {
            return Show_Dialog(owner, button, message, null);
        }

        /// <summary>
        /// Asks a yes/no question; caption is the window title (the owner's title when null).
        /// Returns Yes or No.
        /// </summary>
        public static MessageDialogResult Show(Window owner, string message, string caption)
        {
            return Show_Dialog(owner, MessageDialogButton.YesNo, message, caption);
        }
        #endregion

        #region Dialog
        private static MessageDialogResult Show_Dialog(Window owner, MessageDialogButton button, string message, string caption)
        {
            // A call from a worker thread is carried out on the UI thread.
            Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return (MessageDialogResult)dispatcher.Invoke(new Func<MessageDialogResult>(
                    () => Show_Dialog(owner, button, message, caption)));
            }

            MessageDialogResult result = button == MessageDialogButton.YesNo ? MessageDialogResult.No : MessageDialogResult.OK;

            Window window = new Window
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MinWidth = 320,
                MaxWidth = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = caption ?? Default_Caption(owner)
            };

            // Only a window that has been shown can own another one.
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            StackPanel buttonBar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(10, 0, 10, 10)
            };

            if (button == MessageDialogButton.YesNo)
            {
                Button yesButton = LocalizedButton.Create("str_yes", delegate { result = MessageDialogResult.Yes; window.Close(); });
                yesButton.IsDefault = true;
                buttonBar.Children.Add(yesButton);
                buttonBar.Children.Add(LocalizedButton.Create("str_no", delegate { result = MessageDialogResult.No; window.Close(); }));
            }
            else
            {
                Button okButton = LocalizedButton.Create("str_ok", delegate { result = MessageDialogResult.OK; window.Close(); });
                okButton.IsDefault = true;
                buttonBar.Children.Add(okButton);
            }

            TextBlock text = new TextBlock
            {
                Text = message ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(15)
            };

            DockPanel layout = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(buttonBar, Dock.Bottom);
            layout.Children.Add(buttonBar);
            layout.Children.Add(text);
            window.Content = layout;

            window.ShowDialog();
            return result;
        }

        /// <summary>
        /// The owner's title, else the program's product name.
        /// </summary>
        private static string Default_Caption(Window owner)
        {
            if (owner != null && !string.IsNullOrEmpty(owner.Title))
            {
                return owner.Title;
            }

            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : string.Empty;
        }
        #endregion
    }
}
