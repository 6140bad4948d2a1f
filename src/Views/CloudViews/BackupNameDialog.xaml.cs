/*
 * Asks the user for a backup name in a modal dialog owned by the main window, whose GridShade
 * overlay stays visible while the dialog is open. The cancel, close and save buttons each hide
 * that overlay. Only a save with non-blank text returns true, and the caller then reads
 * BackupName.
 */
using System;
using System.Windows;

namespace MusicApp.Views.CloudViews
{
    public partial class BackupNameDialog : System.Windows.Window
    {
        private MainWindow _MainWin;
        /// <summary>
        /// Holds the trimmed text from the latest Save click, even when that text was rejected.
        /// </summary>
        public string BackupName { get; private set; }

        public BackupNameDialog()
        {
            InitializeComponent();
            InitializeSettings();
        }

        /// <summary>
        /// Any exception here is ignored, so the dialog still opens without an owner or shade.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;
                _MainWin.GridShade.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception)
            {

            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            _MainWin.GridShade.Visibility = System.Windows.Visibility.Hidden;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            _MainWin.GridShade.Visibility = System.Windows.Visibility.Hidden;
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            BackupName = TxtBackupName.Text.Trim();
            // Trimming first makes input of only spaces count as empty. The return keeps the
            // dialog open with DialogResult unset.
            if (string.IsNullOrWhiteSpace(BackupName))
            {
                MessageBox.Show("Backup name cannot be empty.", "Validation",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _MainWin.GridShade.Visibility = System.Windows.Visibility.Hidden;
            // Setting DialogResult closes a dialog shown with ShowDialog, so the shade is hidden
            // before this line.
            DialogResult = true;
        }
    }
}
