// Stand-in for the outside ASTUIExtendAPI library: the button that closed a BaseDialog.
namespace ASTUIExtendAPI.MVVM.ViewModels
{
    /// <summary>
    /// How a BaseDialog was closed.
    /// </summary>
    public enum ButtonResult
    {
        /// <summary>
        /// Closed by OK.
        /// </summary>
        OK = 1,

        /// <summary>
        /// Second spelling of OK.
        /// </summary>
        Ok = OK,

        /// <summary>
        /// Closed by Cancel or by the window's close box.
        /// </summary>
        Cancel = 2
    }
}
