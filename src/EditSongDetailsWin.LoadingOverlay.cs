/*
 * Shows or hides the overlay grid and sets or clears the app-wide wait cursor with it, returning
 * whether that succeeded.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MusicApp
{
    public partial class EditSongDetailsWin : Window
    {
        private async Task<bool> ShowLoadingOverlay(bool enable)
        {
            try
            {
                if (enable)
                {
                    OverlayGrid.Visibility = Visibility.Visible;
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    OverlayGrid.Visibility = Visibility.Collapsed;
                    // Null removes the override so each element's own cursor applies again.
                    Mouse.OverrideCursor = null;
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception from these UI changes is swallowed and reported as false instead
                // of thrown.
                return false;
            }
        }
    }
}
