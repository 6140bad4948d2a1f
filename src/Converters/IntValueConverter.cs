/*
 * Converts between stored integer codes and display names, with the ConverterEnum binding
 * parameter choosing which Utility lookup is used. Convert only handles int values and returns
 * "Blank" for null, for other types, or for a parameter that has no case. ConvertBack turns null
 * or "Blank" into null, turns a single digit straight into its number, and sends other text
 * through the matching Utility index lookup.
 */
using MusicApp.Models;
using System;
using System.Windows;
using System.Windows.Data;

namespace MusicApp.Converters
{
	public class IntValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// This is the result for null, for a value that is not an int, and for a parameter
			// value with no case in the switch.
			string result = "Blank";

			if (value != null)
			{
				int? resultNull;

				resultNull = null;

				if (value is int)
				{
					resultNull = (int)value;
				}
				else if (value is int?)
				{
					resultNull = (int?)value;
				}

				if (resultNull != null)
				{
					int items = (int)resultNull;

					// The cast throws if the parameter is not a ConverterEnum, and each case hands
					// the code to its own Utility name lookup.
					switch ((ConverterEnum)parameter)
					{
						case ConverterEnum.Style:
							return Utility.GetStyleName(items);
						case ConverterEnum.Tempo:
							return Utility.GetTempoName(items);
						case ConverterEnum.Rating:
							return Utility.GetRatingValuefortables(items);
						case ConverterEnum.SongLengthToTime:
							return Utility.ToSongLengthToTime(items);
						case ConverterEnum.CompletedStatus:
							return Utility.GetCompletedStatusName(items);
						case ConverterEnum.RecordStatus:
							return Utility.GetRecordStatusName(items);
						case ConverterEnum.Copyrightstatus:
							return Utility.GetCopyrightStatusName(items);
						case ConverterEnum.RegisterdwithPro:
							return Utility.GetRegisteredWithProStatusName(items);
						case ConverterEnum.songResponse:
							return Utility.GetRegisteredWithResponseText(items);
						case ConverterEnum.songFollowupDetails:
							return Utility.GetRegisteredWithFollowupDetailsText(items);
						case ConverterEnum.otherDetails:
							return Utility.GetRegisteredWithotherDetailsText(items);
						case ConverterEnum.sessionProDetails:
							return Utility.GetSessionProDetailsText(items);
						case ConverterEnum.signedOneStopDetails:
							return Utility.GetSignedOneStopDetailsText(items);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Null and "Blank" go back as null, so a nullable source property is cleared rather than
		/// set to a code.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value.ToString() == "Blank")
			{
				return null;
			}

			// A single digit, such as a rating shown by Convert, goes back as that number.
			string text = value.ToString();
			// Digits skip the parameter switch, so "3" goes back as 3 whatever the field kind.
			if (text == "0" || text == "1" || text == "2" || text == "3" || text == "4" || text == "5" || text == "6" || text == "7" || text == "8" || text == "9")
			{
				int result;

				if (value != null && int.TryParse(value.ToString(), out result))
				{
					return result;
				}
			}
			else
			{
				// items starts at 0, so a parameter that has no case below, such as
				// SongLengthToTime or songResponse, converts back to 0.
				int items = 0;
				if (value.ToString() != "Blank")
				{
					// Here the cast throws if the parameter is not a ConverterEnum.
					ConverterEnum type = (ConverterEnum)parameter;

					switch (type)
					{
						case ConverterEnum.Style:
							items = Utility.GetStyleIndex(value.ToString());
							break;
						case ConverterEnum.Tempo:
							items = Utility.GetTempoIndex(value.ToString());
							break;
						case ConverterEnum.Rating:
							items = Utility.GetRatingIndex(value.ToString());
							break;
						case ConverterEnum.CompletedStatus:
							items = Utility.GetCompleteStatusIndex(value.ToString());
							break;
						case ConverterEnum.RecordStatus:
							items = Utility.GetRecordStatusIndex(value.ToString());
							break;
						case ConverterEnum.Copyrightstatus:
							items = Utility.GetCopyrightStatusIndex(value.ToString());
							break;
						case ConverterEnum.RegisterdwithPro:
							items = Utility.GetRegisteredWithProStatusIndex(value.ToString());
							break;
						case ConverterEnum.sessionProDetails:
							items = Utility.GetSessionProDetailsIndex(value.ToString());
							break;
						case ConverterEnum.signedOneStopDetails:
							items = Utility.GetSignedOneStopDetailsIndex(value.ToString());
							break;
					}

					int result;

					// Parsing items' own text always succeeds, so this returns the index that the
					// lookup produced.
					if (int.TryParse(items.ToString(), out result))
					{
						return result;
					}
				}

			}

			return DependencyProperty.UnsetValue;
		}
	}
}
