using System;
using System.IO;
using System.Threading;
using BackupPlan.Common;
using BackupPlan.Plan;
using BackupPlan.RegOperation;
using Xunit;

namespace BackupPlan.Tests
{
    /// <summary>
    /// One test a job of the engine, driven as MainWindow drives it.
    /// </summary>
    [Collection("registry")]
    public class JobTests
    {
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
                int ok = -1, fail = -1;
                ctrl.PlanCompleted = (name, s, f) => { ok = s; fail = f; };

                ctrl.RunPlan(plan);

                Assert.True(TestEnv.Wait(() => ok >= 0));
                Assert.Equal(0, fail);
                Assert.Equal(3, ok);
                Assert.StartsWith(env.Des + "/DALTANIA/" + Environment.MachineName + "@", env.Backed(single));
                Assert.Equal("alpha", File.ReadAllText(env.Backed(Path.Combine(env.Src, "a.txt"))));
                Assert.Equal("beta", File.ReadAllText(env.Backed(Path.Combine(env.Src, "sub", "b.doc"))));
                Assert.Equal("single", File.ReadAllText(env.Backed(single)));
                Assert.Equal((int)CommDef.ID_PLAN_STATE.COMPLETED, plan.PlanState);
                Assert.NotEqual("", RegMethod.LoadPlanList()[0].LastBackupTime);
            }
        }
    }
}
