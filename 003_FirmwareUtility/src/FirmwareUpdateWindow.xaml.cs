/*
 * Shows a chosen firmware package's model, OS and version beside the connected device's, then
 * uploads it to the device on a background thread. Browse_Click routes a .zip through its Android
 * metadata entry, a .cab as Windows with an unknown version, and anything else through the native
 * image reader. Each route fills the firmware fields and sets the os field and the reset and
 * force-update controls that Update_Click reads later. The worker thread reaches controls only
 * through the Dispatcher, and Resend retries failures that DxuHelper reports as resendable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Net;
using DXU_SDK;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.ExceptionServices;
using Dxu;
using Ionic.Zip;

namespace FirmwareUtility {
    /// <summary>
    /// Interaction logic for FirmwareUpdateWindow.xaml
    /// </summary>
    public partial class FirmwareUpdateWindow : StackPanel {
        /// <summary>
        /// Fixed-layout mirror of the native reader's image description, passed by reference to
        /// UPDLoadImage; the string fields are Unicode char arrays, not .NET strings, and are
        /// turned into text with nullTerminate.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1, Size = 260)]
        internal struct UPD_INFO {
            /// <summary>
            /// Filled from Marshal.SizeOf in HandleFileUpd before the struct goes to the native
            /// call.
            /// </summary>
            public uint size;
            public uint flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = INFO_STR_MAX)]
            public char[] imgVersion;
            public uint bootVersion;

            public byte model;
            public byte coproc;
            public byte flash;
            public byte kbd;
            public byte display;
            public byte audio;
            public byte osID;
            public byte language;
            public uint licenseMask;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public char[] serialNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = INFO_STR_MAX)]
            public char[] modelStr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = INFO_STR_MAX)]
            public char[] kbdStr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = INFO_STR_MAX)]
            public char[] osStr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = INFO_STR_MAX)]
            public char[] langStr;

            public byte cpld;
        };

        private const string MODEL = "ro.product.model";
        private const string VERSION = "ro.build.id";
        private const string RESET = "ro.action.reset";
        private const string FORCE_UPDATE = "ro.action.force_update";
        //This model info is not in firmware image info. and it's fake.
        private const string ZIP_AXIST = "dl40";
        private const string REAL_AXIST = "DL-Axist";
        private const string SKORPIO_X3 = "Skorpio X3";
        private const string SKORPIO_X4 = "Skorpio X4";
        private const int INFO_STR_MAX = 32;
        private const int MAX_RETRY = 2;
        private static string PREF = "deviceInfo:";
        /// <summary>
        /// Set by whichever file handler ran last and passed to CommManager on upload, so the OS
        /// reported for a package is decided at browse time.
        /// </summary>
        private OSType os;

        /// <summary>
        /// Loaded from the Lib folder on first call; a BadImageFormatException from loading, such
        /// as a bitness mismatch with the process, is caught in HandleFileUpd.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "UPDLoadImage")]
        static extern uint UPDLoadImage(byte[] filename, ref UPD_INFO info);
        const string dllPath = "Lib\\UPD3Server.dll";

        public FirmwareUpdateWindow() {
            InitializeComponent();
            this.Loaded += FirmwareUpdateWindow_Loaded;
        }

        void FirmwareUpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The six info boxes are display-only; the device values come from DxuHelper.DevInfo
            // when the panel loads.
            ModelDevice.IsEnabled = OSTypeDevice.IsEnabled = VersionDevice.IsEnabled = false;
            ModelFirmware.IsEnabled = OSTypeFirmware.IsEnabled = VersionFirmware.IsEnabled = false;
            ModelDevice.Text = DxuHelper.DevInfo.Model;
            OSTypeDevice.Text = DxuHelper.DevInfo.OperatingSystem;
            VersionDevice.Text = DxuHelper.DevInfo.Firmware;

        }

        void Browse_Click(object sender, RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            if (openDialog.ShowDialog() == true) {
                FilePathTextBox.Text = openDialog.FileName;
                String fileName = openDialog.FileName;
                // A .zip is treated as an Android package; getFirmwareInfo may return null or an
                // empty dictionary, and HandleInfo turns both into a cleared form and a warning.
                if (fileName.EndsWith(".zip")) {
                    Dictionary<string, string> zipFirmwareInfo = getFirmwareInfo(fileName);
                    System.Console.WriteLine(zipFirmwareInfo);
                    HandleInfo(zipFirmwareInfo);
                } else if (fileName.EndsWith(".cab", StringComparison.OrdinalIgnoreCase)) {
                    // A .cab is not parsed, so the device's own model is shown as the firmware
                    // model.
                    ModelFirmware.Text = ModelDevice.Text;
                    HandleFileCab(fileName);
                }
                else {
                    HandleFileUpd(fileName);
                }
            }
        }

        private void HandleFileCab (string fileName) {
            var device_os = OSTypeDevice.Text.ToLower();
            OSTypeFirmware.Text = "Windows";
            os = OSType.Windows;
            VersionFirmware.Text = "Unknown";
            // Update is allowed only when the device's OS text, lowercased, contains "windows" or
            // "wec"; for example "Windows CE" enables it and "Android" does not.
            UpdateButton.IsEnabled = device_os.Contains("windows") || device_os.Contains("wec");
            ResetType.SelectedIndex = 0;
            ResetType.IsEnabled = true;
            ForceUpdate.IsEnabled = true;
        }

        private void HandleFileUpd(string fileName)
        {
            UPD_INFO info = new UPD_INFO();
            info.size = (uint)Marshal.SizeOf(info);
            try
            {
                // A return of zero means the image was read. Any other value clears the fields and
                // warns.
                // The reader takes the path as a NUL-terminated string in the system's code page.
                if (0 == UPDLoadImage(System.Text.Encoding.Default.GetBytes(fileName + "\0"), ref info))
                {
                    HandleInfo(info);
                }
                else
                {
                    // The warning dialog is shown for a nonzero return as well as for a load
                    // failure below.
                    ClearFields(true);
                        }
                    }
            catch (BadImageFormatException) {
                ClearFields(true);
                }
            }

        /// <summary>
        /// Also clears the file path, so Update_Click will refuse to run until another file is
        /// browsed.
        /// </summary>
        private void ClearFields(bool showValidWarning) {
            ModelFirmware.Text = string.Empty;
            VersionFirmware.Text = string.Empty;
            OSTypeFirmware.Text = string.Empty;
            FilePathTextBox.Text = string.Empty;
            UpdateButton.IsEnabled = false;
            if (showValidWarning) {
                DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.Validfirmwareimage, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void HandleInfo(Dictionary<string, string> firmwareInfo) {
            if (firmwareInfo != null && firmwareInfo.Count > 0) {
                ModelFirmware.Text = GetValueFromKey(firmwareInfo, MODEL);
                // The package reports the placeholder model, compared ignoring case, and the real
                // model name is shown instead.
                if (!string.IsNullOrWhiteSpace(ModelFirmware.Text) && ModelFirmware.Text.Equals(ZIP_AXIST, StringComparison.InvariantCultureIgnoreCase))
                    ModelFirmware.Text = REAL_AXIST;
                VersionFirmware.Text = GetValueFromKey(firmwareInfo, VERSION);
                OSTypeFirmware.Text = "Android";
                this.os = OSType.Android;
                UpdateButton.IsEnabled = true;
                ResetType.SelectedIndex = 0;
                // Missing keys come back as "UNKNOWN", which is not whitespace, so they fall to
                // the last branch: index 0 and user-editable. "factory" locks index 2 and
                // "enterprise" locks index 1.
                string resetType = GetValueFromKey(firmwareInfo, RESET);
                if (string.IsNullOrWhiteSpace(resetType)) {
                    ResetType.SelectedIndex = 0;
                    ResetType.IsEnabled = true;
                }
                else if (resetType.Equals("factory", StringComparison.InvariantCultureIgnoreCase)) {
                    ResetType.SelectedIndex = 2;
                    ResetType.IsEnabled = false;
                }
                else if (resetType.Equals("enterprise", StringComparison.InvariantCultureIgnoreCase)) {
                    ResetType.SelectedIndex = 1;
                    ResetType.IsEnabled = false;
                }
                else {
                    ResetType.SelectedIndex = 0;
                    ResetType.IsEnabled = true;
                }
                string forceUpdate = GetValueFromKey(firmwareInfo, FORCE_UPDATE);
                // Boolean.Parse accepts only "true" or "false", ignoring case. When the key is
                // absent, the checkbox keeps whatever state it already had.
                if (!string.IsNullOrWhiteSpace(forceUpdate) && !forceUpdate.Equals("UNKNOWN", StringComparison.InvariantCultureIgnoreCase)) {
                    ForceUpdate.IsChecked = Boolean.Parse(forceUpdate);
                    ForceUpdate.IsEnabled = false;
                }
            }
            else {
                ClearFields(true);
            }
        }

        /// <summary>
        /// Native images always count as Windows; the reset choice is set to index 0 but its
        /// enabled state is left as it was.
        /// </summary>
        private void HandleInfo(UPD_INFO info) {
            ModelFirmware.Text = nullTerminate(info.modelStr);
            VersionFirmware.Text = nullTerminate(info.imgVersion);
            OSTypeFirmware.Text = nullTerminate(info.osStr);
            this.os = OSType.Windows;
            UpdateButton.IsEnabled = true;
            ResetType.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies the characters before the first NUL; for example ['V','1','\0','x'] gives "V1".
        /// </summary>
        private string nullTerminate(char[] inStr) {
            int len = 0;
            for (int idx = 0; idx < inStr.Length; idx++)
            {
                if (inStr[idx] == 0)
                {
                    len = idx;
                    break;
                }
            }
            char[] buffer = new char[len];
            for(int idx = 0; idx < len; idx++)
            {
                buffer[idx] = inStr[idx];
            }

            return new string(buffer);
        }

        private void Update_Click(object sender, RoutedEventArgs e) {
            if (DxuHelper.IsDeviceConnected) {
                // The path comes from the text box, which only the browse handlers and ClearFields
                // set.
                string filePath = FilePathTextBox.Text;
                if (!string.IsNullOrWhiteSpace(filePath)) {
                    if (File.Exists(filePath)) {
                        SilentInstall.IsEnabled = ForceUpdate.IsEnabled = UpdateButton.IsEnabled = CancelButton.IsEnabled = false;
                        StatusTextBlock.Text = "";
                        UpdateButton.IsEnabled = CancelButton.IsEnabled = false;
                        ProgressBar.Value = 0;
                        ProgressBar.Maximum = 100.0;
                        // Device text is read here, on the UI thread, because the worker thread
                        // cannot touch WPF controls.
                        String strVer = VersionDevice.Text;
                        String strModel = ModelDevice.Text;
                        // Checkbox and combo values are captured now for the same reason; the
                        // worker only sees this object.
                        DXU_SDK.FileUploadParams updateParams = new DXU_SDK.FileUploadParams
                        {
                            Silent = SilentInstall.IsChecked.Value,
                            ForceUpdate = ForceUpdate.IsChecked.Value,
                            ResetType = ResetType.Text,
                            SizeOfFile = new FileInfo(filePath).Length
                        };

                        StatusTextBlock.Text = Properties.Resources.CalculateHash;
                        Thread uploadThread = new Thread(() => {
                            var headers = new NameValueCollection();
                                // The SHA-1 of the whole file is computed on the worker so the UI
                                // stays responsive for large images.
                                HttpUtil.SetSha1(headers, StringUtil.FileSha1(filePath));

                            var result = HttpStatusCode.OK;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                StatusTextBlock.Text = Properties.Resources.UpgradeStarted;
                            }));


                                // Devices whose model contains "axist", in any case, use the Axist
                                // upload route; Resend applies the same test.
                                if (strModel.ToLower().Contains("axist"))
                                {
                                    result = CommManager.SendFirmwareUpdateAxist(updateParams, headers,
                                        filePath, 0, UpdateProgress, ProgressBar,
                                        this.os, strVer);
                                }
                                else
                            {


                                    // ProgressBar is passed as the user object that CommManager
                                    // hands back to UpdateProgress.
                                    result = CommManager.SendFirmwareUpdate(updateParams, headers,
                                        filePath, 0, UpdateProgress, ProgressBar,
                                        this.os, strVer);
                                }

                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    SilentInstall.IsEnabled = ForceUpdate.IsEnabled = UpdateButton.IsEnabled = CancelButton.IsEnabled = true;
                                    if (result == HttpStatusCode.OK)
                                    {
                                        // The result is appended below the "upgrade started" line
                                        // set earlier.
                                        StatusTextBlock.Text += "\n" + SuccessString(0);
                                    }
                                    else
                            {
                                        ProgressBar.Value = 0;
                                        StatusTextBlock.Text += "\n" + FailedString(result, 1);
                                    }
                                }));
                            // The first failure counts as attempt 1. Resend's status update is
                            // queued after the one above at the same priority, so its text
                            // replaces this failure message.
                            if (DxuHelper.IsResendCondition(result))
                            {
                                Resend(updateParams, headers, filePath, 1, strVer, strModel);
                                }
                            });
                        uploadThread.SetApartmentState(ApartmentState.STA);
                        uploadThread.Start();
                    } else {
                        DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.Validfirmwareimage, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else {
                    DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.FilePathEmpty, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else {
                DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.DeviceDisconnected, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private string SuccessString(int failedAttempts)
        {
            if (failedAttempts == 0)
            {
                return Properties.Resources.UpgradeSucess;
            }
            return Properties.Resources.FailedAttempts + ": " + failedAttempts + "\n" + Properties.Resources.UpgradeSucess;
        }

        private string FailedString(HttpStatusCode result, int failedAttempts)
        {
            return Properties.Resources.UpgradeFailed + " " + result.ToString() + "\n" + Properties.Resources.FailedAttempts + ": " + failedAttempts;
        }

        private string ResendString(int failedAttempts)
        {
            return Properties.Resources.FailedAttempts + ": " + failedAttempts + "\n" + Properties.Resources.Resend;
        }

        /// <summary>
        /// Runs on the upload thread. Starting from failedAttempts 1 with MAX_RETRY 2, at most one
        /// retry runs: success shows SuccessString(1), and another resendable failure raises the
        /// count to 2 and ends in the exceeded message.
        /// </summary>
        private void Resend(DXU_SDK.FileUploadParams updateParams, NameValueCollection headers,
            string filePath, int failedAttempts, string deviceFirmware, string deviceModel)
        {
            // Seeded with InternalServerError so the first pass of the loop depends on
            // DxuHelper.IsResendCondition accepting that code.
            HttpStatusCode result = HttpStatusCode.InternalServerError;
            string resend = ResendString(failedAttempts);

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                StatusTextBlock.Text = resend;

            }));
            while (DxuHelper.IsResendCondition(result) && failedAttempts < MAX_RETRY)
            {
                // Retries take the same route as the first attempt.
                result = deviceModel.ToLower().Contains("axist")
                    ? CommManager.SendFirmwareUpdateAxist(updateParams, headers,
                    filePath, 0, UpdateProgress, ProgressBar,
                    this.os, deviceFirmware)
                    : CommManager.SendFirmwareUpdate(updateParams, headers,
                    filePath, 0, UpdateProgress, ProgressBar,
                    this.os, deviceFirmware);
                // The loop counts on this thread; the callback shows this attempt's own values.
                HttpStatusCode attempt = result;
                // A success leaves the count unchanged; any failure adds one before it is shown.
                int attempts = (result == HttpStatusCode.OK) ? failedAttempts : ++failedAttempts;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateButton.IsEnabled = CancelButton.IsEnabled = true;
                    if (attempt == HttpStatusCode.OK)
                    {
                        StatusTextBlock.Text = SuccessString(attempts);
                    }
                    else if (DxuHelper.IsResendCondition(attempt))
                    {
                        StatusTextBlock.Text = ResendString(attempts);
                    }
                    else
                    {

                        StatusTextBlock.Text = FailedString(attempt, attempts);
                    }
                }));
            }

            // Reached with a resendable result only after the count hits MAX_RETRY; a success or a
            // non-resendable failure already showed its own text in the loop.
            if (DxuHelper.IsResendCondition(result))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    StatusTextBlock.Text = FailedString(result, failedAttempts) + Properties.Resources.FailedAttemptsExceeded;
                }));
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            Window parentWindow = Window.GetWindow(this);
            parentWindow.Close();
        }

        /// <summary>
        /// Returns the "UNKNOWN" sentinel for missing keys; HandleInfo compares against it instead
        /// of checking for null.
        /// </summary>
        static string GetValueFromKey(Dictionary<string, string> info, string key) {
            if (info.ContainsKey(key)) {
                return info[key];
            }
            return "UNKNOWN";
        }

        /// <summary>
        /// Returns null if the file is missing or anything throws, and an empty dictionary if the
        /// zip has no metadata entry.
        /// </summary>
        public Dictionary<string, string> getFirmwareInfo(string fileLocation) {
            try {
                // Entry name in a standard Android OTA package, matched exactly and
                // case-sensitively.
                string fileToBeExtracted = "META-INF/com/android/metadata";
                string textExtracted = string.Empty;
                if (System.IO.File.Exists(fileLocation)) {
                    using (ZipFile zip = ZipFile.Read(fileLocation)) {
                        foreach (ZipEntry e in zip.Entries) {
                            if (!string.IsNullOrWhiteSpace(e.FileName)) {
                                if (string.Equals(e.FileName, fileToBeExtracted)) {
                                    using (MemoryStream ms = new MemoryStream()) {
                                    e.Extract(ms);
                                    StreamReader sr = new StreamReader(ms);
                                    // Extract leaves the stream at its end, so it is rewound
                                    // before reading.
                                    ms.Seek(0, SeekOrigin.Begin);
                                    textExtracted = sr.ReadToEnd();
                                    }
                                }
                            }
                        }
                    }
                    // If several entries match, only the last one's text reaches GetProperties.
                    return GetProperties(textExtracted);
                }
                else {
                    System.Console.WriteLine("File does not exist");
                }
            }
            catch (Exception e) {
                System.Console.WriteLine(e);
            }
            return null;
        }

        /// <summary>
        /// Keeps only lines with exactly one '='; "ro.build.id=ABC" gives key "ro.build.id" and
        /// value "ABC", while "a=b=c" is dropped. A repeated key makes Add throw, which
        /// getFirmwareInfo catches and turns into null.
        /// </summary>
        private Dictionary<string, string> GetProperties(string properties) {
            var firmwareDetails = new Dictionary<string, string>();
            foreach (var prop in properties.Split('\n')) {
                var pair = prop.Split('=');
                if (pair != null && pair.Count() == 2) {
                    firmwareDetails.Add(pair[0], pair[1]);
                }
            }
            return firmwareDetails;
        }

        /// <summary>
        /// Called from the upload thread; the update is queued on the bar's own Dispatcher.
        /// </summary>
        private void UpdateProgress(Int64 currentBytes, Int64 totalBytes, object userObject)
        {
            if (userObject is ProgressBar)
            {
                ProgressBar progress = (ProgressBar)userObject;
                
                    progress.Dispatcher.BeginInvoke(new Action(() =>
                       {
                           // Zero bytes sent shows an indeterminate bar, so the division never
                           // runs with currentBytes at 0. Otherwise the value scales to Maximum;
                           // 25 of 100 bytes with Maximum 100 gives 25.
                           if (currentBytes == 0) {
                               progress.IsIndeterminate = true;
                           } else {
                               progress.IsIndeterminate = false;
                               progress.Value = (double) currentBytes / totalBytes * progress.Maximum;
                           }
                       }));
                
            }
        }
    }
}
