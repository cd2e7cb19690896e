// Stand-in for the outside ASTComAPI library: T_CONNECTION_CS, one open network connection.
namespace ASTComAPI
{
    /// <summary>
    /// An open connection to a network resource, as listed by CommFunction.Get_Connections_CS.
    /// </summary>
    public class T_CONNECTION_CS
    {
        internal T_CONNECTION_CS(string userName, string localName, string remoteName)
        {
            strUserName = userName ?? "";
            strLocalName = localName ?? "";
            strRemoteName = remoteName ?? "";
        }

        /// <summary>
        /// User the connection was made with.
        /// </summary>
        public string strUserName { get; }

        /// <summary>
        /// Local device of the connection (e.g. "Z:"); empty for a connection without a device.
        /// </summary>
        public string strLocalName { get; }

        /// <summary>
        /// Remote UNC name of the connection (e.g. \\server\share).
        /// </summary>
        public string strRemoteName { get; }
    }
}
