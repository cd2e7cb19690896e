/*
 * Edits the run mode and schedule of the plan stored in the wizard data under "NewPlan". The
 * constructor takes the plan from that shared data, switches the title for an edit command and
 * binds the page to the plan. On Loaded, the page finds the mode and schedule controls inside the
 * template of CP_ModeProperty and fills them from the plan. On_Next then writes the controls back
 * with SaveSchedToPlan before it opens the source folder page, so that page reads the updated
 * Mode. The mission mode dialog works on the same plan field.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ASTUIWidget;
using ASTUIWidget.Wizards;
using BackupPlan.Common;
using BackupPlan.UI.ViewModel;
using BackupPlan.UI.Dialog;
using Utility;

namespace BackupPlan.UI.Wizard
{
	/// <summary>
	/// Page_Select_PlanMode.xaml 的互動邏輯
	/// </summary>
	public partial class Page_Select_PlanMode : BaseWizardPage
	{
        /// <summary>
        /// The plan being edited, shared through WizardData, so later pages see what
        /// SaveSchedToPlan writes into it.
        /// </summary>
        private Plan.PlanVM _newPlan;
        private Plan.PlanCollection _plans;
        /// <summary>
        /// Weekday items keyed by the localized day name with values 1 to 7, Monday first; a value
        /// minus one is the index into SchedProperty.ScheWeek.
        /// </summary>
        private MultiSelComboBoxVM _scheWeek;
        /// <summary>
        /// Day-of-month items keyed "01" to "31" with values 1 to 31; a value minus one is the
        /// index into SchedProperty.ScheMonth.
        /// </summary>
        private MultiSelComboBoxVM _scheMonth;
        /// <summary>
        /// The template of CP_ModeProperty; the control fields below are looked up in it and stay
        /// null until GetDataTemplateControl runs on Loaded.
        /// </summary>
        private DataTemplate DataTemp;
        #region ----- Define Control -----
        private RadioButton RB_Once;
        private RadioButton RB_Sync;
        private RadioButton RB_Sche;
        private MultiSelectComboBox CB_Weekly;
        private MultiSelectComboBox CB_Monthly;
        private ComboBox CB_Hour;
        private ComboBox CB_Min;
        private DatePicker DATE_Sched;
        #endregion

        public Page_Select_PlanMode()
        {
            this.InitializeComponent();
            
            // The casts throw InvalidCastException if the wizard data holds another type under
            // these keys.
            this._plans = (Plan.PlanCollection)base.WizardData["PlanCollection"];
            this._newPlan = (Plan.PlanVM)base.WizardData["NewPlan"];
            string title = (string)base.WizardData["CmdType"];

            // Only an edit command changes the title; otherwise the title set in XAML stays.
            if ("CmdKey_Plan_Edit" == title) 
            {
                base.Title = this.TXT_Title.Title = LanguageControl.Get_String("str_edit_wizard");
            }
            
            this.DataContext = this._newPlan;
            // Next needs no choice on this page, because SaveSchedToPlan falls back to the once
            // mode when neither the sync nor the scheduled button is checked.
            base.CanGoToNextPage = true;
        }

        #region ----- Override Function -----
        public override bool On_Next()
        {
            // Saved before navigation, so the next page, which reads Mode, gets the choice made
            // here.
            this.SaveSchedToPlan();

            // Both branches open the same page; only a Target of 3 passes true as the second
            // argument.
            if (this._newPlan.Target == 3)
            {
                base.Go_To_Next_Page(new Page_Select_SourceFolder(), true);
            }
            else
            {
                base.Go_To_Next_Page(new Page_Select_SourceFolder(), false);
            }
            return true;
        }
        #endregion

        #region ----- Control Events Handler -----
        private void On_Page_Loaded (object sender, RoutedEventArgs e)
        {
            // GetDataTemplateControl must run before InitSchedControls, which uses the fields it
            // sets; in the other order the first control access throws NullReferenceException.
            this.CP_ModeProperty.DataContext = _newPlan;

            this.GetDataTemplateControl();
            this.InitSchedControls();
        }
        private void On_Btn_MissionMode (object sender, RoutedEventArgs e)
        {
            // The plan field is passed by ref, so the dialog's constructor can assign another plan
            // object to _newPlan.
            new Dlg_Mission_Mode ((string)base.WizardData["CmdType"], ref this._newPlan) 
            { Owner = Window.GetWindow(this) }.ShowBaseDialog();
        }
        #endregion
		
        #region ----- InitControl Functions -----
        private void GetDataTemplateControl ()
        {
            this.DataTemp             = this.CP_ModeProperty.ContentTemplate;
            // Each lookup uses "as", so a named element of another type leaves its field null.
            this.RB_Once              = this.DataTemp.FindName("RB_Once", this.CP_ModeProperty)  as RadioButton;
            this.RB_Sync              = this.DataTemp.FindName("RB_Sync", this.CP_ModeProperty)  as RadioButton;
            this.RB_Sche              = this.DataTemp.FindName("RB_Sche", this.CP_ModeProperty)  as RadioButton;
            this.CB_Weekly            = this.DataTemp.FindName("CB_Weekly", this.CP_ModeProperty)    as MultiSelectComboBox;
            this.CB_Monthly           = this.DataTemp.FindName("CB_Monthly", this.CP_ModeProperty)   as MultiSelectComboBox;
            this.CB_Hour              = this.DataTemp.FindName("CB_Hour", this.CP_ModeProperty)  as ComboBox;
            this.CB_Min               = this.DataTemp.FindName("CB_Min", this.CP_ModeProperty)   as ComboBox;
            this.DATE_Sched           = this.DataTemp.FindName("DATE_Sched", this.CP_ModeProperty)   as DatePicker;
        }
        private void InitSchedControls ()
        {
            // New view models are built on every Loaded event, and the hour and minute lists are
            // cleared before they are filled, so a second Loaded shows the same entries.
            this._scheWeek    = new MultiSelComboBoxVM();
            this._scheMonth   = new MultiSelComboBoxVM();
            
            this._scheWeek.Items.Add(LanguageControl.Get_String("str_mode_mon"), 1);
            this._scheWeek.Items.Add(LanguageControl.Get_String("str_mode_tue"), 2);
            this._scheWeek.Items.Add(LanguageControl.Get_String("str_mode_wed"), 3);
            this._scheWeek.Items.Add(LanguageControl.Get_String("str_mode_thu"), 4);
            this._scheWeek.Items.Add(LanguageControl.Get_String("str_mode_fri"), 5);
            this._scheWeek.Items.Add(LanguageControl.Get_String("str_mode_sat"), 6);
            this._scheWeek.Items.Add(LanguageControl.Get_String("str_mode_sun"), 7);

            // ScheWeek[i] marks the day whose value is i + 1; for example, ScheWeek[2] true
            // selects the item with value 3, Wednesday. Values 1 to 7 were all added just above,
            // so the lookup finds an item.
            for (int i = 0; i < 7; i++)
            {
                if (this._newPlan.SchedProperty.ScheWeek[i])
                {
                    var filter = from x in this._scheWeek.Items where ((int)x.Value == (i + 1)) select x;
                    string key = filter.FirstOrDefault().Key;
                    this._scheWeek.SelectedItems.Add(key, (i + 1));
                }
            }

            // "{0:00}" pads to two digits, so 5 becomes "05".
            for (int i = 1; i <= 31; i++)
            {
                this._scheMonth.Items.Add(string.Format("{0:00}", i), i);
            }

            // ScheMonth[i] marks day i + 1; for example, ScheMonth[14] true selects "15".
            for (int i = 0; i < 31; i++)
            {
                if (this._newPlan.SchedProperty.ScheMonth[i])
                {
                    var filter = from x in this._scheMonth.Items where ((int)x.Value == (i + 1)) select x;
                    string key = filter.FirstOrDefault().Key;
                    this._scheMonth.SelectedItems.Add(key, (i + 1));
                }
            }

            this.CB_Hour.Items.Clear();
            for (int i = 0; i < 24; i++)
            {
                this.CB_Hour.Items.Add(string.Format("{0:00}", i));
            } 

            this.CB_Min.Items.Clear();
            for (int i = 0; i < 60; i++)
            {
                this.CB_Min.Items.Add(string.Format("{0:00}", i));
            }

            // The stored mode, time and date are shown; the list index is the hour or minute.
            this.RB_Once.IsChecked = (this._newPlan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_BACKUP_ONCE);
            this.RB_Sync.IsChecked = (this._newPlan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS);
            this.RB_Sche.IsChecked = (this._newPlan.Mode == (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED);
            this.CB_Hour.SelectedIndex = this._newPlan.SchedProperty.Hour;
            this.CB_Min.SelectedIndex = this._newPlan.SchedProperty.Min;
            // A Year of 0 means no stored date, and the picker stays empty; otherwise Month and
            // Day must form a valid date for that year, or the DateTime constructor throws
            // ArgumentOutOfRangeException.
            if (this._newPlan.SchedProperty.Year != 0)
            {
                this.DATE_Sched.SelectedDate = new DateTime(this._newPlan.SchedProperty.Year, this._newPlan.SchedProperty.Month, this._newPlan.SchedProperty.Day);
            }

            // The sources and selections are attached only after both view models are filled.
            this.CB_Weekly.ItemsSource = this._scheWeek.Items;
            this.CB_Weekly.SelectedItems = this._scheWeek.SelectedItems;

            this.CB_Monthly.ItemsSource = this._scheMonth.Items;
            this.CB_Monthly.SelectedItems = this._scheMonth.SelectedItems;
        }
        #endregion
        
        #region ----- Save Config to Memory before NextPage -----
        /// <summary>
        /// Writes the controls back into the plan. The weekday and month arrays are cleared and
        /// then set from the selections; for example, Monday and Friday give ScheWeek true, false,
        /// false, false, true, false, false.
        /// </summary>
        private void SaveSchedToPlan()
        {
            // Mode is written first, because SchedProperty's getter clears the date and time of a
            // plan whose Mode is not scheduled.
            if (this.RB_Sync.IsChecked == true)
            {
                this._newPlan.Mode = (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SYNCHRONOUS;
            }
            else if (this.RB_Sche.IsChecked == true)
            {
                this._newPlan.Mode = (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_SCHEDULED;
            }
            else
            {
                this._newPlan.Mode = (int)CommDef.ID_BACKUP_MODE.BACKUP_MODE_BACKUP_ONCE;
            }

            // Without this reset, a day removed from the selection would stay true in the plan.
            for (int i = 0; i < 7; i++)
            {
                this._newPlan.SchedProperty.ScheWeek[i] = false;
            }

            for (int i=0; i < 31; i++)
            {
                this._newPlan.SchedProperty.ScheMonth[i] = false;
            }

            // Value minus one is the array index: Sunday, value 7, sets ScheWeek[6].
            foreach (var item in this._scheWeek.SelectedItems)
            {
                this._newPlan.SchedProperty.ScheWeek[(int)item.Value-1] = true;
            }

            foreach (var item in this._scheMonth.SelectedItems)
            {
                this._newPlan.SchedProperty.ScheMonth[(int)item.Value-1] = true;
            }
            
            // With no entry selected, SelectedIndex is -1 and that value is stored.
            this._newPlan.SchedProperty.Hour = this.CB_Hour.SelectedIndex;
            this._newPlan.SchedProperty.Min = this.CB_Min.SelectedIndex;

            // With no date picked, the stored Year, Month and Day are left as they were.
            DateTime? dt = DATE_Sched.SelectedDate;
            if (dt != null)
            {
                this._newPlan.SchedProperty.Year    = dt.Value.Year;
                this._newPlan.SchedProperty.Month   = dt.Value.Month;
                this._newPlan.SchedProperty.Day     = dt.Value.Day;
            }
        }
        #endregion
        
    }//Page_Select_PlanMode Class
}//BackupPlan.UI.Wizard namepace
