// Stand-in for the outside ASTUIExtendAPI library: a dialog window showing its XAML content
// above an OK/Cancel button bar.
using System;
using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace ASTUIExtendAPI.Controls
{
    /// <summary>
    /// A dialog window: the content given in XAML is shown above the button bar. OK and Cancel
    /// ask the overridable handlers whether to close.
    /// </summary>
    public class BaseDialog : Window
    {
        #region Fields
        private readonly DockPanel _layout;
        private readonly ContentControl _contentHost;
        private readonly DialogButtonBar _buttonBar;
        private ButtonResult _result = ButtonResult.Cancel;
        private bool _isWrapping;
        private bool _isClosed;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the layout and the button bar (OK and Cancel).
        /// </summary>
        public BaseDialog()
        {
            _buttonBar = new DialogButtonBar(On_OK_Click, On_Cancel_Click);
            _contentHost = new ContentControl
            {
                Focusable = false,
                IsTabStop = false,
                Margin = new Thickness(10)
            };

            _layout = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(_buttonBar.View, Dock.Bottom);
            _layout.Children.Add(_buttonBar.View);
            _layout.Children.Add(_contentHost);

            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 360;
            MaxWidth = SystemParameters.WorkArea.Width * 0.9;
            MaxHeight = SystemParameters.WorkArea.Height * 0.9;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Content = _layout;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The button bar: shown buttons, captions (language keys) and disabled buttons.
        /// </summary>
        protected DialogButtonBar ViewModelButtons
        {
            get
            {
                return _buttonBar;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Shows the dialog modally and returns the button that closed it (Cancel for the close box).
        /// </summary>
        public ButtonResult ShowBaseDialog()
        {
            _result = ButtonResult.Cancel;
            ShowDialog();
            return _result;
        }

        /// <summary>
        /// Called when OK is pressed; true closes the dialog with OK, false keeps it open.
        /// </summary>
        public virtual bool On_Button_OK_Click()
        {
            return true;
        }

        /// <summary>
        /// Called when Cancel is pressed; true closes the dialog with Cancel, false keeps it open.
        /// </summary>
        public virtual bool On_Button_Cancel_Click()
        {
            return true;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Closes the dialog with the given result without calling the button handlers.
        /// Does nothing once the dialog is closed.
        /// </summary>
        protected void Execute_Close(ButtonResult result)
        {
            if (_isClosed)
            {
                return;
            }

            _result = result;
            Close();
        }

        /// <summary>
        /// Moves content given in XAML (or code) under the dialog's own layout, above the bar.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (_isWrapping || ReferenceEquals(newContent, _layout))
            {
                return;
            }

            _isWrapping = true;
            try
            {
                // The window must let go of the new content before the host may take it.
                Content = _layout;
                _contentHost.Content = newContent;
            }
            finally
            {
                _isWrapping = false;
            }
        }

        /// <summary>
        /// Marks the dialog closed so a late Execute_Close (e.g. from a timer) is ignored.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _isClosed = true;
            base.OnClosed(e);
        }
        #endregion

        #region Event handlers
        private void On_OK_Click(object sender, RoutedEventArgs e)
        {
            if (On_Button_OK_Click())
            {
                Execute_Close(ButtonResult.OK);
            }
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (On_Button_Cancel_Click())
            {
                Execute_Close(ButtonResult.Cancel);
            }
        }
        #endregion
    }
}
