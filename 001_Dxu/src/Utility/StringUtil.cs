/*
 * Reads a settings XML packed as the first entry of a zip file and returns its text decoded as
 * UTF-8. A password-protected entry uses the given password or, if none was passed, asks the user
 * in a modal dialog. A successful read caches the password per file in SettingsManager; a wrong
 * one removes it, shows a message and navigates back. LoadAndTrimXml combines this with the cached
 * password and Dxu.StringUtil.TrimXml.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Ionic.Zip;
using Dxu.View;
using DevExpress.Xpf.Core;

namespace Dxu.Utility
{
    public static class StringUtil
    {
        public static string getZipContents(string fileName, string password)
        {
            using (Stream zipStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (ZipInputStream zipInputStream = new ZipInputStream(zipStream))
            {
                zipInputStream.ProvisionalAlternateEncoding = System.Text.Encoding.UTF8;
                ZipEntry nextEntry = zipInputStream.GetNextEntry();
                // Only the first entry is looked at, and its name must be exactly "xml"; any other
                // first entry, or an empty archive, gives null.
                if (nextEntry != null && string.Equals("xml", nextEntry.FileName))
                {
                    if (nextEntry.UsesEncryption) {
                        if (password == null) {
                            /*
                             * ask the user for the password, and use that
                             */
                            ZipPasswordWindow zpw = new ZipPasswordWindow() {Owner = Application.Current.MainWindow};
                            var result = zpw.ShowDialog();
                            if (result.HasValue && result.Value == true && !string.IsNullOrWhiteSpace(zpw.PasswordText.Password)) {
                                password = zpw.PasswordText.Password;
                            } else {
                                // The message and back navigation are queued on the main window's
                                // dispatcher, so this method returns null at once without waiting
                                // for them.
                                WpfUtility.MainWindow.Dispatcher.BeginInvoke((Action) delegate {
                                    DXMessageBox.Show(Properties.Resources.passwordNotEntered);
                                    WpfUtility.NavigateBack();
                                });
                                return null;
                            }
                        }
                        zipInputStream.Password = nextEntry.Password = password;
                    }
                    using (MemoryStream fos = new MemoryStream())
                    {
                        try
                        {
                            zipInputStream.CopyTo(fos);
                            // Caches the password that worked, which is null for an unencrypted
                            // entry.
                            Code.SettingsManager.SetCachedPassword(fileName, password);
                        }
                        catch(BadPasswordException)
                        {
                            WpfUtility.MainWindow.Dispatcher.BeginInvoke((Action) delegate {
                                DXMessageBox.Show(Properties.Resources.incorrectPassword);
                                WpfUtility.NavigateBack();
                            });
                            Code.SettingsManager.RemoveCachedPassword(fileName);
                            return null;
                        }
                        return System.Text.Encoding.UTF8.GetString(fos.ToArray());
                    }
                }
                return null;
            }
        }

        public static string LoadAndTrimXml(string filename)
        {
            return Dxu.StringUtil.TrimXml(getZipContents(filename, Code.SettingsManager.GetCachedPassword(filename)));
        }
    }
}
