/*
 * Asks the user whether to retry after a device check and blurs the main window while it is shown.
 * Retry makes ShowDialog return true and Cancel makes it return false; both clear the blur first.
 */
using System.Windows;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// CheckDevice.xaml 的互動邏輯
    /// </summary>
    public partial class CheckDevice : Window
    {
        public CheckDevice()
        {
            InitializeComponent();

            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 5;

            CheckDevice_String.Text =  CultureHelper.Translate("Pop2_String1") + "\n\n"    
                                     + CultureHelper.Translate("Pop2_String2");
        }

        private void Button_Retry_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            DialogResult = true;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            // Assigning DialogResult closes a window shown with ShowDialog, so no Close call is
            // needed.
            DialogResult = false;
        }
    }
}
