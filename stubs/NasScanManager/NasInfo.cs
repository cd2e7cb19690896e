// Stand-in for the outside NasScanManager library: NasInfo, one server found by a scan.
namespace NasScanManager
{
    /// <summary>
    /// A server found on the network.
    /// </summary>
    public class NasInfo
    {
        /// <summary>
        /// Host name of the server (its address when it has no name).
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// IP address of the server.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Hardware id (MAC) of the server; empty when unknown.
        /// </summary>
        public string HostID { get; set; }
    }
}
