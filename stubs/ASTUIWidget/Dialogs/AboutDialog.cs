// Stand-in for the outside ASTUIWidget library: the program's About window.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace ASTUIWidget.Dialogs
{
    /// <summary>
    /// A window showing the program's logo, product name and version, with an OK button.
    /// </summary>
    public class AboutDialog : Window
    {
        #region Constructor
        /// <summary>
        /// Builds the window with the given title. iconPath names the logo image; a relative
        /// path is taken from the program's folder. No logo is shown when it cannot be found.
        /// </summary>
        public AboutDialog(string title, string iconPath)
        {
            Title = title ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MinWidth = 320;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Assembly entry = Assembly.GetEntryAssembly();

            StackPanel texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(new TextBlock
            {
                Text = Get_Product_Name(entry),
                FontSize = 16,
                FontWeight = FontWeights.Bold
            });
            texts.Children.Add(new TextBlock
            {
                Text = entry != null ? entry.GetName().Version.ToString() : string.Empty,
                Margin = new Thickness(0, 4, 0, 0)
            });

            StackPanel body = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(15)
            };
            ImageSource logo = Load_Logo(iconPath);
            if (logo != null)
            {
                body.Children.Add(new Image
                {
                    Source = logo,
                    Width = 64,
                    Height = 64,
                    Stretch = Stretch.Uniform,
                    Margin = new Thickness(0, 0, 15, 0)
                });
            }
            body.Children.Add(texts);

            Button okButton = LocalizedButton.Create("str_ok", delegate { Close(); });
            okButton.IsDefault = true;
            okButton.HorizontalAlignment = HorizontalAlignment.Right;
            okButton.Margin = new Thickness(10, 0, 10, 10);

            DockPanel layout = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(okButton, Dock.Bottom);
            layout.Children.Add(okButton);
            layout.Children.Add(body);
            Content = layout;
        }
        #endregion

        #region Helpers
        private static string Get_Product_Name(Assembly entry)
        {
            if (entry == null)
            {
                return string.Empty;
            }

            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyProductAttribute));
            if (product != null && !string.IsNullOrEmpty(product.Product))
            {
                return product.Product;
            }

            return entry.GetName().Name;
        }

        /// <summary>
        /// Loads the image from the file; when no such file exists, from the program's own
        /// resources under the same relative path (leading "..\" and ".\" dropped).
        /// </summary>
        private static ImageSource Load_Logo(string iconPath)
        {
            if (string.IsNullOrEmpty(iconPath))
            {
                return null;
            }

            try
            {
                string path = Path.IsPathRooted(iconPath)
                    ? iconPath
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iconPath);
                path = Path.GetFullPath(path);
                if (File.Exists(path))
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri(path);
                    image.EndInit();
                    return image;
                }

                if (Application.Current != null && !Path.IsPathRooted(iconPath))
                {
                    string relative = iconPath.Replace('\\', '/');
                    while (relative.StartsWith("../", StringComparison.Ordinal) || relative.StartsWith("./", StringComparison.Ordinal))
                    {
                        relative = relative.Substring(relative.IndexOf('/') + 1);
                    }

                    Uri uri = new Uri("pack://application:,,,/" + relative, UriKind.Absolute);
                    StreamResourceInfo resource = Application.GetResourceStream(uri);
                    if (resource != null)
                    {
                        using (Stream stream = resource.Stream)
                        {
                            return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (UriFormatException)
            {
            }
            catch (ArgumentException)
            {
            }

            return null;
        }
        #endregion
    }
}
