using System.Windows;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// PrivacyPolicy.xaml 的互動邏輯
    /// </summary>
    public partial class PrivacyPolicy : Window
    {
        /// <summary>
        /// fromSetting is true when Setting opens it and false when the start asks at first run.
        /// Both buttons save the choice and close.
        /// </summary>
        public PrivacyPolicy(bool fromSetting)
        {
            InitializeComponent();

            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 5;

            PrivacyPolicy_String.Text = CultureHelper.Translate("Privacy_String1");
        }

        private void Button_Agree_Click(object sender, RoutedEventArgs e)
        {
            Choose(true);
        }

        private void Button_Disagree_Click(object sender, RoutedEventArgs e)
        {
            Choose(false);
        }

        private void Choose(bool agree)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            Config.SavePrivacyChoice(agree);
            Config.Log("Privacy agree:" + agree);
            Close();
        }
    }
}
