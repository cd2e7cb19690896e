using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace BackupPlan.Common
{
    /// <summary>
    /// IPMapper instead of using IP is because in server down, IP will be unreachable
    /// To make plan robust, we need to map Server name to a ip, and before sync plan this modify the host. file.
    /// When we modify the host file, we must to check the server drive is connected
    /// otherwise when disconnect on server down, NAS will freeze (freeze several minutes)
    /// </summary>
    public class IPMapper
    {
        /// <summary>
        /// Built from the system directory, so it follows the Windows install location rather than
        /// a fixed drive letter.
        /// </summary>
        private static readonly string _hostsFilePath = Environment.SystemDirectory + "\\drivers\\etc\\hosts";

        /// <summary>
        /// Replaces any existing mapping for the name with one "ip name" line; returns false
        /// instead of throwing when the hosts file can't be created, read or written.
        /// </summary>
        public static bool Add(string ip, string name)
        {
            if (CheckHostsFile() == false)
            {
                return false;
            }

            try
            {
                // Removing old lines first keeps the file at one mapping per name, so calling Add
                // twice does not leave duplicates.
                List<string> strLines = FilterMappingByName(name);

                string data = string.Format("{0} {1}", ip, name);
                strLines.Add(data);

                // Rewrites the whole file, so a failure here can leave it partly written; every
                // caught exception is reported as false.
                File.WriteAllLines(_hostsFilePath, strLines);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes every non-comment line that mentions the name; returns true even when no line
        /// matched.
        /// </summary>
        public static bool Del(string name)
        {
            if (CheckHostsFile() == false)
            {
                return false;
            }

            try
            {
                List<string> strLines = FilterMappingByName(name);
                File.WriteAllLines(_hostsFilePath, strLines);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Return whole hosts file text without target server name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static List<string> FilterMappingByName(string name)
        {
            // Reads as ASCII, so non-ASCII characters in existing lines do not survive the
            // rewrite.
            List<string> strLines = File.ReadLines(_hostsFilePath, System.Text.Encoding.ASCII).ToList<string>();
            List<string> strNewLines = new List<string>();

            foreach (string line in strLines)
            {
                // Substring match, ignoring case: removing "nas" also drops a line for "nas2" or
                // any line with "nas" in it. Lines starting with '#' are always kept.
                if (line.IndexOf(name, StringComparison.OrdinalIgnoreCase) == -1 || line.IndexOf("#") == 0)
                {
                    strNewLines.Add(line);
                }
            }

            return strNewLines;
        }

        /// <summary>
        /// Make sure the hosts file exists
        /// </summary>
        /// <returns></returns>
        private static bool CheckHostsFile()
        {
            try
            {
                // Creates a file holding one empty line when none exists, so the read in
                // FilterMappingByName has something to open.
                if (File.Exists(_hostsFilePath) == false)
                {
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(_hostsFilePath, false, System.Text.Encoding.ASCII);
                    sw.WriteLine();
                    sw.Close();
                    sw.Dispose();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
