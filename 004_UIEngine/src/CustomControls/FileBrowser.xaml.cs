/*
 * An abstract control that picks a file, checks it against a size limit, reads it into memory and
 * displays it according to FileType. Text files show their file name, images show a decoded
 * preview, and anything else shows its byte count. Subclasses decide through ContentChanged
 * whether new bytes are accepted. Both the BinaryData setter and the Browse button call it, and
 * they refresh the display only when it returns true. The dialog filter and default extension both
 * come from Type.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for FileBrowser.xaml
    /// </summary>
    public abstract partial class FileBrowser : UserControl
    {
        private byte[] _binaryData;
        private string filename;

        /// <summary>
        /// Receives the new bytes. A return of true makes the caller refresh the display.
        /// </summary>
        abstract internal bool ContentChanged(byte[] newContents);

        internal byte[] BinaryData
        {
            get { return _binaryData; }
            set
            {
                // Equal content is ignored, so setting the same bytes again neither calls
                // ContentChanged nor redraws.
                if (!Utility.Equals(_binaryData, value))
                {
                    _binaryData = value;

                    if (ContentChanged(_binaryData))
                        UpdateData();
                }
            }
        }
        internal FileType Type { get; set; }
        public string DefaultExt
        {
            get
            {
                switch (Type)
                {
                    case FileType.TEXT:
                        return ".txt";
                    case FileType.IMAGE:
                        return ".png";
                    default:
                        // Used for every type other than TEXT and IMAGE, including BINARY.
                        return "*";
                }
            }
        }

        public string DialogFilter
        {
            get
            {
                switch (Type)
                {
                    case FileType.TEXT:
                        return "Text|*.txt|All|*.*";
                    case FileType.IMAGE:
                        // Builds one "description (extensions)|extensions" pair for each installed
                        // image encoder and ends with an entry that joins all their extension
                        // lists with semicolons.
                        var ices = ImageCodecInfo.GetImageEncoders();
                        string separator = string.Empty;
                        string filter = string.Empty;
                        var extensionsList = new List<string>();

                        foreach (var ice in ices)
                        {
                            // Drops the first eight characters of the codec name and renames
                            // "Codec" to "Files". "Built-in PNG Codec" becomes "PNG Files".
                            string description = ice.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                            filter = string.Format("{0}{1}{2} ({3})|{3}", filter, separator, description, ice.FilenameExtension);
                            extensionsList.Add(ice.FilenameExtension);
                            separator = "|";
                        }

                        filter = string.Format("{0}{1}{2} ({3})|{3}", filter, separator, "All Image Files", string.Join(";", extensionsList.ToArray()));
                        return filter;
                    default:
                        return "All|*.*";
                }
            }
        }

        public FileBrowser()
        {
            // BINARY is the default until a subclass or caller sets another type.
            Type = FileType.BINARY;
            InitializeComponent();
            Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
        }

        void Browse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog { Filter = DialogFilter, DefaultExt = DefaultExt };
            var result = openFileDialog.ShowDialog();
            if (result.HasValue && (bool)result)
            {
                FileInfo file = new FileInfo(openFileDialog.FileName);
                if (file != null && file.Exists)
                {
                    // MAX_FILE_SIZE_IN_BYTES is 67,108,864 bytes (64 MiB); larger files are
                    // rejected before being read into memory.
                    if (file.Length > AppConsts.MAX_FILE_SIZE_IN_BYTES)
                    {
                        MessageBox.Show("File Cannot be more than " + AppConsts.MAX_FILE_SIZE_IN_BYTES + " bytes");
                        return;
                    }

                    // The bytes go to ContentChanged, not straight into BinaryData. The file name
                    // is kept and the display redrawn only when it returns true.
                    byte[] newContent = File.ReadAllBytes(openFileDialog.FileName);

                    if (ContentChanged(newContent))
                    {
                        filename = openFileDialog.FileName;
                        UpdateData();
                    }
                }
                else
                {
                    MessageBox.Show("Cannot Read File");
                }
            }
        }

        private void UpdateData()
        {
            // Reads the stored BinaryData and filename, so the outcome depends on what those hold
            // when it is called.
            switch (Type)
            {
                case FileType.TEXT:
                    Description.Text = filename;
                    Description.Visibility = Visibility.Visible;
                    DisplayImage.Visibility = Visibility.Collapsed;
                    return;
                case FileType.IMAGE:
                    var img = ImageUtils.CreateBitmapSourceFromData(BinaryData);
                    // If the bytes cannot be turned into an image, execution falls through to the
                    // byte-count display below.
                    if (img != null)
                    {
                        DisplayImage.Source = img;
                        DisplayImage.Visibility = Visibility.Visible;
                        Description.Visibility = Visibility.Collapsed;
                        return;
                    }
                    break;
            }

            // Shows a count with no space, such as "1024bytes", or "null" when there are no bytes.
            Description.Text = BinaryData == null ? "null" : BinaryData.Length + "bytes";
            Description.Visibility = Visibility.Visible;
            DisplayImage.Visibility = Visibility.Collapsed;
        }
    }
}
