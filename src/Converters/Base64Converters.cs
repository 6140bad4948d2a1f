/*
 * Converts bound values for WPF: base64 strings become bitmaps with a fallback image, bools become
 * Visibility, and an empty string becomes a margin. Alongside these sit a depth-first visual-tree
 * search for a typed, optionally named child, and a helper that round-trips text through UTF-8
 * base64. No type keeps state between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MusicApp.Converters
{
    public class Base64ToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string base64String && !string.IsNullOrEmpty(base64String))
            {
                try
                {
                    // Malformed base64 throws FormatException here, and bytes that aren't a
                    // decodable image throw at EndInit; both reach the catch below.
                    byte[] binaryData = System.Convert.FromBase64String(base64String);
                    using (var ms = new MemoryStream(binaryData))
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = ms;
                        // OnLoad makes EndInit read the whole stream into the bitmap, so the image
                        // keeps its pixels after the using block disposes the MemoryStream.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        return image;
                    }
                }
                catch
                {
                    // A converter parameter, when given, is taken as a relative or absolute image
                    // URI; otherwise the default disk image path is used.
                    return new BitmapImage(new Uri(parameter?.ToString() ?? "/Images/ImgDisk.png", UriKind.RelativeOrAbsolute));
                }
            }
            // Null, non-string and empty values get the same fallback image as a failed decode.
            return new BitmapImage(new Uri(parameter?.ToString() ?? "/Images/ImgDisk.png", UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any non-bool counts as false; Collapsed, unlike Hidden, also gives up the
            // element's layout space.
            return value is bool boolValue && boolValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }

    public static class ControlExtensions
    {
        /// <summary>
        /// Searches children in order, descending into any child that isn't a T before moving on to
        /// its next sibling. With an empty childName the first T found wins; otherwise a T must be
        /// a FrameworkElement with that Name, and a T with another name is passed over without
        /// searching below it. Returns null when nothing matches.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent is valid.
            if (parent == null) return null;
            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                if (!(child is T childType))
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);
                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }
    }

    public class Base64Converter
    {
        /// <summary>
        /// A null input throws from GetBytes; for example "ab" encodes to "YWI=".
        /// </summary>
        public string ToBase64(string input) => Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        public string FromBase64(string base64String)
        {
            // Invalid base64 throws FormatException before any UTF-8 decoding.
            var bytes = Convert.FromBase64String(base64String);
            return Encoding.UTF8.GetString(bytes);
        }
    }

    public class ImageUrlToMarginConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null fails the string pattern, so only an actual empty string gets the 20 margin;
            // null and "x" both get 0.
            if (value is string url && string.IsNullOrEmpty(url))
            {
                // Empty URL → Add margin
                return new Thickness(20);
            }
            else
            {
                // Non-empty URL → No margin
                return new Thickness(0);
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value; // Not needed for one-way binding
        }
    }
}
