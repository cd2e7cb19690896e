/*
 * Plain holder pairing a remote name with a local name, both settable strings.
 */
using ASTUIExtendAPI.MVVM.ViewModels;

namespace BackupPlan.UI.Wizard
{
    public class ConnectionData
    {

        public string remoteName { get; set; }
        public string localName { get; set; }

        public ConnectionData()
        {
        }
    }
}
