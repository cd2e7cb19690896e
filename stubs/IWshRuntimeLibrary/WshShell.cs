// Stand-in for the Windows Script Host interop assembly: WshShell, handing shortcut work on to the
// Windows Script Host ("WScript.Shell") through COM late binding at run time.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The Windows Script Host shell object.
    /// </summary>
    public class WshShell
    {
        private const string ProgId = "WScript.Shell";

        private readonly object _shell;

        /// <summary>
        /// Starts a Windows Script Host shell object; throws when the host is not installed.
        /// </summary>
        public WshShell()
        {
            Type shellType = Type.GetTypeFromProgID(ProgId);
            if (shellType == null)
            {
                throw new InvalidOperationException("The Windows Script Host (" + ProgId + ") is not available.");
            }
            _shell = Activator.CreateInstance(shellType);
        }

        /// <summary>
        /// Opens the shortcut file at <paramref name="pathLink"/> (created by Save when new).
        /// </summary>
        public IWshShortcut CreateShortcut(string pathLink)
        {
            return new WshShortcut(ComObject.Invoke(_shell, "CreateShortcut", BindingFlags.InvokeMethod, pathLink));
        }
    }

    /// <summary>
    /// IWshShortcut over the script host's shortcut object.
    /// </summary>
    internal sealed class WshShortcut : IWshShortcut
    {
        private readonly object _shortcut;

        internal WshShortcut(object shortcut)
        {
            _shortcut = shortcut;
        }

        /// <summary>
        /// Comment shown for the shortcut.
        /// </summary>
        public string Description
        {
            get { return (string)ComObject.Invoke(_shortcut, "Description", BindingFlags.GetProperty); }
            set { ComObject.Invoke(_shortcut, "Description", BindingFlags.SetProperty, value); }
        }

        /// <summary>
        /// Path of the file the shortcut starts.
        /// </summary>
        public string TargetPath
        {
            get { return (string)ComObject.Invoke(_shortcut, "TargetPath", BindingFlags.GetProperty); }
            set { ComObject.Invoke(_shortcut, "TargetPath", BindingFlags.SetProperty, value); }
        }

        /// <summary>
        /// Writes the shortcut to its file.
        /// </summary>
        public void Save()
        {
            ComObject.Invoke(_shortcut, "Save", BindingFlags.InvokeMethod);
        }
    }

    /// <summary>
    /// Late-bound calls on a COM object, throwing the COM error itself rather than its wrapper.
    /// </summary>
    internal static class ComObject
    {
        internal static object Invoke(object target, string member, BindingFlags kind, params object[] args)
        {
            try
            {
                return target.GetType().InvokeMember(member, kind, null, target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
