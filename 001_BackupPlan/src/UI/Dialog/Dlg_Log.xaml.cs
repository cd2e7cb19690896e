/*
 * Shows the shared log's messages in a grid and lets radio buttons narrow the view to all entries,
 * messages only, or errors only. The OK button is retitled to save and the Cancel button to clear.
 * Save writes the log through a save dialog for the chosen type, and clear empties the log after a
 * yes/no confirmation. Neither handler calls its base handler; each returns false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ASTUIExtendAPI.Controls;
using Utility;
using ASTUIWidget.Dialogs;
using ASTUIExtendAPI.MVVM.ViewModels;
using static BackupPlan.Common.LogCtrl;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Log.xaml
    /// </summary>
    public partial class Dlg_Log : BaseDialog
    {
        public Dlg_Log()
        {
            this.InitializeComponent();

            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_OK, "str_lgo_btn_save");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_Cancel, "str_lgo_btn_clear");

            // Starts on the unfiltered collection, the same source the All option uses.
            DG_PlanList.ItemsSource = Log.MessageCollection;
        }

        #region "Function"
        public override bool On_Button_OK_Click()
        {
            // The checked radio button picks the message type to save; if none is checked nothing
            // is saved.
            if (RB_All.IsChecked == true)
                Log.SaveLogDialog(Window.GetWindow(this), LogControl.MessageType.All);
            else if (RB_Msg.IsChecked == true)
                Log.SaveLogDialog(Window.GetWindow(this), LogControl.MessageType.Message);
            else if (RB_Err.IsChecked == true)
                Log.SaveLogDialog(Window.GetWindow(this), LogControl.MessageType.Error);
            
            return false;
        }

        public override bool On_Button_Cancel_Click()
        {
            // Only a Yes answer clears the log; any other result leaves it as it was.
            MessageDialogResult result = ASTUIWidget.Dialogs.MessageDialog.Show(Window.GetWindow(this), LanguageControl.Get_String("str_qusmsg_clear_log"), null);
            if (result == MessageDialogResult.Yes)
                Log.Clear();

            return false;
        }
        #endregion

        #region "Event"

        /// <summary>
        /// The filtered views watch the collection, so a clear or a new entry shows at once.
        /// </summary>
        private void On_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // All binds the raw collection; each other choice builds a new ListCollectionView
            // whose filter casts every item to LogEntry and keeps a single MsgType.
            if (RB_All.IsChecked == true)
                DG_PlanList.ItemsSource = Log.MessageCollection;
            else if (RB_Msg.IsChecked == true)
                DG_PlanList.ItemsSource = new ListCollectionView(Log.MessageCollection) { Filter = msg => ((LogControl.LogEntry)msg).MsgType == LogControl.MessageType.Message };
            else if (RB_Err.IsChecked == true)
                DG_PlanList.ItemsSource = new ListCollectionView(Log.MessageCollection) { Filter = msg => ((LogControl.LogEntry)msg).MsgType == LogControl.MessageType.Error };
        }
        #endregion

    }
}
