// Plain stand-in for the outside NasScanManager library: NasScanCtrl. The device's own discovery
// protocol is not available, so a scan only checks the hosts listed in the registry value
// HKCU\Software\DALTANIA\Backup Plan\NasScanHosts (REG_SZ, separated by ';' or ','), each with a
// short TCP connect to the SMB port. With no list a scan finds nothing and sends nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace NasScanManager
{
    /// <summary>
    /// Looks for SMB servers among the listed hosts and reports each one that answers.
    /// </summary>
    public class NasScanCtrl
    {
        #region private parameters
        private const string RegKeyPath = @"Software\DALTANIA\Backup Plan";
        private const string RegValueHosts = "NasScanHosts";
        private const int SmbPort = 445;
        private const int ConnectTimeoutMs = 1000;

        private int _activeScans;
        #endregion

        #region events
        /// <summary>
        /// Raised on the scanning thread for each server that answers.
        /// </summary>
        public event EventHandler<ScanEventArgs> Event_Server_Found;

        /// <summary>
        /// Raised on the scanning thread when a scan has finished (args not null, nasInfo null).
        /// </summary>
        public event EventHandler<ScanEventArgs> Event_Scan_Completed;
        #endregion

        #region properties
        /// <summary>
        /// True while a scan is running.
        /// </summary>
        public bool IsScanning
        {
            get { return Volatile.Read(ref _activeScans) > 0; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Checks every listed host and returns when done; blocks the calling thread meanwhile.
        /// </summary>
        public void Scan_Server()
        {
            Interlocked.Increment(ref _activeScans);
            try
            {
                var reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string host in Read_Hosts())
                {
                    NasInfo info = Probe(host);
                    if (info != null && reported.Add(info.Address))
                    {
                        Event_Server_Found?.Invoke(this, new ScanEventArgs(info));
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref _activeScans);
            }
            Event_Scan_Completed?.Invoke(this, new ScanEventArgs(null));
        }
        #endregion

        #region private methods
        private static List<string> Read_Hosts()
        {
            string list = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyPath))
                {
                    list = key?.GetValue(RegValueHosts) as string;
                }
            }
            catch (Exception ex) when (ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.TraceWarning("NasScanCtrl: cannot read {0}: {1}", RegValueHosts, ex.Message);
            }

            if (string.IsNullOrWhiteSpace(list))
            {
                return new List<string>();
            }
            return list.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(host => host.Trim())
                .Where(host => host.Length > 0)
                .ToList();
        }

        /// <summary>
        /// The server at that host when one of its addresses accepts a connection on the SMB
        /// port; null otherwise.
        /// </summary>
        private static NasInfo Probe(string host)
        {
            IPAddress[] addresses;
            IPAddress literal;
            if (IPAddress.TryParse(host, out literal))
            {
                addresses = new[] { literal };
            }
            else
            {
                try
                {
                    addresses = Dns.GetHostAddresses(host)
                        .OrderBy(address => address.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
                        .ToArray();
                }
                catch (SocketException)
                {
                    return null;
                }
            }

            foreach (IPAddress address in addresses)
            {
                if (Answers(address))
                {
                    return new NasInfo
                    {
                        ServerName = Name_Of(address, literal == null ? host : null),
                        Address = address.ToString(),
                        HostID = "",
                    };
                }
            }
            return null;
        }

        private static bool Answers(IPAddress address)
        {
            using (var client = new TcpClient(address.AddressFamily))
            {
                try
                {
                    IAsyncResult pending = client.BeginConnect(address, SmbPort, null, null);
                    if (!pending.AsyncWaitHandle.WaitOne(ConnectTimeoutMs))
                    {
                        return false;
                    }
                    client.EndConnect(pending);
                    return client.Connected;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Name from reverse DNS; else the listed name; else the address.
        /// </summary>
        private static string Name_Of(IPAddress address, string listedName)
        {
            try
            {
                string name = Dns.GetHostEntry(address).HostName;
                if (!string.IsNullOrEmpty(name) && name != address.ToString())
                {
                    return name;
                }
            }
            catch (SocketException)
            {
            }
            return listedName ?? address.ToString();
        }
        #endregion
    }
}
