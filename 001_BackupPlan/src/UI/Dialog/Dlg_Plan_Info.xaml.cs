/*
 * Shows a plan's details by binding the plan to the layout and listing its sources. Source folders
 * are listed first, then source files, each wrapped in a SrcItemVM for its name and path. A
 * one-second DispatcherTimer refreshes elapsed and estimated remaining time while the plan is in
 * the BACKUP state; in any other state both fields show the "str_state_null" string. OK stops the
 * timer before closing through the base handler.
 */
using System;
using System.Collections.Generic;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM;
using System.Windows.Threading;
using BackupPlan.Common;
using BackupPlan.Plan;
using Utility;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Plan_Info.xaml
    /// </summary>
    public partial class Dlg_Plan_Info : BaseDialog
    {
        private PlanVM _plan;
        private List<SrcItemVM> _lvItems = new List<SrcItemVM>();
        /// <summary>
        /// Created and started in the constructor, and stopped only in the OK handler.
        /// </summary>
        private DispatcherTimer _timerRefreshPlanRunTime;

        public Dlg_Plan_Info(PlanVM plan)
        {
            this.InitializeComponent();

            // Button
            ViewModelButtons.Build_Button_List(ButtonOptions.Button_OK);
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_OK, "str_ok");

            // Set VM
            _plan = plan;
            LayoutRoot.DataContext = _plan;

            // Src Item
            foreach (string path in _plan.SrcFolderList)
            {
                SrcItemVM srcItem = new SrcItemVM(path);
                _lvItems.Add(srcItem);
            }

            foreach (string path in _plan.SrcFileList)
            {
                SrcItemVM srcItem = new SrcItemVM(path);
                _lvItems.Add(srcItem);
            }

            // The list is filled before it is bound.
            LV_SrcFiles.ItemsSource = _lvItems;

            // Timer
            _timerRefreshPlanRunTime = new DispatcherTimer();
            _timerRefreshPlanRunTime.Tick += On_Timer_Refresh_PlanRunTime;
            _timerRefreshPlanRunTime.Interval = new TimeSpan(0, 0, 1);
            _timerRefreshPlanRunTime.Start();
        }

        #region "Function"
        public override bool On_Button_OK_Click()
        {
            // A DispatcherTimer keeps ticking until stopped, so it is stopped here before the
            // dialog closes.
            _timerRefreshPlanRunTime.Stop();
            _timerRefreshPlanRunTime = null;

            return base.On_Button_OK_Click();
        }
        #endregion

        #region "Event"
        private void On_Timer_Refresh_PlanRunTime(object sender, EventArgs e)
        {
            if (_plan.PlanState == (int)CommDef.ID_PLAN_STATE.BACKUP)
            {
                // Elapsed time is measured from the plan's recorded start time to now.
                TimeSpan totalRunTime = DateTime.Now - _plan.StartRunningTimeStructure;
                TXT_TimeElapsed.Text = FormatTimeSpan(totalRunTime);

                //estimated time calculate
                if (_plan.TransSentSize != 0)
                {
                    TimeSpan estimatedTime;
                    // Remaining seconds equal unsent bytes divided by the average rate so far. For
                    // example, a total of 1000 and 250 sent after 50 s gives a rate of 5 per
                    // second and 750 / 5 = 150 s.
                    double totalSec = (_plan.TransTotalSize - _plan.TransSentSize) / (_plan.TransSentSize / totalRunTime.TotalSeconds);

                    estimatedTime = TimeSpan.FromSeconds(totalSec);
                    TXT_TimeRemaining.Text = FormatTimeSpan(estimatedTime);
                }
            }
            else
            {
                TXT_TimeElapsed.Text = LanguageControl.Get_String("str_state_null");
                TXT_TimeRemaining.Text = LanguageControl.Get_String("str_state_null");
            }
        }
        #endregion

        #region "Tools"
        /// <summary>
        /// Hours use whole TotalHours, while minutes and seconds use their components, and each
        /// part is added only once the total reaches one unit. For example, 3725 s gives "1 hour :
        /// 2 min : 5 sec" in the localized unit words, and anything under one second gives an empty
        /// string.
        /// </summary>
        private string FormatTimeSpan(TimeSpan time)
        {
            string str = "";

            string hour = time.TotalHours >= 1 ? string.Format("{0} {1} : ", (int)time.TotalHours, LanguageControl.Get_String("str_hour")) : string.Empty;
            string minute = time.TotalMinutes >= 1 ? string.Format("{0} {1} : ", time.Minutes, LanguageControl.Get_String("str_min")) : string.Empty;
            string second = time.TotalSeconds >= 1 ? string.Format("{0} {1}", time.Seconds, LanguageControl.Get_String("str_sec")) : string.Empty;

            str = hour + minute + second;

            return str;
        }
        #endregion


    }
}
