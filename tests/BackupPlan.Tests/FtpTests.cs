using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BackupPlan.Common;
using BackupPlan.Plan;
using Utility;
using Xunit;

namespace BackupPlan.Tests
{
    /// <summary>
    /// A pyftpdlib server on 127.0.0.1 and a free port, serving a temporary folder to user/pass;
    /// with tls, it asks for explicit TLS and shows a self-signed certificate.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "bp_ftp_" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private Process _server;
        private readonly string _args;

        public FtpServer() : this(false)
        {
        }

        internal FtpServer(bool tls)
        {
            Directory.CreateDirectory(Root);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _args = string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u user -P pass", Port, Root);
            if (tls)
            {
                Process.Start(new ProcessStartInfo("openssl", string.Format("req -x509 -newkey rsa:2048 -nodes -keyout {0}.key -out {0}.pem -days 1 -subj /CN=127.0.0.1", Root)) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
                _args = string.Format("-c \"import sys; from pyftpdlib.authorizers import DummyAuthorizer; from pyftpdlib.handlers import TLS_FTPHandler as H; from pyftpdlib.servers import FTPServer; " +
                    "H.authorizer = DummyAuthorizer(); H.authorizer.add_user('user', 'pass', sys.argv[2], perm='elradfmwMT'); H.certfile = sys.argv[3] + '.pem'; H.keyfile = sys.argv[3] + '.key'; " +
                    "FTPServer(('127.0.0.1', int(sys.argv[1])), H).serve_forever()\" {0} {1} {1}", Port, Root);
            }
            Start();
        }

        /// <summary>
        /// Starts the server and waits until it takes connections.
        /// </summary>
        public void Start()
        {
            _server = Process.Start(new ProcessStartInfo("/usr/bin/python3", _args) { UseShellExecute = false, RedirectStandardError = true });
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginErrorReadLine();
            Assert.True(TestEnv.Wait(() =>
            {
                try { using (new TcpClient("127.0.0.1", Port)) { return true; } }
                catch (SocketException) { return false; }
            }), "the FTP server did not start");
        }

        public void Stop()
        {
            try { _server.Kill(); } catch (InvalidOperationException) { }
            _server.WaitForExit(5000);
        }

        /// <summary>
        /// The server's file for a remote path.
        /// </summary>
        public string Local(string remotePath)
        {
            return Path.Combine(Root, remotePath.TrimStart('/'));
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(Root, true); } catch (IOException) { }
            File.Delete(Root + ".key");
            File.Delete(Root + ".pem");
        }
    }

    [Collection("registry")]
    public class FtpTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer _ftp;

        public FtpTests(FtpServer ftp)
        {
            _ftp = ftp;
        }

        private PlanVM NewFtpPlan(TestEnv env, int planNum, string password = "pass")
        {
            PlanVM plan = env.NewPlan(planNum, (int)Common.CommDef.ID_BACKUP_TARGET.BACKUP_TARGET_FTP);
            plan.DesFolder = "/backup" + planNum;
            plan.IP = "127.0.0.1";
            plan.Port = _ftp.Port;
            plan.UserName = "user";
            plan.PassWord = password;
            return plan;
        }

        [Fact]
        public void Ftp_Backup_Skips_Unchanged_And_Restores()
        {
            using (TestEnv env = new TestEnv())
            {
                TaskController ctrl = new TaskController();
                int ok = -1, fail = -1;
                ctrl.PlanCompleted = (name, s, f) => { ok = s; fail = f; };
                ctrl.RunPlan(NewFtpPlan(env, 1));
                Assert.True(TestEnv.Wait(() => ok >= 0));
                Assert.Equal(new[] { 2, 0 }, new[] { ok, fail });
                string a = Path.Combine(env.Src, "a.txt");
                string remoteA = env.Backed(a).Replace(env.Des, "/backup1");
                Assert.Equal("alpha", File.ReadAllText(_ftp.Local(remoteA)));
                Assert.Equal("beta", File.ReadAllText(_ftp.Local(env.Backed(Path.Combine(env.Src, "sub", "b.doc")).Replace(env.Des, "/backup1"))));

                ok = -1;
                ctrl.RunPlan(NewFtpPlan(env, 1));
                Assert.True(TestEnv.Wait(() => ok >= 0));
                Assert.Equal(new[] { 0, 0 }, new[] { ok, fail });

                PlanVM restore = NewFtpPlan(env, 1);
                restore.RestoreFolderList.Add(remoteA.Substring(0, remoteA.LastIndexOf('/')));
                restore.RestoreDesFolder = Path.Combine(env.Root, "restored");
                ok = -1;
                ctrl.RestoreCompleted = (name, s, f) => { ok = s; fail = f; };
                ctrl.RunRestorePlan(restore);
                Assert.True(TestEnv.Wait(() => ok >= 0));
                Assert.Equal(new[] { 2, 0 }, new[] { ok, fail });
                string[] files = Directory.GetFiles(restore.RestoreDesFolder, "*", SearchOption.AllDirectories);
                Assert.Equal("alpha", File.ReadAllText(files.Single(f => f.EndsWith("a.txt"))));
                Assert.Equal("beta", File.ReadAllText(files.Single(f => f.EndsWith("b.doc"))));
            }
        }

        [Fact]
        public void Ftp_Wrong_Password_Or_Untrusted_Certificate_Fails_The_Plan()
        {
            using (TestEnv env = new TestEnv())
            using (FtpServer tls = new FtpServer(true))
            {
                TaskController ctrl = new TaskController();
                bool failed = false, completed = false;
                ctrl.PlanFailed = (name, mode) => failed = true;
                ctrl.PlanCompleted = (name, s, f) => completed = true;

                ctrl.RunPlan(NewFtpPlan(env, 2, "wrong"));

                Assert.True(TestEnv.Wait(() => failed));
                Assert.False(completed);

                PlanVM plan = NewFtpPlan(env, 4);
                plan.Port = tls.Port;
                plan.FTPType = (int)IO.FTP_Config.ProtocolType.FTPES;
                failed = false;
                ctrl.RunPlan(plan);

                Assert.True(TestEnv.Wait(() => failed));
                Assert.False(completed);
            }
        }

        [Fact]
        public void Ftp_Lost_Connection_Is_Retried_And_The_Run_Goes_On()
        {
            using (TestEnv env = new TestEnv())
            {
                env.AddFiles(1000);
                PlanVM plan = NewFtpPlan(env, 3);
                plan.Retry_Enable = true;
                plan.Retry_Type = (int)Common.CommDef.ID_BACKUP_MISSION_RETRY.MISSION_RETRY_BY_TIME;
                plan.Retry_Time = 10;
                plan.Retry_TimeInterval = 1;
                TaskController ctrl = new TaskController();
                int ok = -1, fail = -1;
                ctrl.PlanCompleted = (name, s, f) => { ok = s; fail = f; };
                string many = Path.GetDirectoryName(_ftp.Local(env.Backed(Path.Combine(env.Src, "many", "0.bin")).Replace(env.Des, "/backup3")));
                string logFile = Path.Combine(env.Root, "log.txt");
                LogCtrl.Log.Init(logFile);
                string retryStart = plan.PlanName + " : " + LanguageControl.Get_String("str_plan_try_restart");

                ctrl.RunPlan(plan);
                Assert.True(TestEnv.Wait(() => Directory.Exists(many) && Directory.GetFiles(many).Length > 20));
                // The server stays down until the run has met the loss and its retry has started,
                // so the upload cut off is sent again and not stamped as done by a reconnect.
                _ftp.Stop();
                Assert.True(TestEnv.Wait(() => File.ReadAllText(logFile).Contains(retryStart)));
                _ftp.Start();

                Assert.True(TestEnv.Wait(() => ok >= 0, 120));
                // The file cut off by the loss may have landed whole already; its retry then
                // skips it, so only the failures and the files on the server are exact.
                Assert.Equal(0, fail);
                Assert.Equal(1000, Directory.GetFiles(many).Length);
                Assert.All(Directory.GetFiles(many), f => Assert.Equal(4096, new FileInfo(f).Length));
            }
        }
    }
}
