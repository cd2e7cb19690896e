// Stand-in for the Windows Script Host interop assembly: IWshShortcut, a .lnk shortcut.
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A shortcut (.lnk) file opened by WshShell.CreateShortcut.
    /// </summary>
    public interface IWshShortcut
    {
        /// <summary>
        /// Comment shown for the shortcut.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Path of the file the shortcut starts.
        /// </summary>
        string TargetPath { get; set; }

        /// <summary>
        /// Writes the shortcut to its file.
        /// </summary>
        void Save();
    }
}
