/*
 * Shows a modal confirmation that blurs the main window while it is open and reports the choice
 * through DialogResult: true cancels the update, false keeps it. Both buttons reset the blur
 * radius to 0 before setting the result.
 */
using System.Windows;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// CancelUpdate.xaml 的互動邏輯
    /// </summary>
    public partial class CancelUpdate : Window
    {
        public CancelUpdate()
        {
            InitializeComponent();

            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 5;

            // Two translated strings, separated by a blank line, form the prompt.
            CancelUpdate_String.Text =  CultureHelper.Translate("Pop2_String1") + "\n\n"
                                      + CultureHelper.Translate("Pop2_String2");
            Btn_Cancel.Content = CultureHelper.Translate("Btn_Cancel_Update");
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            DialogResult = true;
            Close();
        }

        private void Button_Keep_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            // Assigning DialogResult closes a window opened with ShowDialog, so Keep needs no
            // Close call.
            DialogResult = false;
        }
    }
}
