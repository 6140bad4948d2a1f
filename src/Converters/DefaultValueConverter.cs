/*
 * Gives placeholder text when a bound value is empty, with the kind of field chosen by a
 * DefaultValueConverterEnum passed as the binding parameter. Text that is not empty passes
 * through, except for the DateTime kind, where text that does not parse as a date is shown as a
 * file name without its extension.
 */
using MusicApp.Models;
using System;
using System.Windows.Data;

namespace MusicApp.Converters
{
	public class DefaultValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string text = value == null ? String.Empty : value.ToString();

			// The cast sits outside the try, so a missing or wrong-typed parameter throws to the
			// binding.
			DefaultValueConverterEnum defaultConverter = (DefaultValueConverterEnum)parameter;

			// This is returned when the text is empty and the enum value has no placeholder case,
			// such as DateTime.
			string defaultValue = "...";

			try
			{
				if (String.IsNullOrEmpty(text))
				{
					switch (defaultConverter)
					{
						case DefaultValueConverterEnum.SongTitle:
							return "Unnamed Song";
						case DefaultValueConverterEnum.LyricsTitle:
						case DefaultValueConverterEnum.Lyrics:
							return "No lyrics have been added so far...";
						case DefaultValueConverterEnum.Comments:
							return "No comments have been added so far...";
						default:
							break;
					}
				}
				else
				{
					if (defaultConverter == DefaultValueConverterEnum.DateTime)
					{
						// The value may be a file name instead of a date
						DateTime DateResult;

						if (DateTime.TryParse(text, out DateResult))
						{
							defaultValue = text;
						}
						else
						{
							// For example, "take1.wav" becomes "take1".
							defaultValue = System.IO.Path.GetFileNameWithoutExtension(text);
						}
					}
					else
					{
						defaultValue = text;
					}
				}
			}
			catch (Exception ex)
			{
				defaultValue = text;
			}

			return defaultValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
