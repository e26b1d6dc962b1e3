/*
 * Drives a three-step firmware update from a WPF window: it detects region and UI culture, asks
 * for a language, downloads and unpacks a firmware bundle through WebService, then programs four
 * images over the device connection held by a ManagedConductor. UI handlers and dialogs run on the
 * dispatcher thread, while Program_All_FW runs on its own thread and sends its dialogs and the
 * final step change back with Dispatcher.Invoke. Shared fields such as IsFwReady, the selected
 * language, the resolved file paths and the byte counters carry results from the download stage
 * into the programming stage. Failures while downloading or programming show a dialog whose
 * acceptance re-enters StartDownloadFW. ProgressValue, NEWFWVersion and CurrentStep reach the XAML
 * bindings through INotifyPropertyChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using NuvoISP;
using Newtonsoft.Json.Linq;
using AU3500_FWUpdater.Model;
using AU3500_FWUpdater.PurpleHermit;
using System.ComponentModel;
using System.Globalization;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The three screens of the wizard; SwitchStep shows the active and normal element for each
        /// value, and Window_Closing treats Step2 as the in-progress state.
        /// </summary>
        public enum Step {
            Step1 = 1,
            Step2 = 2,
            Step3 = 3
        }

        /// <summary>
        /// The four images, listed in the order Program_All_FW writes them; CurrentFlash holds one
        /// of these so UpdateFlash, GetFileFromType and CheckFlashSize all act on the image being
        /// written.
        /// </summary>
        private enum Flash
        {
            VC = 0,
            APROM = 1,
            EXT = 2,
            BM83 = 3
        }

        /// <summary>
        /// Percentage of all four images written so far, computed in Program_flash from
        /// CurrentFWWritten and TotalFWSize.
        /// </summary>
        private double progressValue;

        public double ProgressValue {
            get { return progressValue; }
            set { progressValue = value; OnPropertyChanged("ProgressValue"); }
        }

        /// <summary>
        /// Set only after a successful firmware check, as the translated "Version" label followed
        /// by the version the server returned.
        /// </summary>
        private string newFwVersion;
        public string NEWFWVersion {
            get { return newFwVersion; }
            set { newFwVersion = value; OnPropertyChanged("NEWFWVersion"); }
        }

        private Step currentStep;
        public Step CurrentStep {
            get { return currentStep; }
            set { currentStep = value; OnPropertyChanged("CurrentStep"); }
        }

        /// <summary>
        /// Single conductor reused for every port open and close across the whole sequence, so its
        /// connection state carries between Program_all_FW steps.
        /// </summary>
        private ManagedConductor Conductor = new ManagedConductor();
        private const uint HIDMaxPacketSizeEP = 64;
        /// <summary>
        /// Bytes per data packet; the first packet of each image carries 8 fewer, so 48 bytes.
        /// </summary>
        private const uint PacketSizeEP = 56;
        /// <summary>
        /// Filled by UpdateSizeInfo once a port is connected and used by CheckFlashSize as the
        /// limit for the VC and APROM images.
        /// </summary>
        private uint APROMSize;

        public string SelectLanguage = "";
        /// <summary>
        /// Language code sent to the device by SetLanguage and read back for verification; replaced
        /// by the language dialog before any programming starts.
        /// </summary>
        private uint SelectLanguageCode = 1;
        private bool IsCN;
        /// <summary>
        /// True once a bundle has been downloaded, unpacked and checked; while true,
        /// StartDownloadFW skips both the internet check and the download on retries.
        /// </summary>
        private bool IsFwReady;
        private string Uuid = "";
        private string CountryCode = "";
        private string City = "";

        private string BM83_FWPath;
        private string APROM_VC_FWPath;

        /// <summary>
        /// Sum of the four image file sizes from CheckfwInfo, the denominator of ProgressValue.
        /// </summary>
        private long TotalFWSize;
        /// <summary>
        /// Running byte count across all four images, reset at the start of Program_All_FW so
        /// progress spans the whole sequence rather than one image.
        /// </summary>
        private long CurrentFWWritten;

        private Flash CurrentFlash;


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public MainWindow()
        {
            InitializeComponent();
            // Binding to the window itself lets the XAML read ProgressValue, NEWFWVersion and
            // CurrentStep directly.
            DataContext = this;
            // PrepareSW is async void, so the constructor returns before location detection and UI
            // text setup finish.
            PrepareSW();
        }

        /// <summary>
        /// Location must be resolved first: IsCN feeds the version check, and DetectLocation sets
        /// the culture that InitUI's translations depend on.
        /// </summary>
        private async void PrepareSW() {
            await DetectLocation();
            WebService.CheckVersion(IsCN);
            GetUuid();
            InitUI();
        }

        private void InitUI() {
            // Two translated lines joined with a blank line between them.
            Welcome_String.Text = CultureHelper.Translate("Welcome_String1") + "\n\n" + CultureHelper.Translate("Welcome_String2");
            installing_String.Text = CultureHelper.Translate("Installing_String1") + "\n\n" + CultureHelper.Translate("Installing_String2") + "\n" + CultureHelper.Translate("Installing_String3");
            Title = "treVolo U Device Firmware Upgrade Tool V1.0.2.2";
        }

        private void GetUuid() {
            // Takes the first line of the config file and keeps the text after its first colon;
            // with no colon IndexOf gives -1, so the whole line is kept, and an empty file leaves
            // Uuid as the empty string.
            try {
                StreamReader sr = new StreamReader(Config.ConfigFilePath);
                string uuid = sr.ReadLine();
                if (uuid != null) {
                    Uuid = uuid.Substring(uuid.IndexOf(":") + 1);
                }

                sr.Close();
            }
            catch (Exception e) {
                // A missing or unreadable config file is only logged; analytics then send an empty
                // Uuid.
                Config.Log("Get Uuid fail:" + e.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread started by StartDownloadFW: switches the device to VC, writes
        /// the VC image, reconnects once the device has left VC, sets and verifies the language,
        /// then writes APROM, EXT and BM83 in that order and restarts the device.
        /// </summary>
        private void Program_All_FW() {
            // One shared budget of 20 port attempts, about a second apart, covers both reconnect
            // loops below.
            int times = 20;
            UInt32 readIspDeviceId = 0;
            CurrentFWWritten = 0;
            try {
                if (!Conductor.Open_Port()) {
                    // Dialogs must be created on the UI thread, so the failure prompt is
                    // marshalled through the dispatcher; accepting restarts from the connect
                    // dialog, declining returns to Step1.
                    this.Dispatcher.Invoke(() => {
                        CheckDevice connectWin = new CheckDevice();
						connectWin.ShowDialog();
						if (connectWin.DialogResult == true) {
							StartDownloadFW();
						}
						else
						{
							SwitchStep(Step.Step1);
						}
                    });
                    return;
                }

                Conductor.CMD_Connect(Config.ConnectTime);
                Conductor.SyncPackno();
                // Check is in VC
                readIspDeviceId = Conductor.ReadConfig();
                Config.Log("switch to VC");

                // After the switch command the port is closed, because the device must be reopened
                // in its new mode before it can be programmed.
                Conductor.RunLDROM_VC();
                Thread.Sleep(100);
                Config.Log("Close Port");
                Conductor.Close_Port();

                // Retries until the device reappears in VC; the reported device id must equal
                // Config.VC_DeviceId, otherwise programming stops with the failure dialog.
                while (times > 0) {
                    try {
                        Config.Log("Open port for VC");
                        if (Conductor.Open_Port()) {
                            Conductor.CMD_Connect(Config.ConnectTime);
                            Conductor.SyncPackno();
                            readIspDeviceId = Conductor.ReadConfig();
                            if (readIspDeviceId != Config.VC_DeviceId) {
                                Config.Log($"VC deviceId not match 0x{readIspDeviceId}");
                                ProgramFail();
                                return;
                            }
                            Conductor.UpdateSizeInfo(ref APROMSize);
                            // Program_flash ends a VC write with RunAPROM, so the device leaves VC
                            // and the port is closed to be reopened below.
                            if (!Program_flash(Flash.VC)) {
                                Config.Log("Program VC fail");
                                ProgramFail();
                                return;
                            }

                            Thread.Sleep(100);
                            Config.Log("Close Port");
                            Conductor.Close_Port();
                            break;
                        }
                        Config.Log("Open Port for VC fail");
                        times--;
                        Thread.Sleep(1000);
                    }
                    catch (Exception e) {
                        Config.Log("Open Port for VC Exception" + e.Message);
                        times--;
                        Thread.Sleep(1000);
                    }
                }

                // The counter is not reset, so this loop gets only the attempts the first loop
                // left; here the device must no longer report the VC id.
                while (times > 0) {
                    try {
                        Config.Log("Open Port");
                        if (Conductor.Open_Port()) {
                            Conductor.CMD_Connect(Config.ConnectTime);
                            Conductor.SyncPackno();
                            readIspDeviceId = Conductor.ReadConfig();
                            if (readIspDeviceId == Config.VC_DeviceId) {
                                Config.Log("update APROM but still in VC");
                                ProgramFail();
                                return;
                            }

                            // step1: update CONFIG & APROM size
                            Conductor.UpdateSizeInfo(ref APROMSize);
                            break;
                        }
                        Config.Log("Open Port fail");
                        times--;
                        Thread.Sleep(1000);
                    }
                    catch (Exception e) {
                        Config.Log("Open Port Exception:" + e.Message);
                        times--;
                        Thread.Sleep(1000);
                    }
                }

                Config.Log("Set Language");
                // The value read back must match the selected code before any image is written; a
                // mismatch goes to the failure path.
                Conductor.SetLanguage(SelectLanguageCode);
                uint result = Conductor.GetLanguage();
                if (result != SelectLanguageCode) {
                    Config.Log($"Set Language fail:{result}");
                    ProgramFail();
                    return;
                }

                // step2: Program FW
                if (!Program_flash(Flash.APROM)) {
                    Config.Log("Program APROM fail");
                    ProgramFail();
                    return;
                }
                Thread.Sleep(10);

                // EXT and BM83 both go to external flash, BM83 at its own start address chosen
                // inside Program_flash.
                if (!Program_flash(Flash.EXT)) {
                    Config.Log("Program EXT fail");
                    ProgramFail();
                    return;
                }
                Thread.Sleep(10);

                if (!Program_flash(Flash.BM83)) {
                    Config.Log("Program BM83 fail");
                    ProgramFail();
                    return;
                }

                // Starts the device from APROM before the port is closed, then the window moves to
                // Step3 on the UI thread.
                Conductor.RunAPROM();
                Thread.Sleep(20);
                Conductor.Close_Port();
                Config.Log($"Program All FW finish");
                this.Dispatcher.Invoke(() =>
                {
                    SwitchStep(Step.Step3);
                });
            }
            catch (Exception e) {
                Config.Log("catch Program All FW fail:" + e.Message);
                ProgramFail();
            }
        }

        /// <summary>
        /// Routes one packet to the conductor call for the current image; VC and APROM share
        /// UpdateAPROM. uLen returns the byte count the conductor consumed, which Program_flash
        /// uses to advance.
        /// </summary>
        private void UpdateFlash(uint startAddr, uint fwSize, uint currentAddr, byte[] pBuf, ref uint uLen) {
            switch (CurrentFlash) {
                case Flash.VC:
                case Flash.APROM: {
                        Conductor.UpdateAPROM(startAddr, fwSize, currentAddr, pBuf, ref uLen);
                        break;
                    }
                case Flash.EXT: {
                        Conductor.UpdateExtFlash(startAddr, fwSize, currentAddr, pBuf, ref uLen);
                        break;
                    }
                case Flash.BM83: {
                        Conductor.UpdateBM83(startAddr, fwSize, currentAddr, pBuf, ref uLen);
                        break;
                    }
                default: {
                        // no op
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes one image file packet by packet, advancing address and counters by the length
        /// reported through UpdateFlash, and returns false on a missing file, an oversize image, a
        /// device error flag or a length mismatch.
        /// </summary>
        private bool Program_flash(Flash type) {
            Config.Log($"start Program type:{type}");
            FileStream fs = null;
            try {
                // Must be set before the file lookup and size check, which both switch on
                // CurrentFlash.
                CurrentFlash = type;
                string file = GetFileFromType();
                Config.Log("FilePath:" + file);
                fs = new FileStream(file, FileMode.Open, FileAccess.Read);

                fs.Seek(0, SeekOrigin.Begin);
                UInt32 fwSize = (uint)fs.Length;
                if (!CheckFlashSize(fwSize)) {
                    fs.Close();
                    return false;
                }
                // Only BM83 is written at an offset inside external flash; the other images start
                // at address 0.
                UInt32 startAddr = (type == Flash.BM83) ? Config.ExtFlash_BM83_StartAddr : 0;

                UInt32 currentAddr = startAddr;
                UInt32 totalWritten = 0;
                UInt32 len = 0;
                Byte[] buf = new Byte[PacketSizeEP];

                // Resynchronises packet numbering with the device before the first packet of this
                // image.
                Conductor.SyncPackno();
                // Step1: Update data
                uint updateLen = 0;
                for (uint i = 0; i < fwSize;) {
                    int retry = 10;
                    // The first packet is recognised by the address still being at startAddr and
                    // carries 48 bytes; later packets carry 56, and the last carries whatever
                    // remains. For a 100-byte image that gives 48 and then 52 bytes.
                    if (currentAddr == startAddr) {
                        len = PacketSizeEP - 8;
                    }
                    else if (fwSize - totalWritten > PacketSizeEP) {
                        len = PacketSizeEP;
                    }
                    else {
                        len = fwSize - totalWritten;
                    }

                    while (retry-- > 0) {
                        fs.Read(buf, 0, (Int32)len);
                        UpdateFlash(startAddr, fwSize, currentAddr, buf, ref updateLen);
                        // A set error flag ends this image at once and returns false to
                        // Program_all_FW.
                        if (!Conductor.GetErrFlag()) {
                            break;
                        }
                        else {
                            Config.Log("program write data error");
                            fs.Close();
                            return false;
                        }
                    }
                    currentAddr += updateLen;
                    totalWritten += updateLen;
                    CurrentFWWritten += updateLen;
                    // Long division truncates, so 150 of 1000 bytes gives 15; the counter spans
                    // all images, giving one bar for the whole update.
                    ProgressValue = (CurrentFWWritten * 100) / TotalFWSize;
                    i += updateLen;
                }

                // Catches a device that consumed a different total than the file length.
                if (totalWritten != fwSize) {
                    Config.Log("totalWritten != fwSize");
                    fs.Close();
                    return false;
                }

                // Only the VC image is followed by a restart into APROM, which is why
                // Program_All_FW reconnects afterwards.
                if (type == Flash.VC) {
                    Conductor.RunAPROM();
                }

            }
            catch (Exception e) {
                Config.Log("Program_flash Exception:" + e.Message);
                if (fs != null) {
                    fs.Close();
                    fs.Dispose();
                }
                return false;
            }
            if (fs != null) {
                fs.Close();
                fs.Dispose();
            }

            return true;
        }

        /// <summary>
        /// VC and BM83 paths come from CheckfwInfo after unpacking; APROM and EXT use fixed paths
        /// from Config.
        /// </summary>
        private string GetFileFromType() {
            switch (CurrentFlash) {
                case Flash.VC:
                    return APROM_VC_FWPath;
                case Flash.APROM:
                    return Config.APROM_FWPath;
                case Flash.EXT:
                    return Config.EXT_FWPath;
                case Flash.BM83:
                    return BM83_FWPath;
                default:
                    return "";
            }
        }

        /// <summary>
        /// VC and APROM must fit in APROMSize reported by the device, EXT in the whole external
        /// flash, and BM83 both in its own region and, counted from its start address, inside the
        /// external flash.
        /// </summary>
        private bool CheckFlashSize(uint fwSize) {
            Config.Log($"CheckFlashSize:{fwSize}");
            switch (CurrentFlash) {
                case Flash.VC:
                case Flash.APROM: {
                        if (APROMSize < fwSize) {
                            Config.Log("APROM or VC Wrong size");
                            return false;
                        }

                        return true;
                    }
                case Flash.EXT: {
                        if (Config.ExtFlash_Size < fwSize) {
                            Config.Log("EXT Wrong size");
                            return false;
                        }

                        return true;
                    }
                case Flash.BM83: {
                        if (Config.ExtFlash_BM83_Size < fwSize || Config.ExtFlash_Size < (Config.ExtFlash_BM83_StartAddr + fwSize)) {
                            Config.Log("BM83 Wrong size");
                            return false;
                        }

                        return true;
                    }
                default: {
                        // no op
                        return false;
                    }
            }
        }

        /// <summary>
        /// Closes the port first so a retry can reopen it, then shows the failure dialog on the UI
        /// thread; accepting restarts from the connect dialog, declining leaves CurrentStep
        /// unchanged.
        /// </summary>
        private void ProgramFail() {
            Conductor.Close_Port();
            this.Dispatcher.Invoke(() =>
            {
                UpdateFail connectWin = new UpdateFail();
                connectWin.ShowDialog();
                if (connectWin.DialogResult == true)
                {
                    StartDownloadFW();
                }
            });
        }

		private async Task<bool> QOTA_FWDownload() {
			WebService webService = new WebService();
			// The panel name is the region, prefixed with the selected language unless that is
			// Config.LanguageZH; a selection X outside China gives "X_WW".
			string selectRegion = IsCN ? "CN" : "WW";
			if (SelectLanguage != Config.LanguageZH) {
				selectRegion = SelectLanguage + "_" + selectRegion;
			}
			Config.Log("QOTA connect to " + selectRegion);
			JObject jobj = new JObject();
			jobj.Add("mac_address", Config.MacAddress);
			jobj.Add("model", "Trevolo U");
			jobj.Add("panel", selectRegion);
			jobj.Add("version", "V0.0.0.1");
			JObject result = await webService.CheckFirmware(jobj);
			string result_code;

			try {
				// A null response or one without result_code throws here and is reported as a
				// failed check.
				result_code = result["result_code"].ToString();
			}
			catch (Exception e) {
				Config.Log("checkFirmware Exception:" + e.Message);
				return false;
			}

			// 2001 means an update exists: the version is shown, the zip is downloaded into the
			// language folder, unpacked and checked; 200, 422 and any other code are only logged
			// and return false.
			if (result_code == "2001") {
                NEWFWVersion = CultureHelper.Translate("Version") + ":" + result["version"].ToString();
                string url = result["ota_file_path"].ToString();
				if (!Directory.Exists(Config.FWLanguagePath)) {
					Directory.CreateDirectory(Config.FWLanguagePath);
					Thread.Sleep(1000);
				}
				string Zipfile = Config.FWLanguagePath + "FirmwareFile.zip";
				try {
					bool downloadResult = await WebService.StartDownload(url, Zipfile, false);
					if (downloadResult) {
						Config.Log("Download firmware success");
						if (WebService.Decompression(Zipfile, "", "", "")) {
							Config.Log("Unzip FW success");
							bool checkfw = CheckfwInfo();

							if (!checkfw) {
								Config.Log("Check fw Info fail");
								// remove ready fw
                                Config.CleanFW(true);
								return checkfw;
							}

							Config.Log("Check fw is ready");
							// Marks the bundle reusable so retries after a programming failure
							// skip the download.
							IsFwReady = true;
							return true;
						}
						else {
							Config.Log("Unzip FW fail");
							// remove ready fw
                            Config.CleanFW(true);
							return false;
						}
					}
					else {
						Config.Log("Download firmware fail");
					}
				}
				catch (Exception e) {
					Config.Log("Download firmware fail Exception:" + e.Message);
				}
			}
			else if (result_code == "200") {
				Config.Log("checkFirmware No need to update");
			}
			else if (result_code == "422") {
				Config.Log("checkFirmware Model or panel not exists");
			}
			else {
				Config.Log("checkFirmware result_code: " + result["result_code"]);
			}
			return false;
		}

        /// <summary>
        /// Resolves the BM83 image as the first .bin in its folder and the VC image as the first
        /// .bin whose name contains the VC key plus the selected language code, then totals the
        /// four file sizes for the progress bar.
        /// </summary>
        private bool CheckfwInfo() {
            try {
                DirectoryInfo di = new DirectoryInfo(Config.BM83_FWFolderPath);
                // First throws when the folder has no .bin file, which the catch turns into false.
                BM83_FWPath = di.GetFiles("*.bin").First().FullName;

                DirectoryInfo di2 = new DirectoryInfo(Config.APROM_VC_FWFolderPath);
                FileInfo[] file = di2.GetFiles("*.bin");
                string key = "";
                bool hasFile = false;                 

                key = Config.APROM_VC_FW_Key + "_" + Config.GetLanguageCode(SelectLanguage);
                foreach (FileInfo fw in file) {
                    if (fw.Name.Contains(key)) {
                        APROM_VC_FWPath = fw.FullName;
                        hasFile = true;
                        break;
                    }
                }
                if (!hasFile) {
                    Config.Log("Check VC Language fail");
                    return false;
                }

               
                FileInfo fileInfo = new FileInfo(APROM_VC_FWPath);
                FileInfo fileInfo2 = new FileInfo(Config.APROM_FWPath);
                FileInfo fileInfo3 = new FileInfo(Config.EXT_FWPath);
                FileInfo fileInfo4 = new FileInfo(BM83_FWPath);
                TotalFWSize = fileInfo.Length + fileInfo2.Length + fileInfo3.Length + fileInfo4.Length;
            }
            catch (Exception e) {
                Config.Log("Check fw file Exception error=" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets CountryCode, City and IsCN from the online lookup, falling back to the system
        /// region when the lookup fails or lacks fields, then picks the UI culture.
        /// </summary>
        private async Task DetectLocation() {
            WebService ws = new WebService();
            JObject result = await ws.CheckRegion();
            try {
                CountryCode = result["countryCode"].ToString();
                City = result["city"].ToString();
                IsCN = String.Compare(CountryCode, "CN", true) == 0;
            }
            catch {
                Config.Log("CheckRegion fail, use system region");
                // use system region
                IsCN = String.Compare(System.Globalization.RegionInfo.CurrentRegion.Name, "CN", true) == 0;
                CountryCode = System.Globalization.RegionInfo.CurrentRegion.Name;
            }
            string language = System.Globalization.CultureInfo.CurrentUICulture.Name;
            // Only these three UI cultures are used as they are; every other one falls back to
            // "en".
            if (language == "zh-CN" || language == "zh-TW" || language == "ja-JP") {
                CultureHelper.SetCulture(language);
            }
            else {
                CultureHelper.SetCulture("en");
            }
            // Refreshes bound translated text after the culture change.
            CultureHelper.RefreshAllProp();
        }

        private void Step1_Click(object sender, RoutedEventArgs e) {
            // Sends an analytics event before the wizard starts; nothing is sent without privacy
            // consent.
            DataCollection("update", "click", "start", 0);
            Config.Log("Step1 Click");

            StartUpdate();
        }

        /// <summary>
        /// Asks for a language and starts the connect-and-download flow; an empty choice starts
        /// nothing.
        /// </summary>
        private async void StartUpdate() {
            SelectLanguage dlgSelectL = new SelectLanguage();
            dlgSelectL.ShowDialog();
            string choice = dlgSelectL.GetLanguage();
            this.SelectLanguageCode = dlgSelectL.GetLanguageCode();
            Config.Log($"select Language :{choice} code:{SelectLanguageCode}");
            // On a retry with a different language, a missing language folder clears IsFwReady so
            // the matching bundle is downloaded.
            if (SelectLanguage != choice && SelectLanguage != "") {
                Config.Log("user retry and change language");
                SelectLanguage = choice;
                if (!Directory.Exists(Config.FWLanguagePath)) {
                    Config.Log("download different fw");
                    IsFwReady = false;
                }
            }
            SelectLanguage = choice;
            
            if (choice != "")
            {
                StartDownloadFW();
            }
        }

		/// <summary>
		/// Confirms the device connection, ensures a checked firmware bundle exists, then starts
		/// Program_All_FW on a new thread; each retry re-enters this method, and each decline
		/// returns to Step1.
		/// </summary>
		private async void StartDownloadFW()
		{
			ConnectDevice connectWin = new ConnectDevice();
			connectWin.ShowDialog();
			if (connectWin.DialogResult == true)
			{
				Config.Log("Update Click");
				// A ready bundle lets programming go ahead without internet.
				if (WebService.HasInternetConnected() || IsFwReady) {
					ProgressValue = 0;
					SwitchStep(Step.Step2);
					if (!IsFwReady) {
						bool QOTA_Result = await QOTA_FWDownload();
						if (!QOTA_Result) {
							Config.Log("QOTA_FWDownload fail");
							CheckInternet connectWin1 = new CheckInternet();
							connectWin1.ShowDialog();
							if (connectWin1.DialogResult == true)
							{
								Config.Log("QOTA_FWDownload retry");
								StartDownloadFW();
							}
							else
							{
								SwitchStep(Step.Step1);
							}
							return;
						}
					}

					// Real Program process
					ProgressValue = 0;
					// Programming blocks on device I/O and sleeps, so it runs off the UI thread.
					Thread programTask = new Thread(new ThreadStart(Program_All_FW));
					programTask.Start();
				}
				else
				{
					Config.Log("No Internet");
					CheckInternet connectWin1 = new CheckInternet();
					connectWin1.ShowDialog();
					if (connectWin1.DialogResult == true)
					{
						Config.Log("No Internet retry");
						StartDownloadFW();
					}
					else
					{
						SwitchStep(Step.Step1);
					}
				}
			}
			else
			{
				SwitchStep(Step.Step1);
			}
		}

        /// <summary>
        /// Each step has an active and a normal element; only the chosen step shows its active one
        /// and all others show their normal one.
        /// </summary>
        private void SwitchStep(Step stepNum)
        {
			CurrentStep = stepNum;
			Step1_act.Visibility = ((stepNum == MainWindow.Step.Step1) ? Visibility.Visible : Visibility.Collapsed);
			Step1_nor.Visibility = ((stepNum != MainWindow.Step.Step1) ? Visibility.Visible : Visibility.Collapsed);
			Step2_act.Visibility = ((stepNum == MainWindow.Step.Step2) ? Visibility.Visible : Visibility.Collapsed);
			Step2_nor.Visibility = ((stepNum != MainWindow.Step.Step2) ? Visibility.Visible : Visibility.Collapsed);
			Step3_act.Visibility = ((stepNum == MainWindow.Step.Step3) ? Visibility.Visible : Visibility.Collapsed);
			Step3_nor.Visibility = ((stepNum != MainWindow.Step.Step3) ? Visibility.Visible : Visibility.Collapsed);
		}

        private void Done_Click(object sender, RoutedEventArgs e) {
            Config.Log("Done Click");
            Application.Current.Shutdown();
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // Closing during Step2 needs confirmation; any dialog result other than true cancels
            // the close.
            if (CurrentStep == Step.Step2) {
                CancelUpdate cancelWin = new CancelUpdate();
                e.Cancel = cancelWin.ShowDialog() != true;
            }
        }

        private void Setting_Click(object sender, RoutedEventArgs e) {
            Config.Log("Setting Click");
            PrivacyPolicy privacyPolicy = new PrivacyPolicy(true);
            privacyPolicy.ShowDialog();
        }


        /// <summary>
        /// Builds an analytics event with device id, country, culture and city and sends it on a
        /// background task without waiting.
        /// </summary>
        private void DataCollection(string category, string action, string name, long value) {
            if (!Config.isPrivacyAgree)
            {
                return;
            }

            MatomoData mdata = new MatomoData();
            long realTimeId;
            // The site id depends on region and build: China gives 3 in production and 5
            // otherwise, elsewhere 6 and 7.
            if (IsCN)
            {
                realTimeId = Config.Production ? 3 : 5;
            }
            else
            {
                realTimeId = Config.Production ? 6 : 7;
            }
            mdata.Idsite = realTimeId;
            mdata.Rec = 1;
            mdata.EC = category;
            mdata.EA = action;
            mdata.EN = name;
            mdata.EV = value;
            mdata.Dimension1 = Uuid;
            mdata.Country = CountryCode;
            mdata.Lang = System.Globalization.CultureInfo.CurrentUICulture.Name;
            mdata.City = City;
            // The table name follows Config.Production, matching the site id chosen above.
            string tablename = "TrevoloU_" + (Config.Production ? "Production" : "Staging");
            Config.Log("project:" + tablename + " Uuid:" + Uuid + " send to Matomo");
            Task.Run(() => PurpleHermitService.Instance.Run(tablename, "matomo", mdata.ToJson(), IsCN ? "cn" : "ww"));
        }
    }
}
