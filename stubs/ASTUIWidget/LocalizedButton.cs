// Stand-in for the outside ASTUIWidget library: helper shared by its windows to make a button
// captioned by a language resource key.
using System.Windows;
using System.Windows.Controls;

namespace ASTUIWidget
{
    /// <summary>
    /// Creates buttons whose caption is a resource of the program's language dictionary.
    /// </summary>
    internal static class LocalizedButton
    {
        /// <summary>
        /// A button showing the resource named by key; the caption follows language changes.
        /// </summary>
        internal static Button Create(string key, RoutedEventHandler onClick)
        {
            Button button = new Button
            {
                MinWidth = 80,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(10, 2, 10, 2)
            };
            Set_Caption(button, key);
            button.Click += onClick;
            return button;
        }

        /// <summary>
        /// Captions the button with the resource named by key.
        /// </summary>
        internal static void Set_Caption(Button button, string key)
        {
            button.SetResourceReference(ContentControl.ContentProperty, key);
        }
    }
}
