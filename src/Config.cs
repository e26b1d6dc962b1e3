using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;

namespace AU3500_FWUpdater
{
    public static class Config
    {
        /// <summary>
        /// The program's data folder: the log, the config file and the downloaded firmware.
        /// </summary>
        public static string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AU3500_FWUpdater");

        /// <summary>
        /// The firmware server, the location and version services and the usage-event collector.
        /// Defaults to the server stand-in in stubs/FirmwareServer.
        /// </summary>
        public static string ServerUrl = "http://localhost:5080/";

        public static readonly bool Production = true;
        public static bool isPrivacyAgree = false;
        public const string EULA_REGISTRY_PATH = @"Software\AU3500_FWUpdater\EULA";
        public const string EULA_NEWEST_VERSION = "1";

        public const string LanguageZH = "ZH";
        public const string LanguageJA = "JA";
        public const uint LangaugeCodeEN = 1;
        public const uint LangaugeCodeZHTW = 2;
        public const uint LangaugeCodeZHCN = 3;
        public const uint LangaugeCodeJA = 4;

        public const uint ConnectTime = 1000;
        public const uint VC_DeviceId = 0x00845B10;
        public const uint ExtFlash_Size = 0x400000;
        public const uint ExtFlash_BM83_Size = 0x100000;
        public const uint ExtFlash_BM83_StartAddr = 0x300000;

        public const string APROM_VC_FW_Key = "APROM_VC_FW";
        private const string PrivacyPrefix = "privacy:";
        private static readonly object LogLock = new object();

        public static string ConfigFilePath => Path.Combine(DataFolder, "config.txt");

        /// <summary>
        /// The download folder of the language chosen in the main window, ending in a separator.
        /// </summary>
        public static string FWLanguagePath =>
            Path.Combine(DataFolder, "Firmware", Application.Current.Dispatcher.Invoke(() => ((MainWindow)Application.Current.MainWindow).SelectLanguage)) + Path.DirectorySeparatorChar;

        public static string APROM_FWPath => Path.Combine(FWLanguagePath, "APROM.bin");
        public static string EXT_FWPath => Path.Combine(FWLanguagePath, "EXT.bin");
        public static string BM83_FWFolderPath => Path.Combine(FWLanguagePath, "BM83");
        public static string APROM_VC_FWFolderPath => Path.Combine(FWLanguagePath, "APROM_VC");

        /// <summary>
        /// This computer's physical address, from its first working network interface.
        /// </summary>
        public static string MacAddress =>
            NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ?.GetPhysicalAddress().ToString() ?? "";

        /// <summary>
        /// The code that names a language's voice image in the package.
        /// </summary>
        public static string GetLanguageCode(string language)
        {
            return language == LanguageJA ? "JA" : "ZH";
        }

        /// <summary>
        /// Removes the downloaded firmware of the chosen language, with its sub-folders when
        /// recursive is set.
        /// </summary>
        public static void CleanFW(bool recursive)
        {
            if (Directory.Exists(FWLanguagePath))
            {
                Directory.Delete(FWLanguagePath, recursive);
            }
        }

        public static void Log(string message)
        {
            lock (LogLock)
            {
                Directory.CreateDirectory(DataFolder);
                File.AppendAllText(Path.Combine(DataFolder, "log.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// Makes sure the config file exists with a new uuid on its first line, and loads the saved
        /// privacy choice. False when no choice is saved yet.
        /// </summary>
        public static bool LoadConfig()
        {
            Directory.CreateDirectory(DataFolder);
            if (!File.Exists(ConfigFilePath))
            {
                File.WriteAllText(ConfigFilePath, "uuid:" + Guid.NewGuid() + Environment.NewLine);
            }
            string privacy = File.ReadAllLines(ConfigFilePath).FirstOrDefault(line => line.StartsWith(PrivacyPrefix));
            isPrivacyAgree = privacy == PrivacyPrefix + true;
            return privacy != null;
        }

        public static void SavePrivacyChoice(bool agree)
        {
            isPrivacyAgree = agree;
            var lines = File.ReadAllLines(ConfigFilePath).Where(line => !line.StartsWith(PrivacyPrefix)).Append(PrivacyPrefix + agree);
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
