/*
 * Prompts the user to connect the device before an update and blurs the main window behind it.
 * Update yields a true dialog result and Cancel yields false. Both reset the blur radius to 0 so
 * the main window is sharp again.
 */
using System.Windows;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// ConnectDevice.xaml 的互動邏輯
    /// </summary>
    public partial class ConnectDevice : Window
    {
        public ConnectDevice()
        {
            InitializeComponent();

            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 5;

            // The seven translated fragments are joined in order. The second, third and fourth run
            // together with no newline between them, so their translations must carry any spacing
            // themselves.
            ConnectDevice_String.Text =  CultureHelper.Translate("Pop1_String1") + "\n" + 
                                         CultureHelper.Translate("Pop1_String2")       +
                                         CultureHelper.Translate("Pop1_String3")       +
                                         CultureHelper.Translate("Pop1_String4") + "\n" + 
                                         CultureHelper.Translate("Pop1_String5") + "\n" + 
                                         CultureHelper.Translate("Pop1_String6") + "\n" + 
                                         CultureHelper.Translate("Pop1_String7");

        }

        private void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            DialogResult = true;
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            DialogResult = false;
        }
    }
}
