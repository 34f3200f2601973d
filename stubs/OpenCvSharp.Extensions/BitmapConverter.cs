// Stand-in for OpenCvSharp4.Extensions and OpenCvSharp4.WpfExtensions, which no package registry
// here serves. It holds only the conversions this program calls, for 8-bit 3-channel BGR Mats:
// to and from 24-bit System.Drawing bitmaps, and into a Bgr24 WPF BitmapSource.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>
        /// BGRのMatを24bitのBitmapに変換する
        /// </summary>
        public static Bitmap ToBitmap(this Mat src)
        {
            // Always builds a 24-bit bitmap and copies Width×3 bytes per row without checking the
            // Mat type; OpenCvSharp also takes 1- and 4-channel Mats and picks the pixel format
            // from them.
            var bitmap = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                CopyRows(src.Data, (int)src.Step(), data.Scan0, data.Stride, src.Width * 3, src.Height);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        /// <summary>
        /// Bitmapを24bitに揃えてBGRのMatに変換する
        /// </summary>
        public static Mat ToMat(this Bitmap src)
        {
            var mat = new Mat(src.Height, src.Width, MatType.CV_8UC3);
            // Any bitmap is read as 24-bit into CV_8UC3, dropping alpha; OpenCvSharp keeps a
            // 32-bit bitmap as a 4-channel Mat.
            BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                CopyRows(data.Scan0, data.Stride, mat.Data, (int)mat.Step(), src.Width * 3, src.Height);
            }
            finally
            {
                src.UnlockBits(data);
            }
            return mat;
        }

        /// <summary>
        /// BGRのMatをWPF表示用のBitmapSourceに変換する
        /// </summary>
        public static BitmapSource ToBitmapSource(this Mat src)
        {
            int width = src.Width;
            int height = src.Height;
            int stride = width * 3;
            byte[] pixels = new byte[stride * height];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(src.Ptr(y), pixels, y * stride, stride);
            }
            BitmapSource bitmapSource = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, pixels, stride);
            bitmapSource.Freeze();
            return bitmapSource;
        }

        private static void CopyRows(IntPtr src, int srcStride, IntPtr dst, int dstStride, int rowBytes, int rows)
        {
            byte[] row = new byte[rowBytes];
            for (int y = 0; y < rows; y++)
            {
                Marshal.Copy(src + y * srcStride, row, 0, rowBytes);
                Marshal.Copy(row, 0, dst + y * dstStride, rowBytes);
            }
        }
    }
}
