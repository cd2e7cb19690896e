// Stand-in for the outside ASTComAPI library: CommFunction, SMB sessions, connections and shares
// through the Windows networking API (mpr.dll, netapi32.dll) and a user32 window helper.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ASTComAPI
{
    /// <summary>
    /// Windows networking helpers. Codes returned are Win32 error codes (0 = success).
    /// Where the Windows API is missing, logins give ERROR_NOT_SUPPORTED and lists are empty.
    /// </summary>
    public static class CommFunction
    {
        #region native
        private const int NO_ERROR = 0;
        private const uint ERROR_NOT_SUPPORTED = 50;
        private const uint ERROR_BAD_NETPATH = 53;
        private const int ERROR_MORE_DATA = 234;
        private const int RESOURCE_CONNECTED = 1;
        private const int RESOURCETYPE_ANY = 0;
        private const int MAX_PREFERRED_LENGTH = -1;
        private const uint STYPE_MASK = 0x000000FF;
        private const uint STYPE_DISKTREE = 0;
        private const uint STYPE_SPECIAL = 0x80000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_1
        {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUserName, int dwFlags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string lpName, int dwFlags, [MarshalAs(UnmanagedType.Bool)] bool fForce);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetOpenEnum(int dwScope, int dwType, int dwUsage, IntPtr lpNetResource, out IntPtr lphEnum);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetEnumResource(IntPtr hEnum, ref int lpcCount, IntPtr lpBuffer, ref int lpBufferSize);

        [DllImport("mpr.dll")]
        private static extern int WNetCloseEnum(IntPtr hEnum);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetUser(string lpName, StringBuilder lpUserName, ref int lpnLength);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen,
            out int entriesread, out int totalentries, ref int resume_handle);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        #endregion

        #region public methods
        /// <summary>
        /// Opens an SMB session to \\server (through its IPC$ share) with the given account.
        /// Returns the Win32 code: 0 success, 1219 already connected there as another user.
        /// </summary>
        public static uint LoginSMB(string server, string user, string password)
        {
            string host = Host_Of(server);
            if (host.Length == 0)
            {
                return ERROR_BAD_NETPATH;
            }

            var resource = new NETRESOURCE
            {
                dwType = RESOURCETYPE_ANY,
                lpRemoteName = @"\\" + host + @"\IPC$",
            };
            try
            {
                return (uint)WNetAddConnection2(ref resource, password, string.IsNullOrEmpty(user) ? null : user, 0);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return ERROR_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Closes connections: a local device ("Z:"), one UNC share (\\server\share), or every
        /// connection to a server (server or \\server). Never throws.
        /// </summary>
        public static void LogoutSMB(string target)
        {
            if (string.IsNullOrWhiteSpace(target))
            {
                return;
            }

            try
            {
                string trimmed = target.Trim();
                if (!trimmed.StartsWith(@"\\", StringComparison.Ordinal) && trimmed.EndsWith(":", StringComparison.Ordinal))
                {
                    WNetCancelConnection2(trimmed, 0, true);
                    return;
                }

                string unc = trimmed.StartsWith(@"\\", StringComparison.Ordinal) ? trimmed.TrimEnd('\\') : @"\\" + trimmed.TrimEnd('\\');
                if (unc.IndexOf('\\', 2) > 0)
                {
                    WNetCancelConnection2(unc, 0, true);
                    return;
                }

                string host = Host_Of(unc);
                foreach (NETRESOURCE resource in Enum_Connections())
                {
                    if (Is_On_Host(resource.lpRemoteName, host))
                    {
                        WNetCancelConnection2(string.IsNullOrEmpty(resource.lpLocalName) ? resource.lpRemoteName : resource.lpLocalName, 0, true);
                    }
                }
                WNetCancelConnection2(unc + @"\IPC$", 0, true);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Nothing can be connected where the networking API does not exist.
            }
        }

        /// <summary>
        /// Open connections to the server made with an account other than <paramref name="user"/>
        /// (all of them when user is empty). Never null.
        /// </summary>
        public static List<T_CONNECTION_CS> Get_Connections_CS(string server, string user)
        {
            var result = new List<T_CONNECTION_CS>();
            string host = Host_Of(server);
            if (host.Length == 0)
            {
                return result;
            }

            try
            {
                foreach (NETRESOURCE resource in Enum_Connections())
                {
                    if (!Is_On_Host(resource.lpRemoteName, host))
                    {
                        continue;
                    }
                    string owner = Get_Connection_User(string.IsNullOrEmpty(resource.lpLocalName) ? resource.lpRemoteName : resource.lpLocalName);
                    if (!string.IsNullOrEmpty(user) && Same_User(owner, user))
                    {
                        continue;
                    }
                    result.Add(new T_CONNECTION_CS(owner, resource.lpLocalName, resource.lpRemoteName));
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
            return result;
        }

        /// <summary>
        /// "" when <paramref name="user"/> can connect to the server without clashing with an open
        /// connection; otherwise a description of the clashing connections.
        /// </summary>
        public static string Is_Credential_Conflict_CS(string uncServer, string user)
        {
            List<T_CONNECTION_CS> clashes = Get_Connections_CS(uncServer, user);
            if (clashes.Count == 0)
            {
                return "";
            }

            var text = new StringBuilder();
            foreach (T_CONNECTION_CS connection in clashes)
            {
                if (text.Length > 0)
                {
                    text.AppendLine();
                }
                text.AppendFormat("{0} is connected as {1}", connection.strRemoteName, connection.strUserName);
                if (connection.strLocalName.Length > 0)
                {
                    text.AppendFormat(" ({0})", connection.strLocalName);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Names of the ordinary disk shares of the server (no administrative shares). Never null.
        /// </summary>
        public static List<string> Get_NetShare_Folder(string server)
        {
            var result = new List<string>();
            string host = Host_Of(server);
            if (host.Length == 0)
            {
                return result;
            }

            try
            {
                int resume = 0;
                int status;
                do
                {
                    IntPtr buffer;
                    int read;
                    int total;
                    status = NetShareEnum(@"\\" + host, 1, out buffer, MAX_PREFERRED_LENGTH, out read, out total, ref resume);
                    if (status != NO_ERROR && status != ERROR_MORE_DATA)
                    {
                        break;
                    }
                    try
                    {
                        int size = Marshal.SizeOf(typeof(SHARE_INFO_1));
                        for (int i = 0; i < read; i++)
                        {
                            var share = (SHARE_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + (long)i * size), typeof(SHARE_INFO_1));
                            if ((share.shi1_type & STYPE_MASK) == STYPE_DISKTREE && (share.shi1_type & STYPE_SPECIAL) == 0)
                            {
                                result.Add(share.shi1_netname);
                            }
                        }
                    }
                    finally
                    {
                        if (buffer != IntPtr.Zero)
                        {
                            NetApiBufferFree(buffer);
                        }
                    }
                }
                while (status == ERROR_MORE_DATA);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
            return result;
        }

        /// <summary>
        /// Window class name of the window handle; "" when it has none.
        /// </summary>
        public static string Get_Window_ClassName(IntPtr hwnd)
        {
            var name = new StringBuilder(256);
            try
            {
                return GetClassName(hwnd, name, name.Capacity) > 0 ? name.ToString() : "";
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return "";
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// "server", "\\server" or "\\server\share\..." give "server".
        /// </summary>
        private static string Host_Of(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return "";
            }
            string host = name.Trim().TrimStart('\\');
            int end = host.IndexOf('\\');
            return end >= 0 ? host.Substring(0, end) : host;
        }

        private static bool Is_On_Host(string remoteName, string host)
        {
            return !string.IsNullOrEmpty(remoteName)
                && remoteName.StartsWith(@"\\", StringComparison.Ordinal)
                && string.Equals(Host_Of(remoteName), host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "DOMAIN\user" and "user" name the same user.
        /// </summary>
        private static bool Same_User(string a, string b)
        {
            string shortA = a.Substring(a.LastIndexOf('\\') + 1);
            string shortB = b.Substring(b.LastIndexOf('\\') + 1);
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase)
                || string.Equals(shortA, shortB, StringComparison.OrdinalIgnoreCase);
        }

        private static string Get_Connection_User(string name)
        {
            var user = new StringBuilder(256);
            int length = user.Capacity;
            int status = WNetGetUser(name, user, ref length);
            if (status == ERROR_MORE_DATA)
            {
                user = new StringBuilder(length);
                status = WNetGetUser(name, user, ref length);
            }
            return status == NO_ERROR ? user.ToString() : "";
        }

        /// <summary>
        /// Every connection currently open for this logon session.
        /// </summary>
        private static List<NETRESOURCE> Enum_Connections()
        {
            var result = new List<NETRESOURCE>();
            IntPtr handle;
            if (WNetOpenEnum(RESOURCE_CONNECTED, RESOURCETYPE_ANY, 0, IntPtr.Zero, out handle) != NO_ERROR)
            {
                return result;
            }

            int bufferSize = 16 * 1024;
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            try
            {
                while (true)
                {
                    int count = -1;
                    int size = bufferSize;
                    int status = WNetEnumResource(handle, ref count, buffer, ref size);
                    if (status == ERROR_MORE_DATA && size > bufferSize)
                    {
                        Marshal.FreeHGlobal(buffer);
                        bufferSize = size;
                        buffer = Marshal.AllocHGlobal(bufferSize);
                        continue;
                    }
                    if (status != NO_ERROR)
                    {
                        break;
                    }

                    int itemSize = Marshal.SizeOf(typeof(NETRESOURCE));
                    for (int i = 0; i < count; i++)
                    {
                        result.Add((NETRESOURCE)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + (long)i * itemSize), typeof(NETRESOURCE)));
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                WNetCloseEnum(handle);
            }
            return result;
        }
        #endregion
    }
}
