using System.Windows;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The licence terms come first: declining them shuts the program down. The program ends
        /// only explicitly until the main window exists, so closing the terms does not end it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            EULA eula = new EULA();
            if (!eula.IsEulaAccepted())
            {
                Dialog eulaDialog = new Dialog(CultureHelper.Translate("EULA_Title"), CultureHelper.Translate("EULA_String"), "Accept", "Decline");
                if (eulaDialog.ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
                eula.EulaAccepted();
            }

            bool hasPrivacyChoice = Config.LoadConfig();
            MainWindow mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
            if (!hasPrivacyChoice)
            {
                new PrivacyPolicy(false).ShowDialog();
            }
            new StartupPopMessage().ShowDialog();
        }
    }
}
