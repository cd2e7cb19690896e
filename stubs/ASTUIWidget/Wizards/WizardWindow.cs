// Stand-in for the outside ASTUIWidget library: the window that hosts the wizard pages.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// The wizard's window: the current page in a Frame above Back, Next/Finish and Cancel.
    /// </summary>
    internal class WizardWindow : Window
    {
        #region Fields
        private readonly Frame _frame;
        private readonly Button _backButton;
        private readonly Button _nextButton;
        private readonly Button _cancelButton;
        private readonly Stack<BaseWizardPage> _history = new Stack<BaseWizardPage>();
        private BaseWizardPage _currentPage;
        private readonly string _defaultTitle = string.Empty;
        private WizardResult _result = WizardResult.Cancel;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the window, owned by owner when that window has been shown, and shows the
        /// first page.
        /// </summary>
        internal WizardWindow(Window owner, BaseWizardPage firstPage, bool resizable)
        {
            Width = 640;
            Height = 480;
            MinWidth = 480;
            MinHeight = 360;
            ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Only a window that has been shown can own another one.
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _defaultTitle = owner.Title ?? string.Empty;
            }

            _frame = new Frame
            {
                NavigationUIVisibility = NavigationUIVisibility.Hidden,
                JournalOwnership = JournalOwnership.OwnsJournal,
                Focusable = false,
                Margin = new Thickness(10)
            };
            _frame.Navigated += On_Frame_Navigated;

            _backButton = LocalizedButton.Create("str_back", On_Back_Click);
            _nextButton = LocalizedButton.Create("str_next", On_Next_Click);
            _cancelButton = LocalizedButton.Create("str_cancel", On_Cancel_Click);

            StackPanel buttonBar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(10, 0, 10, 10)
            };
            buttonBar.Children.Add(_backButton);
            buttonBar.Children.Add(_nextButton);
            buttonBar.Children.Add(_cancelButton);

            DockPanel layout = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(buttonBar, Dock.Bottom);
            layout.Children.Add(buttonBar);
            layout.Children.Add(_frame);
            Content = layout;

            Show_Page(firstPage);
        }
        #endregion

        #region Properties
        /// <summary>
        /// How the wizard ended.
        /// </summary>
        internal WizardResult Result
        {
            get
            {
                return _result;
            }
        }
        #endregion

        #region Window overrides
        /// <summary>
        /// Stops following the page shown last.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (_currentPage != null)
            {
                _currentPage.CanGoToNextPageChanged -= On_Page_CanGoToNextPageChanged;
            }

            base.OnClosed(e);
        }
        #endregion

        #region Pages
        private void Show_Page(BaseWizardPage page)
        {
            if (_currentPage != null)
            {
                _currentPage.CanGoToNextPageChanged -= On_Page_CanGoToNextPageChanged;
            }

            _currentPage = page;
            _currentPage.CanGoToNextPageChanged += On_Page_CanGoToNextPageChanged;
            _frame.Navigate(page);

            LocalizedButton.Set_Caption(_nextButton, page.IsLastPage ? "str_finish" : "str_next");
            _nextButton.IsEnabled = page.CanGoToNextPage;
            _backButton.IsEnabled = _history.Count > 0;
            Bind_Title();
        }

        /// <summary>
        /// The window shows the current page's Title, or the owner's title when the page has none.
        /// </summary>
        private void Bind_Title()
        {
            if (_currentPage == null)
            {
                return;
            }

            SetBinding(TitleProperty, new Binding("Title")
            {
                Source = _currentPage,
                TargetNullValue = _defaultTitle,
                FallbackValue = _defaultTitle
            });
        }

        private void On_Page_CanGoToNextPageChanged(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, _currentPage))
            {
                _nextButton.IsEnabled = _currentPage.CanGoToNextPage;
            }
        }

        /// <summary>
        /// The wizard keeps its own history, so the frame's journal is emptied after each move.
        /// </summary>
        private void On_Frame_Navigated(object sender, NavigationEventArgs e)
        {
            while (_frame.CanGoBack)
            {
                _frame.RemoveBackEntry();
            }
        }
        #endregion

        #region Buttons
        private void On_Back_Click(object sender, RoutedEventArgs e)
        {
            if (_history.Count > 0)
            {
                Show_Page(_history.Pop());
            }
        }

        private void On_Next_Click(object sender, RoutedEventArgs e)
        {
            BaseWizardPage page = _currentPage;
            if (page.IsLastPage)
            {
                if (page.On_Finish() == true)
                {
                    _result = WizardResult.Finish;
                    Close();
                }
                return;
            }

            // A page queues its successor inside On_Next; an earlier choice must not linger.
            page.NextPage = null;
            if (!page.On_Next())
            {
                return;
            }

            BaseWizardPage nextPage = page.NextPage;
            if (nextPage == null || !ReferenceEquals(page, _currentPage))
            {
                return;
            }

            _history.Push(page);
            Show_Page(nextPage);
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            _result = WizardResult.Cancel;
            Close();
        }
        #endregion
    }
}
