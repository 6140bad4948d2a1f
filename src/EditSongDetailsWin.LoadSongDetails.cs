/*
 * Fills the song-details edit window from one song's stored record. It first asks the SQLite
 * manager for the database row of the regular song or the version song, and falls back to the
 * in-memory object when no row comes back. Controls are then filled from that object through
 * dynamic member access. Any exception is shown in an error message box.
 */
using Microsoft.VisualBasic;
using MusicApp.Models;
using Newtonsoft.Json;
using System;
using System.Data.SQLite;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWin.xaml
    /// </summary>
    public partial class EditSongDetailsWin : Window
    {
        private void LoadSongDetails()
        {
            try
            {
                // When both _Song and _SelectedVersionSong are null, metadata stays null; _Song is
                // checked first.
                dynamic metadata = null;
                if (_Song != null)
                {
                    metadata = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId);
                }
                else if (_SelectedVersionSong != null)
                {
                    metadata = config._SqliteManager.GetSingleDataFromVersionMusicTable(_SelectedVersionSong.VersionSongId);
                }
                dynamic objTocopy = null;
                if (metadata!=null)
                {
                    objTocopy = metadata;
                }
                else if(_Song != null)
                {
                    objTocopy = _Song;
                }
                else if (_SelectedVersionSong != null)
                {
                    objTocopy = _SelectedVersionSong;
                }

                // The chosen source is serialized before any control is filled, so metadataJson
                // holds the values as they were loaded.
                metadataJson = JsonConvert.SerializeObject(objTocopy);

                // If no source was found, objTocopy is null and this dynamic access throws, which
                // the catch below reports.
                TxtSongTitle.Text = objTocopy.FileName;
                // HasProperty guards members the chosen source may lack, because reading a missing
                // member through dynamic throws.
                if (HasProperty(objTocopy, "ISRC"))
                    TxtISRC.Text = objTocopy.ISRC;

                // The imported date wins over the recorded date. When neither is set, the date
                // shows "-" and LblSongDate keeps its previous text.
                if (HasProperty(objTocopy, "DateImported") && objTocopy.DateImported != null)
                {
                    LblSongDate.Content = "Imported Date : ";
                    TxtSongDate.Content = objTocopy.DateImported.ToString();
                }
                else
                {
                    if (HasProperty(objTocopy, "DateRecorded") && objTocopy.DateRecorded != null)
                    {
                        LblSongDate.Content = "Recorded Date : ";
                        TxtSongDate.Content = objTocopy.DateRecorded.ToString();
                    }
                    else
                    {
                        TxtSongDate.Content = "-";
                    }
                    
                }

                
                // A style not found in Utility.Styles is shown as "Blank".
                dynamic StyleList = Utility.Styles.Contains(objTocopy.Style);
                CmbStyle.Text = StyleList != false ? objTocopy.Style : "Blank";
                // Stored numeric values are used directly as item indexes, so they must match the
                // order of the combo box items.
                CmbTempo.SelectedIndex = objTocopy.Tempo;
                if (HasProperty(objTocopy, "Mood1"))
                    CmbMood1.SelectedIndex = objTocopy.Mood1;
                if (HasProperty(objTocopy, "Mood2"))
                    CmbMood2.SelectedIndex = objTocopy.Mood2;

                if (!string.IsNullOrEmpty(objTocopy.Lyrics))
                    LoadLyricsIntoRichTextBox(TxtLyrics, objTocopy.Lyrics);

                CmbRating.SelectedIndex = Utility.GetRatingValue(objTocopy.Rating);
                CmbCompleteStatus.SelectedIndex = objTocopy.CompletedStatus;
                CmbRecordStatus.SelectedIndex = objTocopy.RecordingStatus;
                CmbCopyrightStatus.SelectedIndex = objTocopy.CopyrightStatus;
                CmbRegProStatus.SelectedIndex = objTocopy.RegisteredWithPro;

                TxtComments.Text = objTocopy.Comments;

                // FileInfo.Length throws if the file no longer exists; fields set above stay
                // filled when that happens.
                if (!string.IsNullOrEmpty(objTocopy.FilePath))
                {
                    var CurrentSongFilePath = new FileInfo(objTocopy.FilePath);
                    TxtExistingSongFilePath.Text = objTocopy.FilePath;
                    TxtCurrentLength.Text = GetSongLength(CurrentSongFilePath.Extension, objTocopy.FilePath);
                    TxtCurrentFileSize.Text = Utility.ToFileSizeString(CurrentSongFilePath.Length);
                    TxtCurrentFileFormat.Text = CurrentSongFilePath.Extension.ToString();
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is shown, and the window stays partly filled.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
