/*
 * Defines the common contract for transfer back ends: login and logout, upload, download, listing,
 * deletion, renaming, folder creation, and size and existence checks, all left to subclasses.
 * Shared state covers the FTP settings, a cancel flag, an overwrite flag and the current transfer
 * size. Callbacks report errors, transfer count changes and cancellation. Static helpers convert
 * path separators between Unix and Windows forms and decide whether a file or folder should be
 * skipped because of its attributes or name. Error_Invoke passes an exception to the error
 * callback together with the name of the method that called it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace BackupPlan.IO
{
    public abstract class BaseIO
    {
        /// <summary>
        /// The constructor fills this with default settings, port 21, so it is not null right after
        /// construction.
        /// </summary>
        public FTP_Config FtpConfig;
        public DelegateErrMethod ErrHandler;
        public DelegateTransCountMethod TransCountChange;
        public DelegateCanceledMethod TransCanceled;
        public bool CancelFlag;
        public bool OverWrite;

        public abstract bool Login(string addr, string user, string pw);
        public abstract bool Logout();
        /// <summary>
        /// The nullable bool gives a third result besides success and failure, and each subclass
        /// decides what it means.
        /// </summary>
        public abstract bool? Do_Upload_Dir(string targetPath, string localPath);
        public abstract bool? Do_Upload_File(string targetPath, string localPath);
        public abstract List<string> Do_Get_File_List(string targetPath, bool bRecursive = false);
        public abstract List<string> Do_Get_Dir_List(string targetPath, bool bRecursive = false);
        public abstract bool? Do_Download_Dir(string targetPath, string localPath);
        public abstract bool? Do_Download_File(string targetPath, string localPath);
        public abstract bool Do_Delete(string targetPath);
        public abstract bool Do_Delete_Dir(string targetPath);
        public abstract bool Do_Delete_File(string targetPath);
        public abstract bool Do_Rename(string targetPath, string newName);
        public abstract bool Do_Create_Folder(string targetPath);
        public abstract long Do_Get_FileSize(string targetPath);
        public abstract bool Do_Exists(string targetPath);
        public abstract bool CheckConnection(string sitePath);

        public long CurTransSize { get; set; }

        public BaseIO()
        {
            FtpConfig = new FTP_Config();
        }

        #region deal with path format

        /// <summary>
        /// 轉換成Unix格式，且可刪開頭"/" or "\"
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bDelHeadSlash"></param>
        /// <returns></returns>
        public static string ConverTo_Unix_Path_Format(string path, bool bDelHeadSlash = false)
        {
            string result = "";
            // A null path throws from Replace.
            result = path.Replace("\\", "/");
            if (bDelHeadSlash)
            {
                // The loop removes every leading separator, so "//a/b" becomes "a/b". A path made
                // only of slashes ends up empty, and the loop then stops because IndexOf returns
                // -1.
                while (result.IndexOf("/") == 0)
                {
                    result = result.Remove(0, 1);
                }
            }
            return result;
        }
        /// <summary>
        /// 轉換成Unix格式，且可刪開頭"/" or "\"
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="bDelHeadSlash"></param>
        /// <returns></returns>
        public static List<string> ConverTo_Unix_Path_Format(List<string> paths, bool bDelHeadSlash = false)
        {
            List<string> result = new List<string>();
            foreach (var path in paths)
            {
                // Each element is converted by the single-path overload, and the input order is
                // kept.
                result.Add(ConverTo_Unix_Path_Format(path, bDelHeadSlash));
            }
            return result;
        }

        /// <summary>
        /// 轉換成Windows格式，且可刪開頭"/" or "\"
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bDelHeadSlash"></param>
        /// <returns></returns>
        public static string ConverTo_MS_Path_Format(string path, bool bDelHeadSlash = false)
        {
            // Slashes become backslashes. With bDelHeadSlash, every leading backslash is stripped,
            // so "/a/b" gives "a\b".
            string result = "";
            result = path.Replace("/", "\\");
            if (bDelHeadSlash)
            {
                while (result.IndexOf("\\") == 0)
                {
                    result = result.Remove(0, 1);
                }
            }
            return result;
        }
        /// <summary>
        /// 轉換成Windows格式，且可刪開頭"/" or "\"
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="bDelHeadSlash"></param>
        /// <returns></returns>
        public static List<string> ConverTo_MS_Path_Format(List<string> paths, bool bDelHeadSlash = false)
        {
            List<string> result = new List<string>();
            foreach (var path in paths)
            {
                result.Add(ConverTo_MS_Path_Format(path, bDelHeadSlash));
            }
            return result;
        }

        /// <summary>
        /// 確認資料夾屬性是否正常
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool IsNormalAttributes(DirectoryInfo dir)
        {
            // A folder counts as normal only if none of the System, Hidden, Temporary or
            // ReparsePoint flags is set and its full path does not contain "#Recycle" in any
            // letter case. Because the test matches a substring of the full path, every folder
            // beneath such a folder fails too.
            bool isAttrNormal =
                ((dir.Attributes & FileAttributes.System) == 0) &&
                ((dir.Attributes & FileAttributes.Hidden) == 0) &&
                ((dir.Attributes & FileAttributes.Temporary) == 0) &&
                ((dir.Attributes & FileAttributes.ReparsePoint) == 0) &&
                 (dir.FullName.IndexOf("#Recycle", StringComparison.CurrentCultureIgnoreCase) == -1);

            return isAttrNormal;
        }

        /// <summary>
        /// 確認檔案屬性是否正常
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsNormalAttributes(FileInfo file)
        {
            // Files are also rejected when the full path contains "Thumbs.db" or "~$" anywhere, so
            // a folder whose name holds "~$" rejects all its files. The .tmp comparison is exact
            // and case-sensitive, so ".TMP" passes.
            bool isAttrNormal =
                ((file.Attributes & FileAttributes.System) == 0) &&
                ((file.Attributes & FileAttributes.Hidden) == 0) &&
                ((file.Attributes & FileAttributes.Temporary) == 0) &&
                ((file.Attributes & FileAttributes.ReparsePoint) == 0) &&
                 (file.FullName.IndexOf("Thumbs.db", StringComparison.CurrentCultureIgnoreCase) == -1) &&
                 (file.FullName.IndexOf("~$", StringComparison.CurrentCultureIgnoreCase) == -1) &&
                (file.Extension != ".tmp");

            return isAttrNormal;
        }

        /// <summary>
        /// 確認路徑屬性是否正常(自己以及以上至Root)
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsNormalAttributes(string fullPath)
        {
            #region check pre-folder
            var preFolder = fullPath;
            // Walks up one parent at a time until GetDirectoryName returns null at the root. For
            // example, "C:\a\b\f.txt" checks "C:\a\b", "C:\a" and "C:\".
            while (Path.GetDirectoryName(preFolder) != null)
            {
                preFolder = Path.GetDirectoryName(preFolder);
                DirectoryInfo forCheck = new DirectoryInfo(preFolder);
                // The root folder is exempt from the attribute test, so only folders below it can
                // fail.
                if (!IsNormalAttributes(forCheck) &&
                    (forCheck.Root.FullName != forCheck.FullName))//pass to check the root folder
                {
                    return false;
                }
            }
            #endregion

            // Once the ancestors pass, the path itself is tested. A path that is neither an
            // existing folder nor an existing file returns false.
            if (Directory.Exists(fullPath))
            {
                DirectoryInfo info = new DirectoryInfo(fullPath);
                //not check root folder
                if (info.Parent == null)
                {
                    return true;
                }

                if (IsNormalAttributes(info))
                {
                    return true;
                }
            }
            else if (File.Exists(fullPath))
            {
                FileInfo info = new FileInfo(fullPath);
                if (IsNormalAttributes(info))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
        #region error handler

        /// <summary>
        /// 錯誤訊息處理
        /// </summary>
        public void Error_Invoke(Exception ex)
        {
            // Frame 0 is Error_Invoke itself, so frame 1 is its caller, and that method's name
            // goes to ErrHandler. If no handler is set, the exception is dropped.
            StackTrace trace = new StackTrace(false);
            StackFrame sf = trace.GetFrames()[1];

            if (ErrHandler != null) ErrHandler(sf.GetMethod().Name, ex);
        }

        #region delegate

        public delegate void DelegateErrMethod(string methodName, Exception ex);
        public delegate void DelegateTransCountMethod(long count);
        public delegate void DelegateCanceledMethod();
        #endregion
        #endregion
    }
}
