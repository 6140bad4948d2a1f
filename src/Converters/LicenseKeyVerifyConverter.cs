/*
 * Maps a count to a flag for bindings, where any positive number gives true and zero or a negative
 * number gives false. Going back, true becomes 1 and false becomes 0.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MusicApp.Converters
{
	public class LicenseKeyVerifyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				// Null converts to 0, which gives false.
				var count = System.Convert.ToInt32(value);
				return count > 0;
			}
			catch (InvalidCastException)
			{
				// Only InvalidCastException is caught, so non-numeric text still throws
				// FormatException.
				return DependencyProperty.UnsetValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool status = System.Convert.ToBoolean(value);
			return status ? 1 : 0;
		}
	}
}
