/*
 * Process-wide logger for plan events, built on LogControl. Each method writes one line of the
 * form "planName : text", where the text is looked up through LanguageControl.Get_String by a
 * fixed key. Lines go out as MSG for normal progress or as ERR for failures and retries. Only
 * WriteSchedShutdownSettingMessage decides whether to write at all, based on the plan's mode and
 * shutdown setting.
 */
using System;
using Utility;
using BackupPlan.Plan;

namespace BackupPlan.Common
{
    public class LogCtrl : LogControl
    {
        /// <summary>
        /// Lazy with isThreadSafe set to true builds the single instance on first access to Log,
        /// even when several threads ask at once; the private constructor stops other code from
        /// making a second one.
        /// </summary>
        private static readonly Lazy<LogCtrl> _lazyInstance = new Lazy<LogCtrl>(() => new LogCtrl(), true);
        private LogCtrl() { }

        public static LogCtrl Log
        {
            get { return _lazyInstance.Value; }
            // The setter is private and empty, so assigning Log has no effect.
            private set { }
        }

        /// <summary>
        /// On add plan
        /// </summary>
        /// <param name="planName"></param>
        public void WriteAddPlanMessage(string planName)
        {
            // For a plan named Daily this writes "Daily : " followed by the localized text for
            // str_plan_add; the other plan-event methods below follow the same pattern with their
            // own keys.
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_add")));
        }

        /// <summary>
        /// On edit plan
        /// </summary>
        /// <param name="planName"></param>
        public void WriteEditPlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_edit")));
        }

        /// <summary>
        /// On remove plan
        /// </summary>
        /// <param name="planName"></param>
        public void WriteRemovePlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_remove")));
        }

        /// <summary>
        /// On start plan (timer schedule)
        /// </summary>
        /// <param name="planName"></param>
        public void WriteStartBackupPlanMessage(string planName)
        {
            // Start, stop and completion messages for backup, sync and restore each use their own
            // key, so the logged text differs per plan type.
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_backup_start")));
        }

        /// <summary>
        /// On start plan (timer schedule)
        /// </summary>
        /// <param name="planName"></param>
        public void WriteStartSyncPlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_sync_start")));
        }

        /// <summary>
        /// On start plan
        /// </summary>
        /// <param name="planName"></param>
        public void WriteStartRestorePlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_restore_start")));
        }

        /// <summary>
        /// On stop plan
        /// </summary>
        /// <param name="planName"></param>
        public void WriteStopBackupPlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_backup_cancel")));
        }

        /// <summary>
        /// On stop plan
        /// </summary>
        /// <param name="planName"></param>
        public void WriteStopSyncPlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_sync_terminate")));
        }

        /// <summary>
        /// On stop restore plan
        /// </summary>
        /// <param name="planName"></param>
        public void WriteStopRestorePlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_restore_cancel")));
        }

        /// <summary>
        /// On backup plan completed
        /// </summary>
        /// <param name="planName"></param>
        public void WriteCompletedBackupPlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_backup_success")));
        }

        /// <summary>
        /// On restore plan completed
        /// </summary>
        /// <param name="planName"></param>
        public void WriteCompletedRestorePlanMessage(string planName)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_restore_success")));
        }

        /// <summary>
        /// Write Schedule Shutdown Message
        /// </summary>
        /// <param name="plan"></param>
        public void WriteSchedShutdownSettingMessage(PlanVM plan)
        {
            // Writes nothing unless the plan runs in scheduled mode; Mode and ShutdownMode are
            // compared as ints against the CommDef enum values.
            if (plan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED)
            {
                if (plan.ShutdownMode == (int)CommDef.ID_SCHEDULED_SHUTDOWN_MODE.SHUTDOWN)
                {
                    // The localized str_log_shutdown_mode_message is itself a format string; the
                    // shutdown-mode text is inserted into its placeholder before the plan name is
                    // prefixed.
                    string schedShutdownStr = string.Format(LanguageControl.Get_String("str_log_shutdown_mode_message"), LanguageControl.Get_String("str_shutdown_sched"));
                    WriteMessage(MessageType.MSG, string.Format("{0} : {1}", plan.PlanName, schedShutdownStr));
                }
                else if (plan.ShutdownMode == (int)CommDef.ID_SCHEDULED_SHUTDOWN_MODE.SHUTDOWN_IF_NO_SYNC)
                {
                    // Same template as the SHUTDOWN case, filled with the no-sync text; any other
                    // ShutdownMode value logs nothing.
                    string changeStat = string.Format(LanguageControl.Get_String("str_log_shutdown_mode_message"), LanguageControl.Get_String("str_shutdown_no_sync"));
                    WriteMessage(MessageType.MSG, string.Format("{0} : {1}", plan.PlanName, changeStat));
                }
            }
        }

        /// <summary>
        /// Write auto shutdown message.
        /// </summary>
        /// <param name="planName"></param>
        public void WriteAutoShutdownMessage(string planName)
        {
            // The auto-shutdown and cancelled-shutdown messages take only the plan name, unlike
            // WriteSchedShutdownSettingMessage, which needs the whole PlanVM.
            WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_log_auto_shutdown_message")));
        }

        /// <summary>
        /// Write cancel shutdown message
        /// </summary>
        /// <param name="planName"></param>
        public void WriteCancelShutdownMessage(string planName)
        {
            WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_log_canceled_shutdown_message")));
        }

        /// <summary>
        /// On error occur
        /// </summary>
        /// <param name="ex"></param>
        public void WriteErrorMessage(string planName, Exception ex)
        {
            // Only the exception's Message is logged, not its type or stack trace; a null ex
            // throws NullReferenceException here.
            base.WriteMessage(MessageType.ERR, string.Format("{0} : {1}", planName, ex.Message));
        }

        public void WriteRetryStartMessage(string planName)
        {
            // Both retry messages are logged with ERR severity rather than MSG.
            base.WriteMessage(MessageType.ERR, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_try_restart")));
        }

        public void WriteRetryFailMessage(string planName)
        {
            base.WriteMessage(MessageType.ERR, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_err_retry_fail")));
        }

        public void WriteLoginFailMessage(string planName, string serverAddr)
        {

            // The localized warning and the server address are joined with a space here, whereas
            // WriteLoginSuccessMessage below treats its localized text as a format string and
            // inserts the address into it.
            base.WriteMessage(MessageType.ERR, string.Format("{0} : {1}", planName, (LanguageControl.Get_String("str_warn_cant_connect") + " " + serverAddr)));
        }

        public void WriteLoginSuccessMessage(string planName, string serverAddr)
        {
            base.WriteMessage(MessageType.MSG, string.Format("{0} : {1}", planName, string.Format(LanguageControl.Get_String("str_plan_connect_success"), serverAddr)));

        }

        public void WritePlanFailedMessage(string planName)
        {
            // This carries only the plan-failure text; WriteErrorMessage is the variant that
            // includes the exception's message.
            base.WriteMessage(MessageType.ERR, string.Format("{0} : {1}", planName, LanguageControl.Get_String("str_plan_backup_fail")));

        }
    }
}
