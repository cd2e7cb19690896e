using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.IO;
using System.Security.Principal;
using System.Windows;
using ASTComAPI;
using System.Security.AccessControl;
using System.Linq;
using System.Diagnostics;
using System.Windows.Controls;

namespace BackupPlan.IO
{
    public class LocalIO : BaseIO
    {
        private string _serverAddr;
        private string _userName;
        private string _password;
        public override bool Login(string addr, string user, string pw)
        {
            if (addr != "" && addr != null)
            {
                _serverAddr = @"\\" + addr;
                _userName = user;
                _password = pw;
                CommFunction.LogoutSMB(addr);
                uint ret = CommFunction.LoginSMB(addr, user, pw);
                if (ret != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Logout()
        {
            CommFunction.LogoutSMB(_serverAddr);
            return true;
        }

        public override bool? Do_Upload_Dir(string targetPath, string localPath)
        {
            var local = ResolvePath(targetPath);
            if (!Directory.Exists(localPath))
            {
                var e = new DirectoryNotFoundException();
                var exception = new DirectoryNotFoundException(e.Message + " " + localPath);
                Error_Invoke(exception);
                return false;
            }

            try
            {
                local = SetWorkDirectory(local);
            }
            catch (Exception e)
            {
                var exception = new PathTooLongException(e.Message + " " + local);
                Error_Invoke(exception);
                return false;
            }
            if (!Directory.Exists(local))
            {
                Directory.CreateDirectory(local);
            }
            var dirInfo = new DirectoryInfo(localPath);
            FileInfo[] files = dirInfo.GetFiles();
            DirectoryInfo[] dirs = dirInfo.GetDirectories();
            bool? bRet = true;

            for (int i = 0; i < dirs.Length; i++)
            {
                if (Do_Upload_Dir(string.Format("{0}\\{1}", targetPath, dirs[i].Name),
                                  string.Format("{0}\\{1}", localPath, dirs[i].Name)) == false)
                    bRet = false;
            }

            for (int i = 0; i < files.Length; i++)
            {
                if (Do_Upload_File(string.Format("{0}\\{1}", targetPath, files[i].Name), files[i].FullName) == false)
                    bRet = false;
            }

            return bRet;
        }

        public override bool? Do_Upload_File(string targetPath, string localPath)
        {
            var remote = ResolvePath(targetPath);
            var buf = new byte[2048 * 1024];
            CurTransSize = 0;

            try
            {
                remote = SetWorkDirectory(remote);
            }
            catch (Exception e)
            {
                var exception = new PathTooLongException(e.Message + " " + remote);
                Error_Invoke(exception);
                return false;
            }

            try
            {
                if (!OverWrite && File.Exists(remote))
                {
                    var remoteFile = new FileInfo(remote);
                    var localFile = new FileInfo(localPath);
                    if (remoteFile.LastWriteTime == localFile.LastWriteTime && remoteFile.Length == localFile.Length)
                    {
                        TransCountChange(localFile.Length);
                        if (CancelFlag)
                        {
                            TransCanceled();
                        }
                        return null;
                    }
                }

            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + localPath);
                Error_Invoke(exception);
                return false;
            }


            try
            {
                using (var fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var totalLen = fileStream.Length;
                    using (var remoteFileStream = new FileStream(remote, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        int readLen = 0;

                        while ((readLen = fileStream.Read(buf, 0, buf.Length)) > 0)
                        {
                            remoteFileStream.Write(buf, 0, readLen);
                            TransCountChange(readLen);
                            CurTransSize += readLen;

                            if (CancelFlag)
                            {
                                TransCanceled();
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + localPath);
                Error_Invoke(exception);
                return false;
            }

            try
            {
                var modifyTime = File.GetLastWriteTimeUtc(localPath);
                File.SetLastWriteTimeUtc(remote, modifyTime);
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + localPath);
                Error_Invoke(exception);
                return false;
            }

            return true;
        }

        public override List<string> Do_Get_Dir_List(string targetPath, bool bRecursive = false)
        {
            var local = ResolvePath(targetPath);
            var dirList = new List<string>();
            if (!Directory.Exists(local))
            {
                var e = new DirectoryNotFoundException();
                var exception = new DirectoryNotFoundException(e.Message + " " + local);
                Error_Invoke(exception);
                return dirList;
            }

            if (bRecursive)
            {
                var dir = new DirectoryInfo(local);
                var innerList = new List<string>();
                var subDirList = dir.GetDirectories();
                foreach (var subDir in subDirList)
                {
                    innerList.Add(subDir.FullName);
                    innerList.AddRange(Directory.GetDirectories(subDir.FullName, "*", SearchOption.AllDirectories));
                }
                foreach (var str in innerList)
                {
                    if (_serverAddr == "" || _serverAddr == null)
                        dirList.Add(str);
                    else
                        dirList.Add(str.Replace(_serverAddr, ""));
                }
            }
            else
            {
                foreach (var subDir in Directory.GetDirectories(local))
                {
                    dirList.Add(Path.GetFileName(subDir));
                }
            }

            return dirList;
        }

        public override List<string> Do_Get_File_List(string targetPath, bool bRecursive = false)
        {
            var local = ResolvePath(targetPath);
            var fileList = new List<string>();
            if (!Directory.Exists(local))
            {
                var e = new DirectoryNotFoundException();
                var exception = new DirectoryNotFoundException(e.Message + " " + local);
                Error_Invoke(exception);
                return fileList;
            }

            if (bRecursive)
            {
                var dir = new DirectoryInfo(local);
                var files = dir.GetFiles();
                var StrFileList = new List<string>();
                foreach (var file in files)
                {
                    StrFileList.Add(file.FullName);
                }
                {
                    var subDirList = dir.GetDirectories();
                    foreach (var subDir in subDirList)
                    {
                        StrFileList.AddRange(Directory.GetFiles(subDir.FullName, "*", SearchOption.AllDirectories));
                    }
                    foreach (var file in StrFileList)
                    {
                        if (_serverAddr == "" || _serverAddr == null)
                            fileList.Add(file);
                        else
                            fileList.Add(file.Replace(_serverAddr, ""));
                    }
                }
            }
            else
            {
                foreach (var file in Directory.GetFiles(local))
                {
                    fileList.Add(Path.GetFileName(file));
                }
            }

            return fileList;
        }

        public override bool? Do_Download_Dir(string targetPath, string localPath)
        {
            var remote = ResolvePath(targetPath);
            if (!Directory.Exists(localPath))
            {
                try
                {
                    Directory.CreateDirectory(localPath);
                }
                catch (Exception e)
                {
                    var exception = new Exception(e.Message + remote);
                    Error_Invoke(exception);
                    return false;
                }
            }

            var dirInfo = new DirectoryInfo(remote);
            var files = dirInfo.GetFiles();
            var dirs = dirInfo.GetDirectories();
            bool? bRet = true;

            for (var i = 0; i < dirs.Length; i++)
            {
                if (Do_Download_Dir(string.Format("{0}\\{1}", targetPath, dirs[i].Name),
                                    string.Format("{0}\\{1}", localPath, dirs[i].Name)) == false)
                    bRet = false;
            }

            for (var i = 0; i < files.Length; i++)
            {
                if (Do_Download_File(string.Format("{0}\\{1}", targetPath, files[i].Name),
                                     string.Format("{0}\\{1}", localPath, files[i].Name)) == false)
                    bRet = false;
            }

            return bRet;
        }

        public override bool? Do_Download_File(string targetPath, string localPath)
        {
            var remote = ResolvePath(targetPath);

            var buf = new byte[2048 * 1024];
            CurTransSize = 0;
            try
            {
                if (!OverWrite && File.Exists(localPath))
                {
                    var remoteFile = new FileInfo(remote);
                    var localFile = new FileInfo(localPath);
                    if (remoteFile.LastWriteTime == localFile.LastWriteTime && remoteFile.Length == localFile.Length)
                    {
                        TransCountChange(localFile.Length);
                        if (CancelFlag)
                        {
                            TransCanceled();
                        }
                        return null;
                    }
                }

                if (!Directory.Exists(Path.GetDirectoryName(localPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                }
                using (var remoteFileStream = new FileStream(remote, FileMode.Open, FileAccess.Read))
                {
                    var totalLen = remoteFileStream.Length;
                    using (var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                    {
                        int readLen = 0;

                        while ((readLen = remoteFileStream.Read(buf, 0, buf.Length)) > 0)
                        {
                            fileStream.Write(buf, 0, readLen);

                            TransCountChange(readLen);
                            CurTransSize += readLen;

                            if (CancelFlag)
                            {
                                TransCanceled();
                                return false;
                            }
                        }
                    }
                }

                var modifyTime = File.GetLastWriteTimeUtc(remote);
                File.SetLastWriteTimeUtc(localPath, modifyTime);
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + localPath);
                Error_Invoke(exception);
                return false;
            }

            return true;
        }

        public override bool Do_Delete(string targetPath)
        {
            var local = ResolvePath(targetPath);
            if (Directory.Exists(local))
            {
                return Do_Delete_Dir(targetPath);
            }
            if (File.Exists(local))
            {
                return Do_Delete_File(targetPath);
            }

            return true;
        }

        public override bool Do_Delete_Dir(string targetPath)
        {
            var local = ResolvePath(targetPath);
            try
            {
                if (Directory.Exists(local))
                {
                    Directory.Delete(local, true);
                }
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + local);
                Error_Invoke(exception);
                return false;
            }
            return true;
        }

        public override bool Do_Delete_File(string targetPath)
        {
            var local = ResolvePath(targetPath);
            try
            {
                if (File.Exists(local))
                {
                    File.Delete(local);
                }
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + local);
                Error_Invoke(exception);
                return false;
            }
            return true;
        }

        public override bool Do_Rename(string targetPath, string newName)
        {

            var local = ResolvePath(targetPath);
            var folderPath = Path.GetDirectoryName(local);
            newName = folderPath + "\\" + newName;
            try
            {
                if (Directory.Exists(local))
                {
                    Directory.Move(local, newName);
                }
                else if (File.Exists(local))
                {
                    File.Move(local, newName);
                }
                else
                {
                    var e = new FileNotFoundException();
                    var exception = new FileNotFoundException(e.Message + " " + local);
                    Error_Invoke(exception);
                    return false;
                }
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + local);
                Error_Invoke(exception);
                return false;
            }
            return true;
        }

        public override bool Do_Create_Folder(string targetPath)
        {
            var local = ResolvePath(targetPath);
            try
            {
                Directory.CreateDirectory(local);
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + local);
                Error_Invoke(exception);
                return false;
            }
            return true;
        }

        public override long Do_Get_FileSize(string targetPath)
        {
            var local = ResolvePath(targetPath);
            long fileSize = -1;
            try
            {
                var fileInfo = new FileInfo(local);
                fileSize = fileInfo.Length;
            }
            catch (Exception e)
            {
                var exception = new Exception(e.Message + local);
                Error_Invoke(exception);
                return -1;
            }
            return fileSize;
        }

        public override bool Do_Exists(string targetPath)
        {
            var local = ResolvePath(targetPath);
            if (Directory.Exists(local))
            {
                return true;
            }
            if (File.Exists(local))
            {
                return true;
            }
            return false;
        }

        public override bool CheckConnection(string targetPath)
        {
            if (string.IsNullOrEmpty(targetPath)) {
                return false;
            }

            string idstr = "";
            try {
                idstr = Path.GetPathRoot(ResolvePath(targetPath));
                if(idstr.ElementAtOrDefault(1) == ':') {
                    idstr = idstr.Substring(0, 2);
                }
            }
            catch(Exception) {
                return true;
            }

            var info = new ProcessStartInfo("net", "use");
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.Verb = "runas";
            var outputStr = "";

            try {
                using (var process = Process.Start(info)) {
                    outputStr = process.StandardOutput.ReadToEnd();
                }
            }
            catch(Exception) {}

            foreach(var line in outputStr.Split('\n')) {
                if(line.Contains(idstr) && line.Contains("OK")) {
                    return true;
                }
            }

            return false;
        }

        private string SetWorkDirectory(string target)
        {
            if (target.Length > 240)
            {
                var pathSplit = target.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                Directory.SetCurrentDirectory(_serverAddr + "\\" + pathSplit[1]);
                for (var i = 2; i < pathSplit.Length - 1; i++)
                {
                    if (!Directory.Exists(pathSplit[i]))
                    {
                        Directory.CreateDirectory(pathSplit[i]);
                    }
                    Directory.SetCurrentDirectory(pathSplit[i]);
                    // What is left is relative to the folder just entered, e.g. "c\file.txt".
                    target = string.Join("\\", pathSplit, i + 1, pathSplit.Length - i - 1);
                }
            }
            else
            {
                if (!Directory.Exists(Path.GetDirectoryName(target)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                }
            }
            return target;
        }

        private string ResolvePath(string targetPath)
        {
            if (_serverAddr == null)
            {
                return targetPath.Replace("/", "\\");
            }
            var local = _serverAddr + "\\" + targetPath.Replace("/", "\\");
            return local;
        }
    }
}
