// Stand-in for the outside System.Net.FtpClient library: the small types around FtpClient
// (reply, listing item, enums, certificate check, command exception, trace).
using System.Diagnostics;
using System.Net.Security;

namespace System.Net.FtpClient
{
    #region Enums and delegates

    /// <summary>How the connection is encrypted.</summary>
    public enum FtpEncryptionMode
    {
        /// <summary>Plain FTP.</summary>
        None,

        /// <summary>FTPS: TLS starts as soon as the socket is open (usually port 990).</summary>
        Implicit,

        /// <summary>FTPES: plain connect, then AUTH TLS before login.</summary>
        Explicit
    }

    /// <summary>Kind of a listed entry.</summary>
    public enum FtpFileSystemObjectType
    {
        /// <summary>A regular file.</summary>
        File,

        /// <summary>A folder.</summary>
        Directory
    }

    /// <summary>Options of <see cref="FtpClient.GetListing"/>.</summary>
    [Flags]
    public enum FtpListOption
    {
        /// <summary>Use a plain LIST command (the only listing this client does).</summary>
        ForceList = 1
    }

    /// <summary>Handler of <see cref="FtpClient.ValidateCertificate"/>.</summary>
    public delegate void FtpSslValidation(FtpClient control, FtpSslValidationEventArgs e);

    #endregion

    #region Classes

    /// <summary>Arguments of the certificate check raised during a TLS handshake.</summary>
    public class FtpSslValidationEventArgs : EventArgs
    {
        /// <summary>Whether the server certificate is accepted; starts true only when the system check passed.</summary>
        public bool Accept { get; set; }

        /// <summary>What the system check found wrong with the certificate; None when it passed.</summary>
        public SslPolicyErrors PolicyErrors { get; set; }
    }

    /// <summary>One reply of the server: three-digit code and text.</summary>
    public class FtpReply
    {
        internal FtpReply(string code, string message)
        {
            Code = code;
            Message = message;
        }

        /// <summary>Reply code, e.g. "226".</summary>
        public string Code { get; }

        /// <summary>Reply text without the code (lines of a multi-line reply joined by '\n').</summary>
        public string Message { get; }

        /// <summary>Code and text as the server sent them.</summary>
        public override string ToString()
        {
            return Code + " " + Message;
        }
    }

    /// <summary>One entry of a LIST answer.</summary>
    public class FtpListItem
    {
        internal FtpListItem(string name, string fullName, FtpFileSystemObjectType type)
        {
            Name = name;
            FullName = fullName;
            Type = type;
        }

        /// <summary>Last path segment.</summary>
        public string Name { get; }

        /// <summary>The listed path joined with <see cref="Name"/> by '/'.</summary>
        public string FullName { get; }

        /// <summary>File or folder.</summary>
        public FtpFileSystemObjectType Type { get; }
    }

    /// <summary>Thrown when the server answers a command with a failure code (4xx/5xx).</summary>
    public class FtpCommandException : Exception
    {
        internal FtpCommandException(FtpReply reply)
            : base(reply.ToString())
        {
        }
    }

    /// <summary>Debug output of the FTP client.</summary>
    public static class FtpTrace
    {
        /// <summary>Writes one line to the System.Diagnostics trace listeners.</summary>
        public static void WriteLine(object message)
        {
            Trace.WriteLine(message, "FTP");
        }
    }

    #endregion
}
