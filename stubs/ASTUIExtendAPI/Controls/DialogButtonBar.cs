// Stand-in for the outside ASTUIExtendAPI library: the OK/Cancel bar of a BaseDialog
// (the type of BaseDialog.ViewModelButtons).
using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace ASTUIExtendAPI.Controls
{
    /// <summary>
    /// The button bar of a BaseDialog: which buttons show, their captions and which are disabled.
    /// </summary>
    public sealed class DialogButtonBar
    {
        #region Fields
        private readonly StackPanel _panel;
        private readonly Button _okButton;
        private readonly Button _cancelButton;
        private ButtonOptions _buttonDisableOptions;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the bar with OK and Cancel, captioned by the keys str_ok and str_cancel.
        /// </summary>
        internal DialogButtonBar(RoutedEventHandler onOkClick, RoutedEventHandler onCancelClick)
        {
            _okButton = Create_Button("str_ok", onOkClick);
            _okButton.IsDefault = true;
            _cancelButton = Create_Button("str_cancel", onCancelClick);

            _panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(10, 0, 10, 10)
            };
            _panel.Children.Add(_okButton);
            _panel.Children.Add(_cancelButton);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Buttons whose flag is set are disabled; a change applies at once. Starts with none.
        /// </summary>
        public ButtonOptions ButtonDisableOptions
        {
            get
            {
                return _buttonDisableOptions;
            }
            set
            {
                _buttonDisableOptions = value;
                _okButton.IsEnabled = (value & ButtonOptions.OK) == 0;
                _cancelButton.IsEnabled = (value & ButtonOptions.Cancel) == 0;
            }
        }

        /// <summary>
        /// The bar as an element, placed by BaseDialog under its content.
        /// </summary>
        internal FrameworkElement View
        {
            get
            {
                return _panel;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows exactly the given buttons.
        /// </summary>
        public void Build_Button_List(ButtonOptions buttons)
        {
            _okButton.Visibility = (buttons & ButtonOptions.OK) != 0 ? Visibility.Visible : Visibility.Collapsed;
            _cancelButton.Visibility = (buttons & ButtonOptions.Cancel) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Captions the given button(s) with the text of a language resource key; the text
        /// follows the application's resources, so a language change updates it.
        /// </summary>
        public void Set_Button_Title(ButtonOptions button, string key)
        {
            if ((button & ButtonOptions.OK) != 0)
            {
                _okButton.SetResourceReference(ContentControl.ContentProperty, key);
            }

            if ((button & ButtonOptions.Cancel) != 0)
            {
                _cancelButton.SetResourceReference(ContentControl.ContentProperty, key);
            }
        }

        private static Button Create_Button(string key, RoutedEventHandler onClick)
        {
            Button button = new Button
            {
                MinWidth = 80,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(10, 2, 10, 2)
            };
            button.SetResourceReference(ContentControl.ContentProperty, key);
            button.Click += onClick;
            return button;
        }
        #endregion
    }
}
