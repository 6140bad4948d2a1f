/*
 * A base for dialog windows: each one is centred on the application's main window and shows that
 * window's shade grid while it is open. Its Closing handler collapses the shade again.
 */
using System;
using System.Windows;

namespace MusicApp.Models
{
    class BaseWin :Window
    {
        private MainWindow _MainWin;
        public BaseWin()
        {
            _MainWin =  Application.Current.MainWindow as MainWindow;
            Owner = _MainWin;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _MainWin.GridShade.Visibility = Visibility.Visible;

                Closing += _MainWin_Closing;
        }

        private void _MainWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
                
            }
        }
    }
}
