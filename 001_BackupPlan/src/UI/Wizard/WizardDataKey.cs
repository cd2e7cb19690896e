/*
 * String keys for storing and fetching entries in the wizard's shared data, such as the plan being
 * edited.
 */
namespace BackupPlan.UI.Wizard
{
    public class WizardDataKey
    {
        public const string CmdType = "CmdType";
        public const string PlanCollection = "PlanCollection";
        public const string OldPlan = "OldPlan";
        public const string NewPlan = "NewPlan";
    }
}
