// Stand-in for the outside System.Net.FtpClient library: the stream of one passive data
// connection, as returned by FtpClient.OpenRead and FtpClient.OpenWrite.
using System.IO;
using System.Net.Security;
using System.Net.Sockets;

namespace System.Net.FtpClient
{
    /// <summary>
    /// Data connection of one transfer. Closing it closes only the data socket: the final reply
    /// (226) stays on the control connection for <see cref="FtpClient.GetReply"/> or the next command.
    /// </summary>
    internal class FtpDataStream : Stream
    {
        #region Fields

        private readonly TcpClient _socket;
        private readonly Stream _inner;
        private readonly bool _write;
        private long _position;
        private bool _closed;

        #endregion

        #region Construction

        internal FtpDataStream(TcpClient socket, Stream inner, bool write)
        {
            _socket = socket;
            _inner = inner;
            _write = write;
        }

        #endregion

        #region Stream members

        public override bool CanRead
        {
            get { return !_write && !_closed; }
        }

        public override bool CanWrite
        {
            get { return _write && !_closed; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { return _position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _inner.Read(buffer, offset, count);
            _position += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            _position += count;
        }

        public override void Flush()
        {
            if (!_closed)
            {
                _inner.Flush();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_closed)
            {
                _closed = true;
                try
                {
                    _inner.Flush();
                    if (_write)
                    {
                        // End the upload cleanly and wait until the server has closed its side, so no
                        // data is lost to a reset and the 226 follows promptly: with TLS, send
                        // close_notify and read until the server's close_notify; without, send FIN.
                        var tls = _inner as SslStream;
                        if (tls != null)
                        {
                            tls.ShutdownAsync().Wait(_socket.ReceiveTimeout);
                        }
                        else
                        {
                            _socket.Client.Shutdown(SocketShutdown.Send);
                        }
                        var sink = new byte[4096];
                        while (_inner.Read(sink, 0, sink.Length) > 0)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    // The transfer is over either way; the server's final reply tells how it went.
                }
                finally
                {
                    _inner.Dispose();
                    _socket.Close();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
