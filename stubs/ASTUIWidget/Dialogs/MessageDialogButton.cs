// Stand-in for the outside ASTUIWidget library: the buttons of a MessageDialog.
namespace ASTUIWidget.Dialogs
{
    /// <summary>
    /// Buttons shown by MessageDialog.
    /// </summary>
    public enum MessageDialogButton
    {
        /// <summary>
        /// An OK button only.
        /// </summary>
        OK,

        /// <summary>
        /// Yes and No buttons (a question).
        /// </summary>
        YesNo
    }
}
