/*
 * Turns image bytes into a frozen WPF bitmap with its blank margins trimmed. The bytes are decoded
 * with System.Drawing, cropped by Crop, re-encoded as BMP into a memory stream and decoded again
 * by WPF. Any failure along the way yields null instead of an exception.
 */
using System;
using System.IO;
using System.Linq;

using System.Drawing;
using System.Windows;

using System.Windows.Media.Imaging;

namespace UI_Engine
{
    public class ImageUtils
    {
        internal static BitmapSource CreateBitmapSourceFromData(byte[] BinaryData)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(BinaryData))
                {
                    return ImageUtils.CreateBitmapSourceFromBitmap(new Bitmap(ms));
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static BitmapSource CreateBitmapSourceFromBitmap(Bitmap bitmap)
        {
            if (bitmap == null) return null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    Crop(bitmap).Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);

                    // Rewinds to the start after Save so the decoder reads the whole BMP.
                    stream.Seek(0, SeekOrigin.Begin);

                    return CreateBitmapSourceFromBitmap(stream);
                }
            }

            catch (Exception)
            {
                // when app is being shudown.'WriteableBitmap' cannot be created unless the Application object exists on the main thread.
                return null;
            }
        }

        private static BitmapSource CreateBitmapSourceFromBitmap(Stream stream)
        {
            // OnLoad reads every pixel before returning, so the memory stream can be disposed when
            // the caller's using block ends.
            BitmapDecoder bmpDec = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

            // Single throws unless exactly one frame exists, and the caller's catch turns that
            // into null.
            var bs = new WriteableBitmap(bmpDec.Frames.Single());
            // Freezing makes the bitmap read-only, so it can be used from other threads.
            bs.Freeze();
            return bs;
        }

        // below function will crop the empty white part of the image

        public static Bitmap Crop(Bitmap bmp)
        {

            int w = bmp.Width;
            int h = bmp.Height;

            // A pixel counts as white when its red channel is 255; green and blue are not checked.
            Func<int, bool> allWhiteRow = row =>
            {

                for (int i = 0; i < w; ++i)

                    if (bmp.GetPixel(i, row).R != 255)
                        return false;
                return true;
            };

            Func<int, bool> allWhiteColumn = col =>
            {
                for (int i = 0; i < h; ++i)
                    if (bmp.GetPixel(col, i).R != 255)
                        return false;
                return true;
            };
            // topmost ends as the number of leading blank rows and bottommost as the last
            // non-blank row, and the column scans do the same horizontally. Example: a 10-row
            // image whose rows 0–1 and 8–9 are blank gives topmost 2, bottommost 7 and height 6.
            int topmost = 0;
            for (int row = 0; row < h; ++row)
            {
                if (!allWhiteRow(row))
                    break;
                topmost = row + 1;
            }


            int bottommost = h - 1;
            for (int row = h - 1; row >= 0; --row)
            {
                if (!allWhiteRow(row))
                    break;
                bottommost = row - 1;
            }

            int leftmost = 0;
            int rightmost = w - 1;
            for (int col = 0; col < w; ++col)
            {
                if (!allWhiteColumn(col))
                    break;
                leftmost = col + 1;
            }

            for (int col = w - 1; col >= 0; --col)
            {
                if (!allWhiteColumn(col))
                    break;
                rightmost = col - 1;
            }

            var width = rightmost - leftmost + 1;
            var height = bottommost - topmost + 1;

            // A fully white image drives topmost to h and bottommost to -1, so height is not
            // positive and the original bitmap is returned uncropped.
            if (width > 0 && height > 0)
            {
                try
                {
                    var croptar = new Bitmap(width, height);
                    using (Graphics g = Graphics.FromImage(croptar))
                    {
                        g.DrawImage(bmp, new RectangleF(0, 0, width, height), new RectangleF(leftmost, topmost, width, height), GraphicsUnit.Pixel);
                    }
                    return croptar;
                }
                catch (Exception)
                {
                }
            }
            // Also reached when creating or drawing the cropped bitmap fails.
            return bmp;
        }


    }
}
