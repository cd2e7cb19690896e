/*
 * Checks the rules the jobs rely on: counts and state on a missing source, skipping unchanged
 * files, how IsAllTaskCompleted weighs running plans per shutdown type, a scheduled plan's life
 * until closed, a restore interrupting a backup, folder download, watcher events, plan numbering
 * and wildcard matching. The job tests go through TaskController, often via RunOnce, which turns
 * the PlanCompleted callback into a pair of success and failure counts. The rest call LocalIO,
 * SyncWatcher, PlanCollection and FilterType directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BackupPlan.Common;
using BackupPlan.IO;
using BackupPlan.Plan;
using Xunit;

namespace BackupPlan.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    [Collection("registry")]
    public class RuleTests
    {
        /// <summary>
        /// Runs a once plan and returns its success and failure counts.
        /// </summary>
        private static int[] RunOnce(TaskController ctrl, PlanVM plan)
        {
            // Each call replaces the controller's PlanCompleted handler, so one controller can
            // serve several runs; -1 marks a run not yet finished.
            int ok = -1, fail = -1;
            ctrl.PlanCompleted = (name, s, f) => { ok = s; fail = f; };
            ctrl.RunPlan(plan);
            Assert.True(TestEnv.Wait(() => ok >= 0));
            return new[] { ok, fail };
        }

        [Fact]
        public void Missing_Source_File_Fails_With_Error_State_And_Lists()
        {
            using (TestEnv env = new TestEnv())
            {
                PlanVM plan = env.NewPlan(11);
                string missing = Path.Combine(env.Root, "gone.txt");
                plan.SrcFileList.Add(missing);

                // Two successes for a.txt and b.doc and one failure for gone.txt: the missing file
                // fails alone, sets the ERROR state, is named in an error message and is the only
                // undone entry.
                Assert.Equal(new[] { 2, 1 }, RunOnce(new TaskController(), plan));
                Assert.Equal((int)CommDef.ID_PLAN_STATE.ERROR, plan.PlanState);
                Assert.Contains(plan.ErrorMsgCollection, m => m.Contains("gone.txt"));
                Assert.Equal(new[] { missing }, plan.UndoneFileCollection);
            }
        }

        [Fact]
        public void Second_Run_Skips_Unchanged_Files_Unless_OverWrite()
        {
            using (TestEnv env = new TestEnv())
            {
                TaskController ctrl = new TaskController();
                PlanVM plan = env.NewPlan(12);
                Assert.Equal(new[] { 2, 0 }, RunOnce(ctrl, plan));
                // The backed a.txt gets new content with the source's write time; stale and alpha
                // are both five characters, so size and time match and only the content differs.
                File.WriteAllText(env.Backed(Path.Combine(env.Src, "a.txt")), "stale");
                File.SetLastWriteTimeUtc(env.Backed(Path.Combine(env.Src, "a.txt")), File.GetLastWriteTimeUtc(Path.Combine(env.Src, "a.txt")));

                // A fresh plan with the same number on the same controller skips both unchanged
                // files, counting them neither as successes nor as failures, and stale stays.
                Assert.Equal(new[] { 0, 0 }, RunOnce(ctrl, env.NewPlan(12)));
                Assert.Equal("stale", File.ReadAllText(env.Backed(Path.Combine(env.Src, "a.txt"))));

                PlanVM overwrite = env.NewPlan(12);
                overwrite.OverWrite = true;
                // OverWrite copies both files again, bringing alpha back.
                Assert.Equal(new[] { 2, 0 }, RunOnce(ctrl, overwrite));
                Assert.Equal("alpha", File.ReadAllText(env.Backed(Path.Combine(env.Src, "a.txt"))));
            }
        }

        [Fact]
        public void All_Tasks_Completed_Depends_On_Shutdown_Type()
        {
            using (TestEnv env = new TestEnv())
            {
                TaskController ctrl = new TaskController();
                // With nothing running, SCHEDULED_NO_SYNC already counts as all done.
                Assert.True(ctrl.IsAllTaskCompleted(TaskController.ShutdownType.SCHEDULED_NO_SYNC));
                PlanVM sync = env.NewPlan(13, 1, (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS);
                ctrl.RunPlan(sync);
                Assert.True(TestEnv.Wait(() => sync.PlanState == (int)CommDef.ID_PLAN_STATE.WAIT));

                // A synchronous plan waiting in WAIT blocks SCHEDULED_NO_SYNC but not SCHEDULED or
                // AUTOSHUTDOWN.
                Assert.False(ctrl.IsAllTaskCompleted(TaskController.ShutdownType.SCHEDULED_NO_SYNC));
                Assert.True(ctrl.IsAllTaskCompleted(TaskController.ShutdownType.SCHEDULED));
                Assert.True(ctrl.IsAllTaskCompleted(TaskController.ShutdownType.AUTOSHUTDOWN));

                env.AddFiles(2000);
                PlanVM once = env.NewPlan(14);
                bool done = false;
                ctrl.PlanCompleted = (name, s, f) => done = true;
                ctrl.RunPlan(once);
                Assert.True(TestEnv.Wait(() => once.PlanState == (int)CommDef.ID_PLAN_STATE.BACKUP));
                // A once plan in BACKUP blocks both SCHEDULED and AUTOSHUTDOWN.
                Assert.False(ctrl.IsAllTaskCompleted(TaskController.ShutdownType.SCHEDULED));
                Assert.False(ctrl.IsAllTaskCompleted(TaskController.ShutdownType.AUTOSHUTDOWN));
                Assert.True(TestEnv.Wait(() => done));
                // The sync plan is stopped only after the once plan completes, so it stays running
                // through every check above.
                ctrl.StopPlan(sync);
            }
        }

        [Fact]
        public void Scheduled_Plan_Stays_Listed_After_Its_Run_Until_Closed()
        {
            using (TestEnv env = new TestEnv())
            {
                env.AddFiles(2000);
                PlanVM plan = env.NewPlan(16, 1, (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED);
                // Daily at twelve hours from now keeps the schedule from firing on its own during
                // the test, so each run below comes from RunSchedulePlanRightNow.
                plan.SchedProperty.Rtype = (int)CommDef.ID_REPEAT_TYPE.DAILY;
                DateTime later = DateTime.Now.AddHours(12);
                plan.SchedProperty.Hour = later.Hour;
                plan.SchedProperty.Min = later.Minute;
                TaskController ctrl = new TaskController();
                bool canceled = false;
                int completed = 0;
                ctrl.PlanCanceled = (name, mode) => canceled = true;
                ctrl.PlanCompleted = (name, s, f) => completed++;
                // A stop while the schedule waits, before any login, has nothing to cancel.
                ctrl.RunPlan(plan);
                ctrl.StopPlan(plan);

                // Run right now starts the backup; stopping it mid-copy cancels that run but
                // leaves the schedule task listed.
                ctrl.RunSchedulePlanRightNow(plan);
                Assert.True(TestEnv.Wait(() => plan.PlanState == (int)CommDef.ID_PLAN_STATE.BACKUP));
                ctrl.StopPlan(plan);
                Assert.True(TestEnv.Wait(() => canceled));
                Assert.True(ctrl.HasScheduleTaskRunning());

                // The second run is left to finish; the schedule stays listed until
                // CloseSchedulePlanRightNow removes it and PlanState returns to 0, with one
                // completion counted in all.
                ctrl.RunSchedulePlanRightNow(plan);
                Assert.True(TestEnv.Wait(() => completed == 1, 60));
                Assert.True(ctrl.HasScheduleTaskRunning());
                ctrl.CloseSchedulePlanRightNow(plan);
                Assert.False(ctrl.HasScheduleTaskRunning());
                Assert.True(TestEnv.Wait(() => plan.PlanState == 0));
                Assert.Equal(1, completed);
            }
        }

        [Fact]
        public void Restore_Holds_Running_Backup_And_Runs_It_Again_After()
        {
            using (TestEnv env = new TestEnv())
            {
                // The long backup is in BACKUP when the restore starts; the restore holds it,
                // which counts as one cancel, restores its one file, then starts the backup again,
                // giving two starts and a final completion.
                env.AddFiles(2000);
                PlanVM plan = env.NewPlan(15);
                TaskController ctrl = new TaskController();
                int started = 0, canceled = 0, restored = -1;
                bool completed = false;
                ctrl.PlanStarted = (name, mode) => started++;
                ctrl.PlanCanceled = (name, mode) => canceled++;
                ctrl.PlanCompleted = (name, s, f) => completed = true;
                ctrl.RestoreCompleted = (name, s, f) => restored = s;
                ctrl.RunPlan(plan);
                Assert.True(TestEnv.Wait(() => plan.PlanState == (int)CommDef.ID_PLAN_STATE.BACKUP));
                plan.RestoreFileList.Add(env.Backed(Path.Combine(env.Src, "a.txt")));
                plan.RestoreDesFolder = Path.Combine(env.Root, "restored");

                ctrl.RunRestorePlan(plan);

                // Up to 60 seconds, since the restarted backup must get through the whole tree.
                Assert.True(TestEnv.Wait(() => completed, 60));
                Assert.Equal(1, restored);
                Assert.Equal(1, canceled);
                Assert.Equal(2, started);
            }
        }

        [Fact]
        public void Local_Folder_Download_Takes_Its_Subfolders()
        {
            using (TestEnv env = new TestEnv())
            {
                // Both callbacks get handlers that do nothing before the call.
                LocalIO io = new LocalIO { TransCountChange = n => { }, TransCanceled = () => { } };
                string down = Path.Combine(env.Root, "down");

                // down does not exist beforehand; the download creates it and copies sub with its
                // file.
                Assert.True(io.Do_Download_Dir(env.Src, down));
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(down, "a.txt")));
                Assert.Equal("beta", File.ReadAllText(Path.Combine(down, "sub", "b.doc")));
            }
        }

        [Fact]
        public void Sync_Watcher_Keeps_A_Create_After_A_Delete()
        {
            using (TestEnv env = new TestEnv())
            {
                string c = Path.Combine(env.Src, "c.txt"), probe = Path.Combine(env.Src, "probe.txt");
                int created = 0, deleted = 0;
                bool ready = false;
                // The handler can run on watcher threads, so the counts are raised with
                // Interlocked.
                SyncWatcher watcher = new SyncWatcher((s, e) =>
                {
                    if (e.FullPath == probe) ready = true;
                    if (e.FullPath == c && e.ChangeType == WatcherChangeTypes.Created) Interlocked.Increment(ref created);
                    if (e.FullPath == c && e.ChangeType == WatcherChangeTypes.Deleted) Interlocked.Increment(ref deleted);
                }, 1000);
                watcher.Start(new List<string> { env.Src });
                // Mono's watcher may start a moment after Start returns; a reported probe shows it runs.
                for (int i = 0; i < 10 && !ready; i++)
                {
                    // Each write waits up to 3 seconds for the probe event, ten tries at most; the
                    // loop's outcome is not asserted, only the final wait is.
                    File.WriteAllText(probe, i.ToString());
                    TestEnv.Wait(() => ready, 3);
                }

                // Create, delete and create on one path: both creates and the delete must be
                // reported, the second create not lost after the delete.
                File.WriteAllText(c, "one");
                File.Delete(c);
                File.WriteAllText(c, "two");

                Assert.True(TestEnv.Wait(() => created == 2 && deleted == 1));
                watcher.Stop();
            }
        }

        [Fact]
        public void MinNum_Is_Smallest_Free_Plan_Number()
        {
            PlanCollection plans = new PlanCollection();
            // An empty collection gives 1; with 4, 1 and 2 taken the smallest gap is 3, and once 3
            // is added the next free number is 5.
            Assert.Equal(1, plans.MinNum);
            foreach (int n in new[] { 4, 1, 2 })
            {
                plans.Add(new PlanVM { PlanNum = n });
            }
            Assert.Equal(3, plans.MinNum);
            plans.Add(new PlanVM { PlanNum = 3 });
            Assert.Equal(5, plans.MinNum);
        }

        [Fact]
        public void WildcardMatch_Is_Anchored_And_Case_Insensitive()
        {
            // Matching covers the whole name: *.doc takes A.DOC despite case but not a.docx; + is
            // literal and ? is exactly one character, so ab.t+t matches and abc.txt does not; with
            // the third argument true, *.DOC no longer matches a.doc.
            Assert.True(FilterType.WildcardMatch("*.doc", @"C:\Docs\A.DOC"));
            Assert.False(FilterType.WildcardMatch("*.doc", @"C:\Docs\a.docx"));
            Assert.True(FilterType.WildcardMatch("a?.t+t", "ab.t+t"));
            Assert.False(FilterType.WildcardMatch("a?.txt", "abc.txt"));
            Assert.False(FilterType.WildcardMatch("*.DOC", "a.doc", true));
        }
    }
}
