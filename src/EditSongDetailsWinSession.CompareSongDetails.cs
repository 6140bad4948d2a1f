/*
 * Compares what the edit window's controls now hold against the song's stored state, for one tab
 * per call, and reports whether anything differs. Song info and lyrics are checked against the
 * JSON in metadataJson, the file path and sessions against rows read through the SQLite manager,
 * and the waveform tab against a temporary recording file. Each difference found is written as an
 * "old -> new" line into a text buffer. That buffer is saved to Changes.Txt in the app's music
 * folder only when at least one change turns up. _SelectedTab must be set before the call, because
 * only the branch matching it runs.
 */
using MusicApp.Models;
using MusicApp.Models.SessionModel;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace MusicApp {
    public partial class EditSongDetailsWinSession : Window {
        /// <summary>
        /// Checks only the fields of the tab in _SelectedTab and returns true when nothing changed,
        /// false when something did. Edits are made to a parsed copy of metadataJson, and that
        /// copy is not returned or saved here.
        /// </summary>
        public async Task<bool> CompareSongDetails() {
            // Path.Combine with a single argument returns that argument as it is, so recordedFile
            // is the temporary recording path itself.
            string recordedFile = Path.Combine(AppInfo.tmpRecordingFile);
            dynamic savedMetadata = JObject.Parse(metadataJson);
            bool changes = false;
            StringBuilder changesSb = new StringBuilder();

            // _SelectedTab is compared with the enum values cast to int; a value that matches no
            // branch leaves changes false, so the call reports no change.
            if (_SelectedTab == (int)GetSongInformationTabs.SongInfo) {
                if (savedMetadata.FileName != TxtSongTitle.Text) {
                    changesSb.AppendLine(string.Format("FileName: {0} -> {1}", savedMetadata.FileName, TxtSongTitle.Text));
                    savedMetadata.FileName = TxtSongTitle.Text;

                    changes = true;
                }

                // The stored style is turned into a plain string first, so the test below compares
                // two strings.
                string style = savedMetadata.Style;

                if (style != CmbStyle.Text) {
                    changesSb.AppendLine(string.Format("Style: {0} -> {1}", savedMetadata.Style, CmbStyle.Text));
                    savedMetadata.Style = CmbStyle.Text;

                    changes = true;
                }

                // Combo boxes are compared by SelectedIndex, so the JSON holds indexes: a stored
                // Tempo of 2 matches the third item, while an empty selection gives -1 and counts
                // as a change against any stored index.
                if (savedMetadata.Tempo != CmbTempo.SelectedIndex) {
                    changesSb.AppendLine(string.Format("Tempo: {0} -> {1}", savedMetadata.Tempo, CmbTempo.SelectedIndex));
                    savedMetadata.Tempo = CmbTempo.SelectedIndex;

                    changes = true;
                }

                if (savedMetadata.Mood1 != CmbMood1.SelectedIndex) {
                    changesSb.AppendLine(string.Format("Mood1: {0} -> {1}", savedMetadata.Mood1, CmbMood1.SelectedIndex));
                    savedMetadata.Mood1 = CmbMood1.SelectedIndex;

                    changes = true;
                }

                if (savedMetadata.Mood2 != CmbMood2.SelectedIndex) {
                    changesSb.AppendLine(string.Format("Mood2: {0} -> {1}", savedMetadata.Mood2, CmbMood2.SelectedIndex));
                    savedMetadata.Mood2 = CmbMood2.SelectedIndex;

                    changes = true;
                }

                if (savedMetadata.CompletedStatus != CmbCompleteStatus.SelectedIndex) {
                    changesSb.AppendLine(string.Format("CompletedStatus: {0} -> {1}", savedMetadata.CompletedStatus, CmbCompleteStatus.SelectedIndex));
                    savedMetadata.CompletedStatus = CmbCompleteStatus.SelectedIndex;

                    changes = true;
                }

                if (savedMetadata.RecordingStatus != CmbRecordStatus.SelectedIndex) {
                    changesSb.AppendLine(string.Format("RecordingStatus: {0} -> {1}", savedMetadata.RecordingStatus, CmbRecordStatus.SelectedIndex));
                    savedMetadata.RecordingStatus = CmbRecordStatus.SelectedIndex;

                    changes = true;
                }

                if (savedMetadata.CopyrightStatus != CmbCopyrightStatus.SelectedIndex) {
                    changesSb.AppendLine(string.Format("CopyrightStatus: {0} -> {1}", savedMetadata.CopyrightStatus, CmbCopyrightStatus.SelectedIndex));
                    savedMetadata.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;

                    changes = true;
                }

                if (savedMetadata.RegisteredWithPro != CmbRegProStatus.SelectedIndex) {
                    changesSb.AppendLine(string.Format("RegisteredWithPro: {0} -> {1}", savedMetadata.RegisteredWithPro, CmbRegProStatus.SelectedIndex));
                    savedMetadata.RegisteredWithPro = CmbRegProStatus.SelectedIndex;

                    changes = true;
                }

                if (savedMetadata.Comments != TxtComments.Text) {
                    changesSb.AppendLine(string.Format("Comments: {0} -> {1}", savedMetadata.Comments, TxtComments.Text));
                    savedMetadata.Comments = TxtComments.Text;

                    changes = true;
                }
            }
            else if (_SelectedTab == (int)GetSongInformationTabs.Waveform) {
                // On this tab a change is judged only by whether the temporary recording file
                // exists, not by what it contains.
                if (File.Exists(recordedFile)) {
                    changesSb.AppendLine("Recording file exists: " + recordedFile);

                    changes = true;
                }
            }
            else if (_SelectedTab == (int)GetSongInformationTabs.Lyrics) {
                // When the stored lyrics token is not a plain string, its ToString text is used.
                string lyrics = savedMetadata.Lyrics as string ?? savedMetadata.Lyrics.ToString();

                // The stored lyrics and the converted editor content get the same entity
                // replacements so that an encoding difference alone, such as "&amp;" against "&",
                // is not reported as an edit.
                lyrics = lyrics.Replace("&copy;", "©").Replace("&nbsp;", " ").Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&apos;", "'");

                // This plain-text form is used only in the change log of the non-HTML branch
                // below.
                string lyricsCurrentContent1 = ConvertHtmlToText(lyrics);
                string lyricsnewcontent = GetRichTextBoxContentAsXaml();

                // The editor content is read as XAML and turned into HTML, so that it can be
                // compared with the stored HTML lyrics.
                string bestLyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(lyricsnewcontent);

                bestLyrics = bestLyrics.Replace("&copy;", "©").Replace("&nbsp;", " ").Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&apos;", "'");

                // This branch compares HTML with HTML when the editor XAML starts with "<" and the
                // stored lyrics contain ">"; otherwise the branch below runs.
                if (lyricsnewcontent.StartsWith("<") == true && lyrics.Contains(">") == true) {
                    ConvertHtmlToText(lyrics);

                    if (lyrics != bestLyrics) {
                        changesSb.AppendLine("Lyrics: " + lyrics + " -> " + bestLyrics);

                        savedMetadata.Lyrics = bestLyrics;
                        changes = true;
                    }
                }
                else if (lyrics != bestLyrics) {

                    // The log shows the stored lyrics as plain text and the editor content as raw
                    // XAML, but the value written back is still the HTML string.
                    changesSb.AppendLine("Lyrics: " + lyricsCurrentContent1 + " -> " + lyricsnewcontent);

                    savedMetadata.Lyrics = bestLyrics;
                    changes = true;
                }
            }
            else if (_SelectedTab == (int)GetSongInformationTabs.Filepath) {
                // The old path comes from the music table row for this song, not from the JSON,
                // and nothing in savedMetadata is updated for this tab.
                string oldFilePath = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId).FilePath;
                string newFilePath = TxtExistingSongFilePath.Text;
                if (oldFilePath != newFilePath) {
                    changesSb.AppendLine("Filepath: " + oldFilePath + " -> " + newFilePath);
                    changes = true;
                }
            }
            else if (_SelectedTab == (int)GetSongInformationTabs.SessionDetails) {
                // When no session rows are loaded in the window, this tab reports no change.
                if (_sessionDetails != null) {
                    SessionDetailsCombine oldSessionDetails = config._SqliteManager.GetAllSessions(_Song.SongId);
                    string descrip = SessionDescriptionTextBox.Text;

                    // With no stored sessions, a filled-in contributor row or a changed
                    // description counts as a change; the blank starter row does not.
                    if (oldSessionDetails.SessionDetails != null && oldSessionDetails.SessionDetails.Count > 0) {
                        // A change is reported if the description differs, the row counts differ,
                        // or any current row has no stored row equal in all eight fields. Because
                        // only this direction is checked, stored rows A and B against current rows
                        // A and A give equal counts with every current row matched, so no change
                        // is reported.
                        changes = (descrip != oldSessionDetails.SessionDescriptions ||
                        _sessionDetails.Count != oldSessionDetails.SessionDetails.Count ||
                        _sessionDetails.Any((newItem =>
                            !oldSessionDetails.SessionDetails.Any(oldItem =>
                                oldItem.FullLegalName == newItem.FullLegalName &&
                                oldItem.Email == newItem.Email &&
                                oldItem.SessionPro == newItem.SessionPro &&
                                oldItem.OtherProText == newItem.OtherProText &&
                                oldItem.SessionIPI == newItem.SessionIPI &&
                                oldItem.Publisher == newItem.Publisher &&
                                oldItem.Split == newItem.Split &&
                                oldItem.SignedOneStop == newItem.SignedOneStop))));
                    }
                    else {
                        // Null descriptions are treated as empty, so null against "" is not a
                        // change.
                        changes = _sessionDetails.Any(s => !s.IsEmpty()) ||
                            (descrip ?? string.Empty) != (oldSessionDetails.SessionDescriptions ?? string.Empty);
                    }
                }
            }

            if (changes == true) {
                // The file is overwritten on each call that finds changes, and nothing is written
                // when there are none.
                File.WriteAllText(AppInfo.AppMusicDirPath + "\\Changes.Txt", changesSb.ToString());
            }

            // The result is the opposite of changes: true means nothing differs on the checked
            // tab.
            return changes == false;
        }
    }
}
