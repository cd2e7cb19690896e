// Stand-in for the outside ASTUIWidget library: the header of a wizard page.
using System.Windows;
using System.Windows.Controls;

namespace ASTUIWidget
{
    /// <summary>
    /// A page header: a large title with an optional line of explanation under it.
    /// </summary>
    public class TitleBox : UserControl
    {
        #region Fields
        private readonly TextBlock _titleText;
        private readonly TextBlock _subtitleText;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an empty header.
        /// </summary>
        public TitleBox()
        {
            _titleText = new TextBlock
            {
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                TextWrapping = TextWrapping.Wrap
            };
            _subtitleText = new TextBlock
            {
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                Visibility = Visibility.Collapsed
            };

            StackPanel panel = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
            panel.Children.Add(_titleText);
            panel.Children.Add(_subtitleText);
            Content = panel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The header text.
        /// </summary>
        public string Title
        {
            get
            {
                return _titleText.Text;
            }
            set
            {
                _titleText.Text = value;
            }
        }

        /// <summary>
        /// The line under the header; hidden while empty.
        /// </summary>
        public string Subtitle
        {
            get
            {
                return _subtitleText.Text;
            }
            set
            {
                _subtitleText.Text = value;
                _subtitleText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion
    }
}
