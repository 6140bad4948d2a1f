using System.Windows;

namespace MusicApp.Views.InputDialogBox
{
    /// <summary>
    /// Asks for the name of a PRO that is not in the session grid's list.
    /// </summary>
    public partial class OtherProTextInput : Window
    {
        public string OtherProText { get; private set; }

        public OtherProTextInput(string otherProText)
        {
            InitializeComponent();
            TxtOtherPro.Text = otherProText;
            TxtOtherPro.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            OtherProText = TxtOtherPro.Text.Trim();
            DialogResult = true;
        }
    }
}
