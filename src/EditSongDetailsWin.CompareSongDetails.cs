/*
 * Compares the edit window's controls against the song's saved data, but only for the currently
 * selected tab, and collects each difference as a line of text. The metadata JSON is parsed into a
 * dynamic object. On the meta tab, each differing field is also written back into that parsed
 * object. On the lyrics tab, the stored lyrics and the editor content are both normalised to
 * decoded HTML before comparing. If anything differs, the collected lines are written to
 * Changes.Txt in the music directory. The method returns true only when no difference was found.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.SqlServer.Server;
using MusicApp.Converters;
using System;
using System.IO;
using System.Text;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
namespace MusicApp
{
    /// <summary>

    /// Interaction logic for EditSongDetailsWin.xaml

    /// </summary>

    public partial class EditSongDetailsWin : Window
    {
        /// <summary>
        /// Returns true for "no changes", which is the inverse of the local hasChanges flag, so
        /// callers must read false as "something was edited".
        /// </summary>
        public bool CompareSongDetails()
        {
            // With a single argument, Path.Combine returns that path unchanged, so recordFile is
            // just the temporary recording path.
            string recordFile = Path.Combine(Models.AppInfo.tmpRecordingFile);
            dynamic dataObject = JObject.Parse(metadataJson);
            bool hasChanges = false;
            StringBuilder output = new StringBuilder();

            // Only one tab is checked per call; any other _SelectedTab value skips every branch
            // and returns true.
            if (_SelectedTab == 1) // MetaInfo
            {
                // Each mismatch appends a "Name: old -> new" line and overwrites that field in
                // dataObject with the control's value.
                if (dataObject.FileName != TxtSongTitle.Text)
                {
                    output.AppendLine($"FileName: {dataObject.FileName} -> {TxtSongTitle.Text}");
                    dataObject.FileName = TxtSongTitle.Text;
                    hasChanges = true;
                }
                if (dataObject.Style != CmbStyle.Text)
                {
                    output.AppendLine($"Style: {dataObject.Style} -> {CmbStyle.Text}");
                    dataObject.Style = CmbStyle.Text;
                    hasChanges = true;
                }
                // Combo boxes are compared by SelectedIndex, so the stored value is expected to be
                // the position in the list, and -1 when nothing is selected.
                if (dataObject.Tempo != CmbTempo.SelectedIndex)
                {
                    output.AppendLine($"Tempo: {dataObject.Tempo} -> {CmbTempo.SelectedIndex}");
                    dataObject.Tempo = CmbTempo.SelectedIndex;
                    hasChanges = true;
                }
                if (dataObject.Mood1 != CmbMood1.SelectedIndex)
                {
                    output.AppendLine($"Mood1: {dataObject.Mood1} -> {CmbMood1.SelectedIndex}");
                    dataObject.Mood1 = CmbMood1.SelectedIndex;
                    hasChanges = true;
                }
                if (dataObject.Mood2 != CmbMood2.SelectedIndex)
                {
                    output.AppendLine($"Mood2: {dataObject.Mood2} -> {CmbMood2.SelectedIndex}");
                    dataObject.Mood2 = CmbMood2.SelectedIndex;
                    hasChanges = true;
                }
                if (dataObject.CompletedStatus != CmbCompleteStatus.SelectedIndex)
                {
                    output.AppendLine($"CompletedStatus: {dataObject.CompletedStatus} -> {CmbCompleteStatus.SelectedIndex}");
                    dataObject.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    hasChanges = true;
                }
                if (dataObject.RecordingStatus != CmbRecordStatus.SelectedIndex)
                {
                    output.AppendLine($"RecordingStatus: {dataObject.RecordingStatus} -> {CmbRecordStatus.SelectedIndex}");
                    dataObject.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    hasChanges = true;
                }
                if (dataObject.CopyrightStatus != CmbCopyrightStatus.SelectedIndex)
                {
                    output.AppendLine($"CopyrightStatus: {dataObject.CopyrightStatus} -> {CmbCopyrightStatus.SelectedIndex}");
                    dataObject.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    hasChanges = true;
                }
                if (dataObject.RegisteredWithPro != CmbRegProStatus.SelectedIndex)
                {
                    output.AppendLine($"RegisteredWithPro: {dataObject.RegisteredWithPro} -> {CmbRegProStatus.SelectedIndex}");
                    dataObject.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    hasChanges = true;
                }
                if (dataObject.Comments != TxtComments.Text)
                {
                    output.AppendLine($"Comments: {dataObject.Comments} -> {TxtComments.Text}");
                    dataObject.Comments = TxtComments.Text;
                    hasChanges = true;
                }
            }
            else if (_SelectedTab == 2) // Recording
            {
                // The recording tab has no field comparison: the temporary recording file merely
                // existing counts as a change.
                if (File.Exists(recordFile))
                {
                    output.AppendLine($"Recording file exists: {recordFile}");
                    hasChanges = true;
                }
            }

            else if (_SelectedTab == 3) // Lyrics
            {
                // Falls back to ToString() when the as-cast yields null, so the lyrics become a
                // string either way.
                string dataLyric = dataObject.Lyrics as string ?? dataObject.Lyrics.ToString();
                // Both sides get the same entity decoding so that an escaped and an unescaped form
                // of the same character don't count as a difference. "&amp;" is replaced after
                // "&nbsp;", so "&amp;nbsp;" ends up as "&nbsp;", not a space.
                dataLyric = dataLyric.Replace("&copy;", "©")
                                     .Replace("&nbsp;", " ")
                                     .Replace("&amp;", "&")
                                     .Replace("&quot;", "\"")
                                     .Replace("&apos;", "'");

                // This plain-text form is used only in the log line of the non-markup branch
                // below.
                string dataTxtLyrics = ConvertHtmlToText(dataLyric);

                // The editor's rich text is serialised as XAML and converted to HTML, then decoded
                // the same way as the stored lyrics, so both sides are in one form. For example,
                // "&amp;copy;" on either side becomes "&copy;".
                string allContent = GetRichTextBoxContentAsXaml();
                var htmlStr = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(allContent);

                htmlStr = htmlStr.Replace("&copy;", "©")
                              .Replace("&nbsp;", " ")
                              .Replace("&amp;", "&")
                              .Replace("&quot;", "\"")
                              .Replace("&apos;", "'");

                // Both branches compare the same decoded strings and store htmlStr. They differ
                // only in the logged text: markup stored lyrics log HTML on both sides, while
                // otherwise the plain text and raw XAML are logged.
                if (allContent.StartsWith("<") && dataLyric.Contains(">"))
                {
                    if (dataLyric.ToString() != htmlStr.ToString())
                    {
                        output.AppendLine($"Lyrics: {dataLyric} -> {htmlStr}");
                        dataObject.Lyrics = htmlStr;
                        hasChanges = true;
                    }
                }
                else
                {
                    if (dataLyric != htmlStr)
                    {
                        output.AppendLine($"Lyrics: {dataTxtLyrics} -> {allContent}");
                        dataObject.Lyrics = htmlStr;
                        hasChanges = true;
                    }
                }


            }
            else if (_SelectedTab == 4) // FilePath
            {
                // The file-path tab reads the current row from the database by song id rather than
                // from the metadata JSON. A difference is only logged; dataObject is not updated.
                var testSong = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId);
                string _Path = testSong.FilePath;
                string _value = TxtExistingSongFilePath.Text;
                if (_Path != _value)
                {
                    output.AppendLine($"Filepath: {_Path} -> {_value}");
                    hasChanges = true;
                }
            }

            if (hasChanges)
            {
                // The log file is overwritten on each call that finds changes and is left
                // untouched when none are found.
                File.WriteAllText(Models.AppInfo.AppMusicDirPath+"\\Changes.Txt", output.ToString());
            }

            return !hasChanges; // Return true if there are no changes, otherwise false
        }
    }
}
