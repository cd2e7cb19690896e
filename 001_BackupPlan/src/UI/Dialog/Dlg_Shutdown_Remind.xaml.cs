/*
 * Counts down from 30 in a text line once per second and closes with the OK result when the count
 * runs out. The constructor shows the first number and creates the timer, and the Loaded handler
 * sets the interval and starts it, so ticks begin once the dialog is loaded. Both buttons stop the
 * timer before closing through their base handlers.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ASTUIExtendAPI.Controls;
using Utility;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Shutdown_Remind.xaml
    /// </summary>
    public partial class Dlg_Shutdown_Remind : BaseDialog
    {
        /// <summary>
        /// Read with a post-decrement each time it is shown, so the shown value is always one above
        /// what is left.
        /// </summary>
        private int _countDownSec = 30;
        private DispatcherTimer _timer;

        public Dlg_Shutdown_Remind()
        {
            InitializeComponent();

            // Button
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_OK, "str_shutdown_remind_btn_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_Cancel, "str_cancel");

            // Shows 30 and leaves 29.
            TXT_Desc.Text = string.Format(LanguageControl.Get_String("str_shutdown_remind_countdown"), _countDownSec--);

            _timer = new DispatcherTimer();
        }

        #region "Function"
        public override bool On_Button_OK_Click()
        {
            _timer.Stop();
            _timer = null;
            return base.On_Button_OK_Click();
        }

        public override bool On_Button_Cancel_Click()
        {
            _timer.Stop();
            _timer = null;
            return base.On_Button_Cancel_Click();
        }
        #endregion

        #region "Event"
        private void On_Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Interval = new TimeSpan(0, 0, 1);
            _timer.Tick += On_Timer_CountDown;
            _timer.Start();
        }

        private void On_Timer_CountDown(object sender, EventArgs e)
        {
            string message = string.Format(LanguageControl.Get_String("str_shutdown_remind_countdown"), _countDownSec--);
            TXT_Desc.Text = message;
            // Ticks show 29 down to 1; the tick that shows 1 leaves 0 and closes the dialog, about
            // 29 seconds after it loads.
            if (_countDownSec <= 0)
            {
                _timer.Stop();
                _timer = null;

                // Running out of time closes with the same OK result as the OK button.
                Execute_Close(ButtonResult.OK);
            }
        }
        #endregion
    }
}
