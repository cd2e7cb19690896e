// Stand-in for the outside NasScanManager library: ScanEventArgs, the data of the scan events.
using System;

namespace NasScanManager
{
    /// <summary>
    /// Data of NasScanCtrl's events: the server found (null for the completion event).
    /// </summary>
    public class ScanEventArgs : EventArgs
    {
        internal ScanEventArgs(NasInfo info)
        {
            nasInfo = info;
        }

        /// <summary>
        /// The server found; null in Event_Scan_Completed.
        /// </summary>
        public NasInfo nasInfo { get; }
    }
}
