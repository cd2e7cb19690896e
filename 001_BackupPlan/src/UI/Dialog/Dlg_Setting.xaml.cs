/*
 * Edits the UI language and the common settings. Picking a language loads it at once so the change
 * shows immediately; the language active when the dialog opened is kept so that Cancel can reload
 * it. Common settings are edited on a clone that OK puts in place of the stored settings and
 * saves, while Cancel leaves the stored settings as they were.
 */
using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.Controls;
using Utility;
using BackupPlan.Common;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace BackupPlan.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Setting.xaml
    /// </summary>
    public partial class Dlg_Setting : BaseDialog
    {
        private LanguageControl _langCtrl;
        /// <summary>
        /// The language active when the dialog opened, which Cancel reloads by name.
        /// </summary>
        private Languagedata _oldLang;
        /// <summary>
        /// A clone of the stored common settings, which replaces them only on OK.
        /// </summary>
        private CommonSettingVM _commVM;

        public Dlg_Setting(LanguageControl langCtrl)
        {
            this.InitializeComponent();

            // Button Build
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Button_Cancel, "str_cancel");

            // Language
            _langCtrl = langCtrl;
            CMB_Lang.ItemsSource = _langCtrl.languages;
            CMB_Lang.SelectedItem = _langCtrl.currentLanguage;

            _oldLang = _langCtrl.currentLanguage;

            // Common Setting
            _commVM = SettingCtrl.Settings.CommonSetting.Clone();
            // The checkbox binds to the clone, not to the stored settings.
            CB_Enable_Start.DataContext = _commVM;
        }

        #region "Function"
        public override bool On_Button_OK_Click()
        {
            // The clone goes into Settings before SaveSetting runs, so the save includes the
            // edits.
            SettingCtrl.Settings.CommonSetting = _commVM;
            SettingCtrl.Settings.SaveSetting();

            return base.On_Button_OK_Click();
        }

        public override bool On_Button_Cancel_Click()
        {
            _langCtrl.LoadLanguage(_oldLang.name);
            return base.On_Button_Cancel_Click();
        }
        #endregion

        #region "Event"
        private void On_CMB_Lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box index picks the language, so the combo items must stay in the order of
            // the languages list it was given.
            Languagedata newLang = _langCtrl.Get_Lang_Data(CMB_Lang.SelectedIndex);
            _langCtrl.LoadLanguage(newLang.name);
        }
        #endregion
    }
}
