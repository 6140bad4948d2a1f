/*
 * Backs a song-details edit window. InitializeComboboxes binds the shared option lists and then
 * calls LoadSongData to show the song's file name. GetSongLength reads an audio file's duration as
 * hh:mm:ss. CompareVersionDetails checks the version list rows against originalVersionList, which
 * must already be filled. Most methods swallow exceptions, so a failure leaves fields unchanged.
 */
using MusicApp.Models;
using MusicApp.Models.VersionModel;
using NAudio.FileFormats.Mp3;
using NAudio.Utils;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Management;
using System.Media;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using VersionModel = MusicApp.Models.VersionModel;

namespace MusicApp
{
	public partial class EditSongDetailsWin : Window
	{
		/// <summary>
		/// Uses reflection on the runtime type, so only public properties declared on that type are
		/// found, not members added dynamically.
		/// </summary>
		private bool HasProperty(dynamic obj, string propertyName)
		{
			return obj.GetType().GetProperty(propertyName) != null;
		}

		/// <summary>
		/// Returns "00:00:00" for an empty path, an unsupported extension, or any reader failure;
		/// ToUpper makes the extension check case-insensitive, so ".mp3" works.
		/// </summary>
		private string GetSongLength(string extention, string filePath)
		{
			string duration = "00:00:00";

			try
			{
				if (!string.IsNullOrEmpty(filePath))
				{
					if (extention.ToUpper() == ".MP3")
					{
						using (Mp3FileReader reader = new Mp3FileReader(filePath))
						{
							TimeSpan totalTime = reader.TotalTime;

							// For example, 3 minutes 5 seconds gives "00:03:05".
							duration = totalTime.Hours.ToString("00") + ":" + totalTime.Minutes.ToString("00") + ":" + totalTime.Seconds.ToString("00");
							return duration;
						}
					}
					else if (extention.ToUpper() == ".WAV")
					{
						using (CueWaveFileReader reader = new CueWaveFileReader(filePath))
						{
							TimeSpan totalTime = reader.TotalTime;

							duration = totalTime.Hours.ToString("00") + ":" + totalTime.Minutes.ToString("00") + ":" + totalTime.Seconds.ToString("00");
							return duration;
						}
					}
					else if (extention.ToUpper() == ".M4A")
					{
						// Media Foundation must be started before MediaFoundationReader can open
						// the file, and it is shut down after the reader is disposed.
						NAudio.MediaFoundation.MediaFoundationApi.Startup();

						using (MediaFoundationReader reader = new MediaFoundationReader(filePath))
						{
							TimeSpan totalTime = reader.TotalTime;

							duration = totalTime.Hours.ToString("00") + ":" + totalTime.Minutes.ToString("00") + ":" + totalTime.Seconds.ToString("00");
						}

						NAudio.MediaFoundation.MediaFoundationApi.Shutdown();
					}
					else
					{
						return duration;
					}
				}
			}
			catch (Exception)
			{
			}

			return duration;
		}

		private void UpdateRecordingSection(bool enableRecordingSection)
		{
		}


		private void InitializeComboboxes()
		{
			try
			{
				CmbStyle.ItemsSource = Utility.Styles;
				CmbRating.ItemsSource = Utility.Ratings;
				CmbTempo.ItemsSource = Utility.Tempos;
				CmbMood1.ItemsSource = Utility.Moods;
				CmbMood2.ItemsSource = Utility.Moods;

				// Only the first four completed-status entries are offered.
				CmbCompleteStatus.ItemsSource = Utility.SongCompletedStatus.Take(4).ToList();
				CmbRecordStatus.ItemsSource = Utility.RecordStatus;
				CmbCopyrightStatus.ItemsSource = Utility.CopyrightStatus;
				CmbRegProStatus.ItemsSource = Utility.RegisteredWithProStatus;

				// The song is loaded only after every list is bound; an exception in either step
				// is swallowed and leaves the window partly filled.
				LoadSongData();
			}
			catch (Exception)
			{
			}
		}


		private void LoadSongData()
		{
			try
			{
				// With no song, both text fields keep their current values.
				if (_Song != null)
				{
					TxtSongTitle.Text = _Song.FileName;
					originalSong.Text = _Song.FileName;
				}
			}
			catch (Exception)
			{
			}
		}



		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Closing goes through the cancel handler, so both paths behave alike.
				BtnCancel_Click(sender, e);
			}
			catch (Exception) { }
		}




		/// <summary>
		/// Compares only sentTo and changes, position by position, so reordered rows count as
		/// changed; any exception returns false, meaning no changes.
		/// </summary>
		public bool CompareVersionDetails()
		{
			try
			{
				// Snapshots the list's current rows; a row count differing from
				// originalVersionList counts as changed.
				currentVersionList = versionList.Items.Cast<VersionModel.VersionData>().ToList();
				if (currentVersionList.Count != originalVersionList.Count)
				{
					return true;
				}

				for (int i = 0; i < originalVersionList.Count; i++)
				{
					var originalItem = originalVersionList[i];
					// Row counts match here, so the index is in range.
					var currentItem = currentVersionList[i];

					// string.Equals treats two nulls as equal, but null and "" as different.
					if (!string.Equals(originalItem.sentTo, currentItem.sentTo) ||
						!string.Equals(originalItem.changes, currentItem.changes))
                    {
						return true;
					}
				}

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}




	}


}
