/*
 * Lists the devices registered to the signed-in user's email and lets the user activate,
 * deactivate or delete one of them through an HTTP client. On load the page adds a dialog host,
 * then fetches the devices, numbers them in name order and binds them to the list. Each row button
 * reads its device from its DataContext, asks for confirmation in that dialog host, sends the
 * request, refreshes the list and shows a message for the returned code. If the chosen device's
 * machine id matches this computer's fingerprint, the app is closed or restarted. A progress
 * overlay is shown while requests run and hidden afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MusicApp.Models;
using System.Collections.ObjectModel;
using MusicApp.Models.APIModels;
using Microsoft.VisualBasic.Devices;
using MaterialDesignThemes.Wpf;
using Microsoft.VisualBasic.Logging;
using static MusicApp.Models.Configuration;
using System.Timers;

namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for ActiveUserList.xaml
    /// </summary>
    public partial class ActiveUserList : Page
    {
        /// <summary>
        /// Main window found at construction; the license activation handler is reached through it
        /// when the user is not registered.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Backing collection for the list; it is cleared and refilled on every fetch.
        /// </summary>
        private ObservableCollection<returnDeviceList> _DeviceList;
        private HttpCom _client;
        /// <summary>
        /// Shared configuration instance that supplies the email, license key and registration flag
        /// read by every request.
        /// </summary>
        MusicApp.Models.Configuration config = MusicApp.Models.Configuration.GetInstance;
        public ActiveUserList()
        {
            InitializeComponent();
            InitializeSettings();
        }
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                // Registers this page on the main window so that the window can reach it.
                _MainWin.ActiveUserList = this;
                _client = new HttpCom();
                _DeviceList= new ObservableCollection<returnDeviceList>();
                // Has an empty body, so nothing changes here at construction.
                UpdateUIStatus();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds the dialog host before fetching because the fetch and every later confirmation
        /// dialog need it. The boolean from the fetch is not used.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAndInitializeDialogHost();
                bool IsAvailableDevice = await FetchLoginDevices();
            }
            catch (Exception ex)
            {

            }
        }


        #region FETCH 
        /// <summary>
        /// Returns true when the request finishes, even when the service gives null and the list
        /// stays empty. Returns false only when an exception is caught. The finally block hides the
        /// progress overlay on both paths.
        /// </summary>
        public async Task<bool> FetchLoginDevices()
        {
            try
            {
                TxtStatus.Text = "Fetching Devices";
                // Passing false shows the overlay.
                ShowHideProgress(false);
               
                // Cleared first so rows from an earlier fetch do not stay when the new result is
                // null or shorter.
                _DeviceList.Clear();
                DeviceList devicelist = new DeviceList();
                 
                devicelist.UserEmail = config.Email;
                List<returnDeviceList> lList = await _client.GetActiveDevice(devicelist);
                if (lList != null)
                {
                    // Sorted by device name, then numbered from 1 in that order; for example names
                    // Office, Home and Laptop become Home 1, Laptop 2 and Office 3.
                    var sortedList = lList.OrderBy(x => x.DeviceName).ToList();
                    int count = 1;
                    foreach (var item in sortedList)
                    {
                        item.DeviceNumber = count++;
                        _DeviceList.Add(item);
                    }
                    // The same collection is bound again on each fetch.
                    ListHistory.ItemsSource = _DeviceList;
                }
                // An empty list with no license key selects the free-user text; an empty list with
                // a key selects the no-active-device text. When the list has rows, the text is not
                // set here.
                if (_DeviceList.Count == 0 && config.LicenseKey==null)
                {
                    TxtNoDevice.Text = "No device limits for Free users.";
                }
                else if(_DeviceList.Count == 0)
                {
                    TxtNoDevice.Text = "No active device with a key has been found so far.";
                }
                
                return true;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                ShowHideProgress(true);
            }
            
            return false;
        }
        #endregion

        public void UpdateUIStatus()
        {

        }
        /// <summary>
        /// The flag means hide: false makes the overlay visible and true hides it. Hidden keeps its
        /// layout space.
        /// </summary>
        private void ShowHideProgress(bool shouldHide)
        {
            try
            {
                #region  UI

                if (!shouldHide)
                {
                    GridShowProgress.Visibility = Visibility.Visible;
                }
                else
                {
                    GridShowProgress.Visibility = Visibility.Hidden;
                }
                #endregion
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Only hides the progress overlay; it sends no request.
        /// </summary>
        private  void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowHideProgress(true);
            }
            catch (Exception ex)
            {

            }
        }
        #region Deactivate Device
        /// <summary>
        /// Toggles one device. Unregistered users get a notice and are sent to the main window's
        /// license activation handler instead.
        /// </summary>
        private async void BtnActivateandDeactivateDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (config.IsRegistered)
                {
                    if (sender is Button)
                    {
                        var ActivateDeActivatebuttons = sender as Button;
                        if (ActivateDeActivatebuttons != null)
                        {
                            // Each row's button carries the device record it was bound to, so the
                            // target is taken from the button's DataContext.
                            returnDeviceList currentDevice = ActivateDeActivatebuttons.DataContext as returnDeviceList;
                            if (currentDevice != null)
                            {
                                object result1 = null;
                                // An Activated value of 0 selects the activate prompt; any other
                                // value selects the deactivate prompt.
                                if (currentDevice.Activated == 0)
                                {
                                    string msg = "Are you sure you want to Activate this device?";
                                    result1 = await ShowDialogMessage(new YesNoMsgBox("Activate Device", msg, false, true, false, false, false, false));
                                }
                                else
                                {
                                    string msg = "Are you sure you want to Deactivate this device?";
                                    result1 = await ShowDialogMessage(new YesNoMsgBox("Deactivate Device", msg, false, true, false, false, false, false));
                                }
                                // The dialog result is cast to bool, so only a true answer sends
                                // the request.
                                if ((bool)result1)
                                {
                                    TxtStatus.Text = "Activate Device";
                                    ShowHideProgress(false);
                                    // The request names the user by email and the device by its
                                    // machine id.
                                    Activatedeactivatedevice deactivatedevice = new Activatedeactivatedevice();
                                    deactivatedevice.UserEmail = config.Email;
                                    deactivatedevice.MachineId = currentDevice.MachineId;
                                    int lresult = await _client.ActiveDeactivateDevice(deactivatedevice);
                                    // Code 3420 refetches the list, 9221 shows the
                                    // activation-limit notice, and any other code shows a
                                    // try-again notice. Every branch hides the overlay.
                                    if (lresult == 3420)
                                    {
                                        FetchLoginDevices();
                                        ShowHideProgress(true);
                                    }
                                    else if (lresult == 9221)
                                    {
                                        string msg = "You have reached the maximum number of computer activations for SongwritersdB. If you wish to use it on another computer, please first deactivate your access on one of your existing computers, and then you can add a new one.";
                                        await ShowDialogMessage(new YesNoMsgBox("Not Activate", msg, false, false, false, false, false, false));
                                        ShowHideProgress(true);
                                    }
                                    else
                                    {
                                        string msg = "Please try again later.";
                                        await ShowDialogMessage(new YesNoMsgBox("Not Activate", msg, false, false, false, false, false, false));
                                        ShowHideProgress(true);
                                    }
                                    // Runs whatever code came back: the fingerprint of this
                                    // computer is generated and compared with the chosen device's
                                    // id, and a match closes the app.
                                    MusicApp.Models.Activation.SysFingerPrint ackeySys = new MusicApp.Models.Activation.SysFingerPrint();
                                    string mDEy = ackeySys.Generate();
                                    if (mDEy == currentDevice.MachineId)
                                    {
                                        Utility.CloseApp();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    string msg = "Please activate your device license first.";
                    await ShowDialogMessage(new YesNoMsgBox("Not authorized.", msg, false, false, false, false, false, false));
                    _MainWin.BtnActivateLicense_Click(sender, e);
                    ShowHideProgress(true);
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Deletes one device through the same confirmation flow as the toggle handler. Codes 3420,
        /// 9221 and 8822 each show their own notice, then await a refetch of the list.
        /// </summary>
        private async void BtnDeleteDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                if (config.IsRegistered)
                {
                    if (sender is Button)
                    {
                        var Deletebutton = sender as Button;
                        if (Deletebutton != null)
                        {
                            returnDeviceList currentDevice = Deletebutton.DataContext as returnDeviceList;
                            if (currentDevice != null)
                            {
                                string msg = "Are you sure you want to Delete this device?";
                                var result1 = await ShowDialogMessage(new YesNoMsgBox("Delete Device", msg, false, true, false, false, false, false));
                                if ((bool)result1)
                                {
                                    TxtStatus.Text = "Delete Device";
                                    ShowHideProgress(false);
                                    Activatedeactivatedevice deactivatedevice = new Activatedeactivatedevice();
                                    deactivatedevice.UserEmail = config.Email;
                                    deactivatedevice.MachineId = currentDevice.MachineId;
                                    int lresult = await _client.DeleteDevice(deactivatedevice);
                                    if (lresult == 3420)
                                    {
                                        string msg1 = "Device deleted successfully.";
                                        await ShowDialogMessage(new YesNoMsgBox("Device delete.", msg1, false, false, false, false, false, false));

                                        await FetchLoginDevices();
                                        ShowHideProgress(true);
                                    }
                                    else if (lresult == 9221)
                                    {
                                        string msg2 = "Device not found.";
                                        await ShowDialogMessage(new YesNoMsgBox("Not delete.", msg2, false, false, false, false, false, false));
                                        await FetchLoginDevices();
                                        ShowHideProgress(true);
                                    }
                                    else if (lresult == 8822)
                                    {
                                        string msg3 = "Server error, Please try again after some time";
                                        await ShowDialogMessage(new YesNoMsgBox("Server error", msg3, false, false, false, false, false, false));
                                        await FetchLoginDevices();
                                        ShowHideProgress(true);
                                    }
                                    // As with the toggle, this compare runs after any result code,
                                    // but a match restarts the app instead of closing it.
                                    MusicApp.Models.Activation.SysFingerPrint ackeySys = new MusicApp.Models.Activation.SysFingerPrint();
                                    string mDEy = ackeySys.Generate();
                                    if (mDEy == currentDevice.MachineId)
                                    {
                                        Utility.RestartApp();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    string msg = "Please activate your device license first.";
                    await ShowDialogMessage(new YesNoMsgBox("Not authorized.", msg, false, false, false, false, false, false));
                    _MainWin.BtnActivateLicense_Click(sender, e);
                    ShowHideProgress(true);
                }
            }
            catch (Exception ex)
            {

            }
        }
        #region MESSAGE BOX 
        /// <summary>
        /// The identifier given here must equal the one passed by ShowDialogMessage, or no host is
        /// found to show the dialog.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost lHost = new DialogHost()
                {
                    Identifier = "WinDialogHost26",

                };
                RootGrid.Children.Add(lHost);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns the value the dialog closes with. If showing the dialog throws, it returns
        /// false, which callers treat as a No answer.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                var result = await DialogHost.Show(msgBox, "WinDialogHost26");
                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        
    }
}
