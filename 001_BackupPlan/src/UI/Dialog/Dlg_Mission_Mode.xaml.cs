/*
 * Dialog that edits a plan's retry settings. Its controls live inside the content template of
 * CP_MissionMode, so they are looked up by name once the dialog has loaded. The timeout row is
 * hidden unless the command key is the FTP plan one. On OK, the tri-state controls are normalised
 * and the four numeric boxes are parsed; only if all of them parse are the values written to the
 * plan passed in. Cancel writes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using BackupPlan.Plan;
using ASTUIWidget;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Mission_Mode.xaml
    /// </summary>
    public partial class Dlg_Mission_Mode : BaseDialog
    {
        // Variable
        private PlanVM _plan;
        /// <summary>
        /// Command key that decides whether the timeout row is shown.
        /// </summary>
        private string _cmdKey;

        // Element
        private DataTemplate DataTemp;

        /// <summary>
        /// Template controls; these stay null until GetDataTemplateControl runs in
        /// On_Dialog_Loaded.
        /// </summary>
        private CheckBox CB_IsEnable;
        private TextBlock TXT_Timeout;

        private RadioButton RB_ReConnCount;
        private RadioButton RB_ReConnMinute;

        private NumericTextBox TXTBox_Timeout;
        private NumericTextBox TXTBox_TimeInterval;
        private NumericTextBox TXTBox_RetryTime;
        private NumericTextBox TXTBox_TimeSlice;

        public Dlg_Mission_Mode(string cmdKey, ref PlanVM plan)
        {
            InitializeComponent();
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");

            this._plan = plan;
            this._cmdKey = cmdKey;
        }

        private void On_Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The plan becomes the template's data context before lookup, so bindings inside the
            // template resolve against the plan.
            this.CP_MissionMode.DataContext = this._plan;
            
            // Template controls exist only after the template is applied, so the lookup waits for
            // Loaded instead of running in the constructor.
            GetDataTemplateControl();

            if ("CmdKey_CreatePlan_FTP" != this._cmdKey)
            {
                this.TXT_Timeout.Visibility = Visibility.Collapsed;
                this.TXTBox_Timeout.Visibility = Visibility.Collapsed;
            }
        }

        public override bool On_Button_OK_Click()
        {
            // IsChecked is a nullable bool; null is turned into false so the cast to bool below
            // cannot fail.
            if(CB_IsEnable.IsChecked == null)
            {
                CB_IsEnable.IsChecked = false;
            }

            if(RB_ReConnMinute.IsChecked == null)
            {
                RB_ReConnMinute.IsChecked = false;
            }

            // An empty or out-of-range number keeps the dialog open and leaves the plan untouched.
            int timeInterval, retryTime, timeOut, timeSlice;
            // TXTBox_Timeout is parsed even when it is hidden for non-FTP plans, so it must still
            // hold a number.
            if (!int.TryParse(this.TXTBox_TimeInterval.Text, out timeInterval) ||
                !int.TryParse(this.TXTBox_RetryTime.Text, out retryTime) ||
                !int.TryParse(this.TXTBox_Timeout.Text, out timeOut) ||
                !int.TryParse(this.TXTBox_TimeSlice.Text, out timeSlice))
            {
                return false;
            }

            this._plan.Retry_Enable = (bool)CB_IsEnable.IsChecked;
            // Retry_Type is 1 when the minute-based reconnect option is checked and 0 otherwise.
            this._plan.Retry_Type = Convert.ToInt32(RB_ReConnMinute.IsChecked == true);
            this._plan.Retry_TimeInterval = timeInterval;
            this._plan.Retry_Time = retryTime;
            this._plan.Retry_TimeOut = timeOut;
            this._plan.Retry_TimeSlice = timeSlice;
            return base.On_Button_OK_Click();
        }

        public override bool On_Button_Cancel_Click()
        {
            return base.On_Button_Cancel_Click();
        }

        //*** Function : 共用_取得介面上的控制項 ***
        private void GetDataTemplateControl()
        {
            // FindName is given CP_MissionMode as the templated parent, because names inside a
            // DataTemplate are scoped to the element that applied it.
            this.DataTemp = this.CP_MissionMode.ContentTemplate;

            this.CB_IsEnable = DataTemp.FindName("CB_IsEnable", this.CP_MissionMode) as CheckBox;
            this.TXT_Timeout = DataTemp.FindName("TXT_Timeout", this.CP_MissionMode) as TextBlock;
            this.TXTBox_Timeout = DataTemp.FindName("TXTBox_Timeout", this.CP_MissionMode) as NumericTextBox;

            this.TXTBox_TimeInterval = DataTemp.FindName("TXTBox_TimeInterval", this.CP_MissionMode) as NumericTextBox;
            this.TXTBox_RetryTime = DataTemp.FindName("TXTBox_RetryTime", this.CP_MissionMode) as NumericTextBox;
            this.TXTBox_TimeSlice = DataTemp.FindName("TXTBox_TimeSlice", this.CP_MissionMode) as NumericTextBox;

            this.RB_ReConnCount = DataTemp.FindName("RB_ReConnCount", this.CP_MissionMode) as RadioButton;
            this.RB_ReConnMinute = DataTemp.FindName("RB_ReConnMinute", this.CP_MissionMode) as RadioButton;
        }
    }
}
