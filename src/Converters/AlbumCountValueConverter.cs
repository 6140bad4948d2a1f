/*
 * Turns a bound value into a boolean for WPF bindings, and does not support converting back.
 */
using System;
using System.Windows.Data;

namespace MusicApp.Converters
{
	public class AlbumCountValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// System.Convert.ToBoolean gives false for null, reads "True" or "False" text, and
			// throws on any other text.
			if (System.Convert.ToBoolean(value) == true)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
