/*
 * Hosts the settings pages: a tab control holds the selected index, and a frame shows a newly
 * built page for that index. Callers outside pick a tab through SwitchToView, which only sets the
 * selected index; the SelectionChanged handler subscribed at construction then does the
 * navigation. Every handler swallows exceptions, so a page whose constructor throws leaves the
 * frame on its previous page.
 */
using MusicApp.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace MusicApp.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Page
    {
        #region Startup

        public SettingsView()
        {
            InitializeComponent();
            InitializeSettings(); // Do not call for every main window call
        }

        private void InitializeSettings()
        {
            try
            {
                // This subscription turns every later SelectedIndex change, including those made
                // by SwitchToView, into a frame navigation.
                MainWinTab.SelectionChanged += MainWinTab_SelectionChanged;
                TxtStatus.Text = "Showing settings for IxnoNor.";
            }
            catch (Exception ex) { }
        }

        #endregion

        #region Events

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting index 0 raises SelectionChanged only when the index actually changes, so
                // the explicit navigation below makes the general page appear even when index 0
                // was already selected.
                SwitchToView(SettingsNavOptions.GeneralAppSettings);
                FrameMain.Navigate(new SettingsViews.GeneralSettingsView());

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Maps indices 0 to 7 to their pages and builds a new page on every change, so a page that
        /// is left and revisited starts from a fresh instance. An index outside that range, such as
        /// -1 when nothing is selected, leaves the frame as it is.
        /// </summary>
        private void MainWinTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (MainWinTab.SelectedIndex == 0)
                {
                    FrameMain.Navigate(new SettingsViews.GeneralSettingsView());
                }
                else if (MainWinTab.SelectedIndex == 1)
                {
                    FrameMain.Navigate(new SettingsViews.ScanFolderView());
                }
                else if (MainWinTab.SelectedIndex == 2)
                {
                    FrameMain.Navigate(new SettingsViews.GenreSettingsView());
                }
                else if (MainWinTab.SelectedIndex == 3)
                {
                    FrameMain.Navigate(new SettingsViews.SettingsUpdateView());
                }
                else if (MainWinTab.SelectedIndex == 4)
                {
                    FrameMain.Navigate(new SettingsViews.ActiveUserList());
                }
                else if (MainWinTab.SelectedIndex == 5)
                {
                    FrameMain.Navigate(new SettingsViews.ContactView());
                }
                else if (MainWinTab.SelectedIndex == 6)
                {
                    FrameMain.Navigate(new SettingsViews.SettingsDbBackupView());
                }
                else if (MainWinTab.SelectedIndex == 7)
                {
                    FrameMain.Navigate(new SettingsViews.ShareSongHistoryView());
                }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Translates a navigation option into a tab index and relies on SelectionChanged for the
        /// page change. For example, DbBackupSettings sets index 6, which the handler maps to
        /// SettingsDbBackupView; no option here selects indices 4, 5 or 7.
        /// </summary>
        public void SwitchToView(SettingsNavOptions viewOption)
        {
            try
            {
                // Options with no case, such as the Contact tab, leave the current selection
                // unchanged.
                switch (viewOption)
                {
                    case SettingsNavOptions.GeneralAppSettings:
                        MainWinTab.SelectedIndex = 0;
                        break;
                    case SettingsNavOptions.FavoriteFolderSettings:
                        MainWinTab.SelectedIndex = 1;
                        break;

                    case SettingsNavOptions.GenreSettings:
                        MainWinTab.SelectedIndex = 2;
                        break;
                    case SettingsNavOptions.UpdateSettings:
                        MainWinTab.SelectedIndex = 3;
                        break;
                    case SettingsNavOptions.DbBackupSettings:
                        MainWinTab.SelectedIndex = 6;
                        break;

                }
            }
            catch (Exception ex) { }
        }

       
        #endregion


    }
}
