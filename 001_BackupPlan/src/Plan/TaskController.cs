/*
 * Tracks the backup and restore tasks that are running and relays their outcomes to subscribers.
 * Each public method finds a plan's TaskHandler in _taskList by reference equality on its PlanVM,
 * then starts, stops or closes it. AddTask wires every new handler's callbacks to the private On_
 * handlers. Those handlers prune _taskList and raise the public delegates. When a restore targets
 * a plan that is already running, that plan is parked in _planHangUpList and rerun once the
 * restore completes or is canceled.
 */
using System.Collections.Generic;

namespace BackupPlan.Plan {
    public class TaskController {
        public delegate void DelegateTaskCompletedMethod(string planName, int nSuccess, int nFail);

        public delegate void DelegateTaskCanceledMethod(string planName, int planMode);

        public delegate void DelegateTaskFailedMethod(string planName, int planMode);

        public delegate void DelegateTaskStartedMethod(string planName, int planMode);

        public enum ShutdownType {
            NONE = 0,
            SCHEDULED = 1,
            SCHEDULED_NO_SYNC = 2,
            AUTOSHUTDOWN = 3
        }

        /// <summary>
        /// Handlers still tracked; mode 1 tasks stay here after a run ends and leave only when
        /// their schedule closes or a restore closes it.
        /// </summary>
        private List<TaskHandler> _taskList = new List<TaskHandler>();
        /// <summary>
        /// Plans whose own task was stopped or closed to make way for a restore of the same PlanVM.
        /// </summary>
        private List<PlanVM> _planHangUpList = new List<PlanVM>();

        #region 计划完成、取消通知

        /// <summary>
        /// Plain delegate fields with at most one subscriber each, invoked only after a null check.
        /// </summary>
        public DelegateTaskCompletedMethod PlanCompleted;
        public DelegateTaskCanceledMethod PlanCanceled;
        public DelegateTaskFailedMethod PlanFailed;
        public DelegateTaskStartedMethod PlanStarted;

        #endregion

        #region 立即执行备份计划

        public void RunPlan(PlanVM plan) {
            TaskHandler task = new TaskHandler(plan);
            AddTask(task);
            task.RunTask();
            // RunSchedulePlanRightNow finds the handler added just above, so no second task is
            // created for the plan.
            if (plan.SchedProperty.Rtype == 5)
                RunSchedulePlanRightNow(plan);
        }

        #endregion

        #region 执行恢复计划

        public delegate void DelegateRestoreTaskStartedMethod(string planName);

        public delegate void DelegateRestoreTaskCanceledMethod(string planName);

        public delegate void DelegateRestoreTaskCompletedMethod(string planName, int nSuccess, int nFail);

        public DelegateRestoreTaskStartedMethod RestoreStarted;
        public DelegateRestoreTaskCanceledMethod RestoreCanceled;
        public DelegateRestoreTaskCompletedMethod RestoreCompleted;

        /// <summary>
        /// The lookup compares PlanVM references, so a restore conflicts only with a task built
        /// from this same object.
        /// </summary>
        public void RunRestorePlan(PlanVM plan) {
            TaskHandler task = null;
            for (int i = 0; i < _taskList.Count; i++) {
                if (_taskList[i].GetPlanVM() == plan) {
                    task = _taskList[i];
                    break;
                }
            }
            // 恢复计划与备份计划冲突，暂停备份计划
            if (task != null) {
                // The plan is parked before being stopped, so the restore callbacks can rerun it
                // later.
                _planHangUpList.Add(task.GetPlanVM());
                // 定时备份，仅关闭定时备份计划
                if (task.GetPlanVM().Mode == 1)
                    CloseSchedulePlanRightNow(task.GetPlanVM());
                else // 常规备份，直接停止备份计划
                    task.StopTask();
            }
            // A new handler for the same PlanVM carries the restore. A stopped non-mode-1 task is
            // not removed here, so both handlers may be listed together.
            task = new TaskHandler(plan);
            AddTask(task);
            task.RunRestoreTask();
        }

        #endregion

        #region 停止计划

        public void StopPlan(PlanVM plan) {
            TaskHandler task = null;
            for (int i = 0; i < _taskList.Count; i++) {
                if (_taskList[i].GetPlanVM() == plan) {
                    task = _taskList[i];
                    break;
                }
            }
            // 计划未在运行，直接置为停止状态
            if (task == null) {
                // With no handler found, only the state is reset and no callback fires.
                plan.PlanState = 0;
                return;
            }
            task.StopTask();
            if (plan.Mode != 1) // 如果计划是定时备份，不能轻易移除，定时计划设置为关闭状态，计划状态改变时再来处理移除动作
                _taskList.Remove(task);
        }

        #endregion

        #region 立即执行定时备份计划

        /// <summary>
        /// Reuses a listed handler. Otherwise it creates one and calls RunTask before
        /// RunScheduleTaskRightNow.
        /// </summary>
        public void RunSchedulePlanRightNow(PlanVM plan) {
            TaskHandler task = null;
            for (int i = 0; i < _taskList.Count; i++) {
                if (_taskList[i].GetPlanVM() == plan) {
                    task = _taskList[i];
                    break;
                }
            }
            // 计划不存在，新建计划
            if (task == null) {
                task = new TaskHandler(plan);
                AddTask(task);
                task.RunTask();
            }
            task.RunScheduleTaskRightNow();
        }

        #endregion

        #region 立即结束定时备份

        /// <summary>
        /// Closes only the first matching handler.
        /// </summary>
        public void CloseSchedulePlanRightNow(PlanVM plan) {
            TaskHandler task = null;
            foreach (var tmp in _taskList) {
                if (plan == tmp.GetPlanVM()) {
                    tmp.CloseScheduleTask();
                    task = tmp;
                    break;
                }
            }
            // If nothing matched, task is null and Remove finds no element, so the list is
            // unchanged.
            _taskList.Remove(task);
        }

        #endregion

        #region 判断所有计划是否已经完成

        /// <summary>
        /// An empty list counts as done for every type. NONE, or any value without a case, also
        /// returns true.
        /// </summary>
        public bool IsAllTaskCompleted(ShutdownType type) {
            if (_taskList.Count == 0)
                return true;
            switch (type) {
                    // 定时关机清理触发的关机（不包括所有配置的实时备份计划）
                case ShutdownType.SCHEDULED_NO_SYNC:
                    // 如果存在正在运行的计划或实时备份计划，则不执行动作
                    foreach (var task in _taskList) {
                        if (task.GetPlanVM().PlanState == 1)
                            return false;
                        // Example: one listed task with PlanState 0 and Mode 2 gives false for
                        // SCHEDULED_NO_SYNC but true for SCHEDULED.
                        if (task.GetPlanVM().Mode == 2)
                            return false;
                    }
                    break;
                case ShutdownType.SCHEDULED:
                    foreach (var task in _taskList) {
                        if (task.GetPlanVM().PlanState == 1)
                            return false;
                    }
                    break;
                case ShutdownType.AUTOSHUTDOWN:
                    foreach (var task in _taskList) {
                        if (task.GetPlanVM().PlanState == 1)
                            return false;
                    }
                    break;
            }
            return true;
        }

        #endregion

        #region 判断是否存在定时备份计划

        /// <summary>
        /// Counts any listed mode 1 handler, whatever its PlanState.
        /// </summary>
        public bool HasScheduleTaskRunning() {
            foreach (var task in _taskList) {
                if (task.GetPlanVM().Mode == 1)
                    return true;
            }
            return false;
        }

        #endregion

        #region 添加正在执行的计划任务

        /// <summary>
        /// The handler is listed before its callbacks are assigned. Each assignment replaces any
        /// callback the handler already had, so this controller is its only listener.
        /// </summary>
        void AddTask(TaskHandler curTask) {
            // 注册计划完成、取消通知
            _taskList.Add(curTask);
            curTask.OnTaskCompleted = On_PlanCompleted;
            curTask.OnTaskCanceled = On_PlanCanceled;
            curTask.OnTaskFailed = On_PlanFailed;

            // 备份和恢复通知
            curTask.OnTaskStart = On_PlanStarted;
            curTask.OnSchedTaskClose = On_SchedPlanClosed;
            curTask.OnRestoreTaskStart = On_RestoreStarted;
            curTask.OnRestoreTaskCanceled = On_RestoreCanceled;
            curTask.OnRestoreTaskCompleted = On_RestoreCompleted;
        }

        #endregion

        #region 备份完成、取消处理过程

        /// <summary>
        /// The task is removed before notifying, so a subscriber that calls IsAllTaskCompleted no
        /// longer sees it. A mode 1 task stays listed, as in StopPlan: its schedule goes on, and
        /// On_SchedPlanClosed removes it when the schedule reports it has closed.
        /// </summary>
        void On_PlanCompleted(TaskHandler completedTask) {
            //remove from taskList
            if (completedTask.GetPlanVM().Mode != 1)
                _taskList.Remove(completedTask);
            //send result to ui
            if (PlanCompleted != null)
                PlanCompleted(completedTask.GetPlanVM().PlanName, completedTask.SuccessedCount, completedTask.FailCount);
        }

        /// <summary>
        /// Removal happens before the notification, matching On_PlanCompleted.
        /// </summary>
        void On_PlanCanceled(TaskHandler task) {
            // A canceled run of a mode 1 plan does not close its schedule, which re-arms.
            if (task.GetPlanVM().Mode != 1)
                _taskList.Remove(task);
            if (PlanCanceled != null)
                PlanCanceled(task.GetPlanVM().PlanName, task.GetPlanVM().Mode);
        }

        /// <summary>
        /// Unlike completion and cancel, a failure removes the handler for every mode, mode 1
        /// included.
        /// </summary>
        void On_PlanFailed(TaskHandler task) {
            _taskList.Remove(task);
            if (PlanFailed != null)
                PlanFailed(task.GetPlanVM().PlanName, task.GetPlanVM().Mode);
        }

        /// <summary>
        /// Only notifies; the list is not touched.
        /// </summary>
        void On_PlanStarted(TaskHandler task) {
            if (PlanStarted != null)
                PlanStarted(task.GetPlanVM().PlanName, task.GetPlanVM().Mode);
        }

        #endregion

        #region 恢复计划处理过程

        /// <summary>
        /// 恢复计划开始的处理过程
        /// </summary>
        /// <param name="task"></param>
        void On_RestoreStarted(TaskHandler task) {
            if (RestoreStarted != null)
                RestoreStarted(task.GetPlanVM().PlanName);
        }

        /// <summary>
        /// 恢复计划取消的处理过程
        /// </summary>
        /// <param name="task"></param>
        void On_RestoreCanceled(TaskHandler task) {
            // Subscribers are notified while the handler is still listed. The parked plan is
            // restarted only afterwards.
            if (RestoreCanceled != null)
                RestoreCanceled(task.GetPlanVM().PlanName);
            // 从任务列表中移除
            _taskList.Remove(task);

            //  启动因为恢复计划冲突而被暂停执行的备份计划
            foreach (var plan in _planHangUpList) {
                // RunPlan adds a fresh handler for the parked PlanVM, so the plan runs again as a
                // backup.
                if (plan == task.GetPlanVM()) {
                    RunPlan(plan);
                    break;
                }
            }
            // Unparking happens after the loop, because removing from _planHangUpList inside its
            // own foreach would throw. Remove also does nothing if the plan was never parked.
            _planHangUpList.Remove(task.GetPlanVM());
        }

        /// <summary>
        /// 恢复计划完成的处理过程
        /// </summary>
        /// <param name="completedTask"></param>
        void On_RestoreCompleted(TaskHandler completedTask) {
            // PlanState is set before the notification, so RestoreCompleted subscribers already
            // see state 3.
            completedTask.GetPlanVM().PlanState = 3;
            // 恢复执行完毕
            if (RestoreCompleted != null) {
                RestoreCompleted(completedTask.GetPlanVM().PlanName, completedTask.SuccessedCount, completedTask.FailCount);
            }
            // Here removal follows the notification, the reverse of On_PlanCompleted, so a
            // subscriber calling IsAllTaskCompleted still sees this handler.
            _taskList.Remove(completedTask);
            // 启动因为恢复计划冲突而被暂停执行的备份计划
            foreach (var plan in _planHangUpList) {
                if (plan == completedTask.GetPlanVM()) {
                    RunPlan(plan);
                    break;
                }
            }
            _planHangUpList.Remove(completedTask.GetPlanVM());
        }

        #endregion

        #region 定时备份线程处理过程

        /// <summary>
        /// 定时备份已结束
        /// </summary>
        /// <param name="task"></param>
        void On_SchedPlanClosed(TaskHandler task) {
            // The only path that removes a mode 1 task when its schedule ends by itself. It also
            // resets PlanState to 0, as StopPlan does for a plan that has no handler.
            task.GetPlanVM().PlanState = 0;
            _taskList.Remove(task);
        }

        #endregion
    }
}
