/*
 * View model for the common settings, holding one flag that raises a change notification when set;
 * Clone returns a shallow copy of every field.
 */
using ASTUIExtendAPI.MVVM;

namespace BackupPlan.Common
{
    public class CommonSettingVM : ViewModelBase
    {
        private bool _bAutoStart;

        public CommonSettingVM() { }

        public bool IsAutoStart
        {
            get { return _bAutoStart; }
            set
            {
                _bAutoStart = value;
                base.OnPropertyChanged("IsAutoStart");
            }
        }

        public CommonSettingVM Clone()
        {
            return base.MemberwiseClone() as CommonSettingVM;
        }
    }
}
