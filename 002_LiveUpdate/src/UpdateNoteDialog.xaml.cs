/*
 * Shows an update prompt with download-now and later buttons, a localized description built from
 * the application name and version, and the release notes.
 */
using ASTUIExtendAPI.MVVM.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LiveUpdate
{
    public partial class UpdateNoteDialog : ASTUIExtendAPI.Controls.BaseDialog
    {
        public UpdateNoteDialog(string Name, string Ver, string Note)
        {
            InitializeComponent();
            ViewModelButtons.Build_Button_List(ButtonOptions.OK | ButtonOptions.Cancel);
            ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_download_now");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_later");
            // Name and Ver are passed to the localized template as format arguments 0 and 1.
            string Desc = String.Format(Utility.LanguageControl.Get_String("str_new_update_desc"),Name, Ver);
            TXT_Desc.Text = Desc;
            TXTBox_Note.Text = Note;
        }
    }
}
