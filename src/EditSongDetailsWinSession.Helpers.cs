
/*
 * Helpers for the song details window: one compares the version list shown in versionList with
 * originalVersionList to report whether any entry's sentTo or changes value was edited, one shows
 * or hides OverlayGrid together with a wait cursor, and one runs the play handler and then the
 * pause handler while _IsDontSplitAudio is set.
 */
using Microsoft.CSharp.RuntimeBinder;

using NAudio.Dsp;
using NAudio.Wave;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VersionModel = MusicApp.Models.VersionModel;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWinSession.xaml
    /// </summary>
    public partial class EditSongDetailsWinSession : Window
    {
        private async Task<bool> UpdateEditButtonColor()
        {
            try
            {
                // Copies the list box items into currentVersionList so each one can be compared
                // with the entry at the same position in originalVersionList.
                currentVersionList = versionList.Items.Cast<MusicApp.Models.VersionModel.VersionData>().ToList();

                // Items are paired by position, so original entry i is compared only with current
                // entry i; the first mismatch returns true, and any exception returns false.
                for (int i = 0; i < originalVersionList.Count; i++)
                {
                    var originalItem = originalVersionList[i];
                    var currentItem = currentVersionList[i];
                    if (originalItem.sentTo != currentItem.sentTo || originalItem.changes != currentItem.changes)
                        return true;
                }
                return false;


            }
            catch (Exception err)
            {
            }
            return false;
        }

        private async Task<bool> SetOverlayCursor(bool enable)
        {
            try
            {
                if (enable)
                {
                    OverlayGrid.Visibility = Visibility.Visible;
                    // OverrideCursor applies the wait cursor across the whole application until it
                    // is reset to null.
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    OverlayGrid.Visibility = Visibility.Hidden;
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                return true;
            }
            catch (Exception err)
            {
                return false;
            }
        }
        private async void PlayThenPauseWithoutSplit(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is raised before both handler calls and lowered only after both of them
                // return.
                _IsDontSplitAudio = true;
                Button fakeBtn = new Button();
                fakeBtn.Content = "BtnPlay";

                BtnPlay_Click(fakeBtn, e);

                BtnListenPause_Click(fakeBtn, e);

                _IsDontSplitAudio = false;

            }
            catch
            {
            }
        }
    }
}
