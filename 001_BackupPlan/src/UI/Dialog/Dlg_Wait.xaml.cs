/*
 * A plain WPF window rather than a BaseDialog, whose only button sets DialogResult to true.
 */
using System.Windows;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Wait.xaml
    /// </summary>
    public partial class Dlg_Wait : Window
    {
        public Dlg_Wait()
        {
            InitializeComponent();
        }

        #region "Event"
        private void On_BTN_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window opened with ShowDialog closes it and
            // returns true.
            DialogResult = true;
        }
        #endregion
    }
}
