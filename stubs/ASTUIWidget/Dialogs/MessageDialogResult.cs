// Stand-in for the outside ASTUIWidget library: the answer given in a MessageDialog.
namespace ASTUIWidget.Dialogs
{
    /// <summary>
    /// The button that closed a MessageDialog.
    /// </summary>
    public enum MessageDialogResult
    {
        /// <summary>
        /// OK was pressed (or an OK-only dialog was closed).
        /// </summary>
        OK,

        /// <summary>
        /// Yes was pressed.
        /// </summary>
        Yes,

        /// <summary>
        /// No was pressed (or a question was closed without an answer).
        /// </summary>
        No
    }
}
