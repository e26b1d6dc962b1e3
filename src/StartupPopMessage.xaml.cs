/*
 * Shows a startup notice that blurs the main window, fills its message from a translation lookup,
 * and on OK clears the blur and closes with a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using static AU3500_FWUpdater.Common;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// StartupPopMessage.xaml 的互動邏輯
    /// </summary>
    public partial class StartupPopMessage : Window
    {
        public StartupPopMessage()
        {
            // Must run before StartupPopMessage_String is used, because it creates the named XAML
            // elements.
            InitializeComponent();

            ((MainWindow)Application.Current.MainWindow).WindowBlurEffect.Radius = 5;
            StartupPopMessage_String.Text = CultureHelper.Translate("Pop6_String1");

        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).WindowBlurEffect.Radius = 0;

            // In WPF, setting DialogResult makes ShowDialog return true, and it is only allowed on
            // a window opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
    }
}
