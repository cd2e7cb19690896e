/*
 * Shared constants and enumerations for backup plans: the registry path, the recycle-bin name, the
 * plan limit, and numeric codes for backup mode, target, overwrite behaviour, repeat type, plan
 * state, retry type and scheduled shutdown.
 */
namespace BackupPlan.Common
{
    public class CommDef
    {
        public const string REG_KEY_PATH = @"Software\DALTANIA\Backup Plan";
        public const string STR_RECYCLE_BIN_NAME = "NAS recycle bin 1";

        public const int MAX_PLAN_COUNT = 16;

        public enum ID_BACKUP_MODE
        {
            /// <summary>
            /// In these enums -1 stands for an unset or unrecognised value.
            /// </summary>
            BACKUP_MODE_UNKNOWN = -1,
            BACKUP_MODE_BACKUP_ONCE = 0,
            BACKUP_MODE_SCHEDULED = 1,
            BACKUP_MODE_SYNCHRONOUS = 2
        }

        public enum ID_BACKUP_TARGET
        {
            BACKUP_TARGET_UNKNOWN = -1,
            BACKUP_TARGET_NAS = 0,
            BACKUP_TARGET_LOCAL = 1,
            BACKUP_TARGET_FTP = 2,
            BACKUP_TARGET_SAMBA = 3
        }

        public enum ID_OVERWRITE_MODE
        {
            OVERWRITE_MODE_UNKNOWN = -1,
            OVERWRITE_MODE_OVERWRITE = 0,
            OVERWRITE_MODE_SKIP = 1
        }

        /// <summary>
        /// The values skip 1, so they cannot be used as consecutive indexes.
        /// </summary>
        public enum ID_REPEAT_TYPE
        {
            NULL = -1,
            ONCE = 0,
            DAILY = 2,
            MONTHLY = 3,
            WEEKLY = 4,
            PROGRAM_START = 5
        }

        /// <summary>
        /// The numbers do not follow the listed order, for example WAIT is 5 and STOP is 2, so any
        /// conversion from an integer must go by value, not by position.
        /// </summary>
        public enum ID_PLAN_STATE
        {
            UNKNOWN = -1,
            NULL = 0,
            INITIALIZING = 8,
            WAIT = 5,
            SCANNING = 7,
            BACKUP = 1,
            SYNC = 4,
            COMPLETED = 3,
            ERROR = 6,
            STOP = 2
        }

        /// <summary>
        /// Retry_Type of a plan: a number of retries, or retries for a number of minutes.
        /// </summary>
        public enum ID_BACKUP_MISSION_RETRY
        {
            MISSION_RETRY_BY_TIME = 0,
            MISSION_RETRY_BY_TIME_SLICE = 1
        }

        public enum ID_SCHEDULED_SHUTDOWN_MODE
        {
            NONE = 0,
            SHUTDOWN = 1,
            SHUTDOWN_IF_NO_SYNC = 2,
        }
    }
}
