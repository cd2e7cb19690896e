// Stand-in for the outside ASTUIWidget library: entry point that runs a wizard modally.
using System;
using System.Windows;

namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// Runs a wizard: a modal window showing one page at a time with Back, Next/Finish and Cancel.
    /// </summary>
    public static class Wizard
    {
        /// <summary>
        /// Shows the wizard modally, owned by owner, starting at firstPage; resizable lets the
        /// user resize its window. Returns Finish when the last page's On_Finish succeeds.
        /// </summary>
        public static WizardResult Show(Window owner, BaseWizardPage firstPage, bool resizable)
        {
            if (firstPage == null)
            {
                throw new ArgumentNullException("firstPage");
            }

            try
            {
                WizardWindow window = new WizardWindow(owner, firstPage, resizable);
                window.ShowDialog();
                return window.Result;
            }
            finally
            {
                BaseWizardPage.Clear_Wizard_Data();
            }
        }
    }
}
