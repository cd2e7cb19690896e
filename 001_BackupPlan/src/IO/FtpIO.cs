using System;
using System.Collections.Generic;
using System.IO;
using System.Net.FtpClient;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using System.Windows;

namespace BackupPlan.IO
{
    public class FtpIO : BaseIO
    {
        private FtpClient m_Connection;

        private string _serverAddr;
        private string _userName;
        private string _password;

        public override bool Login(string addr, string user, string pw)
        {
            m_Connection = new FtpClient();
            m_Connection.Host = addr;
            m_Connection.Credentials = new NetworkCredential(user, pw);
            m_Connection.EnableThreadSafeDataConnections = false;
            switch (FtpConfig.Type)
            {
                case FTP_Config.ProtocolType.FTP:
                    m_Connection.EncryptionMode = FtpEncryptionMode.None;
                    break;
                case FTP_Config.ProtocolType.FTPS:
                    m_Connection.EncryptionMode = FtpEncryptionMode.Implicit;
                    break;
                case FTP_Config.ProtocolType.FTPES:
                    m_Connection.EncryptionMode = FtpEncryptionMode.Explicit;
                    break;
                default:
                    m_Connection.EncryptionMode = FtpEncryptionMode.None;
                    break;
            }
            m_Connection.ValidateCertificate += new FtpSslValidation(Client_ValidateCertificate);
            m_Connection.Port = FtpConfig.Port;

            try
            {
                m_Connection.Connect();
            }
            catch (Exception ex)
            {
                Error_Invoke(ex);
                return false;
            }
            return true;
        }

        private void Client_ValidateCertificate(FtpClient control, FtpSslValidationEventArgs e)
        {
            e.Accept = e.PolicyErrors == SslPolicyErrors.None;
        }

        public override bool Logout()
        {
            if (m_Connection != null)
            {
                try
                {
                    m_Connection.Disconnect();
                    m_Connection.Dispose();
                }
                catch (Exception ex)
                {
                    Error_Invoke(ex);
                    return false;
                }
                return true;
            }

            return false;
        }

        public override bool? Do_Upload_Dir(string targetPath, string localPath)
        {
            if (!Directory.Exists(localPath))
            {
                var e = new DirectoryNotFoundException();
                var exception = new DirectoryNotFoundException(e.Message + " " + localPath);
                Error_Invoke(exception);
                return false;
            }

            try
            {
                m_Connection.CreateDirectory(targetPath);
            }
            catch (FtpCommandException e)
            {
                Error_Invoke(e);
                return false;
            }

            var dirInfo = new DirectoryInfo(localPath);
            FileInfo[] files = dirInfo.GetFiles();
            DirectoryInfo[] dirs = dirInfo.GetDirectories();

            bool? bRet = true;
            for (int i = 0; i < dirs.Length; i++)
            {
                if (Do_Upload_Dir(string.Format("{0}/{1}", targetPath, dirs[i].Name),
                                  string.Format("{0}/{1}", localPath, dirs[i].Name)) == false)
                    bRet = false;
            }

            for (int i = 0; i < files.Length; i++)
            {
                if (Do_Upload_File(string.Format("{0}/{1}", targetPath, files[i].Name), files[i].FullName) == false)
                    bRet = false;
            }

            return bRet;
        }

        public override bool? Do_Upload_File(string targetPath, string localPath)
        {
            CurTransSize = 0;

            if (!OverWrite)
            {
                try
                {
                    m_Connection.Execute("TYPE I");
                    var fileSize = m_Connection.GetFileSize(targetPath);
                    if (fileSize != -1)
                    {
                        var lastModified = m_Connection.GetModifiedTime(targetPath);
                        var LocalFile = new FileInfo(localPath);
                        var timeSpan = LocalFile.LastWriteTime - lastModified;

                        if ((int)timeSpan.TotalSeconds == 0 && fileSize == LocalFile.Length)
                        {
                            TransCountChange(fileSize);
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    Error_Invoke(e);
                    if (m_Connection.IsConnected)
                    {
                        m_Connection.SetWorkingDirectory("./");
                    }
                }
            }

            using (var fileStream = File.OpenRead(localPath))
            {
                try
                {
                    // GetDirectoryName gives backslashes on Windows; the server's path keeps slashes.
                    string remoteDir = ConverTo_Unix_Path_Format(Path.GetDirectoryName(targetPath));
                    if (!m_Connection.DirectoryExists(remoteDir))
                    {
                        m_Connection.CreateDirectory(remoteDir);
                    }
                    using (var ftpStream = m_Connection.OpenWrite(targetPath))
                    {
                        var buf = new byte[2048 * 1024];
                        int readLen;
                        while ((readLen = fileStream.Read(buf, 0, buf.Length)) > 0)
                        {
                            TransCountChange(readLen);
                            CurTransSize += readLen;
                            ftpStream.Write(buf, 0, readLen);
                            if (CancelFlag)
                            {
                                ftpStream.Flush();
                                ftpStream.Close();
                                TransCanceled();
                                return false;
                            }
                        }

                        m_Connection.BaseStream.Flush();
                    }
                }
                catch (Exception e)
                {
                    Error_Invoke(e);
                    if (m_Connection.IsConnected)
                    {
                        m_Connection.SetWorkingDirectory("./");
                    }
                    return false;
                }
            }

            
            // A connection lost here fails the upload, so mission mode can retry it.
            try
            {
                for (int c = 0; c < 10 || m_Connection.GetSocketDataAvailable > 0; c++)
                {
                    if (SpinWait.SpinUntil(() => m_Connection.GetSocketDataAvailable > 0, 10))
                    {
                        var reply = m_Connection.GetReply();
                        FtpTrace.WriteLine(reply.Message);
                        if (reply.Code == "226")
                        {
                            break;
                        }
                    }
                }

                var modifyTime = File.GetLastWriteTimeUtc(localPath);
                var modifyStr = modifyTime.ToString("yyyyMMddHHmmss");

                m_Connection.Connect();
            
                var modifyRes = m_Connection.Execute($"MFMT {modifyStr} {targetPath}");
            
                for (int c = 0; (c < 10 || m_Connection.GetSocketDataAvailable > 0) && modifyRes.Code != "213"; c++)
                {
                    if (SpinWait.SpinUntil(() => m_Connection.GetSocketDataAvailable > 0, 10))
                    {
                        modifyRes = m_Connection.GetReply();
                        FtpTrace.WriteLine(modifyRes.Message);
                    }
                    if(c == 5)
                    {
                        m_Connection.Connect();
                        modifyRes = m_Connection.Execute($"MFMT {modifyStr} {targetPath}");
                    }
                }
            }
            catch (Exception e)
            {
                Error_Invoke(e);
                return false;
            }
            
            return true;
        }

        public override List<string> Do_Get_File_List(string targetPath, bool bRecursive = false)
        {
            var dblist = new List<string>();
            try
            {
                if (CancelFlag)
                {
                    return dblist;
                }
                if (bRecursive)
                {
                    var dirlist = new List<string>();
                    foreach (FtpListItem item in m_Connection.GetListing(targetPath, FtpListOption.ForceList))
                    {
                        if (item.Type == FtpFileSystemObjectType.File)
                        {
                            dblist.Add(item.FullName);
                        }
                        else if (FtpFileSystemObjectType.Directory == item.Type)
                        {
                            dirlist.Add(item.FullName);
                        }
                    }

                    foreach (string str in dirlist)
                    {
                        if (CancelFlag)
                        {
                            return dblist;
                        }
                        dblist.AddRange(Do_Get_File_List(str, true));
                    }
                }
                else
                {
                    foreach (FtpListItem item in m_Connection.GetListing(targetPath, FtpListOption.ForceList))
                    {
                        if (item.Type == FtpFileSystemObjectType.File)
                        {
                            dblist.Add( item.Name );
                        }
                    }
                }
            }
            catch (FtpCommandException e)
            {
                Error_Invoke(e);
            }
            return dblist;
        }

        public override List<string> Do_Get_Dir_List(string targetPath, bool bRecursive = false)
        {
            var retlist = new List<string>();
            try
            {
                if (CancelFlag)
                    return retlist;

                if (bRecursive)
                {
                    var dirlist = new List<string>();
                    foreach (FtpListItem item in m_Connection.GetListing(targetPath, FtpListOption.ForceList))
                    {
                        if (FtpFileSystemObjectType.Directory == item.Type)
                        {
                            retlist.Add(item.FullName);
                            dirlist.Add(item.FullName);
                        }
                    }

                    foreach (string str in dirlist)
                    {
                        if (CancelFlag)
                            return retlist;
                        retlist.AddRange(Do_Get_Dir_List(str, true));
                    }
                }

                else
                {
                    foreach (FtpListItem item in m_Connection.GetListing(targetPath, FtpListOption.ForceList))
                    {
                        if (FtpFileSystemObjectType.Directory == item.Type)
                        {
                            retlist.Add(item.Name);
                        }
                    }
                }
            }
            catch (FtpCommandException e)
            {
                Error_Invoke(e);
            }
            return retlist;
        }

        public override bool? Do_Download_Dir(string targetPath, string localPath)
        {
            if (!Directory.Exists(localPath))
            {
                try
                {
                    Directory.CreateDirectory(localPath);
                }
                catch (Exception e)
                {
                    Error_Invoke(e);
                }
            }

            FtpListItem[] files;
            try
            {
                files = m_Connection.GetListing(targetPath, FtpListOption.ForceList);
            }
            catch (FtpCommandException e)
            {
                Error_Invoke(e);
                return false;
            }

            foreach (FtpListItem file in files)
            {
                switch (file.Type)
                {
                    case FtpFileSystemObjectType.Directory:
                        Do_Download_Dir(file.FullName, localPath + "\\" + file.Name);
                        break;
                    case FtpFileSystemObjectType.File:
                        Do_Download_File(file.FullName, localPath + "\\" + file.Name);
                        break;
                    default:
                        break;
                }
            }

            return true;
        }

        public override bool? Do_Download_File(string targetPath, string localPath)
        {
            CurTransSize = 0;
            if (!OverWrite)
            {
                try
                {
                    if (File.Exists(localPath))
                    {
                        var fileSize = new FileInfo(localPath).Length;
                        if (fileSize != -1)
                        {
                            var lastModified = m_Connection.GetModifiedTime(targetPath);
                            var LocalFile = new FileInfo(localPath);
                            var timeSpan = LocalFile.LastWriteTime - lastModified;

                            if ((int)timeSpan.TotalSeconds == 0 && fileSize == LocalFile.Length)
                            {
                                TransCountChange(fileSize);
                                return null;
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    Error_Invoke(e);
                    if (m_Connection.IsConnected)
                    {
                        m_Connection.SetWorkingDirectory("./");
                    }
                }
            }
            try
            {
                FileInfo fileInfo = null;
                m_Connection.Execute("TYPE I");
                DateTime fileTime = m_Connection.GetModifiedTime(targetPath);
                if (!Directory.Exists(Path.GetDirectoryName(localPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                }
                using (Stream ftpStream = m_Connection.OpenRead(targetPath))
                {
                    using (FileStream fileStream = File.Create(localPath))
                    {
                        byte[] buf = new byte[2048 * 1024];
                        int readLen = 0;
                        while ((readLen = ftpStream.Read(buf, 0, buf.Length)) > 0)
                        {
                            fileStream.Write(buf, 0, readLen);
                            TransCountChange(readLen);
                            CurTransSize += readLen;
                            if (CancelFlag)
                            {
                                fileStream.Flush();
                                fileStream.Close();
                                TransCanceled();
                                return false;
                            }
                        }

                        fileStream.Flush();
                    }
                    fileInfo = new FileInfo(localPath);
                    fileInfo.LastWriteTimeUtc = fileTime;
                }
            }
            catch (Exception e)
            {
                Error_Invoke(e);
                return false;
            }

            return true;
        }

        public override bool Do_Delete(string targetPath)
        {
            if (!m_Connection.IsConnected)
                return false;

            if (m_Connection.DirectoryExists(targetPath))
            {
                return Do_Delete_Dir(targetPath);
            }
            else if (m_Connection.FileExists(targetPath))
            {
                return Do_Delete_File(targetPath);
            }
            else
            {
                return false;
            }
        }

        public override bool Do_Delete_Dir(string targetPath)
        {
            try
            {
                m_Connection.DeleteDirectory(targetPath);
            }
            catch (Exception e)
            {
                Error_Invoke(e);
                return false;
            }
            return true;
        }

        public override bool Do_Delete_File(string targetPath)
        {
            try
            {
                m_Connection.DeleteFile(targetPath);
            }
            catch (Exception e)
            {
                Error_Invoke(e);
                return false;
            }
            return true;
        }

        public override bool Do_Rename(string targetPath, string newName)
        {
            try
            {
                m_Connection.Rename(targetPath, newName);
            }
            catch (Exception e)
            {
                Error_Invoke(e);
                return false;
            }
            return true;
        }

        public override bool Do_Create_Folder(string targetPath)
        {
            try
            {
                m_Connection.CreateDirectory(targetPath);
            }
            catch (Exception e)
            {
                Error_Invoke(e);
                return false;
            }
            return true;
        }

        public override long Do_Get_FileSize(string targetPath)
        {
            long fileSize = -1;
            try
            {
                m_Connection.Execute("TYPE I");
                fileSize = m_Connection.GetFileSize(targetPath);
            }
            catch (Exception e)
            {
                Error_Invoke(e);
                return -1;
            }
            return fileSize;
        }

        public override bool Do_Exists(string targetPath)
        {
            try
            {
                if (m_Connection.DirectoryExists(targetPath))
                {
                    return true;
                }
                if (m_Connection.FileExists(targetPath))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Error_Invoke(e);
            }
            return false;
        }

        public override bool CheckConnection(string sitePath)
        {
            return m_Connection.IsConnected;
        }
    }
}
