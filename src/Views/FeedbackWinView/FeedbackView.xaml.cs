/*
 * Shows a feedback window owned by the main window, and its two click handlers do the same work.
 * Each handler looks up the user's details by the stored email and saves the returned user name
 * into the shared configuration. It then builds a token from the email and name and opens the
 * feedback portal in the default browser, passing the token as a query parameter.
 */
using MusicApp.Models;
using MusicApp.Models.Activation;
using MusicApp.Models.APIModels;
using MusicApp.Models.productroad;
using System;
using System.Diagnostics;
using System.Windows;

namespace MusicApp.Views.FeedbackWinView
{
    /// <summary>
    /// Interaction logic for FeedbackView.xaml
    /// </summary>
    public partial class FeedbackView : Window
    {
        Configuration config = Configuration.GetInstance;


        private MainWindow _MainWin;
        public FeedbackView()
        {
            InitializeComponent();
            _MainWin = Application.Current.MainWindow as MainWindow;
            this.Owner = _MainWin;

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string email = config.UserEmail;
                ActManager manager = new ActManager();
                // If the lookup returns null, reading userName throws and the empty catch swallows
                // it, so no browser opens.
                userDetails userDetailsdata = await manager.getuserDetails(email);
                config.UserFullName = userDetailsdata.userName;

                productroadJwtManager productroadJwtManager = new productroadJwtManager();
                // The token carries the same email used for the lookup and the name just fetched.
                string ProductRoadToken = productroadJwtManager.CreateProductRoadJwtToken(email, userDetailsdata.userName);
                string url = "https://feedback-portal.example/company/auth/?token=" + ProductRoadToken;

                // UseShellExecute lets the operating system open the address in the default
                // browser instead of running it as a program.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Repeats Button_Click step for step.
        /// </summary>
        private async void Buton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string email = config.UserEmail;
                ActManager manager = new ActManager();
                userDetails userDetailsdata = await manager.getuserDetails(email);
                config.UserFullName = userDetailsdata.userName;

                productroadJwtManager productroadJwtManager = new productroadJwtManager();
                string ProductRoadToken = productroadJwtManager.CreateProductRoadJwtToken(email, userDetailsdata.userName);
                string url = "https://feedback-portal.example/company/auth/?token=" + ProductRoadToken;

                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });

            }
            catch (Exception ex)
            {

            }

        }


    }
}
