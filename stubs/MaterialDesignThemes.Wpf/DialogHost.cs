// Stand-in for MaterialDesignThemes.Wpf.DialogHost (package not served): Show opens the content in a
// modal window and completes with the CommandParameter of CloseDialogCommand.
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public object Identifier { get; set; }

        public static Task<object> Show(object content)
        {
            return Show(content, null);
        }

        public static Task<object> Show(object content, object dialogIdentifier)
        {
            object result = null;
            Window owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                ?? Application.Current?.MainWindow;
            Window dialog = new Window
            {
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null && owner.IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            if (owner != null && owner.IsVisible)
                dialog.Owner = owner;
            dialog.CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) =>
            {
                result = e.Parameter;
                dialog.Close();
            }));
            dialog.ShowDialog();
            dialog.Content = null;
            return Task.FromResult(result);
        }
    }

    public class DialogOpenedEventArgs : RoutedEventArgs
    {
    }
}
