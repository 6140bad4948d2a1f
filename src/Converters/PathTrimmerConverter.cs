/*
 * Shortens long paths for display by keeping their first and last 35 characters around "...", and
 * returns an empty string for null or empty values.
 */
using System;
using System.Windows.Data;

namespace MusicApp.Converters
{
	class PathTrimmerConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return "";
			}
			else
			{
				try
				{
					string path = value.ToString();
					if (!string.IsNullOrEmpty(path))
					{
						string trimmedpath = path;
						// A 100-character path becomes 35 + 3 + 35 = 73 characters. Paths of 70 or
						// fewer characters are left whole, which keeps both Substring calls in
						// range.
						if (path.Length > 70)
						{
							trimmedpath = path.Substring(0, 35) + "..." + path.Substring(path.Length - 35, 35);
						}

						return trimmedpath;
					}
				}
				catch (Exception ex)
				{

				}
				return "";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
