/*
 * Shows an element only when the bound value is the int 0, and collapses it for every other value,
 * including null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MusicApp.Converters
{
	public class ZeroToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// If the value is not an integer, default to Collapsed
			if (value is int intValue && intValue == 0)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		/// <summary>
		/// This converter supports one direction only, so converting back is not possible.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
