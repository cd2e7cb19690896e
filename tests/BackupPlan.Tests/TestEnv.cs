using System;
using System.IO;
using System.Linq;
using System.Threading;
using BackupPlan.Plan;
using BackupPlan.RegOperation;
using Microsoft.Win32;

namespace BackupPlan.Tests
{
    /// <summary>
    /// A temporary folder tree and plan for one test; removes both, and the plan's registry key,
    /// on dispose.
    /// </summary>
    public sealed class TestEnv : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "bp_" + Guid.NewGuid().ToString("N"));
        public string Src { get { return Path.Combine(Root, "src"); } }
        public string Des { get { return Path.Combine(Root, "des"); } }

        public TestEnv()
        {
            Directory.CreateDirectory(Path.Combine(Src, "sub"));
            Directory.CreateDirectory(Des);
            File.WriteAllText(Path.Combine(Src, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(Src, "sub", "b.doc"), "beta");
            // Whole seconds, so copied times compare equal on file systems that keep fewer digits.
            File.SetLastWriteTimeUtc(Path.Combine(Src, "a.txt"), new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            File.SetLastWriteTimeUtc(Path.Combine(Src, "sub", "b.doc"), new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
        }

        /// <summary>
        /// A plan backing up Src to Des, with a plan number no other test uses.
        /// </summary>
        public PlanVM NewPlan(int planNum, int target = 1, int mode = 0)
        {
            PlanVM plan = new PlanVM { PlanNum = planNum, PlanName = "Plan" + planNum, Target = target, Mode = mode, DesFolder = Des };
            plan.SrcFolderList.Add(Src);
            return plan;
        }

        /// <summary>
        /// Where a backup of the local path lands under Des.
        /// </summary>
        public string Backed(string localPath)
        {
            return new TaskHandler(new PlanVM { DesFolder = Des }).Get_Target_Path(Des, localPath);
        }

        /// <summary>
        /// Adds that many small files under Src\many, so a run takes long enough to be stopped.
        /// </summary>
        public void AddFiles(int count)
        {
            Directory.CreateDirectory(Path.Combine(Src, "many"));
            for (int i = 0; i < count; i++)
            {
                File.WriteAllText(Path.Combine(Src, "many", i + ".bin"), new string('x', 4096));
            }
        }

        /// <summary>
        /// Names of the files backed up under Des, sorted.
        /// </summary>
        public string[] BackedNames()
        {
            return Directory.GetFiles(Des, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public static bool Wait(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            return done();
        }

        public void Dispose()
        {
            for (int i = 1; i <= 16; i++)
            {
                Registry.CurrentUser.DeleteSubKeyTree(string.Format(RegString.REG_KEY_PLANx, i), false);
            }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
