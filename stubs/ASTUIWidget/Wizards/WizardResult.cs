// Stand-in for the outside ASTUIWidget library: how a wizard ended.
namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// How Wizard.Show ended.
    /// </summary>
    public enum WizardResult
    {
        /// <summary>
        /// The last page's On_Finish succeeded.
        /// </summary>
        Finish,

        /// <summary>
        /// Cancel was pressed or the window was closed.
        /// </summary>
        Cancel
    }
}
