/*
 * Holds FTP connection settings: the protocol variant, passive or active mode, and the port, which
 * starts at 21.
 */
using System;

namespace BackupPlan.IO
{
    public class FTP_Config
    {
        public ProtocolType Type;
        public ConnectionMode Mode;
        public int Port;

        public FTP_Config()
        {
            Port = 21;//def port
        }

        public enum ProtocolType
        {
            FTP,
            FTPS,
            FTPES
        }

        public enum ConnectionMode
        {
            PASSIVE,
            ACTIVE,
        }
    }
}
