/*
 * A dialog that asks for a folder name. OK stays disabled while the text box is empty. On OK, the
 * entered text is stored in the RefObj of the object given to the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BackupPlan.Plan;
using BackupPlan.Common;
using ASTUIExtendAPI.MVVM.ViewModels;
using ASTUIExtendAPI.MVVM;
using ASTUIExtendAPI.Controls;

namespace BackupPlan.UI.Dialog
{
    public partial class Dlg_Create_Folder : BaseDialog
    {
        DiaLogRetObject _obj;
        public Dlg_Create_Folder(ref DiaLogRetObject obj)
        {
            InitializeComponent();
            _obj = obj;
            // OK starts disabled because the text box starts empty. The TextChanged handler
            // re-enables it.
            ViewModelButtons.ButtonDisableOptions |= ButtonOptions.OK;
            ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");
        }        

        public override bool On_Button_OK_Click()
        {
            // The name is passed back through the object stored in _obj rather than returned, so
            // the caller reads RefObj after the dialog closes.
            _obj.RefObj = TXTBox_FolderName.Text;
            return base.On_Button_OK_Click();
        }

        private void On_TXTBox_FolderName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-empty text, including only spaces, enables OK; clearing the box disables it
            // again.
            if(TXTBox_FolderName.Text.Length > 0)
            {
                ViewModelButtons.ButtonDisableOptions &= ~ButtonOptions.OK;
            }else
            {
                ViewModelButtons.ButtonDisableOptions |= ButtonOptions.OK;
            }
        }
    }
}
