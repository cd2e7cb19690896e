/*
 * Drives the backup engine end to end through TaskController, TaskHandler, RegMethod and LogCtrl,
 * mostly against the temporary tree TestEnv builds, whose source holds a.txt ("alpha") and
 * sub/b.doc ("beta"). Each job test wires callbacks such as PlanCompleted or PlanCanceled into
 * local variables, starts the job, then polls with TestEnv.Wait, since runs finish on other
 * threads. Expected paths come from TestEnv.Backed, which asks a TaskHandler for the target path,
 * so the checks follow the engine's own layout. The registry collection keeps these tests from
 * running in parallel with the other tests of that collection, and TestEnv's dispose removes plan
 * keys 1 to 16.
 */
using System;
using System.IO;
using System.Linq;
using BackupPlan.Common;
using BackupPlan.Plan;
using BackupPlan.RegOperation;
using Microsoft.Win32;
using Xunit;

namespace BackupPlan.Tests
{
    /// <summary>
    /// One test a job of the engine, driven as MainWindow drives it.
    /// </summary>
    [Collection("registry")]
    public class JobTests
    {
        /// <summary>
        /// Three successes count the two files of the source tree plus single.txt, added as a
        /// separate source file; zero failures and the COMPLETED state show the run ended without
        /// errors.
        /// </summary>
        [Fact]
        public void Once_Local_Backup_Copies_Tree_And_Completes()
        {
            using (TestEnv env = new TestEnv())
            {
                PlanVM plan = env.NewPlan(1);
                string single = Path.Combine(env.Root, "single.txt");
                File.WriteAllText(single, "single");
                plan.SrcFileList.Add(single);
                TaskController ctrl = new TaskController();
                // -1 marks a callback not yet called, so the wait on ok >= 0 ends only once
                // PlanCompleted has fired, even for a run with zero successes.
                int ok = -1, fail = -1;
                ctrl.PlanCompleted = (name, s, f) => { ok = s; fail = f; };

                ctrl.RunPlan(plan);

                Assert.True(TestEnv.Wait(() => ok >= 0));
                Assert.Equal(0, fail);
                Assert.Equal(3, ok);
                // The backed path of a source file starts with Des, the literal DALTANIA segment,
                // the machine name and an @; the content checks below read files through the same
                // Backed mapping.
                Assert.StartsWith(env.Des + "/DALTANIA/" + Environment.MachineName + "@", env.Backed(single));
                Assert.Equal("alpha", File.ReadAllText(env.Backed(Path.Combine(env.Src, "a.txt"))));
                Assert.Equal("beta", File.ReadAllText(env.Backed(Path.Combine(env.Src, "sub", "b.doc"))));
                Assert.Equal("single", File.ReadAllText(env.Backed(single)));
                Assert.Equal((int)CommDef.ID_PLAN_STATE.COMPLETED, plan.PlanState);
                // Needs the plan list loaded from the registry to be non-empty after the run, with
                // a last backup time on its first entry.
                Assert.NotEqual("", RegMethod.LoadPlanList()[0].LastBackupTime);
            }
        }

        /// <summary>
        /// A PROGRAM_START schedule runs as soon as the plan starts and then closes, bringing
        /// PlanState back to 0; the second half starts a TaskHandler directly, without a
        /// controller.
        /// </summary>
        [Fact]
        public void Schedule_At_Program_Start_Runs_At_Once_And_Closes()
        {
            using (TestEnv env = new TestEnv())
            {
                PlanVM plan = env.NewPlan(2, 1, (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED);
                plan.SchedProperty.Rtype = (int)CommDef.ID_REPEAT_TYPE.PROGRAM_START;
                TaskController ctrl = new TaskController();
                bool completed = false;
                ctrl.PlanCompleted = (name, s, f) => completed = true;

                ctrl.RunPlan(plan);

                Assert.True(TestEnv.Wait(() => completed && plan.PlanState == 0));
                Assert.True(File.Exists(env.Backed(Path.Combine(env.Src, "a.txt"))));

                // Started by its schedule worker alone, the plan runs at the timer's first tick.
                Directory.Delete(env.Des, true);
                // Des is deleted first, so an a.txt found afterwards can only come from this
                // second run, which must also recreate the folder.
                TaskHandler task = new TaskHandler(env.NewPlan(2, 1, (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED));
                task.GetPlanVM().SchedProperty.Rtype = (int)CommDef.ID_REPEAT_TYPE.PROGRAM_START;
                bool closed = false;
                completed = false;
                // Every callback is assigned before RunTask, with OnTaskStart left doing nothing.
                task.OnTaskStart = t => { };
                task.OnTaskCompleted = t => completed = true;
                task.OnSchedTaskClose = t => closed = true;
                task.RunTask();
                // The wait is on the close, which follows the run; completed must already be true
                // by then.
                Assert.True(TestEnv.Wait(() => closed));
                Assert.True(completed);
                Assert.True(File.Exists(env.Backed(Path.Combine(env.Src, "a.txt"))));
            }
        }

        [Fact]
        public void Schedule_Daily_Past_Time_Waits_For_Tomorrow_Until_Closed()
        {
            using (TestEnv env = new TestEnv())
            {
                PlanVM plan = env.NewPlan(3, 1, (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED);
                plan.SchedProperty.Rtype = (int)CommDef.ID_REPEAT_TYPE.DAILY;
                // Two minutes in the past makes today's slot already missed, so the next run date
                // is past.Date plus one day; at 00:01, for example, past is 23:59 of the day
                // before and tomorrow works out to today, still the next 23:59.
                DateTime past = DateTime.Now.AddMinutes(-2);
                plan.SchedProperty.Hour = past.Hour;
                plan.SchedProperty.Min = past.Minute;
                DateTime tomorrow = past.Date.AddDays(1);
                TaskController ctrl = new TaskController();

                ctrl.RunPlan(plan);

                // The controller writes the next run's day and month back into SchedProperty; only
                // those two are compared.
                Assert.True(TestEnv.Wait(() => plan.SchedProperty.Day == tomorrow.Day && plan.SchedProperty.Month == tomorrow.Month));
                // The test sets WAIT itself before closing rather than waiting for the plan to
                // reach it.
                plan.PlanState = (int)CommDef.ID_PLAN_STATE.WAIT;
                ctrl.CloseSchedulePlanRightNow(plan);
                // After the close PlanState returns to 0 and no file was copied, so the waiting
                // schedule never ran its backup.
                Assert.True(TestEnv.Wait(() => plan.PlanState == 0));
                Assert.False(File.Exists(env.Backed(Path.Combine(env.Src, "a.txt"))));
            }
        }

        [Fact]
        public void Sync_Mirrors_Creates_And_Deletes_Until_Stopped()
        {
            using (TestEnv env = new TestEnv())
            {
                // IsSyncDel makes deletions in the source reach the backup as well.
                PlanVM plan = env.NewPlan(4, 1, (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS);
                plan.IsSyncDel = true;
                TaskController ctrl = new TaskController();
                int canceledMode = -1;
                ctrl.PlanCanceled = (name, mode) => canceledMode = mode;
                string a = Path.Combine(env.Src, "a.txt"), c = Path.Combine(env.Src, "c.txt");

                ctrl.RunPlan(plan);
                // The first copy and the WAIT state come first, so the later create and delete
                // reach the plan while it watches, not during its first pass.
                Assert.True(TestEnv.Wait(() => File.Exists(env.Backed(a)) && plan.PlanState == (int)CommDef.ID_PLAN_STATE.WAIT));
                File.WriteAllText(c, "gamma");
                // Content is checked too, so a copy that exists but is not yet written in full
                // does not pass.
                Assert.True(TestEnv.Wait(() => File.Exists(env.Backed(c)) && File.ReadAllText(env.Backed(c)) == "gamma"));
                File.Delete(a);
                Assert.True(TestEnv.Wait(() => !File.Exists(env.Backed(a))));
                ctrl.StopPlan(plan);

                // Stopping a synchronous plan reports through PlanCanceled, with the plan's mode
                // as the second argument.
                Assert.True(TestEnv.Wait(() => canceledMode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS));
            }
        }

        [Fact]
        public void Stop_Running_Once_Plan_Cancels_It()
        {
            using (TestEnv env = new TestEnv())
            {
                // 2000 files of 4096 bytes keep the run in BACKUP long enough for the stop to land
                // while it copies.
                env.AddFiles(2000);
                PlanVM plan = env.NewPlan(5);
                TaskController ctrl = new TaskController();
                bool canceled = false, completed = false;
                ctrl.PlanCanceled = (name, mode) => canceled = true;
                ctrl.PlanCompleted = (name, s, f) => completed = true;

                ctrl.RunPlan(plan);
                Assert.True(TestEnv.Wait(() => plan.PlanState == (int)CommDef.ID_PLAN_STATE.BACKUP));
                ctrl.StopPlan(plan);

                Assert.True(TestEnv.Wait(() => canceled));
                // A stopped run must not report completion, and its state ends at STOP.
                Assert.False(completed);
                Assert.Equal((int)CommDef.ID_PLAN_STATE.STOP, plan.PlanState);
            }
        }

        [Fact]
        public void Restore_All_Files_To_New_Folder()
        {
            using (TestEnv env = new TestEnv())
            {
                PlanVM plan = env.NewPlan(6);
                TaskController ctrl = new TaskController();
                int ok = -1, fail = -1;
                ctrl.PlanCompleted = (name, s, f) => ok = s;
                ctrl.RunPlan(plan);
                Assert.True(TestEnv.Wait(() => ok >= 0));
                string newFolder = Path.Combine(env.Root, "restored");
                // The backed-up folder is the one holding the backed-up a.txt (under Mono every
                // path's drive is "/", so a folder's own target path differs from its files').
                plan.RestoreFolderList.Add(Path.GetDirectoryName(env.Backed(Path.Combine(env.Src, "a.txt"))));
                plan.RestoreDesFolder = newFolder;
                // ok is reset so the wait below ends on RestoreCompleted, not on the earlier
                // PlanCompleted.
                ok = -1;
                ctrl.RestoreCompleted = (name, s, f) => { ok = s; fail = f; };

                ctrl.RunRestorePlan(plan);

                Assert.True(TestEnv.Wait(() => ok >= 0));
                // Two restored files, a.txt and b.doc, show the chosen folder was taken with its
                // sub folder; newFolder did not exist beforehand.
                Assert.Equal(2, ok);
                Assert.Equal(0, fail);
                // Files are found by name anywhere under the new folder, since the layout below it
                // is not pinned down.
                string[] files = Directory.GetFiles(newFolder, "*", SearchOption.AllDirectories);
                Assert.Equal("beta", File.ReadAllText(files.Single(f => f.EndsWith("b.doc"))));
                Assert.Equal("alpha", File.ReadAllText(files.Single(f => f.EndsWith("a.txt"))));
            }
        }

        /// <summary>
        /// Round-trips the plan fields through the registry, then saves a smaller plan over it and
        /// deletes it.
        /// </summary>
        [Fact]
        public void Plan_Saved_Loads_Back_Every_Field_And_Deletes()
        {
            using (TestEnv env = new TestEnv())
            {
                PlanVM plan = env.NewPlan(7, 2, (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED);
                plan.SrcFileList.Add(Path.Combine(env.Root, "x.txt"));
                // Each value differs from its default, so a field not saved or not loaded would
                // show up as a mismatch.
                plan.IP = "127.0.0.1"; plan.Port = 2121; plan.UserName = "user"; plan.PassWord = "secret";
                plan.FTPType = 2; plan.FTPMode = 1; plan.OverWrite = true; plan.IsSyncDel = true; plan.IsEnableFilter = true;
                plan.Retry_Enable = true; plan.Retry_Type = 1; plan.Retry_Time = 5; plan.Retry_TimeSlice = 7; plan.Retry_TimeInterval = 9; plan.Retry_TimeOut = 11;
                plan.ShutdownMode = 2;
                plan.SchedProperty.Rtype = (int)CommDef.ID_REPEAT_TYPE.WEEKLY;
                plan.SchedProperty.Year = 2027; plan.SchedProperty.Month = 3; plan.SchedProperty.Day = 4; plan.SchedProperty.Hour = 5; plan.SchedProperty.Min = 6;
                // Single flags at ScheWeek index 2 and ScheMonth index 30; both arrays must come
                // back equal.
                plan.SchedProperty.ScheWeek[2] = true;
                plan.SchedProperty.ScheMonth[30] = true;
                plan.ExclusionFilter[(int)FilterType.Category.DOCUMENT].Enable = true;
                plan.ExclusionFilter[(int)FilterType.Category.DOCUMENT].FilterExtlist.First(x => x.ExtFileName == "doc").Enable = true;
                plan.InclusionFilter[(int)FilterType.Category.CUSTOM].Enable = true;
                plan.InclusionFilter[(int)FilterType.Category.CUSTOM].FilterExtlist.Add(new FilterType.FilterExt("*.abc", true));

                RegMethod.SavePlan(plan);
                // Single takes plan 7 and fails if the list holds it more than once.
                PlanVM back = RegMethod.LoadPlanList().Single(p => p.PlanNum == 7);

                Assert.Equal(new object[] { plan.PlanName, 2, 1, env.Des, "127.0.0.1", 2121, "user", "secret", 2, 1, true, true, true },
                    new object[] { back.PlanName, back.Target, back.Mode, back.DesFolder, back.IP, back.Port, back.UserName, back.PassWord, back.FTPType, back.FTPMode, back.OverWrite, back.IsSyncDel, back.IsEnableFilter });
                Assert.Equal(new object[] { true, 1, 5, 7, 9, 11, 2 },
                    new object[] { back.Retry_Enable, back.Retry_Type, back.Retry_Time, back.Retry_TimeSlice, back.Retry_TimeInterval, back.Retry_TimeOut, back.ShutdownMode });
                Assert.Equal(plan.SrcFolderList, back.SrcFolderList);
                Assert.Equal(plan.SrcFileList, back.SrcFileList);
                // Rtype comes first and comes back as 4 for WEEKLY.
                Assert.Equal(new[] { 4, 2027, 3, 4, 5, 6 }, new[] { back.SchedProperty.Rtype, back.SchedProperty.Year, back.SchedProperty.Month, back.SchedProperty.Day, back.SchedProperty.Hour, back.SchedProperty.Min });
                Assert.Equal(plan.SchedProperty.ScheWeek, back.SchedProperty.ScheWeek);
                Assert.Equal(plan.SchedProperty.ScheMonth, back.SchedProperty.ScheMonth);
                Assert.True(back.ExclusionFilter[(int)FilterType.Category.DOCUMENT].Enable);
                Assert.Equal(new[] { "doc" }, back.ExclusionFilter[(int)FilterType.Category.DOCUMENT].FilterExtlist.Where(x => x.Enable).Select(x => x.ExtFileName));
                Assert.Contains(back.InclusionFilter[(int)FilterType.Category.CUSTOM].FilterExtlist, x => x.ExtFileName == "*.abc");

                // Saved again with a source and an extension fewer, neither comes back.
                back.SrcFileList.Clear();
                back.ExclusionFilter[(int)FilterType.Category.DOCUMENT].FilterExtlist.First(x => x.ExtFileName == "doc").Enable = false;
                RegMethod.SavePlan(back);
                PlanVM again = RegMethod.LoadPlanList().Single(p => p.PlanNum == 7);
                Assert.Empty(again.SrcFileList);
                Assert.DoesNotContain(again.ExclusionFilter[(int)FilterType.Category.DOCUMENT].FilterExtlist, x => x.Enable);
                // Reads the raw value under the plan's own key: it must exist and must not hold
                // the password as plain text.
                string stored = (string)Registry.CurrentUser.OpenSubKey(string.Format(RegString.REG_KEY_PLANx, 7)).GetValue(RegString.REG_VALUE_PASSWORD);
                Assert.False(string.IsNullOrEmpty(stored));
                Assert.DoesNotContain("secret", stored);

                RegMethod.DeletePlan(back);
                // After DeletePlan the loaded list no longer holds plan 7.
                Assert.DoesNotContain(RegMethod.LoadPlanList(), p => p.PlanNum == 7);
            }
        }

        /// <summary>
        /// Exclusion drops b.doc through the document category's doc entry and c.tmpx through the
        /// custom pattern *.tmp?, whose ? takes the single x; a.txt and d.log remain.
        /// </summary>
        [Fact]
        public void Filters_Exclude_And_Include_In_Backup_Run()
        {
            using (TestEnv env = new TestEnv())
            {
                File.WriteAllText(Path.Combine(env.Src, "c.tmpx"), "gamma");
                File.WriteAllText(Path.Combine(env.Src, "d.log"), "delta");
                PlanVM plan = env.NewPlan(8);
                plan.IsEnableFilter = true;
                FilterType doc = plan.ExclusionFilter[(int)FilterType.Category.DOCUMENT];
                doc.Enable = true;
                doc.FilterExtlist.First(x => x.ExtFileName == "doc").Enable = true;
                FilterType custom = plan.ExclusionFilter[(int)FilterType.Category.CUSTOM];
                custom.Enable = true;
                custom.FilterExtlist.Add(new FilterType.FilterExt("*.tmp?"));
                TaskController ctrl = new TaskController();
                int ok = -1;
                ctrl.PlanCompleted = (name, s, f) => ok = s;

                ctrl.RunPlan(plan);
                Assert.True(TestEnv.Wait(() => ok >= 0));
                // BackedNames sorts ordinally, so the expected arrays are given in that order.
                Assert.Equal(new[] { "a.txt", "d.log" }, env.BackedNames());

                // Des is emptied and recreated so the second check sees only the inclusion run's
                // files.
                Directory.Delete(env.Des, true);
                Directory.CreateDirectory(env.Des);
                PlanVM inc = env.NewPlan(9);
                inc.IsEnableFilter = true;
                inc.InclusionFilter[(int)FilterType.Category.DOCUMENT].Enable = true;
                // With only txt enabled for inclusion, every other file, d.log and c.tmpx among
                // them, is left out.
                inc.InclusionFilter[(int)FilterType.Category.DOCUMENT].FilterExtlist.First(x => x.ExtFileName == "txt").Enable = true;
                ok = -1;
                ctrl.RunPlan(inc);
                Assert.True(TestEnv.Wait(() => ok >= 0));
                Assert.Equal(new[] { "a.txt" }, env.BackedNames());
            }
        }

        [Fact]
        public void Log_Writes_Plan_Events_With_Type_And_Clears()
        {
            // A unique temp file keeps this log apart from any other run; Init is called before
            // any write.
            string logFile = Path.Combine(Path.GetTempPath(), "bp_log_" + Guid.NewGuid().ToString("N") + ".txt");
            LogCtrl.Log.Init(logFile);

            LogCtrl.Log.WriteAddPlanMessage("LogPlanA");
            LogCtrl.Log.WriteLoginFailMessage("LogPlanB", "10.9.8.7");

            string[] lines = File.ReadAllLines(logFile);
            Assert.Contains(lines, l => l.Contains("LogPlanA") && l.Contains("MSG"));
            // The message type is checked as text in the line: MSG for the added plan, ERR for the
            // failed login, whose line also carries the host string passed in.
            Assert.Contains(lines, l => l.Contains("LogPlanB") && l.Contains("ERR") && l.Contains("10.9.8.7"));
            LogCtrl.Log.Clear();
            // Clear empties the file; Trim allows for leftover whitespace or line breaks.
            Assert.Equal("", File.ReadAllText(logFile).Trim());
            File.Delete(logFile);
        }

        [Fact]
        public void Start_At_Logon_Setting_Is_Saved_And_Loaded()
        {
            // Works on the shared SettingCtrl.Settings object, loads each value back after its
            // save and leaves IsAutoStart false.
            SettingCtrl.Settings.CommonSetting.IsAutoStart = true;
            RegMethod.SaveCommonSetting();
            Assert.True(RegMethod.LoadCommonSetting().IsAutoStart);

            SettingCtrl.Settings.CommonSetting.IsAutoStart = false;
            RegMethod.SaveCommonSetting();
            Assert.False(RegMethod.LoadCommonSetting().IsAutoStart);
        }
    }
}
