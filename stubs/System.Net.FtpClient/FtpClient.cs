// Stand-in for the outside System.Net.FtpClient library: the FTP client itself (RFC 959 control
// connection on TcpClient, optional TLS via SslStream, passive data connections).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Net.FtpClient
{
    /// <summary>
    /// A small FTP client. Every public member is serialised on one lock, so the client may be
    /// used from several threads one after another. Remote paths may use '\' for '/'.
    /// </summary>
    public class FtpClient : IDisposable
    {
        #region Fields

        private const int TimeoutMs = 30000;

        private static readonly Regex UnixLine = new Regex(
            @"^([\-dl])\S*\s+.*?\s(?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\s+\d{1,2}\s+(?:\d{1,2}:\d{2}|\d{4})\s(.+)$",
            RegexOptions.IgnoreCase);

        private static readonly Regex DosLine = new Regex(
            @"^\d{1,2}-\d{1,2}-\d{2,4}\s+\d{1,2}:\d{2}\s*(?:[AP]M)?\s+(<DIR>|\d+)\s+(.+)$",
            RegexOptions.IgnoreCase);

        private readonly object _sync = new object();
        private readonly byte[] _buffer = new byte[64 * 1024];
        private int _bufferPos;
        private int _bufferLen;
        private TcpClient _control;
        private Stream _stream;
        private bool _dataTls;
        private bool _binary;
        private int _pendingReplies;

        #endregion

        #region Properties and events

        /// <summary>Server name or address.</summary>
        public string Host { get; set; }

        /// <summary>Server port; 0 means 21 (990 for implicit TLS).</summary>
        public int Port { get; set; }

        /// <summary>User and password; no credentials means anonymous.</summary>
        public NetworkCredential Credentials { get; set; }

        /// <summary>Accepted for compatibility; data connections always share the one control connection.</summary>
        public bool EnableThreadSafeDataConnections { get; set; }

        /// <summary>Plain FTP, implicit or explicit TLS.</summary>
        public FtpEncryptionMode EncryptionMode { get; set; }

        /// <summary>Raised during each TLS handshake to accept or reject the server certificate.</summary>
        public event FtpSslValidation ValidateCertificate;

        /// <summary>True while the control connection is open and not closed by the server.</summary>
        public bool IsConnected
        {
            get
            {
                Socket socket = _control?.Client;
                try
                {
                    return socket != null && socket.Connected
                        && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>The control connection's stream (TLS stream when encrypted); null when not connected.</summary>
        public Stream BaseStream
        {
            get { return _stream; }
        }

        /// <summary>Bytes of reply text waiting on the control connection (buffered or on the socket).</summary>
        public int GetSocketDataAvailable
        {
            get
            {
                try
                {
                    Socket socket = _control?.Client;
                    return (_bufferLen - _bufferPos) + (socket != null ? socket.Available : 0);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        #endregion

        #region Connection

        /// <summary>Connects and logs in; does nothing when already connected.</summary>
        public void Connect()
        {
            lock (_sync)
            {
                if (IsConnected)
                {
                    return;
                }
                CloseControl();
                try
                {
                    bool implicitTls = EncryptionMode == FtpEncryptionMode.Implicit;
                    _control = OpenSocket(Dns.GetHostAddresses(Host), Port > 0 ? Port : (implicitTls ? 990 : 21));
                    _control.NoDelay = true;
                    _stream = _control.GetStream();
                    if (implicitTls)
                    {
                        _stream = StartTls(_stream);
                    }
                    Expect(ReadReply(), '2');
                    if (EncryptionMode == FtpEncryptionMode.Explicit)
                    {
                        Expect(Send("AUTH TLS"), '2');
                        _stream = StartTls(_stream);
                    }

                    string user = string.IsNullOrEmpty(Credentials?.UserName) ? "anonymous" : Credentials.UserName;
                    FtpReply reply = Send("USER " + user);
                    if (reply.Code[0] == '3')
                    {
                        reply = Send("PASS " + (Credentials?.Password ?? ""));
                    }
                    Expect(reply, '2');

                    if (EncryptionMode != FtpEncryptionMode.None)
                    {
                        Send("PBSZ 0");
                        _dataTls = Send("PROT P").Code[0] == '2';
                    }
                    Send("OPTS UTF8 ON");
                    Expect(Send("TYPE I"), '2');
                    _binary = true;
                }
                catch (Exception)
                {
                    CloseControl();
                    throw;
                }
            }
        }

        /// <summary>Sends QUIT (best effort) and closes the control connection.</summary>
        public void Disconnect()
        {
            lock (_sync)
            {
                try
                {
                    if (IsConnected)
                    {
                        Send("QUIT");
                    }
                }
                catch (Exception)
                {
                    // The connection is being dropped anyway.
                }
                finally
                {
                    CloseControl();
                }
            }
        }

        /// <summary>Same as <see cref="Disconnect"/>.</summary>
        public void Dispose()
        {
            Disconnect();
        }

        #endregion

        #region Commands

        /// <summary>Sends a raw command ('\' in it taken as '/') and returns the reply, whatever its code.</summary>
        public FtpReply Execute(string command)
        {
            lock (_sync)
            {
                EnsureConnected();
                FtpReply reply = Send(command.Replace('\\', '/'));
                if (command.StartsWith("TYPE ", StringComparison.OrdinalIgnoreCase) && reply.Code[0] == '2')
                {
                    _binary = command.Substring(5).TrimStart().StartsWith("I", StringComparison.OrdinalIgnoreCase);
                }
                return reply;
            }
        }

        /// <summary>Reads the next reply from the control connection (e.g. the 226 after an upload stream is closed).</summary>
        public FtpReply GetReply()
        {
            lock (_sync)
            {
                FtpReply reply = ReadReply();
                if (_pendingReplies > 0)
                {
                    _pendingReplies--;
                }
                return reply;
            }
        }

        /// <summary>SIZE of a file in bytes, or -1 when the server reports no size (missing file).</summary>
        public long GetFileSize(string path)
        {
            lock (_sync)
            {
                EnsureBinary();
                FtpReply reply = Send("SIZE " + Clean(path));
                long size;
                return reply.Code == "213" && long.TryParse(reply.Message.Trim(), out size) ? size : -1;
            }
        }

        /// <summary>MDTM of a file (sent by the server in UTC), returned as local time.</summary>
        public DateTime GetModifiedTime(string path)
        {
            lock (_sync)
            {
                EnsureConnected();
                // A reply that does not start with 2 throws FtpCommandException here. The
                // System.Net.FtpClient library instead returns DateTime.MinValue when MDTM fails.
                FtpReply reply = Expect(Send("MDTM " + Clean(path)), '2');
                string text = reply.Message.Trim();
                DateTime time = DateTime.ParseExact(text.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                double fraction;
                if (text.Length > 15 && double.TryParse("0" + text.Substring(14), NumberStyles.Float, CultureInfo.InvariantCulture, out fraction))
                {
                    time = time.AddTicks((long)(fraction * TimeSpan.TicksPerSecond));
                }
                return time.ToLocalTime();
            }
        }

        /// <summary>CWD; throws <see cref="FtpCommandException"/> on failure.</summary>
        public void SetWorkingDirectory(string path)
        {
            lock (_sync)
            {
                EnsureConnected();
                Expect(Send("CWD " + Clean(path)), '2');
            }
        }

        /// <summary>True when CWD into the folder succeeds (the working directory is restored after).</summary>
        public bool DirectoryExists(string path)
        {
            lock (_sync)
            {
                EnsureConnected();
                string target = Clean(path);
                if (target.Length == 0)
                {
                    return true;
                }
                FtpReply pwd = Expect(Send("PWD"), '2');
                Match quoted = Regex.Match(pwd.Message, "\"((?:[^\"]|\"\")*)\"");
                if (Send("CWD " + target).Code[0] != '2')
                {
                    return false;
                }
                if (quoted.Success)
                {
                    Expect(Send("CWD " + quoted.Groups[1].Value.Replace("\"\"", "\"")), '2');
                }
                return true;
            }
        }

        /// <summary>True when the server reports a SIZE for the path (folders have none).</summary>
        public bool FileExists(string path)
        {
            return GetFileSize(path) >= 0;
        }

        /// <summary>Creates a folder and any missing parents; throws <see cref="FtpCommandException"/> if it still does not exist.</summary>
        public void CreateDirectory(string path)
        {
            lock (_sync)
            {
                string target = Clean(path);
                if (DirectoryExists(target) || Send("MKD " + target).Code[0] == '2')
                {
                    return;
                }
                FtpReply failure = null;
                string current = target.StartsWith("/") ? "/" : "";
                foreach (string segment in target.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    current = current.Length == 0 || current.EndsWith("/") ? current + segment : current + "/" + segment;
                    FtpReply reply = Send("MKD " + current);
                    failure = reply.Code[0] == '2' ? failure : reply;
                }
                if (failure != null && !DirectoryExists(target))
                {
                    throw new FtpCommandException(failure);
                }
            }
        }

        /// <summary>Deletes a folder with everything in it.</summary>
        public void DeleteDirectory(string path)
        {
            lock (_sync)
            {
                foreach (FtpListItem item in GetListing(path, FtpListOption.ForceList))
                {
                    if (item.Type == FtpFileSystemObjectType.Directory)
                    {
                        DeleteDirectory(item.FullName);
                    }
                    else
                    {
                        DeleteFile(item.FullName);
                    }
                }
                Expect(Send("RMD " + Clean(path)), '2');
            }
        }

        /// <summary>DELE.</summary>
        public void DeleteFile(string path)
        {
            lock (_sync)
            {
                EnsureConnected();
                Expect(Send("DELE " + Clean(path)), '2');
            }
        }

        /// <summary>RNFR/RNTO; a new name without '/' stays in the same folder.</summary>
        public void Rename(string path, string newName)
        {
            lock (_sync)
            {
                EnsureConnected();
                string from = Clean(path).TrimEnd('/');
                string to = Clean(newName);
                int slash = from.LastIndexOf('/');
                if (to.IndexOf('/') < 0 && slash >= 0)
                {
                    to = from.Substring(0, slash + 1) + to;
                }
                Expect(Send("RNFR " + from), '3');
                Expect(Send("RNTO " + to), '2');
            }
        }

        #endregion

        #region Transfers

        /// <summary>RETR stream; the final reply is read by the next command.</summary>
        public Stream OpenRead(string path)
        {
            // The transfer always runs over this client's own control connection, even when
            // EnableThreadSafeDataConnections is set. The System.Net.FtpClient library, with that
            // setting on (its default), clones the client and opens a separate control connection
            // for each OpenRead or OpenWrite stream.
            return OpenTransfer("RETR " + Clean(path), false);
        }

        /// <summary>STOR stream; after closing it the 226 is left for <see cref="GetReply"/> (or the next command).</summary>
        public Stream OpenWrite(string path)
        {
            return OpenTransfer("STOR " + Clean(path), true);
        }

        /// <summary>LIST of a folder ("" = working directory), parsed from Unix or DOS style lines.</summary>
        public FtpListItem[] GetListing(string path, FtpListOption options)
        {
            lock (_sync)
            {
                string folder = Clean(path);
                string text;
                using (var reader = new StreamReader(OpenTransfer(folder.Length == 0 ? "LIST" : "LIST " + folder, false), Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                while (_pendingReplies > 0)
                {
                    _pendingReplies--;
                    Expect(ReadReply(), '2');
                }

                string prefix = folder.TrimEnd('/');
                prefix = prefix.Length == 0 ? (folder.StartsWith("/") ? "/" : "") : prefix + "/";
                var items = new List<FtpListItem>();
                foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Match unix = UnixLine.Match(line);
                    Match dos = DosLine.Match(line);
                    string name = unix.Success ? unix.Groups[2].Value : dos.Success ? dos.Groups[2].Value : null;
                    if (name == null || name == "." || name == ".." || (unix.Success && unix.Groups[1].Value == "l"))
                    {
                        continue;
                    }
                    bool isDir = unix.Success ? unix.Groups[1].Value == "d" : dos.Groups[1].Value.ToUpperInvariant() == "<DIR>";
                    items.Add(new FtpListItem(name, prefix + name,
                        isDir ? FtpFileSystemObjectType.Directory : FtpFileSystemObjectType.File));
                }
                return items.ToArray();
            }
        }

        private Stream OpenTransfer(string command, bool write)
        {
            lock (_sync)
            {
                EnsureBinary();
                IPEndPoint server = (IPEndPoint)_control.Client.RemoteEndPoint;
                int port;
                if (server.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    port = int.Parse(Regex.Match(Expect(Send("EPSV"), '2').Message, @"\|\|\|(\d+)\|").Groups[1].Value);
                }
                else
                {
                    // The port comes from the PASV reply; the address is the control connection's
                    // peer, which also works when the server reports its private address behind NAT.
                    Match m = Regex.Match(Expect(Send("PASV"), '2').Message, @"\d+,\d+,\d+,\d+,(\d+),(\d+)");
                    port = int.Parse(m.Groups[1].Value) * 256 + int.Parse(m.Groups[2].Value);
                }
                TcpClient data = OpenSocket(new[] { server.Address }, port);
                try
                {
                    FtpReply reply = Send(command);
                    if (reply.Code[0] != '1' && reply.Code[0] != '2')
                    {
                        throw new FtpCommandException(reply);
                    }
                    if (reply.Code[0] == '1')
                    {
                        _pendingReplies++;
                    }
                    Stream stream = data.GetStream();
                    return new FtpDataStream(data, _dataTls ? StartTls(stream) : stream, write);
                }
                catch (Exception)
                {
                    data.Close();
                    throw;
                }
            }
        }

        #endregion

        #region Control connection helpers

        private static string Clean(string path)
        {
            return (path ?? "").Replace('\\', '/');
        }

        private static FtpReply Expect(FtpReply reply, char firstDigit)
        {
            if (reply.Code[0] != firstDigit)
            {
                throw new FtpCommandException(reply);
            }
            return reply;
        }

        private void EnsureConnected()
        {
            if (!IsConnected)
            {
                Connect();
            }
        }

        private void EnsureBinary()
        {
            EnsureConnected();
            if (!_binary)
            {
                Expect(Send("TYPE I"), '2');
                _binary = true;
            }
        }

        private static TcpClient OpenSocket(IPAddress[] addresses, int port)
        {
            Exception last = new SocketException((int)SocketError.HostNotFound);
            foreach (IPAddress address in addresses)
            {
                var client = new TcpClient(address.AddressFamily) { ReceiveTimeout = TimeoutMs, SendTimeout = TimeoutMs };
                try
                {
                    if (client.ConnectAsync(address, port).Wait(TimeoutMs))
                    {
                        return client;
                    }
                    last = new TimeoutException("Connecting to " + address + ":" + port + " timed out.");
                }
                catch (AggregateException ex)
                {
                    last = ex.GetBaseException();
                }
                client.Close();
            }
            throw last;
        }

        private Stream StartTls(Stream inner)
        {
            var tls = new SslStream(inner, false, (sender, certificate, chain, errors) =>
            {
                var args = new FtpSslValidationEventArgs { Accept = errors == SslPolicyErrors.None, PolicyErrors = errors };
                ValidateCertificate?.Invoke(this, args);
                return args.Accept;
            });
            tls.AuthenticateAsClient(Host, new X509CertificateCollection(),
                SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
            return tls;
        }

        /// <summary>Reads replies still owed by finished transfers, sends one command and reads its reply.</summary>
        private FtpReply Send(string command)
        {
            while (_pendingReplies > 0)
            {
                _pendingReplies--;
                ReadReply();
            }
            FtpTrace.WriteLine("> " + (command.StartsWith("PASS ") ? "PASS ***" : command));
            try
            {
                if (_stream == null)
                {
                    throw new IOException("Not connected to the FTP server.");
                }
                byte[] bytes = Encoding.UTF8.GetBytes(command + "\r\n");
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
            catch (Exception)
            {
                CloseControl();
                throw;
            }
            return ReadReply();
        }

        private FtpReply ReadReply()
        {
            try
            {
                string line = ReadLine();
                if (line.Length < 3 || !char.IsDigit(line[0]) || !char.IsDigit(line[1]) || !char.IsDigit(line[2]))
                {
                    throw new IOException("Not an FTP reply: " + line);
                }
                string code = line.Substring(0, 3);
                var message = new StringBuilder(line.Length > 4 ? line.Substring(4) : "");
                while (line.Length > 3 && line[3] == '-')
                {
                    line = ReadLine();
                    bool last = line.StartsWith(code + " ") || line == code;
                    message.Append('\n').Append(last ? line.Substring(3).TrimStart() : line);
                    if (last)
                    {
                        break;
                    }
                }
                FtpTrace.WriteLine("< " + code + " " + message);
                return new FtpReply(code, message.ToString());
            }
            catch (Exception)
            {
                CloseControl();
                throw;
            }
        }

        private string ReadLine()
        {
            if (_stream == null)
            {
                throw new IOException("Not connected to the FTP server.");
            }
            var line = new MemoryStream();
            while (true)
            {
                if (_bufferPos == _bufferLen)
                {
                    _bufferPos = 0;
                    _bufferLen = _stream.Read(_buffer, 0, _buffer.Length);
                    if (_bufferLen == 0)
                    {
                        throw new IOException("The FTP server closed the connection.");
                    }
                }
                byte b = _buffer[_bufferPos++];
                if (b == (byte)'\n')
                {
                    byte[] bytes = line.ToArray();
                    return Encoding.UTF8.GetString(bytes, 0, bytes.Length > 0 && bytes[bytes.Length - 1] == '\r' ? bytes.Length - 1 : bytes.Length);
                }
                line.WriteByte(b);
            }
        }

        private void CloseControl()
        {
            _stream?.Dispose();
            _control?.Close();
            _stream = null;
            _control = null;
            _bufferPos = _bufferLen = 0;
            _pendingReplies = 0;
            _binary = false;
            _dataTls = false;
        }

        #endregion
    }
}
