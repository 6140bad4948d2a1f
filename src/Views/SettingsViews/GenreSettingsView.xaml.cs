/*
 * Lets the user view, add and delete genre names kept in the shared Configuration singleton. One
 * ObservableCollection is bound to ListGenre. UpdateGenreList rebuilds it from config.Genre,
 * leaving out the "Blank" entry and ordering it by the Ascending/Descending menu state. The add
 * and delete handlers edit config.Genre, call SetGenre and SortGenre on the configuration, rebuild
 * the list, and ask the main window's song view to refresh its genres. The menu handlers only
 * reorder the collection already shown. Most methods catch and discard every exception, so
 * failures show no message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MusicApp.Converters;
using MusicApp.Models;

namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for GenreSettingsView.xaml
    /// </summary>
    public partial class GenreSettingsView : Page
    {
        /// <summary>
        /// Taken from Application.Current at setup; it is null when the main window is not a
        /// MainWindow, which is why every use goes through ?.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Created once and then changed only through Clear and Add, so the binding set on
        /// ListGenre keeps working without being assigned again.
        /// </summary>
        private ObservableCollection<string> _GenreList;
        /// <summary>
        /// Shared configuration instance; the as cast gives null if GetInstance is not a
        /// Configuration, and later member access then throws inside the try blocks.
        /// </summary>
        private Configuration config = Configuration.GetInstance as Configuration;
        public Base64Converter _Base64Converter;

        public GenreSettingsView()
        {
            // InitializeSettings must run after InitializeComponent because it uses ListGenre and
            // GridUpgradeToPro, which exist only once the XAML is loaded.
            InitializeComponent();
            InitializeSettings();
        }

        #region Initializers

        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                _GenreList = new ObservableCollection<string>();
                _Base64Converter = new Base64Converter();
                // The list is bound once here; every refresh afterwards changes this same
                // collection in place.
                ListGenre.ItemsSource = _GenreList;

                // The upgrade banner is shown only for an unregistered configuration; Hidden keeps
                // the space it takes in the layout.
                if (config.IsRegistered == false)
                {
                    GridUpgradeToPro.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    GridUpgradeToPro.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception) { }
        }

        #endregion Initializers

        /// <summary>
        /// This event triggers when this page is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The list is rebuilt on every load, so genre changes made elsewhere show when the
                // page is opened again.
                UpdateGenreList();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Refreshes the genre list
        /// </summary>
        private void UpdateGenreList()
        {
            try
            {
                // The list is cleared first, so when config.Genre is null the page shows an empty
                // list rather than stale entries.
                _GenreList.Clear();
                if (config.Genre != null)
                {
                    IOrderedEnumerable<string> songs = null;
                    // Only MenuAscending is read; when it is unchecked the order is descending.
                    // For example, {"Rock","Blank","Jazz"} gives Jazz, Rock when ascending and
                    // Rock, Jazz when descending.
                    if (MenuAscending.IsChecked)
                    {
                        songs = config.Genre.Where(i => i != "Blank")
                                    .OrderBy(i => i);
                    }
                    else
                    {
                        songs = config.Genre.Where(i => i != "Blank")
                                    .OrderByDescending(i => i);
                    }
                    if (songs != null)
                    {
                        foreach (var item in songs)
                        {
                            _GenreList.Add(item);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// This event triggers when genre is to be added to list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnAddGenre_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // An empty box leads to the "Invalid Genre" dialog below; any other text goes on
                // to the duplicate check.
                if (!string.IsNullOrEmpty(TxtGenre.Text))
                {
                    // The duplicate check ignores case, so "rock" matches an existing "Rock". It
                    // compares only against the displayed list, which never holds "Blank".
                    if (_GenreList.FirstOrDefault(i => i.ToLower() == TxtGenre.Text.ToLower()) != null)
                    {
                        string sMsg = $"Genre with name '{TxtGenre.Text}' already exists.";
                        var yesnoMsg2 = new YesNoMsgBox("Add Genre", sMsg);
                        await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg2);
                    }
                    else
                    {
                        string sMsg = $"'{TxtGenre.Text}' added as genre successfully.";
                        // Single-button dialog; the genre is stored only when the dialog returns
                        // true. A non-bool result makes the cast throw, and the catch below
                        // swallows it.
                        var yesnoMsg2 = new YesNoMsgBox("Add Genre", sMsg,
                            isYesNoDialog: false);
                        if ((bool)await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg2) == true)
                        {
                            // The text is stored with the casing the user typed. After SetGenre
                            // and SortGenre, the list is rebuilt and re-sorted from config.Genre.
                            config.Genre.Add(TxtGenre.Text);
                            config.SetGenre();
                            config.SortGenre();
                            UpdateGenreList();
                            // Lets the song view refresh its own genres so they match the
                            // configuration.
                            _MainWin?.SongView?.RefreshGenre();
                            // The box is cleared only after the genre is saved, so text that was
                            // not added stays for editing.
                            TxtGenre.Text = "";
                        }
                    }
                }
                else
                {
                    string sMsg = $"Please enter a valid Genre name.";
                    var yesnoMsg2 = new YesNoMsgBox("Invalid Genre", sMsg);
                    await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg2);
                }
            }
            catch (Exception) { }
        }

        private async void BtnDeleteGenre_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    var btn = sender as Button;
                    if (btn != null)
                    {
                        // Each row button's DataContext is the genre string from ListGenre's
                        // items, which is how the handler knows which genre to delete.
                        string sCurrentGenre = btn.DataContext as string;
                        if (!string.IsNullOrEmpty(sCurrentGenre))
                        {
                            string sMsg = $"Are you sure you wish to delete this genre?{Environment.NewLine}" +
                                       $"All associated songs with this genre will be set to 'Blank'.";
                            var yesnoMsg = new YesNoMsgBox("Delete Genre", sMsg,
                                isYesNoDialog: true);
                            // Nothing is removed unless the user confirms the yes/no dialog.
                            if ((bool)await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg) == true)
                            {
                                config.Genre.Remove(sCurrentGenre);
                                config.SetGenre();
                                config.SortGenre();
                                sMsg = $"Genre '{sCurrentGenre}' removed successfully.";
                                var yesnoMsg2 = new YesNoMsgBox("Delete Genre", sMsg,
                                    isYesNoDialog: false);
                                await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg2);
                                // The list and the song view are refreshed only after the success
                                // dialog is closed.
                                UpdateGenreList();
                                _MainWin?.SongView?.RefreshGenre();
                            }
                            else
                            {
                                // This branch runs when the user declines the confirmation;
                                // config.Genre is left untouched.
                                sMsg = $"'Failed to remove {sCurrentGenre}' genre.";
                                var yesnoMsg2 = new YesNoMsgBox("Delete Genre", sMsg);
                                await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg2);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        #region SorTing

        /// <summary>
        /// This event triggers when genres are sorted in ascending order
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuAscending_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The two items act as one choice: PerformGenreSorting reads only MenuAscending.
            MenuAscending.IsChecked = true;
            MenuDescending.IsChecked = false;
            PerformGenreSorting();
        }

        /// <summary>
        /// This event triggers when genres are sorted in descending order
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuDescending_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Mirrors MenuAscending_Click so exactly one of the two items stays checked.
            MenuAscending.IsChecked = false;
            MenuDescending.IsChecked = true;
            PerformGenreSorting();
        }

        /// <summary>
        /// Perform genre sorting
        /// </summary>
        private void PerformGenreSorting()
        {
            try
            {
                // Reorders the displayed collection only, without rereading config.Genre, so
                // "Blank" stays left out.
                IOrderedEnumerable<string> genre = null;
                if (_GenreList != null)
                {
                    if (MenuAscending.IsChecked)
                    {
                        genre = _GenreList.OrderBy(i => i);
                    }
                    else
                    {
                        genre = _GenreList.OrderByDescending(i => i);
                    }
                    // The lazy OrderBy result is copied to a list before Clear; enumerating it
                    // after clearing the source would give no items.
                    var genreList = genre.ToList();
                    _GenreList.Clear();
                    foreach (var item in genreList)
                    {
                        _GenreList.Add(item);
                    }
                    // This assigns the same instance that is already bound, so the binding is
                    // unchanged.
                    ListGenre.ItemsSource = _GenreList;
                }
            }
            catch (Exception) { }
        }

        #endregion SorTing
    }
}
