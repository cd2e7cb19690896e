/*
 * Holds the registry paths, subkey names and value names that RegMethod uses to store plans and
 * settings. Each plan sits under a numbered key, with child keys for its source files, source
 * folders, schedule, exclusion filter and inclusion filter. The filter keys have one child per
 * category.
 */
namespace BackupPlan.RegOperation
{
    public class RegString
    {
        ///////////////////////////////////////////////////////////////////////
        // register path
        //////////////////////////////////////////////////////////////////////
        // filter
        public const string REG_KEY_FILTER = @"Software\DALTANIA\Backup Plan\Filter";
        // setting
        public const string REG_KEY_SETTING = @"Software\DALTANIA\Backup Plan\Setting";
        /// <summary>
        /// Holds the auto-start flag under the settings key, stored as DWord 0 or 1.
        /// </summary>
        public const string REG_VALUE_SETTING_START = "Start";

        public const string REG_KEY_FILTER_APPLICATION = "Application";
        public const string REG_KEY_FILTER_CUSTOM = "Custom";
        public const string REG_KEY_FILTER_DOCUMENT = "Document";
        public const string REG_KEY_FILTER_MUSIC = "Music";
        public const string REG_KEY_FILTER_PHOTO = "Photo";
        public const string REG_KEY_FILTER_TEMPERARY_FILE = "Temperary file";
        public const string REG_KEY_FILTER_VIDEO = "Vedio";
        /// <summary>
        /// The order matters: RegMethod uses each index both as a FilterType.Category value and as
        /// the position in a plan's filter lists. Reordering this array would mismatch filters that
        /// are already stored.
        /// </summary>
        public static readonly string[] REG_KEY_FILTER_CATEGORY = { REG_KEY_FILTER_DOCUMENT, REG_KEY_FILTER_VIDEO, REG_KEY_FILTER_MUSIC,
            REG_KEY_FILTER_PHOTO, REG_KEY_FILTER_APPLICATION, REG_KEY_FILTER_TEMPERARY_FILE, REG_KEY_FILTER_CUSTOM };

        public const string REG_KEY_PLAN = @"Software\DALTANIA\Backup Plan\Plan";
        /// <summary>
        /// The {0} is filled with the plan number. RegMethod reads numbers 1 to 16 and writes
        /// whatever PlanNum the plan holds.
        /// </summary>
        public const string REG_KEY_PLANx = @"Software\DALTANIA\Backup Plan\Plan\{0}"; // {plan number}
        /// <summary>
        /// These child key names are relative to the numbered plan key. They have no placeholder,
        /// so formatting them with a plan number leaves them unchanged.
        /// </summary>
        public const string REG_KEY_PLANx_FILTER = "Filter";
        public const string REG_KEY_PLANx_INCLUSION_FILTER = "IncFilter";
        public const string REG_KEY_PLANx_SRCFILE = "SrcFile";
        public const string REG_KEY_PLANx_SRCFOLDER = "SrcFolder";
        public const string REG_KEY_PLANx_SCHEPROPERTY = "SechProperty";

        public const string REG_VALUE_DEST = "Dest";
        public const string REG_VALUE_MODE = "Mode";
        public const string REG_VALUE_LAST_BACKUP_TIME = "Last BackUp Time";
        public const string REG_VALUE_IP = "IP";
        public const string REG_VALUE_MAC = "MAC";
		public const string REG_VALUE_USERNAME = "ID";
        /// <summary>
        /// The value under this name holds the password encrypted with REG_ENCRYPT_KEY, not the
        /// plain text.
        /// </summary>
        public const string REG_VALUE_PASSWORD = "PW";
        public const string REG_VALUE_NAS_NAME = "Name";
        public const string REG_VALUE_OVERWRITE = "OverWrite";
        public const string REG_VALUE_IS_SYNC_DEL = "IsSyncDel";
        public const string REG_VALUE_SHARE = "Share";
        public const string REG_VALUE_TARGET = "Target";
        public const string REG_VALUE_NUM = "Num";
        public const string REG_VALUE_PLANNAME = "PlanName";
        public const string REG_VALUE_ENABLE = "Enable";
        public const string REG_VALUE_FILTER_ENABLE = "IsEnableFilter";
        public const string REG_VALUE_SHUTDOWNMODE = "ShutdownMode";
        public const string REG_VALUE_ROVERWRITE = "ROverWrite";
        public const string REG_VALUE_NEW_RESTORE = "New Restore";
        public const string REG_VALUE_PORT = "Port";
        public const string REG_VALUE_FTP_TYPE = "FTP Type";
        public const string REG_VALUE_FTP_MODE = "FTP Mode";
        public const string REG_VALUE_RETRY_ENABLE = "Retry Enable";
        public const string REG_VALUE_RETRY_TYPE = "Retry Type";
        public const string REG_VALUE_RETRY_TIME = "Retry time";
        public const string REG_VALUE_RETRY_TIME_INTERVAL = "Retry Time Interval";
        public const string REG_VALUE_RETRY_TIME_OUT = "Retry Time Out";
        public const string REG_VALUE_RETRY_TIME_SLICE = "Retry Time Slice";

        /// <summary>
        /// The schedule values below sit under the schedule subkey and are all stored as DWords
        /// except DOMB. DOMB is a 31-byte binary value with one byte per day of the month.
        /// </summary>
        public const string REG_VALUE_SCHEDULE_RTYPE = "Rtype";
        public const string REG_VALUE_SCHEDULE_YY = "yy";
        public const string REG_VALUE_SCHEDULE_MO = "mo";
        public const string REG_VALUE_SCHEDULE_DD = "dd";
        public const string REG_VALUE_SCHEDULE_HH = "hh";
        public const string REG_VALUE_SCHEDULE_MI = "mi";
        public const string REG_VALUE_SCHEDULE_DOM = "DOM";
        public const string REG_VALUE_SCHEDULE_DOMB = "DOMB";
        /// <summary>
        /// RegMethod builds these seven names with the format W{0} and not from these constants, so
        /// the two must stay in step.
        /// </summary>
        public const string REG_VALUE_SCHEDULE_W1 = "W1";
        public const string REG_VALUE_SCHEDULE_W2 = "W2";
        public const string REG_VALUE_SCHEDULE_W3 = "W3";
        public const string REG_VALUE_SCHEDULE_W4 = "W4";
        public const string REG_VALUE_SCHEDULE_W5 = "W5";
        public const string REG_VALUE_SCHEDULE_W6 = "W6";
        public const string REG_VALUE_SCHEDULE_W7 = "W7";

        // encrypt key
        public const string REG_ENCRYPT_KEY = "ENCRYPTION_KEY_PLACEHOLDER";
    }
}
