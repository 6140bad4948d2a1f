/*
 * Runs a dialog that either creates a new album or edits an existing one. The constructors dim the
 * main window through its GridShade and fill a default title and the current year; the edit
 * constructor then overwrites these with the album's values. Save checks the title (not empty, and
 * not already used by another album regardless of case), then either updates the existing
 * AlbumInfo and calls SaveAlbums, or builds a new AlbumInfo, adds it and reloads the list with
 * GetAlbums. All messages go through a DialogHost that is added on Loaded, under the identifier
 * that ShowDialogMessage uses. Setting DialogResult closes the window, and closing also removes
 * the shade.
 */
using MusicApp.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for AddAlbumWin.xaml
    /// </summary>
    public partial class AddAlbumWin : Window
    {
        #region '==================================== CONSTANTS & STRUCTURES REGION ===================================='


        #endregion


        #region '======================================= GLOBAL VARIABLES REGION ======================================='

        /// <summary>
        /// Both managers come from GetInstance; albumManager holds the Albums list used for the
        /// duplicate-title check and for the new album's SortIndex.
        /// </summary>
        AlbumManager albumManager = AlbumManager.GetInstance;
        Configuration config = Configuration.GetInstance;

        /// <summary>
        /// Set in InitializeSettings and used by every handler that hides GridShade, so a null here
        /// makes those handlers throw into their catch blocks.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Selects the update branch in BtnSave_Click and the same-album exception in
        /// CheckForInvalidAlbumTitle.
        /// </summary>
        private bool _IsEditWin = false;
        /// <summary>
        /// In edit mode, the Albums entry that gets changed in place; null for a new album.
        /// </summary>
        AlbumInfo _ExistAlbum = null;

        #endregion


        #region '========================================= CONSTRUCTOR REGION =========================================='

        public AddAlbumWin()
        {
            InitializeComponent();
            this.InitializeSettings();
        }

        /// <summary>
        /// The call to this() runs first, so the default title and year are set and then replaced
        /// here; when IsEditWindow is false the album argument is ignored.
        /// </summary>
        public AddAlbumWin(AlbumInfo album, bool IsEditWindow) : this()
        {
            try
            {
                if(IsEditWindow)
                {
                    _IsEditWin = IsEditWindow;
                    _ExistAlbum = album;
                    TxtWinTitle.Text = "Edit Album Details";
                    TxtAlbumTitle.Text = _ExistAlbum.AlbumTitle;
                    TxtYear.Text = _ExistAlbum.Year.ToString();
                    TxtComments.Text = _ExistAlbum.Description;
                    BtnSave.Content = "Update";
                }
            }
            catch (Exception ex)
            { }
        }

        #endregion


        #region '=================================== VIEW & FUNCTIONALITY RELATED FUNCTIONS ===================================='

        //Method to Initialize elements
        private void InitializeSettings()
        {
            try
            {
                // If the main window is not a MainWindow, the cast gives null, the next line
                // throws, and the default title and year are never set.
                _MainWin = Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;
                _MainWin.GridShade.Visibility = Visibility.Visible;

                //Set Album Name
                DateTime now = DateTime.Now;
                // The title combines a two-digit day, the culture's short month name and a
                // two-digit year, for example Album_07_ plus the month and 25.
                TxtAlbumTitle.Text = "Album_" + now.ToString("dd") + "_" + now.ToString("MMM") + "_" + now.ToString("yy");

                //Set current year
                TxtYear.Text = DateTime.Now.ToString("yyyy");
                // The year box cannot be edited, so Convert.ToInt32 in the save handler only ever
                // sees a year that was written in code.
                TxtYear.IsEnabled = false;
            }
            catch (Exception ex)
            { }
        }

        #endregion


        #region '======================================== UI INTERACTION FUNCTIONS ========================================='

        //Close window
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
                // Setting DialogResult closes a window opened with ShowDialog, which also raises
                // Window_Closing.
                this.DialogResult = false;
            }
            catch( Exception ex)
            { }
        }

        //Cancel window
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
                this.DialogResult = false;
            }
            catch (Exception ex)
            { }
        }

        //Save album at database
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Disable save button
                BtnSave.IsEnabled = false;

                // The button stays disabled after a successful save; it is re-enabled when the
                // title is invalid or a save fails or throws.
                if (!await CheckForInvalidAlbumTitle())
                {
                    //Save Album to the database
                    if(_IsEditWin)
                    {
                        //Edit album
                        _ExistAlbum.AlbumTitle = TxtAlbumTitle.Text;
                        // A year that is not a number throws here, which leads to the catch
                        // block's failure message.
                        _ExistAlbum.Year = Convert.ToInt32(TxtYear.Text);
                        _ExistAlbum.Description = TxtComments.Text;
                        _ExistAlbum.UpdatedOnDt = DateTime.Now;
                        _ExistAlbum.UpdateCounterStr();

                        // The album object was already changed in memory, so saving the whole
                        // collection persists the edit.
                        bool isUpdated = await albumManager.SaveAlbums();

                        if (isUpdated)
                        {
                            //Show alert for successful completion of action
                            string msg = $"Album details saved successfully.";
                            await ShowDialogMessage(new YesNoMsgBox("Album Details Saved", msg, false, false, true));

                            // This is set only after the user closes the success message, because
                            // ShowDialogMessage awaits the dialog.
                            this.DialogResult = true;                            
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("Save Failed", "Album details could not be saved."));
                            BtnSave.IsEnabled = true;
                        }
                    }
                    else
                    {
                        //Create new album
                        AlbumInfo album = new AlbumInfo();
                        album.AlbumTitle = TxtAlbumTitle.Text;
                        album.Year = Convert.ToInt32(TxtYear.Text);
                        album.Description = TxtComments.Text;
                        album.TotalSongCount = 0;
                        album.ImageUrl = "";
                        album.CreatedOnDt = DateTime.Now;
                        album.UpdatedOnDt = DateTime.Now;

                        //Get all albums
                        album.SortIndex = albumManager.Albums.Count > 0 ? albumManager.Albums.Count - 1 : 0;

                        album.UpdateCounterStr();

                        //Insert album in database
                        bool isInserted = await albumManager.AddAlbum(album);

                        //Update albums from database
                        bool isRetrieved = isInserted && await Task.Run(async () =>
                        {
                            // Because of the short-circuit &&, this reload runs only after a
                            // successful insert; Task.Run moves it off the UI thread.
                            return await albumManager.GetAlbums();
                        });


                        // On a failed insert or re-read the dialog stays open and shows a message.
                        if (isInserted && isRetrieved)
                        {
                            //Show alert for successful completion of action
                            string msg = $"Album details saved successfully.";
                            await ShowDialogMessage(new YesNoMsgBox("Album Details Saved", msg, false, false, true));

                            this.DialogResult = true;
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("Save Failed", "Album details could not be saved."));
                            BtnSave.IsEnabled = true;
                        }
                    }
                }
                else
                {
                    //Enable save button
                    BtnSave.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during validation, conversion or saving ends here and
                // re-enables the button so the user can try again.
                await ShowDialogMessage(new YesNoMsgBox("Save Failed", "Album details could not be saved."));
                BtnSave.IsEnabled = true;
            }
        }

        //Check for album title
        private async Task<bool> CheckForInvalidAlbumTitle()
        {
            // true means the title was rejected and a message was already shown; callers save only
            // when it returns false.
            bool res = false;
            try
            {
                // Only null or empty counts as missing here, so a title made only of spaces passes
                // this check.
                if (String.IsNullOrEmpty(TxtAlbumTitle.Text))
                {
                    //Invalid album title. initiate invalid name UI.
                    string msg = "Please enter valid Song Title to save recording.";
                    await ShowDialogMessage(new YesNoMsgBox("Invalid Song Title", msg));
                    res = true;
                    return res;
                }
                else
                {
                    //Check for existing album title
                    string albumTitle = TxtAlbumTitle.Text.ToLower();

                    // The comparison lowercases both sides; FirstOrDefault returns only the first
                    // album with that title.
                    AlbumInfo album = (from i in albumManager.Albums
                                       where i.AlbumTitle.ToLower() == albumTitle
                                         select i).FirstOrDefault();

                    if (album != null)
                    {
                        if (_IsEditWin)
                        {
                            int matchIndex = albumManager.Albums.IndexOf(_ExistAlbum);  // indexOf returns -1 if unable to find .
                            int existMatchIndex = albumManager.Albums.IndexOf(album);

                            // In edit mode, keeping the album's own title is allowed only when the
                            // match is that same album. If _ExistAlbum is not in the list, -1
                            // never equals the found index, so the title is reported as a
                            // duplicate.
                            if (matchIndex == existMatchIndex)
                                return res;
                        }

                        //yes album matched and found from database
                        string msg = "An album already exists with this name. Please enter different Album Title.";
                        await ShowDialogMessage(new YesNoMsgBox("Existing Album", msg));
                        res = true;
                        return res;
                    }
                }
            }
            catch (Exception ex)
            { }

            return res;
        }

        //Remove shade from parent window
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // This runs for every way the window closes (close, cancel or a successful save),
                // so the shade is always removed.
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            { }
        }

        //Add dialog host programatically
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The host is added on Loaded, so any ShowDialogMessage call made before this
                // point finds no host and returns false.
                this.AddAndInitializeDialogHost();
            }
            catch (Exception ex)
            { }
        }

        //Add and initialize dialog host programatically
        private void AddAndInitializeDialogHost()
        {
            try
            {
                MaterialDesignThemes.Wpf.DialogHost dialogHost = new MaterialDesignThemes.Wpf.DialogHost();
                // This identifier must match the one passed in ShowDialogMessage; otherwise no
                // dialog can be shown.
                dialogHost.Identifier = "WinDialogHost5";
                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception ex)
            { }
        }

        //Dialog show method
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                // DialogHost.Show completes only when the dialog closes and returns its result.
                return await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "WinDialogHost5");
            }
            catch (Exception ex)
            { }

            // Reached only when showing the dialog threw; callers ignore the returned value.
            return false;
        }

        #endregion

    }
}
