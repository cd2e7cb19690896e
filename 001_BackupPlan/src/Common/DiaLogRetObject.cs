/*
 * Carries one untyped reference, RefObj, that callers fill and read back.
 */
namespace BackupPlan.Common
{
    public class DiaLogRetObject
    {
        public object RefObj;
    }
}
