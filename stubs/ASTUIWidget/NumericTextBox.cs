// Stand-in for the outside ASTUIWidget library: a text box that takes digits only.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASTUIWidget
{
    /// <summary>
    /// A TextBox that accepts only the digits 0-9, from typing, pasting and dropping.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        #region Constructor
        /// <summary>
        /// Creates the box with the input method off and a check on pasted text.
        /// </summary>
        public NumericTextBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            DataObject.AddPastingHandler(this, On_Pasting);
        }
        #endregion

        #region Input filtering
        /// <summary>
        /// Drops typed text that is not all digits.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!Is_Digits(e.Text))
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Drops the space key, which does not come through text input.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewKeyDown(e);
        }

        private void On_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetDataPresent(DataFormats.UnicodeText)
                ? e.DataObject.GetData(DataFormats.UnicodeText) as string
                : null;
            if (!Is_Digits(text))
            {
                e.CancelCommand();
            }
        }

        private static bool Is_Digits(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
