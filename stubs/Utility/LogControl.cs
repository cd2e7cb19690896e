// Stand-in for the outside Utility library: LogControl, the time-stamped log file and its live list.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

namespace Utility
{
    /// <summary>
    /// Writes time-stamped entries to a log file and keeps them in an observable list.
    /// Entries may be written from any thread, also before Init (they are kept and written when
    /// the file opens) and after Dispose (they are ignored).
    /// </summary>
    public class LogControl : IDisposable
    {
        #region types
        /// <summary>
        /// Kind of a log entry; Message and Error are other names of MSG and ERR, All is a filter.
        /// </summary>
        public enum MessageType
        {
            /// <summary>Informational entry.</summary>
            MSG = 0,
            /// <summary>Same as MSG.</summary>
            Message = MSG,
            /// <summary>Error entry.</summary>
            ERR = 1,
            /// <summary>Same as ERR.</summary>
            Error = ERR,
            /// <summary>Every entry (filter only).</summary>
            All = 2,
        }

        /// <summary>
        /// One log entry; its text form is the line written to the file.
        /// </summary>
        public class LogEntry
        {
            private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

            internal LogEntry(DateTime time, MessageType type, string text)
            {
                Time = time;
                MsgType = type;
                Text = text ?? "";
            }

            /// <summary>
            /// Kind of the entry (MSG or ERR).
            /// </summary>
            public MessageType MsgType { get; }

            internal DateTime Time { get; }

            internal string Text { get; }

            /// <summary>
            /// "time  [MSG|ERR]  text" on one line.
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}  [{1}]  {2}",
                    Time.ToString(TimeFormat, CultureInfo.InvariantCulture), Type_Tag(MsgType), Text);
            }

            /// <summary>
            /// Reads back a line written by ToString; null when it is not one.
            /// </summary>
            internal static LogEntry Parse(string line)
            {
                if (line == null || line.Length < TimeFormat.Length + 9)
                {
                    return null;
                }
                DateTime time;
                if (!DateTime.TryParseExact(line.Substring(0, TimeFormat.Length), TimeFormat,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    return null;
                }
                string rest = line.Substring(TimeFormat.Length);
                MessageType type;
                if (rest.StartsWith("  [MSG]  ", StringComparison.Ordinal))
                {
                    type = MessageType.MSG;
                }
                else if (rest.StartsWith("  [ERR]  ", StringComparison.Ordinal))
                {
                    type = MessageType.ERR;
                }
                else
                {
                    return null;
                }
                return new LogEntry(time, type, rest.Substring(9));
            }

            private static string Type_Tag(MessageType type)
            {
                return type == MessageType.ERR ? "ERR" : "MSG";
            }
        }
        #endregion

        #region private parameters
        private readonly object _sync = new object();
        private readonly ObservableCollection<LogEntry> _messageCollection = new ObservableCollection<LogEntry>();
        /// <summary>
        /// Entries written before Init, still to be written to the file.
        /// </summary>
        private readonly List<LogEntry> _pending = new List<LogEntry>();
        private StreamWriter _writer;
        private SynchronizationContext _context;
        private int _contextThreadId;
        /// <summary>
        /// Counts Clear calls, so an entry queued to the list before a Clear is dropped.
        /// </summary>
        private int _generation;
        private bool _disposed;
        #endregion

        #region constructor
        /// <summary>
        /// Creates a log that keeps entries in memory until Init gives it a file.
        /// </summary>
        public LogControl()
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// Entries in the order written; changed on the thread that called Init when that thread
        /// had a synchronization context (the UI thread).
        /// </summary>
        public ObservableCollection<LogEntry> MessageCollection
        {
            get { return _messageCollection; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Opens (or creates) the log file, shows the entries it already holds, and writes the
        /// entries made before this call. Entries are added to MessageCollection through the
        /// calling thread's synchronization context from now on.
        /// </summary>
        public void Init(string logFilePath)
        {
            if (logFilePath == null)
            {
                throw new ArgumentNullException(nameof(logFilePath));
            }

            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }

                _context = SynchronizationContext.Current;
                _contextThreadId = Thread.CurrentThread.ManagedThreadId;

                string folder = Path.GetDirectoryName(Path.GetFullPath(logFilePath));
                Directory.CreateDirectory(folder);
                var stream = new FileStream(logFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                List<LogEntry> earlier = Read_Entries(stream);
                stream.Seek(0, SeekOrigin.End);
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };

                // Earlier entries go before those written ahead of Init, which are in the list
                // already.
                for (int i = 0; i < earlier.Count; i++)
                {
                    _messageCollection.Insert(i, earlier[i]);
                }
                foreach (LogEntry entry in _pending)
                {
                    Write_Line(entry);
                }
                _pending.Clear();
            }
        }

        /// <summary>
        /// Adds a time-stamped entry to the file and to MessageCollection. Any thread; ignored
        /// after Dispose.
        /// </summary>
        public void WriteMessage(MessageType type, string text)
        {
            if (type != MessageType.ERR)
            {
                type = MessageType.MSG;
            }
            var entry = new LogEntry(DateTime.Now, type, text);

            SynchronizationContext context;
            int generation;
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                if (_writer != null)
                {
                    Write_Line(entry);
                }
                else
                {
                    _pending.Add(entry);
                }

                context = _context;
                generation = _generation;
                if (context == null || Thread.CurrentThread.ManagedThreadId == _contextThreadId)
                {
                    _messageCollection.Add(entry);
                    return;
                }
            }

            context.Post(state =>
            {
                if (generation == Volatile.Read(ref _generation))
                {
                    _messageCollection.Add(entry);
                }
            }, null);
        }

        /// <summary>
        /// Asks for a file with a save dialog and writes to it the entries of the given type
        /// (All: every entry).
        /// </summary>
        public void SaveLogDialog(Window owner, MessageType filter)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = "Planlog.txt",
                DefaultExt = ".txt",
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                OverwritePrompt = true,
            };
            bool picked = owner != null ? dialog.ShowDialog(owner) == true : dialog.ShowDialog() == true;
            if (!picked)
            {
                return;
            }

            var lines = new List<string>();
            lock (_sync)
            {
                foreach (LogEntry entry in _messageCollection)
                {
                    if (filter == MessageType.All || entry.MsgType == filter)
                    {
                        lines.Add(entry.ToString());
                    }
                }
            }
            File.WriteAllLines(dialog.FileName, lines, new UTF8Encoding(false));
        }

        /// <summary>
        /// Removes every entry from MessageCollection and from the log file.
        /// </summary>
        public void Clear()
        {
            lock (_sync)
            {
                Interlocked.Increment(ref _generation);
                _pending.Clear();
                _messageCollection.Clear();
                if (_writer != null)
                {
                    _writer.Flush();
                    _writer.BaseStream.SetLength(0);
                }
            }
        }

        /// <summary>
        /// Closes the log file; later writes are ignored.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }
                _pending.Clear();
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// One entry per line: line breaks inside the text are written as spaces.
        /// </summary>
        private void Write_Line(LogEntry entry)
        {
            string line = entry.ToString().Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            try
            {
                _writer.WriteLine(line);
            }
            catch (IOException)
            {
                // A full or vanished disk must not stop the caller; the entry stays in the list.
            }
        }

        private static List<LogEntry> Read_Entries(Stream stream)
        {
            var entries = new List<LogEntry>();
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    LogEntry entry = LogEntry.Parse(line);
                    if (entry != null)
                    {
                        entries.Add(entry);
                    }
                }
            }
            return entries;
        }
        #endregion
    }
}
