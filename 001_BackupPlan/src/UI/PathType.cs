/*
 * The kind of item a path refers to: drive, folder or file.
 */
namespace BackupPlan.UI
{
    public enum PathType
    {
        Drive = 0,
        Folder = 1,
        File = 2,
    }
}
