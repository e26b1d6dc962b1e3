/*
 * Lets the user pick a display language and blurs the main window while it is open. Each language
 * button stores a language string and a numeric code from Config, then closes the window. The
 * caller reads the choice through GetLanguage and GetLanguageCode. Cancel leaves the string empty
 * and the code at its English default.
 */
using System.Windows;
using System.Windows.Controls;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// SelectLanguage.xaml 的互動邏輯
    /// </summary>
    public partial class SelectLanguage : Window
    {
        /// <summary>
        /// Local aliases for the Config language codes that GetLanguageCode returns.
        /// </summary>
        const uint LanguageEN = Config.LangaugeCodeEN;
        const uint LanguageZHTW = Config.LangaugeCodeZHTW;
        const uint LanguageZHCN = Config.LangaugeCodeZHCN;
        const uint LanguageJP = Config.LangaugeCodeJA;

        /// <summary>
        /// Stays empty until a language button is clicked, so an empty value after the dialog
        /// closes means no language was picked.
        /// </summary>
        private string language = "";
        private uint languageCode = LanguageEN;

        public SelectLanguage()
        {
            InitializeComponent();

            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 5;
        }

        private void Button_EN_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            language = Config.LanguageZH;
            languageCode = LanguageEN;
            // Closing without setting DialogResult also makes ShowDialog return false. Callers
            // must therefore tell a pick from Cancel by the stored values, not by the dialog
            // result.
            this.Close();
        }

        private void Button_ZHTW_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            language = Config.LanguageZH;
            languageCode = LanguageZHTW;
            this.Close();
        }

        private void Button_ZHCN_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            language = Config.LanguageZH;
            languageCode = LanguageZHCN;
            this.Close();
        }

        private void Button_JA_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            language = Config.LanguageJA;
            languageCode = LanguageJP;
            this.Close();
        }

        public string GetLanguage()
        {
            return language;
        }
        public uint GetLanguageCode()
        {
            return languageCode;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).WindowBlurEffect.Radius = 0;
            DialogResult = false;
        }
    }
}
