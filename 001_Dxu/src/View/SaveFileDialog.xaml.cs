/*
 * Popup that writes a configuration string into a zip file with a .dxu extension, optionally
 * password protected. The static lastUsedFile, seeded from settings, is shared by every instance
 * and by the static SaveFile. The constructor proposes a file name from it, numbering the name
 * when that file already exists. SaveFile resolves relative names against its folder and updates
 * it and the stored settings after writing. Save_Click validates the name box and calls SaveFile;
 * Browse_Click only fills the name box from a system save dialog.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dxu.Code;
using Dxu.ExtendedView;
using Dxu.Model;
using Ionic.Zip;
using Ionic.Zlib;
using log4net;
using Microsoft.Win32;
using DevExpress.Xpf.Core;

namespace Dxu.View
{
    /// <summary>
    /// Interaction logic for SaveFileDialog.xaml
    /// </summary>
    public partial class SaveFileDialog : DxuPopup
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SaveFileDialog));

        /// <summary>
        /// Static, so the suggestion carries over between openings of the dialog and is updated by
        /// SaveFile.
        /// </summary>
        private static string lastUsedFile = SettingsManager.CurrentSettings.LAST_FILE_SAVED;

        private readonly string dataToBeSaved;


        public SaveFileDialog(string data)
        {
            InitializeComponent();
            dataToBeSaved = data;
            // A blank setting falls back to Configuration.dxu in the user's Documents folder, and
            // that path is stored back into settings.
            if (string.IsNullOrWhiteSpace(lastUsedFile))
            {
                lastUsedFile = SettingsManager.CurrentSettings.LAST_FILE_SAVED =
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Configuration.dxu";
            }

            // An unused path is offered as it is; an existing one is given a numbered name so the
            // default does not overwrite it.
            if (!File.Exists(lastUsedFile))
            {
                FileName.Text = lastUsedFile;
            }
            else
            {
                IterateFileName();
                FileName.Text = SettingsManager.CurrentSettings.LAST_FILE_SAVED = lastUsedFile;
            }
        }


        private string IterateFileName()
        {
            // More than two dot-separated parts, as in C:\a.b\Configuration.dxu with three parts,
            // resets the path to the Documents default.
            var parts = lastUsedFile.Split('.');
            if (parts.Length > 2)
            {
                lastUsedFile = SettingsManager.CurrentSettings.LAST_FILE_SAVED =
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Configuration.dxu";
            }

            // A folder path ending in a backslash gets Configuration1.dxu appended and the counter
            // restarts at 1.
            if (!lastUsedFile.EndsWith(".dxu") && lastUsedFile.EndsWith("\\"))
            {
                SettingsManager.CurrentSettings.LAST_FILE_NUMBER = 1;
                lastUsedFile = lastUsedFile + "Configuration" + SettingsManager.CurrentSettings.LAST_FILE_NUMBER + ".dxu";
            }
            // Example: Configuration.dxu exists and the counter is 1; the extension is dropped,
            // nothing is stripped because the name does not end in 1, and the counter becomes 2,
            // giving Configuration2.dxu; if that exists too, the 2 is stripped and
            // Configuration3.dxu is tried.
            while (File.Exists(lastUsedFile))
            {
                parts[0] = StripNumbersFromFile(Path.ChangeExtension(lastUsedFile, null));
                lastUsedFile = parts[0] + ++SettingsManager.CurrentSettings.LAST_FILE_NUMBER + ".dxu";
            }
            return lastUsedFile;
        }
        /// <summary>
        /// Removes only a trailing copy of the current LAST_FILE_NUMBER, so with the counter at 2
        /// "Configuration2" becomes "Configuration" and "Configuration5" is left as it is.
        /// </summary>
        private string StripNumbersFromFile(string filename)
        {
            if (filename.EndsWith(SettingsManager.CurrentSettings.LAST_FILE_NUMBER.ToString()))
            {
                filename = filename.Substring(0, filename.Length - (SettingsManager.CurrentSettings.LAST_FILE_NUMBER.ToString()).Length);
            }
            return filename;
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(FileName.Text))
                {
                    // The password is used only when the box is ticked; Equals also treats a null
                    // IsChecked as unticked.
                    string password = Equals(true, UsePassword.IsChecked) ? PasswordText.Password : null;
                    string dxuFile = SaveFile(FileName.Text, dataToBeSaved, password);
                    // SaveFile logs any failure and returns null, which is reported here as an
                    // invalid file name.
                    if (string.IsNullOrWhiteSpace(dxuFile))
                    {
                        DXMessageBox.Show(Dxu.Properties.Resources.selectValidFileName);
                    }
                    else
                    {
                        DialogResult = true;
                        DXMessageBox.Show(Dxu.Properties.Resources.savedConfigurationFile + " " + dxuFile, Dxu.Properties.Resources.Saved);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, Dxu.Properties.Resources.errorwhileSaving);
            }
        }
        /// <summary>
        /// Static so it can be called without a dialog instance; returns the full path written, or
        /// null on any exception.
        /// </summary>
        internal static string SaveFile(string filePath, string dataToBeSaved, string password)
        {
            try
            {
                //if the file has name but without dxu
                if (!filePath.Contains("."))
                {
                    // Only a name with no dot anywhere gets .dxu appended; a dot elsewhere in the
                    // path leaves it unchanged.
                    filePath += ".dxu";
                }

                //if the file name is not rooted (full path) append directory.
                if (!Path.IsPathRooted(filePath))
                {
                    // Relative names go into the folder of the remembered file; a remembered value
                    // with no dot is used whole as the folder.
                    var originalDirectory = lastUsedFile;
                    if (lastUsedFile.Contains("."))
                    {
                        originalDirectory = Path.GetDirectoryName(lastUsedFile);
                    }
                    filePath = Path.Combine(originalDirectory, filePath);
                }


                // The data is stored as one UTF-8 text entry named "xml", protected by the
                // password when one is given.
                byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(dataToBeSaved);
                using (FileStream fileStream = File.Create(filePath))
                {
                    using (ZipOutputStream zipper = new ZipOutputStream(fileStream))
                    {
                        zipper.CompressionLevel = CompressionLevel.BestSpeed;
                        zipper.AlternateEncoding = System.Text.Encoding.UTF8;
                        zipper.AlternateEncodingUsage = ZipOption.Always;
                        if (!String.IsNullOrWhiteSpace(password))
                        {
                            zipper.Password = password;
                        }
                        zipper.PutNextEntry("xml").IsText = true;

                        zipper.Write(dataBytes, 0, dataBytes.Length);
                    }

                }
                // Saving to a new path makes it the remembered file and resets the counter to 1;
                // settings are written to disk in both cases.
                if (!String.Equals(filePath, lastUsedFile))
                {
                    lastUsedFile = SettingsManager.CurrentSettings.LAST_FILE_SAVED = filePath;
                    SettingsManager.CurrentSettings.LAST_FILE_NUMBER = 1;
                }
                SettingsManager.Serialize(SettingsManager.CurrentSettings);
                return filePath;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return null;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            string initialDirectory = null;
            // The system dialog opens in the remembered file's folder, or in Documents when the
            // remembered value is the Documents path itself.
            if (lastUsedFile.Equals(Environment.GetFolderPath(Environment.SpecialFolder.Personal)))
            {
                initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                initialDirectory = Path.GetDirectoryName(lastUsedFile);
            }
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = Path.GetFileName(FileName.Text), // Default file name
                DefaultExt = ".dxu", // Default file extension
                Filter = "Configuration Files (*.dxu)|*.dxu", // Filter files by extension
                InitialDirectory = initialDirectory
            };

            bool? dialogResult = dlg.ShowDialog();

            // Process save file dialog box results 
            if (dialogResult == true)
            {
                // Save document 
                FileName.Text = dlg.FileName;
            }
        }
    }
}
