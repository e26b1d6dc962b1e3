/*
 * Shows the update-failed message over a blurred main window and hands the choice back to the
 * caller of ShowDialog: true for Retry, false for Cancel.
 */
using System.Windows;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// UpdateFail.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateFail : Window
    {
        public UpdateFail()
        {
            InitializeComponent();

            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 5;

            UpdateFail_String.Text =  CultureHelper.Translate("Pop3_String1") + "\n\n"
                                    + CultureHelper.Translate("Pop3_String2");
        }

        /// <summary>
        /// Both buttons clear the blur that the constructor put on the main window; otherwise it
        /// would stay blurred after this window goes.
        /// </summary>
        private void Button_Retry_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            DialogResult = true;
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            // Under ShowDialog, setting DialogResult also closes the window.
            DialogResult = false;
        }
    }
}
