/*
 * Process-wide holder of the common settings that keeps a Windows Task Scheduler logon task in
 * step with the auto-start flag. Assigning CommonSetting, including through LoadSetting reading it
 * via RegMethod, creates the task when IsAutoStart is true and removes it otherwise. SaveSetting
 * hands persistence to RegMethod. The task is looked up by the entry assembly's name, so create
 * and delete always refer to the same entry.
 */
using System;
using IWshRuntimeLibrary;
using System.Reflection;
using System.IO;
using BackupPlan.RegOperation;
using Microsoft.Win32.TaskScheduler;

namespace BackupPlan.Common
{
    public class SettingCtrl
    {
        private static readonly Lazy<SettingCtrl> _lazyInstance = new Lazy<SettingCtrl>(() => new SettingCtrl(), true);
        /// <summary>
        /// The constructor writes the field directly, bypassing the property, so building the
        /// singleton never touches the scheduled task.
        /// </summary>
        private SettingCtrl() {
            _comm = new CommonSettingVM();
        }

        public static SettingCtrl Settings
        {
            get { return _lazyInstance.Value; }
            private set { }
        }

        private CommonSettingVM _comm;
        public CommonSettingVM CommonSetting
        {
            get { return _comm; }
            // The new value must not be null, because IsAutoStart is read from it right away; the
            // task is re-synced on every assignment, even when the flag is unchanged.
            set {
                _comm = value;
                if (CommonSetting.IsAutoStart)
                    CreateStartupTask();
                else
                    DeleteStartupTask();
            }
        }
            
        public void LoadSetting()
        {
            CommonSetting = RegMethod.LoadCommonSetting();

        }

        public void SaveSetting()
        {
            RegMethod.SaveCommonSetting();
        }

        /// <summary>
        /// Create shortcut on start up folder
        /// </summary>
        private void CreateStartupLink()
        {
            string shortcutLocation = GetStarupLinkPath();
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);

            AssemblyDescriptionAttribute asmDescAttr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(
                     Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));

            shortcut.Description = asmDescAttr.Description;
            shortcut.TargetPath = Assembly.GetExecutingAssembly().Location;
            shortcut.Save();
        }

        /// <summary>
        /// Remove shortcat on start up folder
        /// </summary>
        private void DeleteStartupLink()
        {
            string shortcutLocation = GetStarupLinkPath();
            System.IO.File.Delete(shortcutLocation);
        }

        /// <summary>
        /// Points to a file named Backup Plan.lnk in the current user's Startup folder; both the
        /// shortcut create and delete methods use it.
        /// </summary>
        private string GetStarupLinkPath()
        {
            string shortcutLocation = "";
            string shortcuName = "Backup Plan.lnk";
            string userStartupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            shortcutLocation = Path.Combine(userStartupFolder, shortcuName);

            return shortcutLocation;
        }

        /// <summary>
        /// Create Task to start win app
        /// </summary>
        private void CreateStartupTask()
        {
            string taskName = Assembly.GetEntryAssembly().GetName().Name;
            Task task = GetStartupTask(taskName);

            // An existing task is left as it is, so its settings and target path are not refreshed
            // by later calls.
            if (task != null)
                return;

            // Get the service on the local machine
            using (TaskService ts = new TaskService())
            {
                // Create a new task definition and assign properties
                TaskDefinition td = ts.NewTask();
                td.RegistrationInfo.Description = "Auto startup Daltania Backup Plan";
                // InteractiveToken runs the program in the logged-on user's session, and Highest
                // requests elevated rights for it.
                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Principal.RunLevel = TaskRunLevel.Highest;

                // Create a trigger that will fire the task at logon
                LogonTrigger t = new LogonTrigger();
                td.Triggers.Add(t);
                // Create an action that will launch this app whenever the trigger fires
                string path = Assembly.GetExecutingAssembly().Location;
                ExecAction a = new ExecAction(path, null, null);
                td.Actions.Add(a);

                td.Settings.DisallowStartIfOnBatteries = false;
                // TimeSpan.Zero removes the run-time limit, so the scheduler does not stop a
                // long-running instance.
                td.Settings.ExecutionTimeLimit = TimeSpan.Zero;

                // Register the task in the root folder
                ts.RootFolder.RegisterTaskDefinition(taskName, td);
            }
        }

        private void DeleteStartupTask()
        {
            string taskName = Assembly.GetEntryAssembly().GetName().Name;
            Task task = GetStartupTask(taskName);

            // DeleteTask is called with exceptionOnNotExists set to true, so checking first avoids
            // an exception when there is no task to remove.
            if (task != null)
            {
                using (TaskService ts = new TaskService())
                {
                    ts.RootFolder.DeleteTask(taskName, true);
                }
            }
        }

        private Task GetStartupTask(string taskName)
        {
            Task task = null;
            using (TaskService ts = new TaskService())
            {
                task = ts.GetTask(taskName);
            }

            return task;
        }
    }
}
