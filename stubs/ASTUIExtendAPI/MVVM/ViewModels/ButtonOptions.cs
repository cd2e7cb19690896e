// Stand-in for the outside ASTUIExtendAPI library: the buttons of a BaseDialog's button bar.
using System;

namespace ASTUIExtendAPI.MVVM.ViewModels
{
    /// <summary>
    /// Buttons of a dialog's button bar, combinable as flags. Each button has two spellings.
    /// </summary>
    [Flags]
    public enum ButtonOptions
    {
        /// <summary>
        /// The OK (confirm) button.
        /// </summary>
        OK = 1,

        /// <summary>
        /// The Cancel button.
        /// </summary>
        Cancel = 2,

        /// <summary>
        /// Second spelling of OK.
        /// </summary>
        Button_OK = OK,

        /// <summary>
        /// Second spelling of Cancel.
        /// </summary>
        Button_Cancel = Cancel
    }
}
