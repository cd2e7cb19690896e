/*
 * Main window of a backup planner that lives in the system tray. On construction it loads the
 * language, the settings and the saved plan list from the registry, binds that list to the plan
 * grid and the Create button, and wires the TaskController callbacks. On load it creates the tray
 * icon, attaches each plan's command handler, starts scheduled plans, opens the log and starts the
 * updater. Plan commands arrive through On_Plan_Command_Action, and task outcomes return through
 * the On_Plan_* and On_Restore_* callbacks, which log, show balloon tips and may offer a system
 * shutdown. Exiting saves every plan before the application shuts down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BackupPlan.Common;
using BackupPlan.UI.Wizard;
using ASTUIWidget.Wizards;
using ASTUIWidget.Dialogs;
using System.Diagnostics;
using ASTUIExtendAPI.Controls;
using BackupPlan.UI.Dialog;
using ASTUIExtendAPI.MVVM.ViewModels;
using System.Reflection;
using BackupPlan.RegOperation;
using ASTComAPI;
using BackupPlan.Plan;
using Utility;
using System.Windows.Interop;

namespace BackupPlan
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : SystemMenuWindow
    {
        /// <summary>
        /// Runs, stops and schedules plans, and reports back through the delegates assigned in the
        /// constructor.
        /// </summary>
        private TaskController _taskCtrl = new TaskController();
        /// <summary>
        /// Created in On_Window_Loaded; Show_BalloonTip and the setting dialog use it, so it is
        /// null until the window has loaded.
        /// </summary>
        private WinTray _winTray;
        /// <summary>
        /// Set by the auto-shutdown dialog when at least one plan is marked for it.
        /// On_Plan_Completed then offers a shutdown once IsAllTaskCompleted reports the
        /// AUTOSHUTDOWN work done, and a cancel clears it.
        /// </summary>
        private bool _bAutoShutdownFlag;
        /// <summary>
        /// Holds a ShutdownType value copied from a completed scheduled plan, and 0 means none is
        /// armed. It stays armed across later completions until the user cancels the reminder.
        /// </summary>
        private int _fScheduleShutdownFlag = 0;
        /// <summary>
        /// Replaced in the constructor by the list read from the registry; the grid, the Create
        /// button and the wizards all share that one instance.
        /// </summary>
        public PlanCollection Plans = new PlanCollection();
        public LanguageControl LangCtrl;

        public MainWindow()
        {
            InitializeComponent();
            // The language must be loaded before any Get_String call below, so this step comes
            // first.
            LangCtrl = new LanguageControl(true, @"Software\DALTANIA\Backup Plan");
            LangCtrl.LoadLanguage(LangCtrl.currentLanguage.name);
            SettingCtrl.Settings.LoadSetting();

            Title = Assembly.GetEntryAssembly().GetName().Name;
            // The registry list replaces the empty initial collection, and must do so before the
            // grid and the button are bound to it.
            Plans = RegMethod.LoadPlanList();
            foreach (var plan in Plans)
            {
                // Plans with target 0 or 3 and a non-empty IP register their IP pair with IPMapper
                // before any plan runs.
                if ((0 == plan.Target) || ((3 == plan.Target)))
                {
                    if ((plan.IP != "") && (plan.IP != null))
                    {
                        IPMapper.Add(plan.IP, plan.EncryptIP);
                    }
                }
            }

            // Create button commands reach On_Create_Command_Action; each plan's own command
            // handler is attached later, in On_Window_Loaded.
            Plans.CommandAction = On_Create_Command_Action;
            MainBtn_Create.DataContext = Plans;
            DataGrid_Plan.ItemsSource = Plans;

            //Init task controller
            _taskCtrl.PlanCompleted = On_Plan_Completed;
            // TaskController reports start, cancel, failure and completion through these
            // delegates; each handler logs and shows a balloon tip.
            _taskCtrl.PlanCanceled = On_Plan_Canceled;
            _taskCtrl.PlanFailed = On_Plan_Failed;
            _taskCtrl.PlanStarted = On_Plan_Started;
            _taskCtrl.RestoreStarted = On_Restore_Started;
            _taskCtrl.RestoreCanceled = On_Restore_Canceled;
            _taskCtrl.RestoreCompleted = On_Restore_Completed;

            // System menu titles are localized here and again whenever the setting dialog closes
            // with OK.
            SYSMENU_Liveupdate.StringTitle = LanguageControl.Get_String("str_sysmenu_update");
            SYSMENU_About.StringTitle = LanguageControl.Get_String("str_sysmenu_about");
        }

        private void On_SysMenu_Update_Clicked(object sender, SystemMenuItemVM.ClickEventArgs e)
        {
            // Passing true adds -active to the updater arguments, unlike the check made on window
            // load.
            Launch_Live_Update(true);
        }

        private void On_SysMenu_About_Clicked(object sender, SystemMenuItemVM.ClickEventArgs e)
        {
            Window aboutWin = new AboutDialog((string)Application.Current.TryFindResource("str_sysmenu_about"), "..\\UI\\Icon\\icon_logo.png") { Owner = GetWindow(this) };
            aboutWin.ShowDialog();
        }

        private void InitTrayIcon()
        {
            // The tray icon image is read from the application's embedded resources through a pack
            // URI.
            _winTray = new WinTray(Application.GetResourceStream(new Uri("pack://application:,,,/UI/Icon/icon_app.ico")).Stream);

            _winTray.MenuItem_Open.Click += On_MenuItem_Open_Click;
            _winTray.MenuItem_Exit.Click += On_MenuItem_Exit_Click;
            _winTray.TrayIcon.DoubleClick += On_TrayIcon_DoubleClick;

            _winTray.MenuItem_Open.Text = LanguageControl.Get_String("str_open");
            _winTray.MenuItem_Exit.Text = LanguageControl.Get_String("str_exit");
        }

        void On_TrayIcon_DoubleClick(object sender, EventArgs e)
        {
            // Show alone does not restore a minimized window, so the state is reset to Normal
            // before the window is activated.
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }
        void On_MenuItem_Open_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Single exit path: disposes the tray icon so it leaves the notification area, closes the
        /// log, writes every plan back to the registry, then shuts down the application.
        /// On_Window_Closing also ends here.
        /// </summary>
        void On_MenuItem_Exit_Click(object sender, EventArgs e)
        {
            if (_winTray != null)
            {
                _winTray.TrayIcon.Dispose();
            }

            LogCtrl.Log.Dispose();

            foreach (PlanVM plan in Plans)
            {
                RegMethod.SavePlan(plan);
            }

            System.Windows.Application.Current.Shutdown();
        }

        private void Show_BalloonTip(string tipText, System.Windows.Forms.ToolTipIcon icon)
        {
            string title = Assembly.GetEntryAssembly().GetName().Name;
            // The tip is asked to stay for 2000 ms and is titled with the entry assembly's name.
            _winTray.TrayIcon.ShowBalloonTip(2000, title, tipText, icon);
        }

        /// <summary>
        /// Runs once the window exists, so the window handle needed by Launch_Live_Update is
        /// available here.
        /// </summary>
        void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Init tray icon
            InitTrayIcon();

            foreach (PlanVM plan in Plans)
            {
                // Every loaded plan gets the command handler here; plans added or edited later get
                // it through BindingNewPlan.
                plan.CommandAction = On_Plan_Command_Action;

                // Only scheduled plans start at launch; plans in other modes wait for a user
                // command.
                if (plan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED)
                {
                    _taskCtrl.RunPlan(plan);
                }
            }

            // The log file is Planlog.txt in the user's local application data folder.
            LogCtrl.Log.Init(String.Format("{0}\\Planlog.txt", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));

            // Passing false starts the updater without -active.
            Launch_Live_Update(false);
        }

        void On_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the active window only hides it to the tray. A close that arrives while the
            // window is not active exits the whole application through the tray Exit handler.
            if (this.IsActive)
            {
                e.Cancel = true;
                this.Hide();
                return;
            }

            On_MenuItem_Exit_Click(null, null);
        }

        void On_Window_StateChanged(object sender, EventArgs e)
        {

        }

        private void On_MainBtn_RunNStop_Click(object sender, RoutedEventArgs e)
        {
            // The Run/Stop button acts on the plan selected in the grid.
            PlanVM plan = this.DataGrid_Plan.SelectedItem as PlanVM;

            switch (plan.PlanState)
            {
                // Idle states (NULL, ERROR, COMPLETED, STOP) start the plan. A scheduled plan runs
                // at once through RunSchedulePlanRightNow instead of waiting for its schedule.
                case (int)CommDef.ID_PLAN_STATE.NULL:
                case (int)CommDef.ID_PLAN_STATE.ERROR:
                case (int)CommDef.ID_PLAN_STATE.COMPLETED:
                case (int)CommDef.ID_PLAN_STATE.STOP:
                    {
                        if (plan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED)
                        {
                            _taskCtrl.RunSchedulePlanRightNow(plan);
                        }
                        else
                        {
                            _taskCtrl.RunPlan(plan);
                        }                
                    }
                    break;
                case (int)CommDef.ID_PLAN_STATE.BACKUP:
                case (int)CommDef.ID_PLAN_STATE.WAIT:
                case (int)CommDef.ID_PLAN_STATE.SYNC:
                    {
                        // The state is set to STOP before StopPlan, so the grid shows the stop
                        // at once.
                        plan.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
                        _taskCtrl.StopPlan(plan);
                    }
                    break;
                // Any other state is treated as running and is stopped.
                default:
                    plan.PlanState = (int)CommDef.ID_PLAN_STATE.STOP;
                    _taskCtrl.StopPlan(plan);        
                   break;
            }
        }

        /// <summary>
        /// Runs the naming wizard for a new plan, passing Plans by reference. On Finish, the last
        /// grid row is taken as the new plan, which is then logged, bound to the command handler,
        /// saved to the registry and started. Always returns true.
        /// </summary>
        private bool On_Create_Command_Action(string cmdKey, PlanCollection vm)
        {
            WizardResult result = Wizard.Show(this, new Page_Naming_Plan(cmdKey, ref Plans, null), false);
            if (WizardResult.Finish == result)
            {
                // The last row is selected because the new plan is expected at the end of the
                // collection.
                this.DataGrid_Plan.SelectedIndex = this.DataGrid_Plan.Items.Count - 1;
                this.DataGrid_Plan.ScrollIntoView(this.DataGrid_Plan.SelectedItem);
                PlanVM SelectedPlan = this.DataGrid_Plan.SelectedItem as PlanVM;
                LogCtrl.Log.WriteAddPlanMessage(SelectedPlan.PlanName);
                LogCtrl.Log.WriteSchedShutdownSettingMessage(SelectedPlan);
                BindingNewPlan(SelectedPlan);
                RegMethod.SavePlan(SelectedPlan);
                _taskCtrl.RunPlan(SelectedPlan);
            }

            return true;
        }

        /// <summary>
        /// Dispatches a plan's menu command. Info, Error and Sync only build a dialog, which the
        /// shared block at the end shows with this window as owner; Edit, Remove and Restore run
        /// their own dialogs. Unknown keys do nothing, and the method always returns true.
        /// </summary>
        private bool On_Plan_Command_Action(string cmdKey, PlanVM vm)
        {
            BaseDialog dialog = null;
            
            //Check command swtich
            switch(cmdKey)
            {
                case "CmdKey_Plan_Edit":
                    {
                        // Saved before the wizard runs, so the same row can be selected again
                        // afterwards.
                        int selectedIndex = this.DataGrid_Plan.SelectedIndex;
                        WizardResult result = Wizard.Show(this, new Page_Naming_Plan(cmdKey, ref Plans, vm), false);
                        if (WizardResult.Finish == result)
                        {
                            this.DataGrid_Plan.SelectedIndex = selectedIndex;
                            this.DataGrid_Plan.ScrollIntoView(this.DataGrid_Plan.SelectedItem);
                            PlanVM SelectedPlan = this.DataGrid_Plan.SelectedItem as PlanVM;
                            LogCtrl.Log.WriteEditPlanMessage(SelectedPlan.PlanName);
                            LogCtrl.Log.WriteSchedShutdownSettingMessage(SelectedPlan);

                            // A scheduled plan's running schedule is closed before RunPlan starts
                            // it again with the edited settings.
                            if (vm.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED)
                            {
                                _taskCtrl.CloseSchedulePlanRightNow(vm);
                            }

                            BindingNewPlan(SelectedPlan);
                            RegMethod.SavePlan(SelectedPlan);
                            _taskCtrl.RunPlan(SelectedPlan);
                        }
                        else if (((0 == vm.Target) || (3 == vm.Target)) && ((vm.IP != "") && (vm.IP != null)))
                        {
                            // When the wizard does not finish, a plan with target 0 or 3 and a
                            // non-empty IP adds its IP pair to IPMapper again.
                            IPMapper.Add(vm.IP, vm.EncryptIP);
                        }
                    }
                    break;
                case "CmdKey_Plan_Info":
                    dialog = new Dlg_Plan_Info(vm);
                    break;
                case "CmdKey_Plan_Remove":
                    {
                        dialog = new Dlg_Remove_Plan() { Owner = this };
                        ButtonResult result = dialog.ShowBaseDialog();
                        if (result == ButtonResult.OK)
                        {
                            // Removal order: registry entry, then the grid's collection, then the
                            // log entry, then the schedule for scheduled plans.
                            RegMethod.DeletePlan(vm);
                            Plans.Remove(vm);
                            LogCtrl.Log.WriteRemovePlanMessage(vm.PlanName);
                            if (vm.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED)
                            {
                                _taskCtrl.CloseSchedulePlanRightNow(vm);
                            }
                        }
                        // Cleared so the shared block below does not show the remove dialog a
                        // second time.
                        dialog = null;
                    }
                    break;
                case "CmdKey_Plan_Error":
                    dialog = new Dlg_Error_Msg(vm);
                    break;                
                case "CmdKey_Plan_Sync":
                    dialog = new Dlg_Sync_Status(vm);
                    break;                
                case "CmdKey_Plan_Restore":
                    {
                        // The restore runs only when its wizard finishes.
                        WizardResult result = Wizard.Show(this, new Page_Restore_Type(vm), false);
                        if (WizardResult.Finish == result)
                        {
                            _taskCtrl.RunRestorePlan(vm);
                        }
                    }
                    break;
            }

            if (null != dialog)
            {
                dialog.Owner = this;
                dialog.ShowBaseDialog();
            }
            
            return true;
        }

        /// <summary>
        /// Called for each finished plan. A plan removed or renamed while it ran is no longer found
        /// by its name; it then arms no scheduled shutdown, and the shutdown checks still run.
        /// </summary>
        private void On_Plan_Completed(string planName, int nSuccess, int nFail)
        {
            LogCtrl.Log.WriteCompletedBackupPlanMessage(planName);

            // The localized report is a format string filled with the success and failure counts,
            // for example 5 and 1. The tip reads "name:status", with the report on a second line.
            string successReport = LanguageControl.Get_String("str_success_report");
            successReport = string.Format(successReport, nSuccess, nFail);
            string title = string.Format("{0}:{1}\n{2}", planName,
                LanguageControl.Get_String("str_plan_backup_success"), successReport);
            Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Info);

            // The plan is looked up by name, so only a scheduled plan with a shutdown mode above
            // NONE arms the flag; the flag is never lowered here.
            PlanVM plan = Plans.FirstOrDefault(p => p.PlanName == planName);
            if ((plan != null) && (plan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED) && (plan.ShutdownMode > (int)TaskController.ShutdownType.NONE))
            {
                _fScheduleShutdownFlag = plan.ShutdownMode;
            }           

            // Example: a scheduled plan with ShutdownMode SCHEDULED completes while another task
            // still runs. IsAllTaskCompleted returns false, no dialog appears, and the flag stays
            // set, so the next completion checks again.
            if (_fScheduleShutdownFlag > (int)TaskController.ShutdownType.NONE)
            {
                bool bComplete = false; 
                // Only SCHEDULED and SCHEDULED_NO_SYNC are checked; any other value above NONE
                // leaves bComplete false.
                if (_fScheduleShutdownFlag == (int)TaskController.ShutdownType.SCHEDULED)
                {
                    bComplete = _taskCtrl.IsAllTaskCompleted(TaskController.ShutdownType.SCHEDULED);
                }
                else if (_fScheduleShutdownFlag == (int)TaskController.ShutdownType.SCHEDULED_NO_SYNC)
                {
                    bComplete = _taskCtrl.IsAllTaskCompleted(TaskController.ShutdownType.SCHEDULED_NO_SYNC);
                }

                if (true == bComplete)
                {
                    Dlg_Shutdown_Remind remindDialog = new Dlg_Shutdown_Remind() { Owner = GetWindow(this) };
                    ButtonResult result = remindDialog.ShowBaseDialog();
                
                    // Cancel disarms the scheduled shutdown. OK runs the Windows shutdown command
                    // with /s /t 0, which shuts down with no delay. Any other result keeps the
                    // flag armed.
                    if (result == ButtonResult.Cancel)
                    {
                        _fScheduleShutdownFlag = 0;
                        LogCtrl.Log.WriteCancelShutdownMessage(planName);
                    }
                    else if (result == ButtonResult.OK)
                    {
                        //execute shutdown.
                        Process.Start("shutdown", @"/s /t 0");
                    }
                }
            }
            
            // The auto-shutdown check runs after the scheduled one and uses its own flag, so each
            // armed flag shows its own reminder.
            if (_bAutoShutdownFlag)
            {
                if (_taskCtrl.IsAllTaskCompleted(TaskController.ShutdownType.AUTOSHUTDOWN))
                {
                    Dlg_Shutdown_Remind remindDialog = new Dlg_Shutdown_Remind() { Owner = GetWindow(this) };
                    ButtonResult result = remindDialog.ShowBaseDialog();
                
                    if (result == ButtonResult.Cancel)
                    {
                        _bAutoShutdownFlag = false;
                        LogCtrl.Log.WriteCancelShutdownMessage(planName);
                    }
                    else if (result == ButtonResult.OK)
                    {
                        //execute shutdown.
                        Process.Start("shutdown", @"/s /t 0");
                    }
                }
            }
        }

        private void On_Plan_Canceled(string planName, int planMode)
        {
            // A sync plan logs a sync stop and shows the terminate text; other modes log a backup
            // stop. Both use the error icon.
            if (planMode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS)
            {
                LogCtrl.Log.WriteStopSyncPlanMessage(planName);
                string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_sync_terminate"));
                Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Error);
            }
            else
            {
                LogCtrl.Log.WriteStopBackupPlanMessage(planName);
                string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_backup_cancel"));
                Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Error);
            }
        }

        private void On_Plan_Failed(string planName, int planMode)
        {
            // A failed sync plan gets the same log message and tip as a canceled one; only other
            // modes log a failure.
            if (planMode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS)
            {
                LogCtrl.Log.WriteStopSyncPlanMessage(planName);
                string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_sync_terminate"));
                Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Error);
            }
            else
            {
                LogCtrl.Log.WritePlanFailedMessage(planName);
                string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_backup_fail"));
                Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Error);
            }
        }

        private void On_Plan_Started(string planName, int planMode)
        {
            // Sync and backup starts differ only in the log call and the localized status text.
            if (planMode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS)
            {
                LogCtrl.Log.WriteStartSyncPlanMessage(planName);
                string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_sync_start"));
                Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Info);
            }
            else
            {
                LogCtrl.Log.WriteStartBackupPlanMessage(planName);
                string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_backup_start"));
                Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        private void On_Restore_Started(string planName)
        {
            LogCtrl.Log.WriteStartRestorePlanMessage(planName);
            string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_restore_start"));
            Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Info);
        }

        private void On_Restore_Canceled(string planName)
        {
            // A restore cancel uses the info icon, unlike a plan cancel.
            LogCtrl.Log.WriteStopRestorePlanMessage(planName);
            string title = string.Format("{0}:{1}", planName, LanguageControl.Get_String("str_plan_restore_cancel"));
            Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Info);
        }

        private void On_Restore_Completed(string planName, int nSuccess, int nFail)
        {
            LogCtrl.Log.WriteCompletedRestorePlanMessage(planName);

            string successReport = LanguageControl.Get_String("str_success_report");
            successReport = string.Format(successReport, nSuccess, nFail);
            string title = string.Format("{0}:{1}\n{2}", planName,
                LanguageControl.Get_String("str_plan_restore_success"), successReport);
            Show_BalloonTip(title, System.Windows.Forms.ToolTipIcon.Info);
        }
        
        private void On_MainBtn_AutoShutdown_Click(object sender, RoutedEventArgs e)
        {
            Dlg_Auto_Shutdown shutdownDialog = new Dlg_Auto_Shutdown(Plans) { Owner = this };
            ButtonResult result = shutdownDialog.ShowBaseDialog();
            // On OK the flag is recomputed from scratch, so it ends true only if at least one plan
            // has IsAutoShutdown, and each such plan is started at once.
            if (result == ButtonResult.OK)
            {
                _bAutoShutdownFlag = false;
                foreach (PlanVM plan in Plans)
                {
                    if (plan.IsAutoShutdown)
                    {
                        _bAutoShutdownFlag = true;
                        LogCtrl.Log.WriteAutoShutdownMessage(plan.PlanName);
                        if (plan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED)
                        {
                            _taskCtrl.RunSchedulePlanRightNow(plan);
                        }
                        else
                        {
                            _taskCtrl.RunPlan(plan);
                        }
                    }
                }
            }
        }

        private void On_MainBtn_Log_Click(object sender, RoutedEventArgs e)
        {
            Dlg_Log logDialog = new Dlg_Log() { Owner = this };
            logDialog.ShowBaseDialog();
        }

        private void On_Btn_Setting_Click(object sender, RoutedEventArgs e)
        {
            Dlg_Setting settingDialog = new Dlg_Setting(LangCtrl) {Owner = this};
            ButtonResult result = settingDialog.ShowBaseDialog();
            if (result == ButtonResult.OK)
            {
                // The language may have changed, so the tray menu and system menu texts are read
                // again.
                _winTray.MenuItem_Open.Text = LanguageControl.Get_String("str_open");
                _winTray.MenuItem_Exit.Text = LanguageControl.Get_String("str_exit");
                SYSMENU_Liveupdate.StringTitle = LanguageControl.Get_String("str_sysmenu_update");
                SYSMENU_About.StringTitle = LanguageControl.Get_String("str_sysmenu_about");
            }
        }

        private void BindingNewPlan(PlanVM newPlan)
        {
            // Gives a plan created or edited by the wizard the same command handler that loaded
            // plans get in On_Window_Loaded.
            newPlan.CommandAction = On_Plan_Command_Action;
        }

        private void On_TXTBox_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The name box stays read-only until double-clicked; this unlocks it and selects the
            // text for typing.
            TextBox SenderTXTBox = sender as TextBox;
            SenderTXTBox.IsReadOnly = false;
            SenderTXTBox.SelectAll();
        }

        private void On_TXTBox_Name_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox SenderTXTBox = sender as TextBox;
            if (null != SenderTXTBox.ToolTip)
            {                
                (SenderTXTBox.ToolTip as ToolTip).IsOpen = false;
            }
            // Leaving the box closes the duplicate-name tip and locks the box again.
            SenderTXTBox.IsReadOnly = true;
        }

        private void On_TXTBox_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox SenderTXTBox = sender as TextBox;
            // Acts only while the box is editable. The tooltip is created on the first edit and
            // reused after that.
            if (!SenderTXTBox.IsReadOnly)
            {
                if (null != SenderTXTBox.ToolTip)
                {
                    if ((SenderTXTBox.ToolTip as ToolTip).IsOpen)
                    {
                        (SenderTXTBox.ToolTip as ToolTip).IsOpen = false;
                    }
                }
                else
                {
                    ToolTip tip = new ToolTip();
                    tip.Content = LanguageControl.Get_String("str_plan_name_exist");
                    SenderTXTBox.ToolTip = tip;
                }

                // If the text matches any existing plan name, it is replaced with "Plan " plus
                // Plans.MinNum, selected and flagged by the tip. For example, with MinNum 4 a
                // duplicate becomes "Plan 4".
                foreach (PlanVM plan in Plans)
                {
                    if (plan.PlanName == SenderTXTBox.Text)
                    {
                        SenderTXTBox.Text = string.Format("Plan {0}", Plans.MinNum);
                        SenderTXTBox.SelectAll();
                        (SenderTXTBox.ToolTip as ToolTip).IsOpen = true;
                    }
                }
            }
        }

        private void On_DataGrid_Plan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Create and Operation open their menu of commands; the menu takes the button's
        /// DataContext, the plan collection or the selected plan.
        /// </summary>
        private void On_MainBtn_Menu_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // A null DataContext opens no menu.
            if (btn.DataContext == null)
            {
                return;
            }
            // The menu gets the button's context and is placed on the button before it opens, so
            // its commands act on that object.
            btn.ContextMenu.DataContext = btn.DataContext;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.IsOpen = true;
        }
        
        private void Launch_Live_Update(bool bActive)
        {
            // Starts LiveUpdate.exe with the assembly name, the version from the registry, the
            // current language and this window's class name, as in -name "<app>" -ver <version>
            // -lang <lang> -classname "<class>", plus -active when bActive is true.
            string licName = "";            
            string version = "";
            string szArguments = "";
            string hClassName = "";

            licName = Assembly.GetEntryAssembly().GetName().Name;
            version = RegMethod.Get_Current_Version();
            // This needs the window handle, so the method is called only from On_Window_Loaded or
            // later.
            hClassName = CommFunction.Get_Window_ClassName(new WindowInteropHelper(this).Handle);

            if (bActive)
            {
                szArguments = string.Format("-name \"{0}\" -ver {1} -lang {2} -classname \"{3}\" -active", licName, version, LangCtrl.currentLanguage.name, hClassName);
            }
            else
            {
                szArguments = string.Format("-name \"{0}\" -ver {1} -lang {2} -classname \"{3}\" ", licName, version, LangCtrl.currentLanguage.name, hClassName);
            }
            
            // Any failure to start the updater, such as a missing executable, is ignored and the
            // window keeps running.
            try
            {
                System.Diagnostics.Process.Start("LiveUpdate.exe", szArguments);
            }
            catch { }
        }
    }
}
