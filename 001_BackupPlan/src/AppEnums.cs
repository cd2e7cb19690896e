/*
 * Constant strings: one property key name and one restart argument value.
 */
namespace BackupPlan
{
    public class AppEnums
    {
        public const string APP_PROP_RUNAS_FLAG = "RunASFlag";
        public const string APP_ARG_RESTART = "-restart";
    }
}
