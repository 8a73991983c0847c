/*
 * Re-encodes image bytes so the longer edge equals maxDimension, keeping the aspect ratio, and
 * returns them as JPEG at quality 90 using Android bitmaps.
 */
using System;
using System.IO;
using Android.Graphics;
using Xamarin.Forms;
using Bribeto.Shared;
using Android.Media;

namespace Bribeto.Shared
{
    public static class ImageResizer
    {
        public static byte[] ResizeImage(byte[] imageData, float maxDimension)
        {
            return ResizeImageAndroid(imageData, maxDimension);
        }

        /// <summary>
        /// The factor is maxDimension divided by the longer edge, e.g. 4000x3000 with 1000 gives
        /// 0.25 and 1000x750. Images smaller than maxDimension are scaled up.
        /// </summary>
        public static Size GetScaleDims(int w, int h, float maxDimension)
        {
            int longEdge = Math.Max(w, h);
            var factor = maxDimension / longEdge;

            return new Size
            {
                Width = factor * w,
                Height = factor * h
            };
        }

        public static byte[] ResizeImageAndroid(byte[] imageData, float maxDimension)
        {
            // Bytes that cannot be decoded yield a null bitmap, and reading its Width then throws.
            Bitmap originalImage = BitmapFactory.DecodeByteArray(
                imageData, 0, imageData.Length);

            Bitmap resized = null;
            var newSizeF = GetScaleDims(originalImage.Width, originalImage.Height, maxDimension);
            // Target sizes are truncated to ints, and filtering is enabled for smoother scaling.
            resized = Bitmap.CreateScaledBitmap(originalImage, (int)newSizeF.Width, (int)newSizeF.Height, true);

            using (MemoryStream ms = new MemoryStream())
            {
                resized.Compress(Bitmap.CompressFormat.Jpeg, 90, ms);
                // Both bitmaps are recycled after compression to free native pixel memory before
                // returning.
                originalImage.Recycle();
                resized.Recycle();
                return ms.ToArray();
            }
        }
    }
}
