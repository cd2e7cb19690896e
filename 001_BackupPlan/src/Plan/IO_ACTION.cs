/*
 * Kinds of file operation: uploads, downloads, delete and rename.
 */
namespace BackupPlan.Plan
{
    internal enum IO_ACTION
    {
        UPLOAD_FILE = 0,
        UPLOAD_DIR = 1,
        DOWNLOAD_FILE = 2,
        DOWNLOAD_DIR = 3,
        DELETE = 4,
        RENAME = 5,
    }
}
