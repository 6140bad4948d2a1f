/*
 * Lets the user manage the folders scanned for music. The page keeps an ObservableCollection bound
 * to ListDirectories that mirrors config.ScanFolderPath entry for entry, and each add or remove
 * changes both lists and then calls SaveSettings. Removal is refused while only one folder
 * remains, and a folder already in the list cannot be added again. The reset button empties the
 * song and album tables, replaces the folder list with AppInfo.GetDefaultDirs(), saves, and
 * rebuilds the view from the configuration.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using MusicApp.Models;

#endregion

namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for ScanFolderView.xaml
    /// </summary>
    public partial class ScanFolderView : Page
    {
        Configuration config = Configuration.GetInstance;
        private MainWindow _MainWin;
        private ObservableCollection<DirectoryModel> _ListDirs;

        public ScanFolderView()
        {
            InitializeComponent();
            InitializeSettings();
        }

        #region Default Loads

        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                _ListDirs = new ObservableCollection<DirectoryModel>();
                ListDirectories.ItemsSource = _ListDirs;
                // The collection is bound before it is filled, so the items RefreshList adds
                // appear in the list through change notifications.
                RefreshList();
            }
            catch (Exception ex)
            {
            }
        }

        private void RefreshList()
        {
            try
            {
                if (_ListDirs != null)
                {
                    // The list is rebuilt from the configuration in its stored order, which keeps
                    // each row's index equal to its index in config.ScanFolderPath. Deletion
                    // depends on that match.
                    _ListDirs.Clear();
                    if (config.ScanFolderPath.Count > 0)
                    {
                        foreach (DirectoryModel item in config.ScanFolderPath)
                        {
                            _ListDirs.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        private void ImgDelete_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The one-folder check runs before the confirmation and looks at the configuration
                // list, not at the item that was clicked.
                if (config.ScanFolderPath.Count == 1)
                {
                    MessageBox.Show(_MainWin, "Cannot remove all folders, at least 1 Favorite folder should be remained.", "Remove Folder", MessageBoxButton.OK);
                    return;
                }
                string strMsg = "Are you sure you would like to remove this Folder?" + Environment.NewLine + Environment.NewLine;
                if (MessageBox.Show(_MainWin, strMsg, "Remove Folder", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (sender != null)
                    {
                        Image selectedImage = sender as Image;
                        if (selectedImage != null && selectedImage.DataContext != null)
                        {
                            DirectoryModel searchTerm = selectedImage.DataContext as DirectoryModel;
                            if (searchTerm != null)
                            {
                                int index = _ListDirs.IndexOf(searchTerm);
                                if (index > -1)
                                {
                                    _ListDirs.RemoveAt(index);
                                    // The same index is removed from both lists, which relies on
                                    // RefreshList having copied them in the same order. For
                                    // example, removing the second of three rows removes config
                                    // entry 1.
                                    config.ScanFolderPath.RemoveAt(index);

                                    config.SaveSettings();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string _RowVal = dlg.SelectedPath;

                    // Duplicates are found by an ordinal, case-sensitive comparison of
                    // DirectoryName with the selected path.
                    var existingFolder = _ListDirs.FirstOrDefault(i => i.DirectoryName == _RowVal);
                    if (existingFolder != null)
                    {
                        MessageBox.Show(_MainWin, "Selected Folder already added to list.", "Add Folder");
                        return;
                    }
                    else
                    {
                        var folder = new DirectoryModel()
                        {
                            DirectoryName = dlg.SelectedPath
                        };
                        _ListDirs.Add(folder);
                        config.ScanFolderPath.Add(folder);
                        MessageBox.Show(_MainWin, "Folder added successfully.", "Add Folder");
                        // The success message is shown before SaveSettings runs, so a save failure
                        // after it is swallowed by the empty catch.
                        config.SaveSettings();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private async void BtnResetSearchResults_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = "Reset will clear all songs and albums data." + Environment.NewLine + "Are you sure you wish to delete this song?";
                // A null dialog result makes the bool unboxing throw into the bare catch, so
                // nothing is cleared.
                if ((bool)await DialogHost.Show(new YesNoMsgBox("Clear Cache!", message, false, true, false, false, false, false)))
                {
                    #region Clear database

                    config._SqliteManager.ExecuteNonQuery("DELETE FROM tbl_MusicFilesData");
                    config._SqliteManager.ExecuteNonQuery("DELETE FROM tbl_AlbumData");

                    #endregion

                    #region Clear directory paths

                    if (config.ScanFolderPath.Count > 0)
                    {
                        config.ScanFolderPath.Clear();
                    }
                    // The list is refilled from AppInfo.GetDefaultDirs() instead of being left
                    // empty.
                    config.ScanFolderPath.AddRange(AppInfo.GetDefaultDirs());

                    config.SaveSettings();

                    #endregion

                    #region Show notification

                    message = "Songs cache cleared successfully.";
                    await DialogHost.Show(new YesNoMsgBox("Cache Cleared!", message, false, false, true, false, false, false));

                    #endregion

                    // RefreshList runs after SaveSettings, so the view shows the default
                    // directories. The main window's SongView is set to null last.
                    RefreshList();
                    _MainWin.SongView = null;
                }
            }
            catch { }
        }
    }
}
