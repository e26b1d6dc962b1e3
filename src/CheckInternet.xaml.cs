/*
 * Shows a connection-failure prompt built from translated text. The main window is blurred when
 * this window is built and unblurred by either button. Retry gives a true dialog result and Cancel
 * gives false.
 */
using System.Windows;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// CheckInternet.xaml 的互動邏輯
    /// </summary>
    public partial class CheckInternet : Window
    {
        public CheckInternet()
        {
            InitializeComponent();

            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 5;

            // The second paragraph reuses the same translation key that the device prompts use.
            CheckInternet_String.Text =   CultureHelper.Translate("Pop5_String1") + "\n\n" + 
                                          CultureHelper.Translate("Pop2_String2");
        }

        private void Button_Retry_Click(object sender, RoutedEventArgs e)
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
