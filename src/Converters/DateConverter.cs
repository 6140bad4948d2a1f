/*
 * Formats a bound Unix timestamp for display, and passes null through unchanged.
 */
using MusicApp.Models;
using System;
using System.Windows.Data;

namespace MusicApp.Converters
{
	internal class DateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				// The value goes to Int64, Utility turns it into a DateTime, and the format uses
				// the current culture's month abbreviation with a 12-hour clock, e.g. "05/Mar/24
				// 01:05:09".
				return Utility.ConvertFromUnixTimeToDT(System.Convert.ToInt64(value)).ToString("dd/MMM/yy hh:mm:ss");
			}
			else
			{
				return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
